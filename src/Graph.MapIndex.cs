/// <summary>
/// Plain integer x, y grid coordinate pair, set together by the constructor.
/// </summary>
public struct MapIndex
{
    public int x;
    public int y;

    public MapIndex(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
