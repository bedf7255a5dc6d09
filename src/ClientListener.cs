/*
 * Accepts TCP connections on one endpoint, hands each accepted socket to a session factory and
 * adds any session it returns to the shared manager. Start opens the listener and posts one
 * asynchronous accept; OnAccept completes it and, while running is still set, posts the next, so
 * one accept is outstanding at a time. Stop clears running before stopping the listener, so the
 * failure of the pending accept is not logged.
 */
using System;

using System.Net;
using System.Net.Sockets;


internal sealed class ClientListener
{
	private TcpListener listener;

	private bool running;

	private AsyncCallback acceptCallback;

	private ClientSessionManager sessionManager;

	private ClientSessionFactory sessionFactory;

	public ClientListener(string host, int port, ClientSessionManager manager)
	{
		IPAddress address;
		// A host that is not a literal IP address falls back to loopback with a warning; host
		// names are not resolved.
		if (!IPAddress.TryParse(host, out address))
		{
			address = IPAddress.Loopback;
			App.GetLoggingService().LogEvent(StringTable.Resolve(-1508961706) + host + StringTable.Resolve(-1508961376) + IPAddress.Loopback.ToString() + StringTable.Resolve(-1508961396), LogLevel.Warning);
		}
		this.listener = new TcpListener(address, port);
		this.acceptCallback = new AsyncCallback(this.OnAccept);
		this.sessionFactory = new ClientSessionFactory();
		this.sessionManager = manager;
	}

	public bool IsRunning()
	{
		return this.running;
	}

	public void Start()
	{
		if (this.running)
		{
			return;
		}
		this.listener.Start();
		this.running = true;
		this.BeginAccept();
	}

	public void Stop()
	{
		if (!this.running)
		{
			return;
		}
		this.running = false;
		this.listener.Stop();
	}

	public void Dispose()
	{
		this.Stop();
		this.listener = null;
		this.sessionManager = null;
		this.sessionFactory = null;
	}

	private void BeginAccept()
	{
		if (!this.running)
		{
			return;
		}
		this.listener.BeginAcceptSocket(this.acceptCallback, null);
	}

	private void OnAccept(IAsyncResult result)
	{
		try
		{
			Socket socket = this.listener.EndAcceptSocket(result);
			ClientSession session = this.sessionFactory.Create(socket);
			if (session != null)
			{
				this.sessionManager.Add(session);
			}
		}
		catch (Exception ex)
		{
			if (this.running)
			{
				App.GetLoggingService().LogEvent(StringTable.Resolve(-1508961284) + ex.Message, LogLevel.Error);
			}
		}
		finally
		{
			if (this.running)
			{
				this.BeginAccept();
			}
		}
	}
}
