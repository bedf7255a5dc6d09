/*
 * Redeems one-time codes stored in the database. Redeem holds a static lock while it checks that
 * the code exists, reads its count and deletes it, so concurrent Redeem calls in this process
 * treat that sequence as one step. It then raises the character's level by the count and sends a
 * confirmation packet. Each query helper acquires its own pooled DbSession and binds the code as a
 * parameter.
 */
using System.Data;

internal sealed class CodeRedeemer
{
	private static readonly object redeemLock = new object();

	public CodeRedeemer()
	{
	}

	public bool Exists(string code)
	{
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			db.AddParameter(StringTable.Resolve(-1508955011), code);
			if (db.ReadDataRow(StringTable.Resolve(-1508955018)) != null)
			{
				return true;
			}
		}
		return false;
	}

	public int GetCount(string code)
	{
		DataRow dataRow = null;
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			db.AddParameter(StringTable.Resolve(-1508955011), code);
			dataRow = db.ReadDataRow(StringTable.Resolve(-1508954704));
		}
		if (dataRow != null)
		{
			// Casts the first column of the returned row to int; a column of another type throws.
			return (int)dataRow[0];
		}
		return 0;
	}

	public void Delete(string code)
	{
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			db.AddParameter(StringTable.Resolve(-1508955011), code);
			db.ExecuteQuery(StringTable.Resolve(-1508954643));
		}
	}

	public void Redeem(Session session, string code)
	{
		int amount;
		lock (redeemLock)
		{
			if (!Exists(code))
			{
				PacketWriter packet = new PacketWriter(213u);
				packet.WriteAsciiInt(1);
				session.Send(packet);
				return;
			}
			amount = GetCount(code);
			Delete(code);
		}
		// A count of zero or less still uses up the code but changes no level. Packet 212 is sent
		// either way.
		if (amount > 0)
		{
			session.GetCharacter().Level += amount;
			session.GetCharacter().ApplyLevel(true);
		}
		session.Send(new PacketWriter(212u));
	}
}
