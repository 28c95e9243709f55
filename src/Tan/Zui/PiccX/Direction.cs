namespace Tan.Zui.PiccX
{
    /// <summary>
    /// The eight sides of a node's bounds that a PBoundsLocator can point at.
    /// </summary>
    internal enum Direction
    {
        North, NorthEast, East, SouthEast, South, SouthWest, West, NorthWest
    }
}
