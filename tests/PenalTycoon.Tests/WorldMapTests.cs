/*
 * Tests the world map on a 4 by 4 dirt map. Floors are never overwritten, empty levels cannot be
 * removed, and visible floors fall to the nearest lower level. A wall is one entity shared by both
 * tiles along its edge, and coordinates outside the map are refused.
 */
using PenalTycoon.Core.ECS.Component;
using PenalTycoon.Core.ECS.Component.Wall;
using PenalTycoon.Core.MapTile.Wall;
using PenalTycoon.MainContent;

namespace PenalTycoon.Tests;

public class WorldMapTests
{
    [Fact]
    public void FloorsAreNeverReplacedAndEmptyLevelsCannotBeRemoved()
    {
        var world = GameWorld.WithMap(4);
        var before = world.EntitiesWithAll().Count();

        // (1, 1, 0) already holds dirt from the map setup, so placing concrete there throws rather
        // than replacing it.
        Assert.Throws<InvalidOperationException>(() => world.Map.PlaceTileFloor(PrefabIds.ConcreteTile, 1, 1, 0));
        // The refused placement leaves the entity count unchanged, so no entity is left behind.
        Assert.Equal(before, world.EntitiesWithAll().Count());
        // Level 1 is empty at (1, 1), so there is nothing to remove.
        Assert.Throws<InvalidOperationException>(() => world.Map.RemoveTileFloor(1, 1, 1));
    }

    [Fact]
    public void VisibleFloorFallsToTheNearestLowerFloor()
    {
        var world = GameWorld.WithMap(4);
        // A floor can go on level 2 even though level 1 is empty.
        var upper = world.Map.PlaceTileFloor(PrefabIds.ConcreteTile, 1, 1, 2);
        var ground = world.Map.GetExactTileForFloor(1, 1, 0);

        // Level 1 is empty, so the ground tile on level 0 shows. Level 3 is empty too and falls to
        // the concrete on level 2.
        Assert.Same(ground, world.Map.GetVisibleTileForFloor(1, 1, 1));
        Assert.Same(upper, world.Map.GetVisibleTileForFloor(1, 1, 3));

        world.Map.RemoveTileFloor(1, 1, 0);
        // With level 0 removed, no floor lies below level 1, and the lookup throws.
        Assert.Throws<InvalidOperationException>(() => world.Map.GetVisibleTileForFloor(1, 1, 1));
    }

    [Fact]
    public void WallsShareAnEdgeWithTheNeighbourAndTakeItsOrientation()
    {
        var world = GameWorld.WithMap(4);
        var wall = world.Map.PlaceTileWall(PrefabIds.BrickWall, 1, 2, 0, WallDirection.Right);
        var before = world.EntitiesWithAll().Count();

        // The Right edge of (1, 2) and the Left edge of (2, 2) are the same edge, and both return
        // one entity.
        Assert.Same(wall, world.Map.GetExactTileWallForFloor(2, 2, 0, WallDirection.Left));
        // The wall sits on the boundary between x 1 and x 2, so its X is 2 * 128 = 256, and its Y
        // is 2 * 128 = 256.
        Assert.Equal(new Position { X = 256, Y = 256, Floor = 0 }, wall.Get<Position>());
        Assert.Equal(WallOrientation.Vertical, wall.Get<Orientation>().WallOrientation);
        // That edge is already taken through the neighbour, so a fence there is refused and
        // creates nothing.
        Assert.Throws<InvalidOperationException>(() => world.Map.PlaceTileWall(PrefabIds.Fence, 2, 2, 0, WallDirection.Left));
        Assert.Equal(before, world.EntitiesWithAll().Count());

        var bottom = world.Map.PlaceTileWall(PrefabIds.Fence, 3, 3, 0, WallDirection.Bottom);
        // A Bottom edge keeps X at 3 * 128 = 384 and moves Y to (3 + 1) * 128 = 512. It runs
        // horizontally.
        Assert.Equal(new Position { X = 384, Y = 512, Floor = 0 }, bottom.Get<Position>());
        Assert.Equal(WallOrientation.Horizontal, bottom.Get<Orientation>().WallOrientation);
    }

    [Fact]
    public void CoordinatesOutsideTheMapThrow()
    {
        var world = GameWorld.WithMap(4);
        // Valid indices run from 0 to 3, so -1 is refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => world.Map.GetVisibleTileForFloor(-1, 0, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => world.Map.PlaceTileFloor(PrefabIds.GrassTile, 0, 4, 1));
        // x = 4 is refused even for its Left edge, which the Right edge of (3, 0) would share.
        Assert.Throws<ArgumentOutOfRangeException>(() => world.Map.GetExactTileWallForFloor(4, 0, 0, WallDirection.Left));
    }
}
