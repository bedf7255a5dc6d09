using System.Collections.Generic;
using System.Data;

/// <summary>
/// The item templates by id, loaded once at start-up.
/// </summary>
internal sealed class ServerDirectory
{
    private Dictionary<uint, ItemTemplate> templates;

    public ServerDirectory()
    {
        this.templates = new Dictionary<uint, ItemTemplate>();
    }

    public void Load()
    {
        this.templates.Clear();
        DataTable dataTable = null;
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dataTable = dbSession.ReadTable("SELECT * FROM item_templates");
        }
        if (dataTable == null)
        {
            return;
        }
        foreach (DataRow row in dataTable.Rows)
        {
            // Columns follow the ItemTemplate constructor; a duplicate id throws from Add.
            this.templates.Add((uint)row[0], new ItemTemplate((uint)row[0], (int)row[1], (string)row[2], (string)row[3], (string)row[4],
                (int)row[5], (int)row[6], (double)row[7], App.ParseBool(row[8].ToString()), App.ParseBool(row[9].ToString()),
                App.ParseBool(row[10].ToString()), App.ParseBool(row[11].ToString()), App.ParseBool(row[12].ToString()),
                App.ParseBool(row[13].ToString()), App.ParseBool(row[14].ToString()), App.ParseBool(row[15].ToString()),
                (string)row[16], (int)row[17], (string)row[18]));
        }
    }

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public ItemTemplate Find(uint id)
    {
        ItemTemplate template;
        this.templates.TryGetValue(id, out template);
        return template;
    }
}
