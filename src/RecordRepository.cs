/*
 * Loads names, category entries and records from the database into memory and builds the outgoing
 * packets that list them, alongside packets filled by fresh queries and the entity cache. Load
 * must run before CountRecords, FindEntry, BuildEntryPacket or BuildRecordsPacket, since those
 * read collections that only Load creates. Most list packets use opcode 451 with two header
 * integers naming the list, a separated string, a count and then one entity per item written by
 * EntityRecord.WriteTo. The records, entries, a character's zone ids and report accounts are
 * walked while holding a Monitor lock on that same collection object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;

internal sealed class RecordRepository
{
	private Dictionary<int, string> names;

	private List<CategoryEntry> entries;

	private Dictionary<int, RecordEntry> records;

	/// <summary>
	/// Cached delegate for CompareByValue, created on first use by BuildTagPacket and reused
	/// afterwards.
	/// </summary>
	private static Comparison<KeyValuePair<string, int>> valueComparison;

	public RecordRepository()
	{
	}

	public void Load()
	{
		// Each call builds new collections and swaps them in, so entries from an earlier load
		// never mix with the new ones.
		this.names = new Dictionary<int, string>();
		this.entries = new List<CategoryEntry>();
		this.records = new Dictionary<int, RecordEntry>();
		DataTable nameTable = null;
		DataTable entryTable = null;
		DataTable recordTable = null;
		using (DbSession dbSession = App.GetDbPoolService().Acquire())
		{
			nameTable = dbSession.ReadTable(StringTable.Resolve(-1508959062));
			entryTable = dbSession.ReadTable(StringTable.Resolve(-1508959001));
			recordTable = dbSession.ReadTable(StringTable.Resolve(-1508959206));
		}
		if (nameTable != null)
		{
			foreach (DataRow nameRow in nameTable.Rows)
			{
				// Names and records reject a repeated id with an exception at Add; entries, being
				// a list, keep duplicates, and FindEntry returns the first.
				this.names.Add((int)nameRow[StringTable.Resolve(-1508946189)], (string)nameRow[StringTable.Resolve(-1508944994)]);
			}
		}
		if (entryTable != null)
		{
			foreach (DataRow entryRow in entryTable.Rows)
			{
				this.entries.Add(new CategoryEntry((int)entryRow[StringTable.Resolve(-1508946189)], (string)entryRow[StringTable.Resolve(-1508944994)], (int)entryRow[StringTable.Resolve(-1508939321)]));
			}
		}
		if (recordTable != null)
		{
			foreach (DataRow recordRow in recordTable.Rows)
			{
				// Rows whose kind text, lowercased, differs from the string-table value become
				// First, and the rest Second.
				this.records.Add((int)recordRow[StringTable.Resolve(-1508946189)], new RecordEntry((int)recordRow[StringTable.Resolve(-1508946189)], int.Parse(recordRow[StringTable.Resolve(-1508958830)].ToString()), (string)recordRow[StringTable.Resolve(-1508944994)], (string)recordRow[StringTable.Resolve(-1508958723)], (recordRow[StringTable.Resolve(-1508958735)].ToString().ToLower() != StringTable.Resolve(-1508958752)) ? TextSlot.First : TextSlot.Second, (uint)recordRow[StringTable.Resolve(-1508947389)], (int)recordRow[StringTable.Resolve(-1508958767)], (int)recordRow[StringTable.Resolve(-1508958781)]));
			}
		}
	}

	/// <summary>
	/// A group id of -1 counts every record; any other value counts only records in that group, so
	/// a group with no records gives 0.
	/// </summary>
	public int CountRecords(int groupId)
	{
		int count = 0;
		bool lockTaken = false;
		try
		{
            Monitor.Enter(this.records, ref lockTaken);
			foreach (RecordEntry record in this.records.Values)
			{
				if (record.GroupId == groupId || groupId == -1)
				{
					count++;
				}
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(this.records);
			}
		}
		return count;
	}

	/// <summary>
	/// Linear search returning the first entry with the id, or null when none matches; the finally
	/// block releases the lock even on the early return.
	/// </summary>
	public CategoryEntry FindEntry(int id)
	{
		bool lockTaken = false;
		try
		{
            Monitor.Enter(this.entries, ref lockTaken);
			foreach (CategoryEntry entry in this.entries)
			{
				if (entry.Id == id)
				{
					return entry;
				}
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(this.entries);
			}
		}
		return null;
	}

	/// <summary>
	/// The count is the total number of entries, but the true flag is written only before entries
	/// with a positive id; the list ends with an empty separated string, which is just the byte 2.
	/// </summary>
	public PacketWriter BuildEntryPacket()
	{
		PacketWriter packet = new PacketWriter(221u);
		packet.WriteInt(this.entries.Count);
		foreach (CategoryEntry entry in this.entries)
		{
			if (entry.Id > 0)
			{
				packet.WriteBool(true);
			}
			packet.WriteInt(entry.Id);
			packet.WriteSeparatedString(entry.Name);
		}
		packet.WriteSeparatedString(string.Empty);
		return packet;
	}

	public PacketWriter BuildRecordsPacket()
	{
		PacketWriter packet = new PacketWriter(450u);
		// CountRecords(-1) gives the number of records, each then written by RecordEntry.WriteTo
		// in dictionary enumeration order.
		packet.WriteInt(this.CountRecords(-1));
		bool lockTaken = false;
		try
		{
            Monitor.Enter(this.records, ref lockTaken);
			foreach (RecordEntry record in this.records.Values)
			{
				record.WriteTo(packet);
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(this.records);
			}
		}
		return packet;
	}

	public PacketWriter BuildMembersPacket(Session session)
	{
		PacketWriter packet = new PacketWriter(451u);
		// List header 0 and 6, then the count of the character's zone ids and one entity per id,
		// written with false.
		packet.WriteInt(0);
		packet.WriteInt(6);
        packet.WriteSeparatedString(String.Empty);
		packet.WriteInt(session.GetCharacter().ZoneIds.Count);
		bool lockTaken = false;
		try
		{
            Monitor.Enter(session.GetCharacter().ZoneIds, ref lockTaken);
			foreach (uint zoneId in session.GetCharacter().ZoneIds)
			{
				// LoadEntity's result is used without a null check, so every zone id must resolve.
				App.GetHost().GetEntityCache().LoadEntity(zoneId).WriteTo(packet, false);
			}
		}
		finally
		{
			if (lockTaken)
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
		List<EntityRecord> entities = new List<EntityRecord>();
		List<uint> list2 = new List<uint>();
		if (dataTable != null)
		{
			foreach (DataRow dataRow in dataTable.Rows)
			{
				EntityRecord entity = App.GetHost().GetEntityCache().LoadEntity((uint)dataRow[StringTable.Resolve(-1508947389)]);
				// Skips missing entities, those where IsFull() is true, and repeats of the same Id,
				// so each Id is sent once.
				if (entity != null && !entity.IsFull() && !list2.Contains(entity.Id))
				{
					entities.Add(entity);
					list2.Add(entity.Id);
				}
			}
		}
		// The count written after header 0 and 7 is the number of entities kept, not the number of
		// rows read.
		PacketWriter packet = new PacketWriter(451u);
		packet.WriteInt(0);
		packet.WriteInt(7);
		packet.WriteSeparatedString(string.Empty);
		packet.WriteInt(entities.Count);
		foreach (EntityRecord entity2 in entities)
		{
			entity2.WriteTo(packet, false);
		}
		return packet;
	}

	public PacketWriter BuildNodePacket(Session session, int zoneType)
	{
		PacketWriter packet = new PacketWriter(451u);
		packet.WriteInt(zoneType);
		// Header is the zone type and 12, and each zone is wrapped in a fresh EntityRecord written
		// with true.
		packet.WriteInt(12);
		packet.WriteSeparatedString(string.Empty);
		List<Zone> zones = App.GetHost().GetEntityCache().FindByType(zoneType);
		packet.WriteInt(zones.Count);
		foreach (Zone zone in zones)
		{
			EntityRecord entity = new EntityRecord();
			entity.CopyFromZone(zone);
			entity.WriteTo(packet, true);
		}
		return packet;
	}

	public PacketWriter BuildTagPacket()
	{
		// Sums a per-row amount for every comma-separated tag across all rows of a fixed query,
		// then sends the tags sorted by total, smallest first; rows "a,b" with 2 and "b" with 3
		// give a=2, b=5.
		Dictionary<string, int> totals = new Dictionary<string, int>();
		DataTable dataTable = null;
		using (DbSession dbSession = App.GetDbPoolService().Acquire())
		{
			dataTable = dbSession.ReadTable(StringTable.Resolve(-1508958881));
		}
		if (dataTable != null)
		{
			foreach (DataRow dataRow in dataTable.Rows)
			{
				List<string> rowTags = new List<string>();
				// Split keeps empty pieces, so empty tag text or a trailing comma adds the amount
				// under the empty string, and a tag repeated in one row counts twice, so "a,a"
				// with 2 gives a=4.
				string tags = dataRow[StringTable.Resolve(-1508944898)].ToString();
				char[] separators = new char[1];
				separators[0] = ',';
				foreach (string piece in tags.Split(separators))
				{
					rowTags.Add(piece);
				}
				foreach (string tag in rowTags)
				{
					if (totals.ContainsKey(tag))
					{
						totals[tag] += (int)dataRow[StringTable.Resolve(-1508958486)];
					}
					else
					{
						totals.Add(tag, (int)dataRow[StringTable.Resolve(-1508958486)]);
					}
				}
			}
		}
		List<KeyValuePair<string, int>> sortedTotals = new List<KeyValuePair<string, int>>(totals);
		if (RecordRepository.valueComparison == null)
		{
			RecordRepository.valueComparison = new Comparison<KeyValuePair<string, int>>(RecordRepository.CompareByValue);
		}
		// List.Sort is unstable, so tags with equal totals may come out in any order.
		sortedTotals.Sort(RecordRepository.valueComparison);
		PacketWriter packet = new PacketWriter(452u);
		packet.WriteInt(sortedTotals.Count);
		foreach (KeyValuePair<string, int> keyValuePair in sortedTotals)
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
			// The query is lowercased, passed through RemoveControlChars and trimmed; an empty
			// result skips the query and sends an empty list.
			query = App.RemoveControlChars(query.ToLower()).Trim();
			if (query.Length > 0)
			{
				// The cleaned query is bound as two parameters, one with the string-table text
				// after it and one with that text on both sides; the packet header 1 and 9 echoes
				// the cleaned query.
				dbSession.AddParameter(StringTable.Resolve(-1508958502), query + StringTable.Resolve(-1508949581));
				dbSession.AddParameter(StringTable.Resolve(-1508958514), StringTable.Resolve(-1508949581) + query + StringTable.Resolve(-1508949581));
				dataTable = dbSession.ReadTable(StringTable.Resolve(-1508958663));
			}
		}
		List<EntityRecord> entities = new List<EntityRecord>();
		if (dataTable != null)
		{
			foreach (DataRow dataRow in dataTable.Rows)
			{
				// Search results are built straight from the result rows with LoadFromRow, not
				// through the entity cache.
				EntityRecord entity = new EntityRecord();
				entity.LoadFromRow(dataRow);
				entities.Add(entity);
			}
		}
		PacketWriter packet = new PacketWriter(451u);
		packet.WriteInt(1);
		packet.WriteInt(9);
		packet.WriteSeparatedString(query);
		packet.WriteInt(entities.Count);
		foreach (EntityRecord entity2 in entities)
		{
			entity2.WriteTo(packet, false);
		}
		return packet;
	}

	public PacketWriter BuildListPacket(Session session, int groupId)
	{
		PacketWriter packet = new PacketWriter(451u);
		// Group ids of -1 and above write the id with kind 1, and -2, -3, -4 and -5 write 0 with
		// kinds 2, 5, 3 and 4; an id below -5 writes no header integers and reaches the default
		// query.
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
			// Each case sets dataTable; -5 and -4 leave it null when their lists are empty, which
			// sends a count of 0 instead of running a query with no terms.
			switch (groupId)
			{
			case -5:
			{
				// Collects the active zone of each report account that has a live session whose
				// character has an ActiveZoneId above 0; accounts without a session or zone are
				// skipped.
				List<uint> zoneIds = new List<uint>();
				bool lockTaken = false;
				List<AccountHandle> accounts = session.GetCharacter().GetReport().GetAccounts();
				try
				{
                    Monitor.Enter(accounts, ref lockTaken);
					foreach (AccountHandle account in session.GetCharacter().GetReport().GetAccounts())
					{
						Session other = App.GetHost().GetSessionRegistry().FindSessionByCharacterId(account.GetAccountId());
						if (other != null && other.GetCharacter() != null && other.GetCharacter().ActiveZoneId > 0u)
						{
							zoneIds.Add(other.GetCharacter().ActiveZoneId);
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
                        Monitor.Exit(accounts);
					}
				}
				// The query is the string-table prefix, one term per zone joined by the separator
				// text, then the suffix; two zones give prefix, term, separator, term, suffix.
				StringBuilder zoneQuery = new StringBuilder(StringTable.Resolve(-1508958225));
				int zoneCount = 0;
				foreach (uint zoneId in zoneIds)
				{
					if (zoneCount > 0)
					{
						zoneQuery.Append(StringTable.Resolve(-1508958257));
					}
					zoneQuery.Append(StringTable.Resolve(-1508958271) + zoneId + StringTable.Resolve(-1508942356));
					zoneCount++;
				}
				zoneQuery.Append(StringTable.Resolve(-1508958409));
				if (zoneCount > 0)
				{
					dataTable = dbSession.ReadTable(zoneQuery.ToString());
				}
				else
				{
					dataTable = null;
				}
				break;
			}
			case -4:
			{
				// Same shape as the -5 case, but with one term per account login, each passed
				// through EscapeSql before concatenation.
				List<string> logins = new List<string>();
				bool lockTaken2 = false;
				List<AccountHandle> accounts2 = session.GetCharacter().GetReport().GetAccounts();
				try
				{
                    Monitor.Enter(accounts2, ref lockTaken2);
					foreach (AccountHandle account2 in session.GetCharacter().GetReport().GetAccounts())
					{
						logins.Add(account2.GetLogin());
					}
				}
				finally
				{
					if (lockTaken2)
					{
                        Monitor.Exit(accounts2);
					}
				}
				StringBuilder loginQuery = new StringBuilder(StringTable.Resolve(-1508958225));
				int loginCount = 0;
				foreach (string login in logins)
				{
					if (loginCount > 0)
					{
						loginQuery.Append(StringTable.Resolve(-1508958257));
					}
					loginQuery.Append(StringTable.Resolve(-1508958449) + RecordRepository.EscapeSql(login) + StringTable.Resolve(-1508942356));
					loginCount++;
				}
				loginQuery.Append(StringTable.Resolve(-1508958409));
				if (loginCount > 0)
				{
					dataTable = dbSession.ReadTable(loginQuery.ToString());
				}
				else
				{
					dataTable = null;
				}
				break;
			}
			case -3:
				// Builds the query around the character's ItemName after EscapeSql.
				dataTable = dbSession.ReadTable(StringTable.Resolve(-1508958338) + RecordRepository.EscapeSql(session.GetCharacter().ItemName) + StringTable.Resolve(-1508958384));
				break;
			case -2:
				dataTable = dbSession.ReadTable(StringTable.Resolve(-1508960072));
				break;
			case -1:
				dataTable = dbSession.ReadTable(StringTable.Resolve(-1508960040));
				break;
			default:
				// Group ids of 0 and above, and ids below -5, concatenate the integer into the
				// query text.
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
				// Every returned id must resolve through LoadEntity, since the result is used
				// without a null check.
				App.GetHost().GetEntityCache().LoadEntity((uint)dataRow[StringTable.Resolve(-1508946189)]).WriteTo(packet, false);
			}
		}
		return packet;
	}

	/// <summary>
	/// Null passes through unchanged; any other text goes through MySqlHelper.EscapeString for use
	/// inside a quoted literal.
	/// </summary>
	private static string EscapeSql(string value)
	{
		if (value == null)
		{
			return value;
		}
		return MySqlHelper.EscapeString(value);
	}

	/// <summary>
	/// Orders by value ascending, so the smallest total is sent first; keys are not compared.
	/// </summary>
	private static int CompareByValue(KeyValuePair<string, int> left, KeyValuePair<string, int> right)
	{
		return left.Value.CompareTo(right.Value);
	}
}
