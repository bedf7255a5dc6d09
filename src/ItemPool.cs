/*
 * Holds QuotaCounter entries loaded from the database and hands out a random one that is not at
 * its limit. Reload clears the list and refills it from a query. PickRandom first checks that some
 * eligible entry exists, then keeps drawing random indexes until it lands on one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

internal sealed class ItemPool
{
    public List<QuotaCounter> Items;

    public ItemPool()
    {
        Items = new List<QuotaCounter>();
    }

    public void Reload() // rafraichir
    {
        // The list is cleared before the query, so a null table leaves the pool empty.
        Items.Clear();
        DataTable fTable = null;
        using (DbSession fDb = App.GetDbPoolService().Acquire())
        {
            fTable = fDb.ReadTable(StringTable.Resolve(-1508947892));
        }
        if (fTable == null)
            return;

        foreach (DataRow fRow in fTable.Rows)
        {
            Items.Add(new QuotaCounter((uint)fRow[StringTable.Resolve(-1508946189)], (string)fRow[StringTable.Resolve(-1508947553)], (string)fRow[StringTable.Resolve(-1508947572)],
                (int)fRow[StringTable.Resolve(-1508947582)], (int)fRow[StringTable.Resolve(-1508947466)]));
        }
    }

    /// <summary>
    /// Returns null when the pool is empty or every entry is null or at its limit.
    /// </summary>
    public QuotaCounter PickRandom() // recherche aléatoire d'une room
    {
        // The loop below stops only on an eligible entry, so without this check a pool where every
        // entry is full or null would never exit.
        if (!Items.Exists(fItem => fItem != null && !fItem.IsLimitReached()))
            return null;

        int fIndex;
        do
            fIndex = App.RandomInt(0, Items.Count - 1);
        while (Items[fIndex] == null || Items[fIndex].IsLimitReached());

        return Items[fIndex];
    }
}
