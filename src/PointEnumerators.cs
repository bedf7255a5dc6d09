using System.Collections.Generic;
using System.Drawing;

sealed partial class PointEnumerators
{
    private IEnumerable<Point> GetAllPoints()
    {
        // Walks rows up to agu and columns up to agv; Point.X carries the row and Point.Y the
        // column.
        for (int row = 0; row < this.agu; row++)
        {
            for (int column = 0; column < this.agv; column++)
            {
                yield return new Point(row, column);
            }
        }
    }

    /// <summary>
    /// Yields neighbours from the agp offsets in order, keeping only points that pass both avd and
    /// agw.
    /// </summary>
    private IEnumerable<Point> GetOffsetPoints(int x, int y)
    {
        foreach (Point offset in this.agp)
        {
            int pointX = x + offset.X;
            int pointY = y + offset.Y;
            if (this.avd(pointX, pointY) && this.agw(pointX, pointY, true))
            {
                yield return new Point(pointX, pointY);
            }
        }
    }
}
