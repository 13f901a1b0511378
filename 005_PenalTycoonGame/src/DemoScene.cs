/*
 * Lays out a fixed demo layout on floors 0 and 1 of the world map, starting at a given tile
 * origin. Create builds the ground floor and then the first floor. Each room helper draws edge
 * walls through BuildWalls, and some also add floor tiles or a labelled zone entity. Outer areas
 * are built before the rooms inside them. Rooms that pass ignoreExisting therefore keep the walls
 * already placed on shared edges.
 */
using System.Collections.Generic;
using PenalTycoon.Core;
using PenalTycoon.Core.ECS;
using PenalTycoon.Core.ECS.Component;
using PenalTycoon.Core.MapTile.Wall;
using PenalTycoon.MainContent;

namespace PenalTycoon.Game;

internal static class DemoScene
{
	public static void Create(World world, int tileX, int tileY)
	{
		BuildGroundFloor(world, tileX, tileY);
		BuildFirstFloor(world, tileX, tileY);
	}

	private static void BuildGroundFloor(World world, int tileX, int tileY)
	{
		// The yard covers columns tileX+8 to tileX+14 and rows tileY to tileY+4. The 15 by 11
		// block below starts at row tileY+5, so it ends at column tileX+14 and row tileY+15.
		BuildYard(world, tileX + 8, tileY, 0);

		BuildBlock(world, tileX, tileY + 5, 0, 15, 11);

		// Cells are 2 by 3 and start every two columns, so with tileX = 1 they cover columns 2-3,
		// 4-5 and 6-7. The row offsets 6 and 9 give two lines of three cells inside the block.
		BuildCell(world, tileX + 1, tileY + 6, 0);
		BuildCell(world, tileX + 3, tileY + 6, 0);
		BuildCell(world, tileX + 5, tileY + 6, 0);

		BuildCell(world, tileX + 1, tileY + 9, 0);
		BuildCell(world, tileX + 3, tileY + 9, 0);
		BuildCell(world, tileX + 5, tileY + 9, 0);

		BuildCanteen(world, tileX + 8, tileY + 6, 0);

		// Office, stairs and reception all span rows tileY+13 to tileY+15, so their bottom edge is
		// the block's bottom row. All three skip wall slots that are already filled, and the
		// office and reception add no bottom wall of their own.
		BuildOffice(world, tileX, tileY + 13, 0);
		BuildStairs(world, tileX + 3, tileY + 13, 0);
		BuildReception(world, tileX + 7, tileY + 13, 0);

		// These fences split the yard. One runs along the top edge of row tileY+3 across all seven
		// yard columns, and the other along the left edge of column tileX+12 through all five yard
		// rows.
		BuildHorizontalWall(world, PrefabIds.Fence, tileX + 8, tileY + 3, 0, 7);
		BuildVerticalWall(world, PrefabIds.Fence, tileX + 12, tileY, 0, 5);
		
		// These brick and fence segments at rows tileY+17 and tileY+18 lie outside the block,
		// which ends at row tileY+15.
		BuildHorizontalWall(world, PrefabIds.BrickWall, tileX, tileY + 17, 0, 3);
		BuildVerticalWall(world, PrefabIds.BrickWall, tileX + 4, tileY + 17, 0, 3);
		
		BuildHorizontalWall(world, PrefabIds.Fence, tileX, tileY + 18, 0, 3);
		BuildVerticalWall(world, PrefabIds.Fence, tileX + 5, tileY + 17, 0, 3);
	}

	private static void BuildFirstFloor(World world, int tileX, int tileY)
	{
		// The upper block is 8 by 8, covering columns tileX to tileX+7 and rows tileY+5 to
		// tileY+12. It repeats the ground floor's six cell positions on floor 1.
		BuildBlock(world, tileX, tileY + 5, 1, 8, 8);

		BuildCell(world, tileX + 1, tileY + 6, 1);
		BuildCell(world, tileX + 3, tileY + 6, 1);
		BuildCell(world, tileX + 5, tileY + 6, 1);

		BuildCell(world, tileX + 1, tileY + 9, 1);
		BuildCell(world, tileX + 3, tileY + 9, 1);
		BuildCell(world, tileX + 5, tileY + 9, 1);

		// These stairs use the same tiles as the ground-floor stairs, one floor up.
		BuildStairs(world, tileX + 3, tileY + 13, 1);
	}

	private static void BuildYard(World world, int tileX, int tileY, int floor)
	{
		// The yard gets no bottom wall and is walled even over existing walls, then covered with
		// grass.
		BuildWalls(world, PrefabIds.Fence, tileX, tileY, floor, 7, 5, false, false);
		BuildFloorTiles(world, PrefabIds.GrassTile, tileX, tileY, floor, 7, 5);
		LabelZone(world, "Yard", tileX, tileY, floor, 7, 5);
	}

	private static void BuildBlock(World world, int tileX, int tileY, int floor, int width, int height)
	{
		// The block builds all four sides over any existing walls and replaces every floor tile
		// inside with concrete.
		BuildWalls(world, PrefabIds.BrickWall, tileX, tileY, floor, width, height, true, false);
		BuildFloorTiles(world, PrefabIds.ConcreteTile, tileX, tileY, floor, width, height);
	}

	private static void BuildCell(World world, int tileX, int tileY, int floor)
	{
		BuildWalls(world, PrefabIds.BrickWall, tileX, tileY, floor, 2, 3, true, true);
		LabelZone(world, "Cell", tileX, tileY, floor, 2, 3);
	}

	private static void BuildCanteen(World world, int tileX, int tileY, int floor)
	{
		BuildWalls(world, PrefabIds.BrickWall, tileX, tileY, floor, 6, 6, true, false);
		LabelZone(world, "Canteen", tileX, tileY, floor, 6, 6);
	}

	private static void BuildOffice(World world, int tileX, int tileY, int floor)
	{
		BuildWalls(world, PrefabIds.BrickWall, tileX, tileY, floor, 3, 3, false, true);
		LabelZone(world, "Guard's Office", tileX, tileY, floor, 3, 3);
	}

	private static void BuildStairs(World world, int tileX, int tileY, int floor)
	{
		BuildWalls(world, PrefabIds.BrickWall, tileX, tileY, floor, 4, 3, true, true);
		LabelZone(world, "Stairs", tileX, tileY, floor, 4, 3);
	}

	private static void BuildReception(World world, int tileX, int tileY, int floor)
	{
		BuildWalls(world, PrefabIds.BrickWall, tileX, tileY, floor, 8, 3, false, true);
		LabelZone(world, "Reception", tileX, tileY, floor, 8, 3);
	}

	/// <summary>
	/// Walls go on the inner side of the rectangle's edge tiles: Top on row tileY, Bottom on row
	/// tileY+height-1, Left on column tileX and Right on column tileX+width-1. For a 2 by 3 cell at
	/// (2,7), that puts Top on (2,7) and (3,7), Bottom on (2,9) and (3,9), Left on (2,7..9) and
	/// Right on (3,7..9). With ignoreExisting false every slot is placed; with true, a slot that
	/// already holds a wall is left alone.
	/// </summary>
	private static void BuildWalls(World world, NamespacedId wallPrefabId, int tileX, int tileY, int floor, int width, int height, bool buildBottom, bool ignoreExisting = false)
	{
		for (int x = tileX; x < tileX + width; ++x)
		{
			// Top wall
			if (world.Map.GetExactTileWallForFloor(x, tileY, floor, WallDirection.Top) == null || !ignoreExisting)
				world.Map.PlaceTileWall(wallPrefabId, x, tileY, floor, WallDirection.Top);

			if (buildBottom)
			{
				if (world.Map.GetExactTileWallForFloor(x, tileY + height - 1, floor, WallDirection.Bottom) == null || !ignoreExisting)
					world.Map.PlaceTileWall(wallPrefabId, x, tileY + height - 1, floor, WallDirection.Bottom);
			}
		}

		for (int y = tileY; y < tileY + height; ++y)
		{
			// Left wall
			if (world.Map.GetExactTileWallForFloor(tileX, y, floor, WallDirection.Left) == null || !ignoreExisting)
				world.Map.PlaceTileWall(wallPrefabId, tileX, y, floor, WallDirection.Left);

			// Right wall
			if (world.Map.GetExactTileWallForFloor(tileX + width - 1, y, floor, WallDirection.Right) == null || !ignoreExisting)
				world.Map.PlaceTileWall(wallPrefabId, tileX + width - 1, y, floor, WallDirection.Right);
		}
	}

	/// <summary>
	/// Only Top sides are used, so the line follows the top edge of row tileY. BuildVerticalWall
	/// likewise uses only Left sides along column tileX.
	/// </summary>
	private static void BuildHorizontalWall(World world, NamespacedId wallPrefabId, int tileX, int tileY, int floor, int width, bool ignoreExisting = false)
	{
		for (int x = tileX; x < tileX + width; ++x)
		{
			if (world.Map.GetExactTileWallForFloor(x, tileY, floor, WallDirection.Top) == null || !ignoreExisting)
				world.Map.PlaceTileWall(wallPrefabId, x, tileY, floor, WallDirection.Top);
		}
	}

	private static void BuildVerticalWall(World world, NamespacedId wallPrefabId, int tileX, int tileY, int floor, int height, bool ignoreExisting = false)
	{
		for (int y = tileY; y < tileY + height; ++y)
		{
			if (world.Map.GetExactTileWallForFloor(tileX, y, floor, WallDirection.Left) == null || !ignoreExisting)
				world.Map.PlaceTileWall(wallPrefabId, tileX, y, floor, WallDirection.Left);
		}
	}

	private static void BuildFloorTiles(World world, NamespacedId floorPrefabId, int tileX, int tileY, int floor, int width, int height)
	{
		for (int x = tileX; x < tileX + width; x++)
		{
			for (int y = tileY; y < tileY + height; y++)
			{
				// Any floor tile already in the slot is removed first, so the new prefab replaces
				// it.
				if (world.Map.GetExactTileForFloor(x, y, floor) != null)
					world.Map.RemoveTileFloor(x, y, floor);
				world.Map.PlaceTileFloor(floorPrefabId, x, y, floor);
			}
		}
	}

	private static void LabelZone(World world, string label, int tileX, int tileY, int floor, int width, int height)
	{
		// Tile coordinates become world units at 128 per tile. With origin (1,1), the yard at tile
		// (9,1) with size 7 by 5 gives position (1152,128) and size 896 by 640.
		Position position = new Position()
		{
			X = tileX * 128,
			Y = tileY * 128,
			Floor = floor,
		};

		Size size = new Size()
		{
			Width = width * 128,
			Height = height * 128,
		};

		Text text = new Text(label);

		// Components are passed keyed by their type names, and the returned entity is discarded.
		_ = world.Prefabs.Create(PenalTycoon.Base.PrefabIds.LabelledZone, new Dictionary<string, object>()
		{
			{ nameof(Position), position },
			{ nameof(Size), size },
			{ nameof(Text), text },
		});
	}
}
