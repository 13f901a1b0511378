/*
 * Marker component holding no data; ToString returns its type name.
 */
namespace PenalTycoon.Core.ECS.Component.Floor
{
    public class FloorTag : IComponent
    {
        public override string ToString() => nameof(FloorTag);
    }
}
