/*
 * Mutable component wrapping a WallVisibilityThrough value for a wall entity.
 */
using PenalTycoon.Core.MapTile.Wall;

namespace PenalTycoon.Core.ECS.Component.Wall;
public class VisibilityThrough(WallVisibilityThrough wallVisibilityThrough) : IComponent
{
	public WallVisibilityThrough WallVisibilityThrough {get; set;} = wallVisibilityThrough;
}
