/*
 * Exercises the entity and world core. Components are stored as copies, can be looked up through
 * their interfaces, and are replaced or removed. Queries match exact types, and systems run in the
 * order they were added, each only in the phase it belongs to.
 */
using PenalTycoon.Core;
using PenalTycoon.Core.ECS;
using PenalTycoon.Core.ECS.Component;
using PenalTycoon.Core.ECS.Extensions;

namespace PenalTycoon.Tests;

public class EntityAndWorldTests
{
    /// <summary>
    /// Minimal systems that only write their name to a shared log, so the test can read the order
    /// of calls back.
    /// </summary>
    private class LogicOnly(List<string> log, string name) : ILogicSystem
    {
        public void Update(World world, double deltaTime) => log.Add("update " + name);
    }

    private class RenderOnly(List<string> log, string name) : IRenderSystem
    {
        public void Draw(World world, double deltaTime) => log.Add("draw " + name);
    }

    [Fact]
    public void CloneableComponentIsStoredAsACopy()
    {
        var entity = new World().CreateEntity();
        var position = new Position { X = 1, Y = 2, Floor = 0 };
        entity.Add(position);
        // Changing the local Position after Add must not reach the entity, because a cloneable
        // component is stored as a copy.
        position.X = 9;
        Assert.Equal(1, entity.Get<Position>().X);
    }

    [Fact]
    public void ComponentsAreFoundByTheirInterfacesUntilReplacedOrRemoved()
    {
        var entity = new World().CreateEntity();
        entity.Add(new Position { X = 1, Y = 2, Floor = 0 });
        // A second component of the same type replaces the first, so only the Position with X = 3
        // remains.
        entity.Add(new Position { X = 3, Y = 4, Floor = 0 });

        // Without the flag, Has matches only the exact stored type. With it set, a Position counts
        // as an ICloneableComponent. GetAll matches by interface even without a flag.
        Assert.False(entity.Has<ICloneableComponent>());
        Assert.True(entity.Has<ICloneableComponent>(true));
        Assert.Equal(3, Assert.IsType<Position>(Assert.Single(entity.GetAll<ICloneableComponent>())).X);

        entity.Remove<Position>();
        Assert.False(entity.Has<ICloneableComponent>(true));
        Assert.Empty(entity.GetAll<ICloneableComponent>());
    }

    [Fact]
    public void QueriesMatchExactComponentTypes()
    {
        var world = new World();
        var a = world.CreateEntity();
        a.Add(new Position { X = 0, Y = 0, Floor = 0 });
        var b = world.CreateEntity();
        b.Add(new Position { X = 0, Y = 0, Floor = 0 });
        b.Add(new Size { Width = 1, Height = 1 });
        var c = world.CreateEntity();
        c.Add(new Size { Width = 1, Height = 1 });

        Assert.Equal([a, b], world.EntitiesWith<Position>());
        Assert.Equal([b], world.EntitiesWith<Position, Size>());
        // EntitiesWithAll takes types at run time. With no types at all, it returns every entity
        // in creation order.
        Assert.Equal([b, c], world.EntitiesWithAll(typeof(Size)));
        Assert.Equal([a, b, c], world.EntitiesWithAll());
        Assert.Equal([a], world.EntitiesWith<Position>().Without<Size>());
        // A wrapper type around Position matches nothing, because queries compare exact component
        // types.
        Assert.Empty(world.EntitiesWith<CloneableComponent<Position>>());
    }

    [Fact]
    public void UpdateRunsLogicSystemsAndDrawRenderSystemsInTheOrderAdded()
    {
        var world = new World();
        var log = new List<string>();
        world.AddSystem(new LogicOnly(log, "1"));
        world.AddSystem(new RenderOnly(log, "2"));
        world.AddSystem(new LogicOnly(log, "3"));

        world.Update(0.1);
        world.Draw(0.1);

        // Update runs only logic systems and Draw only render systems, each group in the order it
        // was added, so "draw 2" comes last even though it was added second.
        Assert.Equal(["update 1", "update 3", "draw 2"], log);
        Assert.IsType<RenderOnly>(world.GetSystemOf<IRenderSystem>());
        // Asking for a system kind that a world does not hold throws instead of returning null.
        Assert.Throws<KeyNotFoundException>(() => new World().GetSystemOf<ILogicSystem>());
    }
}
