using System;
using System.Drawing;

sealed partial class PointEnumerators
{
    private readonly int rowCount;
    private readonly int columnCount;
    private readonly Point[] neighbourOffsets;
    private readonly Func<int, int, bool, bool> isWalkable;

    /// <summary>
    /// A grid of rows by columns, the neighbour offsets to try, and the test that says whether a
    /// cell may be entered.
    /// </summary>
    public PointEnumerators(int rows, int columns, Point[] offsets, Func<int, int, bool, bool> walkable)
    {
        rowCount = rows;
        columnCount = columns;
        neighbourOffsets = offsets;
        isWalkable = walkable;
    }

    private bool IsInGrid(int x, int y)
    {
        return x >= 0 && x < rowCount && y >= 0 && y < columnCount;
    }
}
