/// <summary>
/// A line a bot says now and then on its own: the text and whether it is shouted.
/// </summary>
internal sealed class BotLine
{
    public string Text;
    public bool Shout;

    public BotLine(string text, bool shout)
    {
        this.Text = text;
        this.Shout = shout;
    }
}
