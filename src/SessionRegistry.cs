/*
 * Keeps every live Session in a dictionary keyed by session id, and that dictionary is also the
 * lock for all lookups and scans. AddSession creates and initializes a session, and
 * DisconnectSession closes its connection, releases it and removes it. Scans that disconnect
 * sessions first collect them under the lock and act afterwards, because disconnecting removes
 * entries, and a dictionary changed during its own foreach throws. A worker thread started by
 * StartWorker pings responsive sessions on an interval and disconnects the rest.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal sealed class SessionRegistry
{
	public SessionRegistry()
	{
		this.sessions = new Dictionary<uint, Session>();
	}

	public void DisconnectByName(string name)
	{
		List<uint> ids = new List<uint>();
		lock (this.sessions)
		{
			foreach (Session session in this.sessions.Values)
			{
				if (session.GetCharacter() != null && session.GetCharacter().ItemName.ToLower() == name.ToLower())
				{
					ids.Add(session.GetId());
				}
			}
		}
		for (int i = 0; i < ids.Count; i++)
		{
			// Each id is looked up again because the session may have gone between the scan and
			// this loop.
			Session session = this.FindSession(ids[i]);
			if (session != null)
			{
				session.Disconnect();
			}
		}
	}

	public string GetNameById(uint characterId)
	{
		Session session = this.FindSessionByCharacterId(characterId);
		string result;
		if (session != null)
		{
			result = session.GetCharacter().ItemName;
		}
		else
		{
			// An offline character's name comes from the users table, only where rank_id is above
			// 0. With no row, the literal "Player %ID%" is returned unchanged.
			System.Data.DataRow dataRow = null;
			using (DbSession db = App.GetDbPoolService().Acquire())
			{
				dataRow = db.ReadDataRow("SELECT username FROM users WHERE rank_id>0 AND id=" + characterId + " LIMIT 1");
			}
			if (dataRow == null)
			{
				result = "Player %ID%";
			}
			else
			{
				result = (string)dataRow[0];
			}
		}
		return result;
	}

	public void RefreshSessionStatuses()
	{
		lock (this.sessions)
		{
			foreach (Session session in this.sessions.Values)
			{
				if (session.GetCharacter() != null)
				{
					int tickets = 0;
					using (DbSession db = App.GetDbPoolService().Acquire())
					{
						// The tickets column is written into Level, but the branch below tests the
						// value Level held before that. For example, a previous Level of 4999
						// takes the first branch and 5000 takes the second.
						tickets = (int)db.ReadDataRow("SELECT tickets FROM users WHERE id=" + session.GetCharacter().ItemId + " LIMIT 1")[0];
					}
					int level = session.GetCharacter().Level;
					session.GetCharacter().Level = tickets;
					if (level < 5000)
					{
						// Only the lower branch calls ApplyLevel; each branch sends a different
						// alert text.
						session.GetCharacter().ApplyLevel(false);
						session.SendNotice(string.Concat(new object[]
						{
							"onAlert",
							Convert.ToChar(13),
							"titleCaptionMessage",
							Convert.ToChar(13),
							"{\"imageUrl\": \"http://cdn.example/site//promo/catalogue_studios/promotions_catfurniosity.png\",\"linkmsg\":\"Click here to load in a catalogue and claim furni!\",\"linkurl\":\"event:openCatalogue/was_credits\",\"text\": \"Psst! Sho'nuff this is your eighth year wearin' the robe, and we'd like to recognise your hard work.\n\nSo, what's your good deed for the Hotel?\n\nIn its honour, you get free stuff! Click any of the buttons below to claim the furni!"
						}));
					}
					else if (level >= 5000)
					{
						session.SendNotice(string.Concat(new object[]
						{
							"onAlert",
							Convert.ToChar(13),
							"titleCaptionMessage",
							Convert.ToChar(13),
							"{\"imageUrl\": \"http://cdn.example/site//promo/catalogue_studios/promotions_catfurniosity.png\",\"linkmsg\":\"Click here to load in a catalogue and claim furni!\",\"linkurl\":\"event:openCatalogue/was_heart\",\"text\": \"Psst! Considering you're one of the oldest members here, we just wanted to give you a little something. It's one of our new furni, and it's brand-new hot!\n\nClick any of the buttons below to claim the furni!"
						}));
					}
				}
			}
		}
	}

	public void DisconnectBlocked()
	{
		// Each blocked session is paired with its exception so that the client receives that
		// message before it is disconnected.
		Dictionary<Session, AppException> failures = new Dictionary<Session, AppException>();
		lock (this.sessions)
		{
			foreach (Session session in this.sessions.Values)
			{
				try
				{
					App.GetHost().GetBlockList().ThrowIfBlocked(session);
				}
				catch (AppException ex)
				{
					failures.Add(session, ex);
				}
			}
		}
		foreach (KeyValuePair<Session, AppException> failure in failures)
		{
			failure.Key.SendError(failure.Value.Message);
			failure.Key.Disconnect();
		}
	}

	public void GrantDueBonuses()
	{
		// The try surrounds the whole loop, so one exception ends this pass for all remaining
		// sessions and is only logged.
		try
		{
			lock (this.sessions)
			{
				foreach (Session session in this.sessions.Values)
				{
					if (session.GetCharacter() != null && App.GetHost().GetKeepAliveWorker().IsBonusDue(session))
					{
						App.GetHost().GetKeepAliveWorker().GrantBonus(session);
					}
				}
			}
		}
		catch (Exception ex)
		{
			App.GetLoggingService().LogEvent("PLAYER MANAGER ERROR: " + ex.Message);
		}
	}

	public int SessionCount()
	{
		return this.sessions.Count;
	}

	public void ClearSessions()
	{
		lock (this.sessions)
		{
			this.sessions.Clear();
		}
	}

	/// <summary>
	/// Returns null for an unknown id.
	/// </summary>
	public Session FindSession(uint id)
	{
		Session result;
		lock (this.sessions)
		{
			if (this.sessions.ContainsKey(id))
			{
				result = this.sessions[id];
			}
			else
			{
				result = null;
			}
		}
		return result;
	}

	public bool RemoveSession(uint id)
	{
		bool result;
		lock (this.sessions)
		{
			result = this.sessions.Remove(id);
		}
		return result;
	}

	public void AddSession(uint id)
	{
		lock (this.sessions)
		{
			// Dictionary.Add throws for an id that is already present, so an id can be registered
			// only once until it is removed.
			this.sessions.Add(id, new Session(id));
			this.sessions[id].Initialize();
		}
	}

	public void DisconnectSession(uint id)
	{
		// Unknown ids are ignored. For a known id, the connection is closed through the client
		// session manager before Release clears the session's references, and then the entry is
		// removed.
		Session session = this.FindSession(id);
		if (session != null)
		{
			App.GetClientSessionManager().Close(id);
			session.Release();
			this.RemoveSession(id);
		}
	}

	public void StartWorker()
	{
		// Only one worker runs; a second call while workerThread is set does nothing.
		if (this.workerThread == null)
		{
			this.workerThread = new Thread(new ThreadStart(this.CheckConnections));
			this.workerThread.Name = "Connection Handler";
			this.workerThread.Priority = ThreadPriority.Lowest;
			this.workerThread.Start();
		}
	}

	public void StopWorker()
	{
		if (this.workerThread != null)
		{
			try
			{
				this.workerThread.Abort();
			}
			catch (ThreadAbortException)
			{
			}
			this.workerThread = null;
		}
	}

	private void CheckConnections()
	{
		// The interval is in milliseconds and comes from the connection.check.interval setting. A
		// value of 100 or less throws on the worker thread and ends it.
		int interval = int.Parse(App.GetSettingsManager().Values["connection.check.interval"]);
		if (interval <= 100)
		{
			throw new ArgumentException("Connection check interval value is too fast!");
		}
		for (;;)
		{
			// One opcode 50 packet is built per pass and sent to every responsive session.
			PacketWriter packet = new PacketWriter(50u);
			try
			{
				List<uint> staleIds = new List<uint>();
				List<Session> liveSessions = new List<Session>();
				lock (this.sessions)
				{
					foreach (Session session in this.sessions.Values)
					{
						// A responsive session has its flag cleared and is pinged, and it must set
						// the flag again before the next pass. With an interval of 5000, a session
						// that stays silent after a ping is disconnected about 5000 ms later.
						if (session.IsResponding)
						{
							session.IsResponding = false;
							liveSessions.Add(session);
						}
						else
						{
							staleIds.Add(session.GetId());
						}
					}
				}
				foreach (uint id in staleIds)
				{
					App.GetHost().GetSessionRegistry().DisconnectSession(id);
				}
				foreach (Session liveSession in liveSessions)
				{
					try
					{
						// A failed send is ignored so that the remaining sessions still get the
						// ping.
						liveSession.GetConnection().SendPacket(packet);
					}
					catch (Exception)
					{
					}
				}
				Thread.Sleep(interval);
			}
			catch (ThreadAbortException)
			{
			}
		}
	}

	public Session FindSessionByCharacterId(uint characterId)
	{
		lock (this.sessions)
		{
			foreach (Session session in this.sessions.Values)
			{
				if (session.GetCharacter() != null && session.GetCharacter().ItemId == characterId)
				{
					return session;
				}
			}
		}
		return null;
	}

	public Session FindSessionByName(string name)
	{
		lock (this.sessions)
		{
			foreach (Session session in this.sessions.Values)
			{
				if (session.GetCharacter() != null && session.GetCharacter().ItemName.ToLower() == name.ToLower())
				{
					return session;
				}
			}
		}
		return null;
	}

	public void BroadcastPacket(PacketWriter packet)
	{
		this.BroadcastPacketFiltered(packet, string.Empty);
	}

	public void BroadcastPacketFiltered(PacketWriter packet, string tag)
	{
		lock (this.sessions)
		{
			foreach (Session session in this.sessions.Values)
			{
				try
				{
					// An empty tag sends to all sessions, including those without a character.
					// Otherwise only characters holding that right receive the packet, and a
					// failure for one session is swallowed so that the rest still get it.
					if (tag.Length <= 0 || (session.GetCharacter() != null && session.GetCharacter().HasRight(tag)))
					{
						session.Send(packet);
					}
				}
				catch (Exception)
				{
				}
			}
		}
	}

	public void ExpireRosterEntries()
	{
		lock (this.sessions)
		{
			foreach (Session session in this.sessions.Values)
			{
				if (session.GetCharacter() != null && session.GetCharacter().GetRoster() != null)
				{
					session.GetCharacter().GetRoster().RemoveExpiredEntries();
				}
			}
		}
	}

	/// <summary>
	/// This is null while no worker is running; StopWorker aborts the thread and resets the field.
	/// </summary>
	private Thread workerThread;

	private Dictionary<uint, Session> sessions;
}
