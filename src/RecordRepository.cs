using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;

/// <summary>
/// Loads catalog names, entries and records, and builds the catalog, search and tag packets.
/// </summary>
internal sealed class RecordRepository
{
	private Dictionary<int, string> names;

	private List<aq> entries;

	private Dictionary<int, RecordEntry> records;

	/// <summary>
	/// Created on the first BuildTagPacket and reused afterwards.
	/// </summary>
	private static Comparison<KeyValuePair<string, int>> valueComparison;

	public RecordRepository()
	{
	}

	public void Load()
	{
		// All three collections are replaced rather than cleared, so readers holding the old ones
		// keep their snapshot.
		this.names = new Dictionary<int, string>();
		this.entries = new List<aq>();
		this.records = new Dictionary<int, RecordEntry>();
		DataTable dataTable = null;
		DataTable dataTable2 = null;
		DataTable dataTable3 = null;
		using (DbSession dbSession = App.GetDbPoolService().Acquire())
		{
			dataTable = dbSession.ReadTable(StringTable.Resolve(-1508959062));
			dataTable2 = dbSession.ReadTable(StringTable.Resolve(-1508959001));
			dataTable3 = dbSession.ReadTable(StringTable.Resolve(-1508959206));
		}
		if (dataTable != null)
		{
			foreach (DataRow dataRow in dataTable.Rows)
			{
				this.names.Add((int)dataRow[StringTable.Resolve(-1508946189)], (string)dataRow[StringTable.Resolve(-1508944994)]);
			}
		}
		if (dataTable2 != null)
		{
			foreach (DataRow dataRow2 in dataTable2.Rows)
			{
				this.entries.Add(new aq((int)dataRow2[StringTable.Resolve(-1508946189)], (string)dataRow2[StringTable.Resolve(-1508944994)], (int)dataRow2[StringTable.Resolve(-1508939321)]));
			}
		}
		if (dataTable3 != null)
		{
			foreach (DataRow dataRow3 in dataTable3.Rows)
			{
				// Rows whose kind text, lowercased, differs from the string-table value become
				// auw, and the rest auv.
				this.records.Add((int)dataRow3[StringTable.Resolve(-1508946189)], new RecordEntry((int)dataRow3[StringTable.Resolve(-1508946189)], int.Parse(dataRow3[StringTable.Resolve(-1508958830)].ToString()), (string)dataRow3[StringTable.Resolve(-1508944994)], (string)dataRow3[StringTable.Resolve(-1508958723)], (dataRow3[StringTable.Resolve(-1508958735)].ToString().ToLower() != StringTable.Resolve(-1508958752)) ? dh.auw : dh.auv, (uint)dataRow3[StringTable.Resolve(-1508947389)], (int)dataRow3[StringTable.Resolve(-1508958767)], (int)dataRow3[StringTable.Resolve(-1508958781)]));
			}
		}
	}

	public int CountRecords(int groupId)
	{
		int count = 0;
		bool flag = false;
		try
		{
            Monitor.Enter(this.records, ref flag);
			foreach (RecordEntry record in this.records.Values)
			{
				// -1 counts every record regardless of group.
				if (record.GroupId == groupId || groupId == -1)
				{
					count++;
				}
			}
		}
		finally
		{
			if (flag)
			{
				Monitor.Exit(this.records);
			}
		}
		return count;
	}

	public aq FindEntry(int id)
	{
		bool flag = false;
		try
		{
            Monitor.Enter(this.entries, ref flag);
			foreach (aq entry in this.entries)
			{
				if (entry.ug == id)
				{
					return entry;
				}
			}
		}
		finally
		{
			if (flag)
			{
				Monitor.Exit(this.entries);
			}
		}
		return null;
	}

	public PacketWriter BuildEntryPacket()
	{
		PacketWriter packet = new PacketWriter(221u);
		// The count includes every entry, but only entries with a positive id get the leading true
		// byte, so readers must expect that byte only then.
		packet.WriteInt(this.entries.Count);
		foreach (aq entry in this.entries)
		{
			if (entry.ug > 0)
			{
				packet.WriteBool(true);
			}
			packet.WriteInt(entry.ug);
			packet.WriteSeparatedString(entry.uh);
		}
		// An empty separated string, a lone byte 2, closes the list.
		packet.WriteSeparatedString(string.Empty);
		return packet;
	}

	public PacketWriter BuildRecordsPacket()
	{
		PacketWriter packet = new PacketWriter(450u);
		// The count is taken under its own lock before the writing loop locks again, so count and
		// rows can disagree if records change in between.
		packet.WriteInt(this.CountRecords(-1));
		bool flag = false;
		try
		{
            Monitor.Enter(this.records, ref flag);
			foreach (RecordEntry record in this.records.Values)
			{
				record.WriteTo(packet);
			}
		}
		finally
		{
			if (flag)
			{
				Monitor.Exit(this.records);
			}
		}
		return packet;
	}

	public PacketWriter BuildMembersPacket(Session session)
	{
		PacketWriter packet = new PacketWriter(451u);
		// Header for this listing is 0 and 6, followed by an empty caption.
		packet.WriteInt(0);
		packet.WriteInt(6);
        packet.WriteSeparatedString(String.Empty);
		// Count is read outside the lock that guards the loop, so it can differ from the number of
		// rows written.
		packet.WriteInt(session.GetCharacter().ZoneIds.Count);
		bool flag = false;
		try
		{
            Monitor.Enter(session.GetCharacter().ZoneIds, ref flag);
			foreach (uint zoneId in session.GetCharacter().ZoneIds)
			{
				// LoadEntity's result is used without a null check, so every zone id must resolve.
				App.GetHost().GetNotifications().LoadEntity(zoneId).aar(packet, false);
			}
		}
		finally
		{
			if (flag)
			{
				Monitor.Exit(session.GetCharacter().ZoneIds);
			}
		}
		return packet;
	}

	public PacketWriter BuildMatchingPacket(Session session)
	{
		DataTable dataTable = null;
		using (DbSession dbSession = App.GetDbPoolService().Acquire())
		{
			dataTable = dbSession.ReadTable(StringTable.Resolve(-1508958934));
		}
		List<EntityRecord> list = new List<EntityRecord>();
		List<uint> list2 = new List<uint>();
		if (dataTable != null)
		{
			foreach (DataRow dataRow in dataTable.Rows)
			{
				EntityRecord entity = App.GetHost().GetNotifications().LoadEntity((uint)dataRow[StringTable.Resolve(-1508947389)]);
				// Skips missing entities, those where aar() is true, and repeats of the same zv,
				// so each zv is sent once.
				if (entity != null && !entity.aar() && !list2.Contains(entity.zv))
				{
					list.Add(entity);
					list2.Add(entity.zv);
				}
			}
		}
		PacketWriter packet = new PacketWriter(451u);
		packet.WriteInt(0);
		packet.WriteInt(7);
		packet.WriteSeparatedString(string.Empty);
		packet.WriteInt(list.Count);
		foreach (EntityRecord entity2 in list)
		{
			entity2.aar(packet, false);
		}
		return packet;
	}

	public PacketWriter BuildNodePacket(Session session, int zoneId)
	{
		PacketWriter packet = new PacketWriter(451u);
		packet.WriteInt(zoneId);
		// Header is the zone id and 12, and each zone is wrapped in a fresh EntityRecord written
		// with true.
		packet.WriteInt(12);
		packet.WriteSeparatedString(string.Empty);
		List<Zone> list = App.GetHost().GetNotifications().FindByType(zoneId);
		packet.WriteInt(list.Count);
		foreach (Zone zone in list)
		{
			EntityRecord entity = new EntityRecord();
			entity.aar(zone);
			entity.aar(packet, true);
		}
		return packet;
	}

	public PacketWriter BuildTagPacket()
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		DataTable dataTable = null;
		using (DbSession dbSession = App.GetDbPoolService().Acquire())
		{
			dataTable = dbSession.ReadTable(StringTable.Resolve(-1508958881));
		}
		if (dataTable != null)
		{
			foreach (DataRow dataRow in dataTable.Rows)
			{
				List<string> list = new List<string>();
				string tags = dataRow[StringTable.Resolve(-1508944898)].ToString();
				char[] array = new char[1];
				array[0] = ',';
				// Splitting keeps empty pieces, so "a,,b" counts an empty tag as well.
				foreach (string text in tags.Split(array))
				{
					list.Add(text);
				}
				foreach (string key in list)
				{
					if (dictionary.ContainsKey(key))
					{
						// Each tag of a row gets that row's full count, so a row with "a,b" and 5
						// adds 5 to both a and b.
						dictionary[key] += (int)dataRow[StringTable.Resolve(-1508958486)];
					}
					else
					{
						dictionary.Add(key, (int)dataRow[StringTable.Resolve(-1508958486)]);
					}
				}
			}
		}
		List<KeyValuePair<string, int>> list2 = new List<KeyValuePair<string, int>>(dictionary);
		if (RecordRepository.valueComparison == null)
		{
			RecordRepository.valueComparison = new Comparison<KeyValuePair<string, int>>(RecordRepository.CompareByValue);
		}
		// Sorts ascending by total; ties keep no defined order, since List.Sort is not stable.
		list2.Sort(RecordRepository.valueComparison);
		PacketWriter packet = new PacketWriter(452u);
		packet.WriteInt(list2.Count);
		foreach (KeyValuePair<string, int> keyValuePair in list2)
		{
			packet.WriteSeparatedString(keyValuePair.Key);
			packet.WriteInt(keyValuePair.Value);
		}
		return packet;
	}

	public PacketWriter BuildSearchPacket(string query)
	{
		DataTable dataTable = null;
		using (DbSession dbSession = App.GetDbPoolService().Acquire())
		{
			// The query is lowercased, passed through arb and trimmed; an empty result skips the
			// query and sends an empty list.
			query = App.arb(query.ToLower()).Trim();
			if (query.Length > 0)
			{
				// The first parameter gets the suffix appended, and the second gets it on both
				// sides.
				dbSession.AddParameter(StringTable.Resolve(-1508958502), query + StringTable.Resolve(-1508949581));
				dbSession.AddParameter(StringTable.Resolve(-1508958514), StringTable.Resolve(-1508949581) + query + StringTable.Resolve(-1508949581));
				dataTable = dbSession.ReadTable(StringTable.Resolve(-1508958663));
			}
		}
		List<EntityRecord> list = new List<EntityRecord>();
		if (dataTable != null)
		{
			foreach (DataRow dataRow in dataTable.Rows)
			{
				EntityRecord entity = new EntityRecord();
				entity.aar(dataRow);
				list.Add(entity);
			}
		}
		PacketWriter packet = new PacketWriter(451u);
		packet.WriteInt(1);
		packet.WriteInt(9);
		packet.WriteSeparatedString(query);
		packet.WriteInt(list.Count);
		foreach (EntityRecord entity2 in list)
		{
			entity2.aar(packet, false);
		}
		return packet;
	}

	public PacketWriter BuildListPacket(Session session, int groupId)
	{
		PacketWriter packet = new PacketWriter(451u);
		// Any group of -1 or more is sent as itself with 1; -2 to -5 send 0 with codes 2, 5, 3 and
		// 4; lower values write no header ints.
		if (groupId >= -1)
		{
			packet.WriteInt(groupId);
			packet.WriteInt(1);
		}
		else if (groupId == -2)
		{
			packet.WriteInt(0);
			packet.WriteInt(2);
		}
		else if (groupId == -3)
		{
			packet.WriteInt(0);
			packet.WriteInt(5);
		}
		else if (groupId == -4)
		{
			packet.WriteInt(0);
			packet.WriteInt(3);
		}
		else if (groupId == -5)
		{
			packet.WriteInt(0);
			packet.WriteInt(4);
		}
		packet.WriteSeparatedString("");
		DataTable dataTable = null;
		using (DbSession dbSession = App.GetDbPoolService().Acquire())
		{
			switch (groupId)
			{
			case -5:
			{
				List<uint> list = new List<uint>();
				bool flag = false;
				List<AccountHandle> accounts = session.GetCharacter().GetReport().avk();
				try
				{
                    Monitor.Enter(accounts, ref flag);
					foreach (AccountHandle account in session.GetCharacter().GetReport().avk())
					{
						Session other = App.GetHost().GetAccounts().FindSessionByCharacterId(account.GetAccountId());
						// Only reported accounts that are online with a positive ActiveZoneId
						// contribute a zone.
						if (other != null && other.GetCharacter() != null && other.GetCharacter().ActiveZoneId > 0u)
						{
							list.Add(other.GetCharacter().ActiveZoneId);
						}
					}
				}
				finally
				{
					if (flag)
					{
                        Monitor.Exit(accounts);
					}
				}
				StringBuilder stringBuilder = new StringBuilder(StringTable.Resolve(-1508958225));
				int num = 0;
				foreach (uint zoneId in list)
				{
					// A separator goes before every item but the first.
					if (num > 0)
					{
						stringBuilder.Append(StringTable.Resolve(-1508958257));
					}
					stringBuilder.Append(StringTable.Resolve(-1508958271) + zoneId + StringTable.Resolve(-1508942356));
					num++;
				}
				stringBuilder.Append(StringTable.Resolve(-1508958409));
				// With no zones the query is skipped and the packet gets a count of 0.
				if (num > 0)
				{
					dataTable = dbSession.ReadTable(stringBuilder.ToString());
				}
				else
				{
					dataTable = null;
				}
				break;
			}
			case -4:
			{
				List<string> list2 = new List<string>();
				bool flag2 = false;
				List<AccountHandle> accounts2 = session.GetCharacter().GetReport().avk();
				try
				{
                    Monitor.Enter(accounts2, ref flag2);
					foreach (AccountHandle account2 in session.GetCharacter().GetReport().avk())
					{
						list2.Add(account2.GetLogin());
					}
				}
				finally
				{
					if (flag2)
					{
                        Monitor.Exit(accounts2);
					}
				}
				StringBuilder stringBuilder2 = new StringBuilder(StringTable.Resolve(-1508958225));
				int num2 = 0;
				foreach (string text in list2)
				{
					if (num2 > 0)
					{
						stringBuilder2.Append(StringTable.Resolve(-1508958257));
					}
					// Logins are escaped before they are put into the query text.
					stringBuilder2.Append(StringTable.Resolve(-1508958449) + RecordRepository.EscapeSql(text) + StringTable.Resolve(-1508942356));
					num2++;
				}
				stringBuilder2.Append(StringTable.Resolve(-1508958409));
				if (num2 > 0)
				{
					dataTable = dbSession.ReadTable(stringBuilder2.ToString());
				}
				else
				{
					dataTable = null;
				}
				break;
			}
			case -3:
				dataTable = dbSession.ReadTable(StringTable.Resolve(-1508958338) + RecordRepository.EscapeSql(session.GetCharacter().ItemName) + StringTable.Resolve(-1508958384));
				break;
			case -2:
				dataTable = dbSession.ReadTable(StringTable.Resolve(-1508960072));
				break;
			case -1:
				dataTable = dbSession.ReadTable(StringTable.Resolve(-1508960040));
				break;
			default:
				// groupId is an int, so putting it into the text adds only digits and an optional
				// minus sign.
				dataTable = dbSession.ReadTable(StringTable.Resolve(-1508960144) + groupId + StringTable.Resolve(-1508960185));
				break;
			}
		}
		if (dataTable == null)
		{
			packet.WriteInt(0);
		}
		else
		{
			packet.WriteInt(dataTable.Rows.Count);
			foreach (DataRow dataRow in dataTable.Rows)
			{
				// Every returned id must resolve through LoadEntity, since the result is used without a
				// null check.
				App.GetHost().GetNotifications().LoadEntity((uint)dataRow[StringTable.Resolve(-1508946189)]).aar(packet, false);
			}
		}
		return packet;
	}

	private static string EscapeSql(string value)
	{
		// Null is passed through unchanged rather than escaped.
		if (value == null)
		{
			return value;
		}
		return MySqlHelper.EscapeString(value);
	}

	private static int CompareByValue(KeyValuePair<string, int> left, KeyValuePair<string, int> right)
	{
		return left.Value.CompareTo(right.Value);
	}
}
