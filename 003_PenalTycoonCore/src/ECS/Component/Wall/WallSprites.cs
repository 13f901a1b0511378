/*
 * Component holding the whole sprite set for one wall style, tagged with a NamespacedId, and
 * picking the right piece for a wall cell. All sprites are fixed once the constructor runs. One
 * GetSprite overload returns a straight body sprite by orientation. The other takes the
 * WallsCrosspoint flags naming which arms a wall point connects to, and returns the cross, T, L,
 * straight-junction or end-cap sprite for that exact combination.
 */
using System;

namespace PenalTycoon.Core.ECS.Component.Wall
{
    public class WallSprites : IComponent
    {
        public readonly NamespacedId Id;

        public readonly Sprite HorizontalWallBodySprite;
        public readonly Sprite VerticalWallBodySprite;

        /// <summary>
        /// Caps are named by the end of the wall they finish: a point with only a Right arm is the
        /// left end of a horizontal wall, and one with only a Top arm is the bottom end of a
        /// vertical wall.
        /// </summary>
        public readonly Sprite HorizontalWallLeftCapSprite;
        public readonly Sprite HorizontalWallRightCapSprite;
        public readonly Sprite VerticalWallTopCapSprite;
        public readonly Sprite VerticalWallBottomCapSprite;

        /// <summary>
        /// Used where a point joins exactly two opposite arms, Left with Right or Top with Bottom.
        /// </summary>
        public readonly Sprite HorizontalJunctionSprite;
        public readonly Sprite VerticalJunctionSprite;

        /// <summary>
        /// Each L is named by the corner where its bend lies: arms going Top and Right meet at the
        /// bottom-left, so that pair maps to LSpriteBottomLeft.
        /// </summary>
        public readonly Sprite LSpriteTopLeft;
        public readonly Sprite LSpriteTopRight;
        public readonly Sprite LSpriteBottomRight;
        public readonly Sprite LSpriteBottomLeft;

        /// <summary>
        /// Each T is named after the side whose arm is missing, which is where its crossbar runs;
        /// Right, Bottom and Left with no Top gives TSpriteTopBar.
        /// </summary>
        public readonly Sprite TSpriteTopBar;
        public readonly Sprite TSpriteRightBar;
        public readonly Sprite TSpriteBottomBar;
        public readonly Sprite TSpriteLeftBar;

        public readonly Sprite CrossSprite;

        /// <summary>
        /// Arguments are bound by position in the same order as the fields, and all of them after
        /// the id share the Sprite type, so swapping two still compiles.
        /// </summary>
        public WallSprites(
            NamespacedId id,
            Sprite horizontalWallBodySprite, Sprite verticalWallBodySprite,
            Sprite horizontalWallLeftCapSprite, Sprite horizontalWallRightCapSprite,
            Sprite verticalWallTopCapSprite, Sprite verticalWallBottomCapSprite,
            Sprite horizontalJunctionSprite, Sprite verticalJunctionSprite,
            Sprite LSpriteTopLeft, Sprite LSpriteTopRight, Sprite LSpriteBottomRight, Sprite LSpriteBottomLeft,
            Sprite TSpriteTopBar, Sprite TSpriteRightBar, Sprite TSpriteBottomBar, Sprite TSpriteLeftBar,
            Sprite crossSprite
        )
        {
            Id = id;

            HorizontalWallBodySprite = horizontalWallBodySprite;
            VerticalWallBodySprite = verticalWallBodySprite;

            HorizontalWallLeftCapSprite = horizontalWallLeftCapSprite;
            HorizontalWallRightCapSprite = horizontalWallRightCapSprite;
            VerticalWallTopCapSprite = verticalWallTopCapSprite;
            VerticalWallBottomCapSprite = verticalWallBottomCapSprite;

            HorizontalJunctionSprite = horizontalJunctionSprite;
            VerticalJunctionSprite = verticalJunctionSprite;

            this.LSpriteTopLeft = LSpriteTopLeft;
            this.LSpriteTopRight = LSpriteTopRight;
            this.LSpriteBottomRight = LSpriteBottomRight;
            this.LSpriteBottomLeft = LSpriteBottomLeft;

            this.TSpriteTopBar = TSpriteTopBar;
            this.TSpriteRightBar = TSpriteRightBar;
            this.TSpriteBottomBar = TSpriteBottomBar;
            this.TSpriteLeftBar = TSpriteLeftBar;

            CrossSprite = crossSprite;
        }

        /// <summary>
        /// Any value outside the two named orientations, such as a cast integer, throws instead of
        /// returning a sprite.
        /// </summary>
        public Sprite GetSprite(MapTile.Wall.WallOrientation orientation) => orientation switch
        {
            MapTile.Wall.WallOrientation.Horizontal => HorizontalWallBodySprite,
            MapTile.Wall.WallOrientation.Vertical => VerticalWallBodySprite,
            _ => throw new ArgumentOutOfRangeException(nameof(orientation), $"Unsupported wall orientation: {orientation}")
        };

        /// <summary>
        /// Flags are matched as whole values, not by containment. Top|Bottom (1|4 = 5) gives
        /// VerticalJunctionSprite, and Top|Right|Bottom|Left (15) gives CrossSprite. Each of the 15
        /// non-empty combinations of the four arms has its own arm, so only None (0) or bits above
        /// Left throw.
        /// </summary>
        public Sprite GetSprite(MapTile.Wall.WallsCrosspoint crosspoint) => crosspoint switch
        {
            (MapTile.Wall.WallsCrosspoint.Top | MapTile.Wall.WallsCrosspoint.Right | MapTile.Wall.WallsCrosspoint.Bottom | MapTile.Wall.WallsCrosspoint.Left) => CrossSprite,

            (MapTile.Wall.WallsCrosspoint.Top | MapTile.Wall.WallsCrosspoint.Right | MapTile.Wall.WallsCrosspoint.Bottom) => TSpriteLeftBar,
            (MapTile.Wall.WallsCrosspoint.Right | MapTile.Wall.WallsCrosspoint.Bottom | MapTile.Wall.WallsCrosspoint.Left) => TSpriteTopBar,
            (MapTile.Wall.WallsCrosspoint.Top | MapTile.Wall.WallsCrosspoint.Bottom | MapTile.Wall.WallsCrosspoint.Left) => TSpriteRightBar,
            (MapTile.Wall.WallsCrosspoint.Top | MapTile.Wall.WallsCrosspoint.Right | MapTile.Wall.WallsCrosspoint.Left) => TSpriteBottomBar,

            (MapTile.Wall.WallsCrosspoint.Top | MapTile.Wall.WallsCrosspoint.Right) => LSpriteBottomLeft,
            (MapTile.Wall.WallsCrosspoint.Right | MapTile.Wall.WallsCrosspoint.Bottom) => LSpriteTopLeft,
            (MapTile.Wall.WallsCrosspoint.Bottom | MapTile.Wall.WallsCrosspoint.Left) => LSpriteTopRight,
            (MapTile.Wall.WallsCrosspoint.Top | MapTile.Wall.WallsCrosspoint.Left) => LSpriteBottomRight,

            (MapTile.Wall.WallsCrosspoint.Right | MapTile.Wall.WallsCrosspoint.Left) => HorizontalJunctionSprite,
            (MapTile.Wall.WallsCrosspoint.Top | MapTile.Wall.WallsCrosspoint.Bottom) => VerticalJunctionSprite,

            MapTile.Wall.WallsCrosspoint.Top => VerticalWallBottomCapSprite,
            MapTile.Wall.WallsCrosspoint.Bottom => VerticalWallTopCapSprite,
            MapTile.Wall.WallsCrosspoint.Right => HorizontalWallLeftCapSprite,
            MapTile.Wall.WallsCrosspoint.Left => HorizontalWallRightCapSprite,

            _ => throw new ArgumentOutOfRangeException(nameof(crosspoint), $"Unsupported walls crosspoint: {crosspoint}")
        };
    }
}
