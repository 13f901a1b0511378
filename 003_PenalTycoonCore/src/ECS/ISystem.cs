namespace PenalTycoon.Core.ECS
{
    /// <summary>
    /// Marker for anything the world runs or looks up as a system.
    /// </summary>
    public interface ISystem
    {
    }
}
