using System;
using System.Data;

/// <summary>
/// Loads the character that a login ticket belongs to from the users table. Columns that the
/// code names elsewhere are read by name (id, username, tickets as Level, rank_id as Rank, and
/// email, phone and display_name for AccountHandle); the rest are read by position in the order of
/// the ItemRecord constructor.
/// </summary>
internal static class CharacterLoader
{
    public static ItemRecord LoadByTicket(string ticket)
    {
        DataRow row;
        using (DbSession db = App.GetDbPoolService().Acquire())
        {
            db.AddParameter("@ticket", ticket);
            row = db.ReadDataRow("SELECT * FROM users WHERE auth_ticket = @ticket LIMIT 1");
        }
        if (row == null)
        {
            throw new ClientException("invalid ticket");
        }
        ItemRecord character = new ItemRecord(Convert.ToUInt32(row["id"]), (string)row["username"], Convert.ToString(row[2]), Convert.ToString(row[3]), Convert.ToUInt32(row[4]), Convert.ToString(row[5]), Convert.ToString(row[6]), Convert.ToString(row[7]), Convert.ToInt32(row["tickets"]), Convert.ToInt32(row["rank_id"]), Convert.ToDouble(row[10]), App.ParseBool(row[11].ToString()), Convert.ToUInt32(row[12]), Convert.ToInt32(row[13]), Convert.ToInt32(row[14]), Convert.ToInt32(row[15]), Convert.ToInt32(row[16]), App.ParseBool(row[17].ToString()), App.ParseBool(row[18].ToString()));
        character.Email = Convert.ToString(row["email"]);
        character.Phone = Convert.ToString(row["phone"]);
        character.DisplayName = Convert.ToString(row["display_name"]);
        return character;
    }
}
