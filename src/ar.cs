using System.Collections.Generic;

/// <summary>
/// A bot's answer to a keyword: how it is delivered (un), the text (um) and an item handed to the
/// asker afterwards (uo, used only when 1 or more).
/// </summary>
internal sealed class ar
{
    public List<string> Keywords;
    public string un;
    public string um;
    public int uo;

    public ar(List<string> keywords, string un, string um, int uo)
    {
        Keywords = keywords;
        this.un = un;
        this.um = um;
        this.uo = uo;
    }
}
