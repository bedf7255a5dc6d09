/*
 * Feeds raw frames into a Session and reads IsResponding to see whether the keep-alive handler
 * ran. The last case covers SessionRegistry's id-keyed add, find and remove.
 */
using System;
using Xunit;

public class SessionTests
{
    [Fact]
    public void ReceiveRawCutsEachFrameAndRunsItsHandler()
    {
        Session session = new Session(40u);
        session.GetHandler().RegisterKeepAliveHandler();
        // An unregistered opcode 99 with a 3-byte body, then the keep-alive reply (opcode 1).
        byte[] data = { 64, 64, 69, 65, 99, (byte)'a', (byte)'b', (byte)'c', 64, 64, 66, 64, 65 };

        // Both frames come in one chunk, so the reply is reached only if the unhandled frame is
        // skipped by its length.
        session.ReceiveRaw(ref data);

        Assert.True(session.IsResponding);
    }

    [Fact]
    public void ServerStateIgnoresOpcodesWithoutHandler()
    {
        Session session = new Session(41u);
        session.GetHandler().RegisterKeepAliveHandler();
        byte[] data = { 64, 64, 66, 64, 66 };

        session.ReceiveRaw(ref data);

        Assert.False(session.IsResponding);
    }

    [Fact]
    public void SessionRegistryKeepsSessionsById()
    {
        SessionRegistry registry = new SessionRegistry();
        registry.AddSession(7u);

        // A repeated id throws, and RemoveSession reports whether the id was present.
        Assert.Throws<ArgumentException>(() => registry.AddSession(7u));
        Assert.Equal(7u, registry.FindSession(7u).GetId());
        Assert.Null(registry.FindSession(8u));
        Assert.True(registry.RemoveSession(7u));
        Assert.False(registry.RemoveSession(7u));
        Assert.Null(registry.FindSession(7u));
    }
}
