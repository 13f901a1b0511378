/*
 * One wall slot of a stack at level Z; WallEntity stays null until a wall is placed.
 */
using PenalTycoon.Core.ECS;

namespace PenalTycoon.Core.MapTile.Wall;

public class TileWall
{
	public Entity WallEntity { get; set; }
	public readonly TileWallStack TileWallStack;
	public readonly int Z;
	public TileWall(int z, TileWallStack backRef)
	{
		this.Z = z;
		this.TileWallStack = backRef;
	}
}
