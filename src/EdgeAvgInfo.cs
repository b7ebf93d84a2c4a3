/// <summary>
/// Integer RGBA values; EdgeAvgInfo holds one such set for each of the four edges: top, left,
/// bottom and right.
/// </summary>
public struct AvgColor
{
    public int r;
    public int g;
    public int b;
    public int a;
}

public struct EdgeAvgInfo
{
    public AvgColor Top;
    public AvgColor Left;
    public AvgColor Bottom;
    public AvgColor Right;
}
