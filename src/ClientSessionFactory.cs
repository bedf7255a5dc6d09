using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Makes a ClientSession for each accepted socket, numbering them from 1.
/// </summary>
internal sealed class ClientSessionFactory
{
    private int lastId;

    public ClientSession Create(Socket socket)
    {
        return new ClientSession((uint)Interlocked.Increment(ref this.lastId), socket);
    }
}
