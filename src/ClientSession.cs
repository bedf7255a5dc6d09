/*
 * Each completed read copies the filled part of one shared buffer into a new array, passes it to
 * the handler and rearms the read only while the session is still connected. StartReceiving must
 * run once to begin that loop, and sends are synchronous on the same socket. IsDisconnected is the
 * shared flag: Close sets it, and OnReceive and Drop check it so a closed session neither reads
 * again nor reports itself twice.
 */
using System;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// One accepted TCP connection: receives chunks for its handler and sends packets and text. When
/// the client closes or a read fails, the session with this id is disconnected.
/// </summary>
internal sealed class ClientSession
{
    public delegate void ReceiveHandler(ref byte[] data);

    public bool IsDisconnected;

    private readonly uint id;

    private readonly Socket socket;

    /// <summary>
    /// Reused for every read, so a chunk holds at most 1024 bytes and must be copied out before the
    /// next read starts.
    /// </summary>
    private readonly byte[] buffer = new byte[1024];

    private ReceiveHandler receiveHandler;

    public ClientSession(uint id, Socket socket)
    {
        this.id = id;
        this.socket = socket;
    }

    public uint GetId()
    {
        return this.id;
    }

    public string GetRemoteAddress()
    {
        return ((IPEndPoint)this.socket.RemoteEndPoint).Address.ToString();
    }

    public void StartReceiving(ReceiveHandler handler)
    {
        this.receiveHandler = handler;
        this.BeginReceive();
    }

    public void SendPacket(PacketWriter packet)
    {
        this.Send(packet.ToBytes());
    }

    public void SendText(string text)
    {
        this.Send(App.GetEncoding().GetBytes(text));
    }

    public void Close()
    {
        if (this.IsDisconnected)
        {
            return;
        }
        this.IsDisconnected = true;
        this.socket.Close();
    }

    private void Send(byte[] data)
    {
        this.socket.Send(data);
    }

    private void BeginReceive()
    {
        try
        {
            this.socket.BeginReceive(this.buffer, 0, this.buffer.Length, SocketFlags.None, this.OnReceive, null);
        }
        catch (Exception)
        {
            this.Drop();
        }
    }

    private void OnReceive(IAsyncResult result)
    {
        int length;
        try
        {
            length = this.socket.EndReceive(result);
        }
        catch (Exception)
        {
            // A failed EndReceive, as after Close, is handled like a zero-length read, which means
            // the client closed.
            length = 0;
        }
        if (length <= 0)
        {
            this.Drop();
            return;
        }
        byte[] data = new byte[length];
        Array.Copy(this.buffer, data, length);
        this.receiveHandler(ref data);
        // The handler may have closed the session, and rearming then would fail on a closed
        // socket.
        if (!this.IsDisconnected)
        {
            this.BeginReceive();
        }
    }

    private void Drop()
    {
        if (!this.IsDisconnected)
        {
            App.GetHost().GetSessionRegistry().DisconnectSession(this.id);
        }
    }
}
