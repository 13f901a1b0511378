/*
 * Component contract for producing a copy typed as plain IComponent.
 */
namespace PenalTycoon.Core.ECS
{
    public interface ICloneableComponent : IComponent
    {
        IComponent CloneUntyped();
    }
}
