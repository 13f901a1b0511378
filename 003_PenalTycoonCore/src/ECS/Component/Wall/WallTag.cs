/*
 * Marker component for walls holding no data; ToString returns its type name.
 */
namespace PenalTycoon.Core.ECS.Component.Wall
{
    public class WallTag : IComponent
    {
        public override string ToString() => nameof(WallTag);
    }
}
