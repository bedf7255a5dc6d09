/// <summary>
/// An integer 3D point whose coordinates are set once in the constructor and read through getters.
/// </summary>
public sealed class Point3
{
    private int x;
    private int y;
    private int z;

    public Point3(int pX, int pY, int pZ)
    {
        x = pX;
        y = pY;
        z = pZ;
    }

    public int GetX()
    {
        return x;
    }

    public int GetY()
    {
        return y;
    }

    public int GetZ()
    {
        return z;
    }
}
