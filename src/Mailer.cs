/// <summary>
/// Mail service owned by the host. Nothing in the program sends mail, so Load has nothing to set
/// up.
/// </summary>
internal sealed class Mailer
{
    public void Load()
    {
    }
}
