/// <summary>
/// Constants of the motion grid.
/// </summary>
public static class GveMotion
{
    /// <summary>
    /// Half a grid cell: a cell's corner plus HalfCell is the cell's centre, where a unit stands.
    /// </summary>
    public const float HalfCell = 0.5f;
}
