/*
 * Wall slots for one tile edge by level, starting with an empty level 0.
 */
using System.Collections.Generic;

namespace PenalTycoon.Core.MapTile.Wall;

public class TileWallStack : TileAbstractStack<TileWall>
{
	public Dictionary<int, TileWall> Walls => base.Floors;
	public TileWallStack(int tileX, int tileY) : base(tileX, tileY)
	{
		Walls[0] = new TileWall(0, this);
	}

	/// <summary>
	/// Missing levels get an empty slot; WallEntity tells whether a wall is there.
	/// </summary>
	public TileWall GetOrCreateWallAtFloor(int floor)
	{
		if (!this.Walls.ContainsKey(floor))
		{
			this.Walls[floor] = new TileWall(floor, this);
		}
		return this.Walls[floor];
	}
}
