/*
 * Keeps the map's grid: per tile a stack of floor levels, plus wall stacks for each tile's top
 * edge and for its left edge. Floors and walls are entities built from prefabs through the World,
 * with a Position override computed from tile coordinates. A tile's Right and Bottom walls resolve
 * to the Left and Top stacks of the neighbouring tile, so neighbours share one wall slot per edge.
 * Placement builds the entity first, then checks the slot and disposes the entity if it is taken.
 */
using System.Collections.Generic;
using PenalTycoon.Core.ECS;
using PenalTycoon.Core.ECS.Component;
using PenalTycoon.Core.ECS.Component.Wall;
using PenalTycoon.Core.MapTile.Wall;
using PenalTycoon.Core.MapTile.Floor;

namespace PenalTycoon.Core.MapTile;

public class WorldMap
{
	private readonly World _world;
	public int Width { get; }
	public int Height { get; }

	private readonly TileFloorStack[,] _tileFloorStacks;
	private readonly TileWallStack[,] _tileTopWallStacks;
	private readonly TileWallStack[,] _tileLeftWallStacks;
	/// <summary>
	/// Tile edge in position units: tile (3, 2) sits at X 384, Y 256.
	/// </summary>
	public const int TileSize = 128;
	public const int WallThickness = 32;

	public WorldMap(World world, int width, int height, NamespacedId defaultFloorTilePrefabId)
	{
		_world = world;
		Width = width;
		Height = height;
		_tileFloorStacks = new TileFloorStack[width, height];
		// Sized (width+1, height+1) so the right column and bottom row of edges on the map border
		// exist.
		_tileTopWallStacks = new TileWallStack[width + 1, height + 1];
		_tileLeftWallStacks = new TileWallStack[width + 1, height + 1];

		// Fills the inner grid, then the bottom row (y = height) and the right column (x = width)
		// of edge stacks; top stacks at x = width with y < height stay null, as no direction
		// reaches them.
		for (var x = 0; x < width; x++)
		{
			for (var y = 0; y < height; y++)
			{
				var position = new Position
				{
					X = x * TileSize,
					Y = y * TileSize,
					Floor = 0
				};
				// Every tile gets a default floor entity at level 0, handed to its stack.
				Entity defaultFloorTile = _world.Prefabs.Create(defaultFloorTilePrefabId, new Dictionary<string, object> { { "Position", position } });
				_tileFloorStacks[x, y] = new TileFloorStack(x, y, defaultFloorTile);
				_tileTopWallStacks[x, y] = new TileWallStack(x, y);
				_tileLeftWallStacks[x, y] = new TileWallStack(x, y);
			}
			_tileTopWallStacks[x, height] = new TileWallStack(x, height);
			_tileLeftWallStacks[x, height] = new TileWallStack(x, height);
		}
		for (var y = 0; y < height; y++)
		{
			_tileLeftWallStacks[width, y] = new TileWallStack(width, y);
		}
		_tileTopWallStacks[width, height] = new TileWallStack(width, height);
		_tileLeftWallStacks[width, height] = new TileWallStack(width, height);
	}

	public Entity GetVisibleTileForFloor(int tileX, int tileY, int z)
	{
		return GetTileFloorStack(tileX, tileY).GetVisibleTileForFloor(z).TileFloorEntity;
	}

	public Entity? GetExactTileForFloor(int tileX, int tileY, int z)
	{
		// The ?. yields null when the stack returns no tile for z.
		return GetTileFloorStack(tileX, tileY).GetExactTileForFloor(z)?.TileFloorEntity;
	}

	private TileFloorStack GetTileFloorStack(int tileX, int tileY)
	{
		if (tileX < 0 || tileX >= Width || tileY < 0 || tileY >= Height)
		{
			throw new System.ArgumentOutOfRangeException("Coordinates are out of bounds of the world map.");
		}
		return _tileFloorStacks[tileX, tileY];
	}

	public Entity PlaceTileFloor(NamespacedId floorPrefabId, int tileX, int tileY, int z)
	{
		var tileStack = GetTileFloorStack(tileX, tileY);
		var position = new Position
		{
			X = tileX * TileSize,
			Y = tileY * TileSize,
			Floor = z
		};
		Entity floorTile = _world.Prefabs.Create(floorPrefabId, new Dictionary<string, object> { { "Position", position } });

		try
		{
			// An existing level means failure, so the replace branch of CreateOrReplaceFloor is
			// never used here.
			if (tileStack.GetFloor(z) != null)
			{
				throw new System.InvalidOperationException("A floor tile already exists at the specified position.");
			}
			tileStack.CreateOrReplaceFloor(floorTile, z);
			return floorTile;
		}
		catch
		{
			// Disposing the unplaced entity asks the World to remove it before the exception goes
			// on.
			floorTile.Dispose();
			throw;
		}
	}

	public void RemoveTileFloor(int tileX, int tileY, int z)
	{
		var tileStack = GetTileFloorStack(tileX, tileY);
		// Any level, including the default level 0, can be removed; its entity is disposed.
		if (tileStack.GetFloor(z) == null)
		{
			throw new System.InvalidOperationException("A floor tile doesn't exist at the specified position.");
		}
		tileStack.RemoveFloor(z);
	}

	public Entity GetVisibleTileWallForFloor(int tileX, int tileY, int z, WallDirection direction)
	{
		return GetTileWallsStack(tileX, tileY, direction).GetVisibleTileForFloor(z).WallEntity;
	}

	public Entity? GetExactTileWallForFloor(int tileX, int tileY, int z, WallDirection direction)
	{
		return GetTileWallsStack(tileX, tileY, direction).GetExactTileForFloor(z)?.WallEntity;
	}

	public Entity PlaceTileWall(NamespacedId wallPrefabId, int tileX, int tileY, int z, WallDirection direction)
	{
		// The level slot is created here and remains, empty, if placement later throws.
		var wallTile = GetTileWallsStack(tileX, tileY, direction).GetOrCreateWallAtFloor(z);
		// Right and Bottom walls sit one TileSize along: the Right wall of tile (2, 1) is at X
		// 384, Y 128.
		var positionX = direction switch
		{
			WallDirection.Left => 0,
			WallDirection.Right => TileSize,
			_ => 0
		};
		var positionY = direction switch
		{
			WallDirection.Top => 0,
			WallDirection.Bottom => TileSize,
			_ => 0
		};
		var position = new Position
		{
			X = tileX * TileSize + positionX,
			Y = tileY * TileSize + positionY,
			Floor = z
		};
		// Top and Bottom walls are Horizontal, Left and Right are Vertical; the entity gets this
		// Orientation as an override.
		var orientation = new Orientation(direction switch
		{
			WallDirection.Top => WallOrientation.Horizontal,
			WallDirection.Bottom => WallOrientation.Horizontal,
			WallDirection.Left => WallOrientation.Vertical,
			WallDirection.Right => WallOrientation.Vertical,
			_ => throw new System.ArgumentException("Invalid wall direction specified.")
		});
		var wallEntity = _world.Prefabs.Create(wallPrefabId, new Dictionary<string, object>
		{
			{ "Position", position },
			{ "Orientation", orientation }
		});

		try
		{
			if (wallTile.WallEntity != null)
			{
				throw new System.InvalidOperationException("A wall already exists at the specified position and direction.");
			}
			wallTile.WallEntity = wallEntity;
			return wallEntity;
		}
		catch
		{
			wallEntity.Dispose();
			throw;
		}
	}

	private TileWallStack GetTileWallsStack(int tileX, int tileY, WallDirection direction)
	{
		// Bounds apply to the tile, not the edge; the +1 array sizes make x+1 = Width and y+1 =
		// Height valid.
		if (tileX < 0 || tileX >= Width || tileY < 0 || tileY >= Height)
		{
			throw new System.ArgumentOutOfRangeException("Coordinates are out of bounds of the world map.");
		}
		// Right of (x, y) is Left of (x+1, y) and Bottom of (x, y) is Top of (x, y+1), so placing
		// a wall on both throws on the second.
		return direction switch
		{
			WallDirection.Top => _tileTopWallStacks[tileX, tileY],
			WallDirection.Left => _tileLeftWallStacks[tileX, tileY],
			WallDirection.Right => _tileLeftWallStacks[tileX + 1, tileY],
			WallDirection.Bottom => _tileTopWallStacks[tileX, tileY + 1],
			_ => throw new System.ArgumentException("Invalid wall direction specified.")
		};
	}
}
