/*
 * Flag and plain enums for wall connections, directions, orientation, see-through level and
 * passability on map tiles.
 */
using System;

namespace PenalTycoon.Core.MapTile.Wall
{
    [Flags]
    public enum HorizontalWallJunction
    {
        None = 0,
        Up = 1 << 0,
        Down = 1 << 1,
        Left = 1 << 2,
        Right = 1 << 3,
    }

    /// <summary>
    /// Bits are laid out differently from HorizontalWallJunction, so a cast between them changes
    /// meaning: Up is 1 there but 4 here.
    /// </summary>
    [Flags]
    public enum VerticalWallJunction
    {
        None = 0,
        Left = 1 << 0,
        Right = 1 << 1,
        Up = 1 << 2,
        Down = 1 << 3,
    }

    [Flags]
    public enum WallsCrosspoint
    {
        None = 0,
        Top = 1,
        Right = 1 << 1,
        Bottom = 1 << 2,
        Left = 1 << 3,
        /// <summary>
        /// These composites equal Left|Right and Top|Bottom, so a crosspoint with exactly those
        /// bits prints as Horizontal or Vertical.
        /// </summary>
        Horizontal = Left | Right,
        Vertical = Top | Bottom,
    }

    public enum WallDirection
    {
        Top,
        Right,
        Bottom,
        Left,
    }

    public enum WallOrientation
    {
        Horizontal,
        Vertical,
    }

    public enum WallVisibilityThrough
    {
        None,
        OneWay,
        Full
    }

    public enum WallPassability
    {
        Solid,
        Barred,
        Free
    }
}
