using System;
using System.Drawing;

sealed partial class PointEnumerators
{
    private readonly int agu;
    private readonly int agv;
    private readonly Point[] agp;
    private readonly Func<int, int, bool, bool> agw;

    /// <summary>
    /// A grid of rows by columns, the neighbour offsets to try, and the test that says whether a
    /// cell may be entered.
    /// </summary>
    public PointEnumerators(int rows, int columns, Point[] offsets, Func<int, int, bool, bool> walkable)
    {
        agu = rows;
        agv = columns;
        agp = offsets;
        agw = walkable;
    }

    private bool avd(int x, int y)
    {
        return x >= 0 && x < agu && y >= 0 && y < agv;
    }
}
