/// <summary>
/// A line a bot says now and then on its own: the text and whether it is shouted.
/// </summary>
internal sealed class an
{
    public string tj;
    public bool tk;

    public an(string tj, bool tk)
    {
        this.tj = tj;
        this.tk = tk;
    }
}
