/// <summary>
/// Which side of its lanes an obstacle is placed against.
/// </summary>
public enum ObstacleAnchor
{
    Left,
    Middle,
    Right
}
