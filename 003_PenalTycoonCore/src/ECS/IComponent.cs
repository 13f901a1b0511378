namespace PenalTycoon.Core.ECS
{
    /// <summary>
    /// Marker for anything an entity can hold; entities and queries are typed by it.
    /// </summary>
    public interface IComponent
    {
    }
}
