/*
 * Mutable component wrapping a WallPassability value for a wall entity.
 */
using PenalTycoon.Core.MapTile.Wall;

namespace PenalTycoon.Core.ECS.Component.Wall;
public class Passability(WallPassability wallPassability) : IComponent
{
	public WallPassability WallPassability {get; set;} = wallPassability;
}
