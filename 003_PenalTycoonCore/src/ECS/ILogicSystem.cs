/*
 * System contract that updates a World given an elapsed-time delta.
 */
namespace PenalTycoon.Core.ECS
{
    public interface ILogicSystem : ISystem
    {
        void Update(World world, double deltaTime);
    }
}
