/*
 * System contract that draws a World given an elapsed-time delta.
 */
namespace PenalTycoon.Core.ECS
{
    public interface IRenderSystem : ISystem
    {
        void Draw(World world, double deltaTime);
    }
}
