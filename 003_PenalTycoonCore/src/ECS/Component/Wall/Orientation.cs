/*
 * Component holding a wall's WallOrientation; WorldMap sets it from the wall direction.
 */
using PenalTycoon.Core.MapTile.Wall;

namespace PenalTycoon.Core.ECS.Component.Wall;
public class Orientation(WallOrientation wallOrientation) : IComponent
{
	public WallOrientation WallOrientation {get; set;} = wallOrientation;
}
