using System.Collections.Generic;
using System.Data;

/// <summary>
/// Per-template data loaded at start-up: the value each spawned entity of a template carries in its
/// spawn data.
/// </summary>
internal sealed class TemplateStore
{
    private TemplateValues spawnValues;

    public TemplateStore()
    {
        this.spawnValues = new TemplateValues();
    }

    public void Load()
    {
        DataTable dataTable = null;
        using (DbSession dbSession = App.GetDbPoolService().Acquire())
        {
            dataTable = dbSession.ReadTable("SELECT * FROM template_values");
        }
        this.spawnValues.Load(dataTable);
    }

    public TemplateValues GetSpawnValues()
    {
        return this.spawnValues;
    }
}

/// <summary>
/// An int value per template id; a template without a row has the value 0.
/// </summary>
internal sealed class TemplateValues
{
    private Dictionary<uint, int> values;

    public TemplateValues()
    {
        this.values = new Dictionary<uint, int>();
    }

    public void Load(DataTable dataTable)
    {
        this.values.Clear();
        if (dataTable == null)
        {
            return;
        }
        foreach (DataRow row in dataTable.Rows)
        {
            this.values.Add((uint)row[0], (int)row[1]);
        }
    }

    public int GetValue(SpawnedEntity entity)
    {
        int value;
        this.values.TryGetValue(entity.TemplateId, out value);
        return value;
    }
}
