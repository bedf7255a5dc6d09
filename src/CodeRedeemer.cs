using System.Data;

internal sealed class CodeRedeemer
{
	private static readonly object redeemLock = new object();

	public CodeRedeemer()
	{
	}

	public bool Exists(string text)
	{
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			db.AddParameter(StringTable.Resolve(-1508955011), text);
			if (db.ReadDataRow(StringTable.Resolve(-1508955018)) != null)
			{
				return true;
			}
		}
		return false;
	}

	public int GetCount(string text)
	{
		DataRow dataRow = null;
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			db.AddParameter(StringTable.Resolve(-1508955011), text);
			dataRow = db.ReadDataRow(StringTable.Resolve(-1508954704));
		}
		if (dataRow != null)
		{
			return (int)dataRow[0];
		}
		return 0;
	}

	public void Delete(string text)
	{
		using (DbSession db = App.GetDbPoolService().Acquire())
		{
			db.AddParameter(StringTable.Resolve(-1508955011), text);
			db.ExecuteQuery(StringTable.Resolve(-1508954643));
		}
	}

	public void Redeem(Session session, string text)
	{
		int num;
		lock (redeemLock)
		{
			if (!Exists(text))
			{
				PacketWriter packet = new PacketWriter(213u);
				packet.WriteAsciiInt(1);
				session.Send(packet);
				return;
			}
			num = GetCount(text);
			Delete(text);
		}
		if (num > 0)
		{
			session.GetCharacter().Level += num;
			session.GetCharacter().ApplyRank(true);
		}
		session.Send(new PacketWriter(212u));
	}
}
