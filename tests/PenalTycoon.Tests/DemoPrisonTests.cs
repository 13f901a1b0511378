/*
 * Builds the demo prison on a 30 by 30 dirt map at offset (1, 1) and samples a few tiles to
 * confirm the grass yard, the concrete and untouched dirt floors, the fence and brick walls on two
 * levels, and the count of labelled zones.
 */
using PenalTycoon.Core;
using PenalTycoon.Core.ECS.Component;
using PenalTycoon.Core.ECS.Component.Wall;
using PenalTycoon.Core.ECS.Component.Zone;
using PenalTycoon.Core.MapTile.Wall;
using PenalTycoon.Core.TextureAtlasSupport;
using PenalTycoon.Game;
using PenalTycoon.MainContent;

namespace PenalTycoon.Tests;

public class DemoPrisonTests
{
    [Fact]
    public void GameWorldBuildsTheDemoPrison()
    {
        var world = GameWorld.WithMap(30);
        DemoScene.Create(world, 1, 1);

        // Both helpers read the sprite or wall type through the exact-tile lookups, so they check
        // the given level only and never a floor below it.
        string FloorSprite(int x, int y, int z) => world.Map.GetExactTileForFloor(x, y, z)!.Get<Sprite>().SpriteId.Id;
        NamespacedId? WallType(int x, int y, int z) =>
            world.Map.GetExactTileWallForFloor(x, y, z, WallDirection.Top)?.Get<WallSprites>().Id;

        // Every cell of the block from x 9 to 15 and y 1 to 5 on level 0 must be grass.
        for (var x = 9; x <= 15; x++)
            for (var y = 1; y <= 5; y++)
                Assert.Equal("grass", FloorSprite(x, y, 0));
        Assert.Equal("concrete", FloorSprite(5, 10, 0));
        Assert.Equal("dirt", FloorSprite(20, 20, 0));

        // The Top edge of (9, 1) is fence, but brick at (9, 6). On level 1, (2, 7) is also brick,
        // so the walls reach above the ground floor.
        Assert.Equal(WallTypeIds.Fence, WallType(9, 1, 0));
        Assert.Equal(WallTypeIds.Brick, WallType(9, 6, 0));
        Assert.Equal(WallTypeIds.Brick, WallType(2, 7, 1));

        // The demo places exactly 18 labelled zones, and the bootstrapped world registers an atlas
        // builder system.
        Assert.Equal(18, world.EntitiesWith<LabelledZoneTag>().Count());
        Assert.NotNull(world.GetSystemOf<ITextureAtlasBuilderSystem>());
    }
}
