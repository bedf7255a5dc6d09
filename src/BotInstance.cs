/// <summary>
/// One bot placed in a zone; its Id goes first in the bot's user data.
/// </summary>
internal sealed class BotInstance
{
    public int Id;

    public BotInstance(int id)
    {
        Id = id;
    }
}
