/// <summary>
/// Chat commands. No command is defined, so every command is reported as not handled and the text
/// is spoken as normal chat.
/// </summary>
internal static class ChatCommandHandler
{
    public static bool TryExecute(Session session, string command)
    {
        return false;
    }
}
