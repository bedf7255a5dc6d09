using System.Collections.Generic;

/// <summary>
/// Mail service owned by the host. Nothing in the program sends mail, so Load only sets up the
/// empty outgoing queue.
/// </summary>
internal sealed class Mailer
{
    private Queue<string> outbox;

    public void Load()
    {
        this.outbox = new Queue<string>();
    }
}
