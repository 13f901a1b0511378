/*
 * One floor level of a tile: its entity, its level Z and the stack that owns it.
 */
using PenalTycoon.Core.ECS;
namespace PenalTycoon.Core.MapTile.Floor;

public class TileFloor
{
	public readonly TileFloorStack TileFloorStack;
	public readonly int Z;
	public Entity TileFloorEntity { get; set; }
	public TileFloor(Entity tileFloorEntity, int z, TileFloorStack backRef)
	{
		TileFloorEntity = tileFloorEntity;
		Z = z;
		TileFloorStack = backRef;
	}
}
