/*
 * Wraps one client connection. The constructor looks up the connection by id and creates a
 * ServerState handler, Initialize registers the first handlers and starts receiving, and
 * ReceiveRaw cuts incoming bytes into opcode packets for that handler. Login loads the character
 * from a ticket, disconnects older sessions with the same name, checks the block list, records the
 * login in the database and sends a fixed series of startup packets. Disconnect goes through the
 * session registry, which closes the connection and calls Release.
 */
using System;
using System.Collections.Generic;

internal sealed class Session
{
	public Session(uint id)
	{
		this.id = id;
		this.connection = App.GetClientSessionManager().Find(id);
		this.handler = new ServerState(this);
	}

	public void Disconnect()
	{
		App.GetHost().GetSessionRegistry().DisconnectSession(this.id);
	}

	public ClientSession GetConnection()
	{
		return this.connection;
	}

	public ItemRecord GetCharacter()
	{
		return this.character;
	}

	public ServerState GetHandler()
	{
		return this.handler;
	}

	public void ReceiveRaw(ref byte[] data)
	{
		// Data is parsed as packets only when its first byte is 64; anything else gets the
		// Labels.GetLabel() text as a reply.
		if (data[0] == 64)
		{
			int i = 0;
			while (i < data.Length)
			{
				try
				{
					// Each frame is a 3-byte length, then a 2-byte opcode, then length minus 2
					// body bytes, so fewer than 5 remaining bytes cannot hold a header.
					if (data.Length - i < 5)
					{
						App.GetLoggingService().LogEvent("Unable to handle a request correctly: incomplete packet header", LogLevel.Error);
						this.Disconnect();
						return;
					}
					int length = PacketCodec.DecodeInt(new byte[]
					{
						data[i++],
						data[i++],
						data[i++]
					});
					// The length counts the opcode and the body, so it must be at least 2 and must
					// fit in what remains; a length of 2 gives an empty body.
					if (length < 2 || length > data.Length - i)
					{
						App.GetLoggingService().LogEvent("Unable to handle a request correctly: invalid packet length", LogLevel.Error);
						this.Disconnect();
						return;
					}
					uint opcode = PacketCodec.DecodeUInt(new byte[]
					{
						data[i++],
						data[i++]
					});
					byte[] body = new byte[length - 2];
					for (int j = 0; j < body.Length; j++)
					{
						body[j] = data[i++];
					}
					RawPacket packet = new RawPacket(opcode, body);
					this.handler.HandlePacket(packet);
				}
				catch (EntryPointNotFoundException ex)
				{
					App.GetLoggingService().LogEvent("Unable to handle a request correctly: " + ex.Message, LogLevel.Error);
					this.Disconnect();
				}
			}
			return;
		}
		this.connection.SendText(Labels.GetLabel());
	}

	public void Login(string ticket)
	{
		try
		{
			// Sessions already holding this name are disconnected before this.character is set, so
			// a session logging in for the first time does not match itself.
			ItemRecord loaded = CharacterLoader.LoadByTicket(ticket);
			App.GetHost().GetSessionRegistry().DisconnectByName(loaded.ItemName);
			this.character = loaded;
			this.character.RefreshAll();
		}
		catch (ClientException ex)
		{
			this.SendNotice("Unable to load your character because ERROR: " + ex.Message);
			this.Disconnect();
			return;
		}
		try
		{
			// A block is reported as an AppException, and its message is sent to the client before
			// the disconnect.
			App.GetHost().GetBlockList().ThrowIfBlocked(this);
		}
		catch (AppException ex2)
		{
			this.SendError(ex2.Message);
			this.Disconnect();
			return;
		}
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			// Both statements are keyed by the character id; the first also carries the remote
			// address and the second App.GetTimestamp().
			db.ExecuteQuery(StringTable.Resolve(-1508937920) + this.GetConnection().GetRemoteAddress() + StringTable.Resolve(-1508945216) + this.GetCharacter().ItemId + " LIMIT 1");
			db.ExecuteQuery(StringTable.Resolve(-1508939523) + App.GetTimestamp() + StringTable.Resolve(-1508934796) + this.GetCharacter().ItemId + " LIMIT 1");
		}
		List<string> names = App.GetHost().GetItemCatalog().GetNamesFor(this.GetCharacter());
		// The handler's shared response is reused for each packet. Reset starts it with the given
		// opcode, so it must come before the writes, and SendResponse follows them.
		this.GetHandler().GetResponse().Reset(2u);
		this.GetHandler().GetResponse().WriteInt(names.Count);
		foreach (string entry in names)
		{
			this.GetHandler().GetResponse().WriteSeparatedString(entry);
		}
		this.GetHandler().SendResponse();
		if (this.GetCharacter().HasRight("citizen"))
		{
			this.Send(App.GetHost().GetSecurity().BuildUserBanPacket());
			App.GetHost().GetSecurity().LogCitizenLogin(this);
		}
		this.Send(this.GetCharacter().GetRoster().BuildSnapshotPacket());
		this.handler.GetResponse().Reset(290u);
		this.handler.GetResponse().WriteBool(true);
		this.handler.GetResponse().WriteBool(false);
		this.handler.SendResponse();
		this.handler.GetResponse().Reset(3u);
		this.handler.SendResponse();
		this.handler.GetResponse().Reset(517u);
		this.handler.GetResponse().WriteBool(true);
		this.handler.SendResponse();
		if (App.GetHost().GetKeepAliveWorker().IsBonusDue(this))
		{
			App.GetHost().GetKeepAliveWorker().GrantBonus(this);
		}
		this.handler.GetResponse().Reset(455u);
		this.handler.GetResponse().WriteUInt(this.GetCharacter().ParentId);
		this.handler.SendResponse();
		this.handler.GetResponse().Reset(458u);
		this.handler.GetResponse().WriteInt(30);
		this.handler.GetResponse().WriteInt(this.GetCharacter().ZoneIds.Count);
		foreach (uint zoneId in this.GetCharacter().ZoneIds)
		{
			this.handler.GetResponse().WriteUInt(zoneId);
		}
		this.handler.SendResponse();
		App.GetHost().GetJobs().AddProgress(this, 11u, 1);
		// The hof_badge item is kept in step with the hall_of_fame right. It is added when the
		// right is held and the badge is missing, and removed when the badge is held without the
		// right.
		if (this.GetCharacter().HasRight("hall_of_fame") && !this.GetCharacter().GetInventory().Contains("hof_badge"))
		{
			this.GetCharacter().GetInventory().Add("hof_badge", true);
		}
		else if (!this.GetCharacter().HasRight("hall_of_fame") && this.GetCharacter().GetInventory().Contains("hof_badge"))
		{
			this.GetCharacter().GetInventory().Remove("hof_badge");
		}
		if (!this.GetCharacter().GetInventory().Contains("UBR"))
		{
			this.GetCharacter().GetInventory().Add("UBR", true);
		}
		this.handler.SendInventory();
		this.handler.SendUnitSnapshot();
		this.handler.SendRank();
		this.handler.SendZoneList();
		this.handler.OpenReport();
	}

	public void SendError(string message)
	{
		PacketWriter packet = new PacketWriter(35u);
		packet.WriteStringAndByte("message", 13);
		packet.WriteSeparatedString(message);
		this.GetConnection().SendPacket(packet);
	}

	public void Send(PacketWriter packet)
	{
		if (packet != null)
		{
			this.GetConnection().SendPacket(packet);
		}
	}

	public void SendNotice(string message)
	{
		this.SendNoticeWithFlag(message, false);
	}

	public void SendNoticeWithFlag(string message, bool flag)
	{
		PacketWriter packet = new PacketWriter();
		// The flag only picks the opcode: 139 when set, otherwise 161, which is the same opcode
		// SendTwoStrings uses.
		if (flag)
		{
			packet.Reset(139u);
		}
		else
		{
			packet.Reset(161u);
		}
		packet.WriteSeparatedString(message);
		this.GetConnection().SendPacket(packet);
	}

	public void SendTwoStrings(string first, string second)
	{
		PacketWriter packet = new PacketWriter(161u);
		packet.WriteSeparatedString(first);
		packet.WriteSeparatedString(second);
		this.GetConnection().SendPacket(packet);
	}

	public void Initialize()
	{
		// If the constructor found no connection, the session is never marked as responding, so
		// the registry's connection worker disconnects it on its next pass.
		if (this.connection != null)
		{
			// This is set before the first worker pass so that a new session is not taken as
			// stale.
			this.IsResponding = true;
			this.handler.RegisterKeepAliveHandler();
			this.handler.RegisterTicketHandler();
			this.handler.RegisterEnterZoneHandler();
			this.connection.StartReceiving(new ClientSession.ReceiveHandler(this.ReceiveRaw));
		}
	}

	public void Release()
	{
		if (this.GetCharacter() != null)
		{
			this.character.Close();
			this.character = null;
		}
		// The connection is only dropped here. In DisconnectSession it has already been closed
		// through the client session manager before Release runs.
		if (this.GetConnection() != null)
		{
			this.connection = null;
		}
		if (this.GetHandler() != null)
		{
			this.handler.Release();
			this.handler = null;
		}
	}

	public uint GetId()
	{
		return this.id;
	}

	public bool HasCharacter()
	{
		return this.character != null;
	}

	private ClientSession connection;

	private ItemRecord character;

	private uint id;

	private ServerState handler;

	/// <summary>
	/// The registry's worker clears this on each pass; a session that is still false on the
	/// following pass is disconnected.
	/// </summary>
	public bool IsResponding;
}
