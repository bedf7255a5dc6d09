using System.Collections.Generic;
using System.Drawing;

sealed partial class PointEnumerators
{
    private IEnumerable<Point> GetAllPoints()
    {
        // Walks rows up to rowCount and columns up to columnCount; Point.X carries the row and
        // Point.Y the column.
        for (int row = 0; row < this.rowCount; row++)
        {
            for (int column = 0; column < this.columnCount; column++)
            {
                yield return new Point(row, column);
            }
        }
    }

    /// <summary>
    /// Yields neighbours from the neighbourOffsets in order, keeping only points that pass both
    /// IsInGrid and isWalkable.
    /// </summary>
    private IEnumerable<Point> GetOffsetPoints(int x, int y)
    {
        foreach (Point offset in this.neighbourOffsets)
        {
            int pointX = x + offset.X;
            int pointY = y + offset.Y;
            if (this.IsInGrid(pointX, pointY) && this.isWalkable(pointX, pointY, true))
            {
                yield return new Point(pointX, pointY);
            }
        }
    }
}
