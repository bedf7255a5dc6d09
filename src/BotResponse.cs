using System.Collections.Generic;

/// <summary>
/// A bot's answer to a keyword: how it is delivered (Type), the text (Text) and an item handed to
/// the asker afterwards (ServeItemId, used only when 1 or more).
/// </summary>
internal sealed class BotResponse
{
    public List<string> Keywords;
    public string Type;
    public string Text;
    public int ServeItemId;

    public BotResponse(List<string> keywords, string type, string text, int serveItemId)
    {
        Keywords = keywords;
        this.Type = type;
        this.Text = text;
        this.ServeItemId = serveItemId;
    }
}
