/// <summary>
/// A cell of a zone's grid. Two points are equal when both coordinates match.
/// </summary>
internal struct GridPoint
{
    public readonly int X;
    public readonly int Y;

    public GridPoint(int x, int y)
    {
        X = x;
        Y = y;
    }

    public static bool operator ==(GridPoint left, GridPoint right)
    {
        return left.X == right.X && left.Y == right.Y;
    }

    public static bool operator !=(GridPoint left, GridPoint right)
    {
        return !(left == right);
    }

    public override bool Equals(object obj)
    {
        return obj is GridPoint && this == (GridPoint)obj;
    }

    public override int GetHashCode()
    {
        return (X * 397) ^ Y;
    }
}
