/// <summary>
/// Maps where the right point lies relative to the left one to a direction code 0 to 7. Diagonals
/// give 7, 3, 5 or 1, a pure X difference gives 6 or 2, and a pure Y difference gives 4 or 0.
/// Example: left (5,5), right (2,2) gives 7. Equal points also give 0.
/// </summary>
internal sealed class DirectionHelper
{
    public DirectionHelper()
    {
    }

    public static int GetDirection(int pLeftX, int pLeftY, int pRightX, int pRightY)
    {
        int fDirection = 0;
        if (pLeftX > pRightX && pLeftY > pRightY)
        {
            fDirection = 7;
        }
        else if (pLeftX < pRightX && pLeftY < pRightY)
        {
            fDirection = 3;
        }
        else if (pLeftX > pRightX && pLeftY < pRightY)
        {
            fDirection = 5;
        }
        else if (pLeftX < pRightX && pLeftY > pRightY)
        {
            fDirection = 1;
        }
        else if (pLeftX > pRightX)
        {
            fDirection = 6;
        }
        else if (pLeftX < pRightX)
        {
            fDirection = 2;
        }
        else if (pLeftY < pRightY)
        {
            fDirection = 4;
        }
        else if (pLeftY > pRightY)
        {
            fDirection = 0;
        }
        return fDirection;
    }
}
