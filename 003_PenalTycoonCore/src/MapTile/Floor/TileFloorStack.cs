/*
 * Floor levels of one tile keyed by level, created with the given default entity at level 0.
 */
using System.Collections.Generic;
using PenalTycoon.Core.ECS;

namespace PenalTycoon.Core.MapTile.Floor;

public class TileFloorStack : TileAbstractStack<TileFloor>
{
	public new Dictionary<int, TileFloor> Floors => base.Floors;
	public TileFloorStack(int tileX, int tileY, Entity defaultFloorTileEntity) : base(tileX, tileY)
	{
		Floors[0] = new TileFloor(defaultFloorTileEntity, 0, this);
	}

	public TileFloor? GetFloor(int floor)
	{
		if (Floors.ContainsKey(floor))
		{
			return Floors[floor];
		}
		return null;
	}

	public TileFloor CreateOrReplaceFloor(Entity tileFloorEntity, int floor)
	{
		if (Floors.ContainsKey(floor))
		{
			// The replaced entity is disposed, which asks its World to remove it.
			Floors[floor].TileFloorEntity.Dispose();
		}
		Floors[floor] = new TileFloor(tileFloorEntity, floor, this);
		return Floors[floor];
	}

	public bool RemoveFloor(int floor)
	{
		if (Floors.ContainsKey(floor))
		{
			// Disposes before removing; returns false and disposes nothing when the level is
			// absent.
			Floors[floor].TileFloorEntity.Dispose();
		}
		return Floors.Remove(floor);
	}
}
