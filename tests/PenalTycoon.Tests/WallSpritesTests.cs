/*
 * Places a brick wall on a one-tile map and checks that every combination of arms at a wall
 * crosspoint maps to its own sprite piece, and that a crosspoint with no arms is rejected.
 */
using PenalTycoon.Core.ECS.Component;
using PenalTycoon.Core.ECS.Component.Wall;
using PenalTycoon.Core.MapTile.Wall;
using PenalTycoon.MainContent;
using static PenalTycoon.Core.MapTile.Wall.WallsCrosspoint;

namespace PenalTycoon.Tests;

public class WallSpritesTests
{
    [Fact]
    public void EachCrosspointGetsItsPiece()
    {
        var brick = GameWorld.WithMap(1).Map.PlaceTileWall(PrefabIds.BrickWall, 0, 0, 0, WallDirection.Top).Get<WallSprites>();

        // Each key sets the directions in which arms leave the crosspoint. Three arms pick the T
        // named by its bar, two adjacent arms pick an L, and a straight pair picks a junction. A
        // single arm picks the cap at the opposite end, so an arm going up gets the bottom cap.
        var expected = new Dictionary<WallsCrosspoint, Sprite>
        {
            [Top | Right | Bottom | Left] = brick.CrossSprite,
            [Top | Right | Bottom] = brick.TSpriteLeftBar,
            [Right | Bottom | Left] = brick.TSpriteTopBar,
            [Top | Bottom | Left] = brick.TSpriteRightBar,
            [Top | Right | Left] = brick.TSpriteBottomBar,
            [Top | Right] = brick.LSpriteBottomLeft,
            [Right | Bottom] = brick.LSpriteTopLeft,
            [Bottom | Left] = brick.LSpriteTopRight,
            [Top | Left] = brick.LSpriteBottomRight,
            [Horizontal] = brick.HorizontalJunctionSprite,
            [Vertical] = brick.VerticalJunctionSprite,
            [Top] = brick.VerticalWallBottomCapSprite,
            [Bottom] = brick.VerticalWallTopCapSprite,
            [Right] = brick.HorizontalWallLeftCapSprite,
            [Left] = brick.HorizontalWallRightCapSprite,
        };
        foreach (var (crosspoint, sprite) in expected)
            Assert.Same(sprite, brick.GetSprite(crosspoint));

        // None has no arms and maps to no piece, so it throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => brick.GetSprite(WallsCrosspoint.None));
    }
}
