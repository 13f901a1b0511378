/*
 * Data-free marker component whose ToString names it in Entity descriptions.
 */
namespace PenalTycoon.Core.ECS.Component.Zone;
public class LabelledZoneTag : IComponent
{
	public override string ToString()
	{
		return "LabelledZoneTag";
	}
}
