using System;
using System.Collections.Generic;

/// <summary>
/// One connected client: its connection, its packet handler and, after Login, its character.
/// </summary>
internal sealed class Session
{
	public Session(uint id)
	{
		this.id = id;
		this.connection = App.aqu().awd(id);
		this.handler = new ServerState(this);
	}

	public void Disconnect()
	{
		App.aqx().asa().DisconnectSession(this.id);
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
		// Only data that starts with byte 64 is parsed as packets; anything else gets a label
		// reply.
		if (data[0] == 64)
		{
			int i = 0;
			while (i < data.Length)
			{
				try
				{
					// Each frame is a 3-byte length, then a 2-byte opcode, then length-2 bytes of
					// body. The length counts the opcode, so a length of 2 means an empty body.
					if (data.Length - i < 5)
					{
						App.aqy().aax("Unable to handle a request correctly: incomplete packet header", LogLevel.Error);
						this.Disconnect();
						return;
					}
					int length = PacketCodec.aic(new byte[]
					{
						data[i++],
						data[i++],
						data[i++]
					});
					// Rejecting lengths beyond the bytes that remain keeps the body copy inside
					// the array. Example: length 7 means opcode plus a 5-byte body.
					if (length < 2 || length > data.Length - i)
					{
						App.aqy().aax("Unable to handle a request correctly: invalid packet length", LogLevel.Error);
						this.Disconnect();
						return;
					}
					uint opcode = PacketCodec.avh(new byte[]
					{
						data[i++],
						data[i++]
					});
					byte[] array = new byte[length - 2];
					for (int j = 0; j < array.Length; j++)
					{
						array[j] = data[i++];
					}
					RawPacket packet = new RawPacket(opcode, array);
					this.handler.fm(packet);
				}
				catch (EntryPointNotFoundException ex)
				{
					// The loop keeps running after this Disconnect and goes on parsing the rest of
					// the data.
					App.aqy().aax("Unable to handle a request correctly: " + ex.Message, LogLevel.Error);
					this.Disconnect();
				}
			}
			return;
		}
		this.connection.ff(Labels.GetLabel());
	}

	public void Login(string ticket)
	{
		try
		{
			ItemRecord loaded = CharacterLoader.vy(ticket);
			// Any other session logged in under the same name is dropped before this one takes the
			// character.
			App.aqx().asa().DisconnectByName(loaded.ItemName);
			this.character = loaded;
			// From here on the character is set, so a failure later in login still leaves it
			// attached until Disconnect releases it.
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
			App.aqx().arx().qb(this);
		}
		catch (AppException2 ex2)
		{
			this.SendError(ex2.Message);
			this.Disconnect();
			return;
		}
		using (DbSession db = App.aqv().art())
		{
			db.zm(StringTable.Resolve(-1508937920) + this.GetConnection().aom() + StringTable.Resolve(-1508945216) + this.GetCharacter().ItemId + " LIMIT 1");
			db.zm(StringTable.Resolve(-1508939523) + App.aqz() + StringTable.Resolve(-1508934796) + this.GetCharacter().ItemId + " LIMIT 1");
		}
		List<string> list = App.aqx().asg().adu(this.GetCharacter());
		this.GetHandler().aon().Reset(2u);
		this.GetHandler().aon().WriteInt(list.Count);
		foreach (string entry in list)
		{
			this.GetHandler().aon().WriteSeparatedString(entry);
		}
		this.GetHandler().kd();
		if (this.GetCharacter().HasTag("citizen"))
		{
			this.Send(App.aqx().asd().so());
			App.aqx().asd().so(this);
		}
		this.Send(this.GetCharacter().GetEventsRoot().apu());
		this.handler.aon().Reset(290u);
		this.handler.aon().WriteBool(true);
		this.handler.aon().WriteBool(false);
		this.handler.kd();
		this.handler.aon().Reset(3u);
		this.handler.kd();
		this.handler.aon().Reset(517u);
		this.handler.aon().WriteBool(true);
		this.handler.kd();
		if (App.aqx().asf().mo(this))
		{
			App.aqx().asf().aoo(this);
		}
		this.handler.aon().Reset(455u);
		this.handler.aon().WriteUInt(this.GetCharacter().ParentId);
		this.handler.kd();
		this.handler.aon().Reset(458u);
		this.handler.aon().WriteInt(30);
		this.handler.aon().WriteInt(this.GetCharacter().ZoneIds.Count);
		foreach (uint zoneId in this.GetCharacter().ZoneIds)
		{
			this.handler.aon().WriteUInt(zoneId);
		}
		this.handler.kd();
		App.aqx().arv().ave(this, 11u, 1);
		if (this.GetCharacter().HasTag("hall_of_fame") && !this.GetCharacter().GetEffects().atx("hof_badge"))
		{
			this.GetCharacter().GetEffects().abd("hof_badge", true);
		}
		else if (!this.GetCharacter().HasTag("hall_of_fame") && this.GetCharacter().GetEffects().atx("hof_badge"))
		{
			this.GetCharacter().GetEffects().aty("hof_badge");
		}
		if (!this.GetCharacter().GetEffects().atx("UBR"))
		{
			this.GetCharacter().GetEffects().abd("UBR", true);
		}
		this.handler.jq();
		this.handler.kb();
		this.handler.gf();
		this.handler.lu();
		this.handler.jf();
	}

	public void SendError(string message)
	{
		PacketWriter packet = new PacketWriter(35u);
		packet.WriteStringAndByte("message", 13);
		packet.WriteSeparatedString(message);
		this.GetConnection().ff(packet);
	}

	public void Send(PacketWriter packet)
	{
		if (packet != null)
		{
			this.GetConnection().ff(packet);
		}
	}

	public void SendNotice(string message)
	{
		this.SendNoticeWithFlag(message, false);
	}

	public void SendNoticeWithFlag(string message, bool flag)
	{
		PacketWriter packet = new PacketWriter();
		if (flag)
		{
			packet.Reset(139u);
		}
		else
		{
			packet.Reset(161u);
		}
		packet.WriteSeparatedString(message);
		this.GetConnection().ff(packet);
	}

	public void SendTwoStrings(string first, string second)
	{
		PacketWriter packet = new PacketWriter(161u);
		packet.WriteSeparatedString(first);
		packet.WriteSeparatedString(second);
		this.GetConnection().ff(packet);
	}

	public void Initialize()
	{
		if (this.connection != null)
		{
			// Starts the session as live for the connection checker, which clears this flag on
			// each pass.
			this.isInitializing = true;
			this.handler.fn();
			this.handler.lx();
			this.handler.lb();
			ClientSession.ReceiveHandler receiveHandler = new ClientSession.ReceiveHandler(this.ReceiveRaw);
			// The receive handler is hooked up last, after the handler setup above.
			this.connection.ff(receiveHandler);
		}
	}

	public void Release()
	{
		if (this.GetCharacter() != null)
		{
			// Each member is nulled after release, so a second Release call does nothing.
			this.character.Close();
			this.character = null;
		}
		if (this.GetConnection() != null)
		{
			this.connection = null;
		}
		if (this.GetHandler() != null)
		{
			this.handler.kc();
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

	public bool isInitializing;
}
