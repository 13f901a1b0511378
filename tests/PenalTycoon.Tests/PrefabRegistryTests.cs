/*
 * Tests the prefab registry. A derived prefab runs its whole base chain first and passes mapped
 * arguments down. Several definitions under one id each take their own argument or its default.
 * Bad arguments, abstract prefabs, inheritance cycles and unknown ids are refused without leaving
 * an entity in the world.
 */
using PenalTycoon.Core;
using PenalTycoon.Core.ECS;
using PenalTycoon.Core.ECS.Component;
using PenalTycoon.Core.ECS.Component.Floor;
using PenalTycoon.Core.Prefab;
using MainContent = PenalTycoon.MainContent;

namespace PenalTycoon.Tests;

public class PrefabRegistryTests
{
    /// <summary>
    /// Every prefab here lives in the "Test" namespace, apart from the bootstrapped game content.
    /// </summary>
    private static NamespacedId Id(string id) => new() { Namespace = "Test", Id = id };

    /// <summary>
    /// Shared origin position, passed wherever a prefab requires a Position argument.
    /// </summary>
    private static readonly Position Origin = new() { X = 0, Y = 0, Floor = 0 };

    /// <summary>
    /// A prefab whose factory notes its own id, with the given base and argument.
    /// </summary>
    private static PrefabDef Logged(List<string> log, string id, string? baseId = null,
        Dictionary<string, PrefabDef.ArgDef>? args = null, Dictionary<string, PrefabDef.ArgMapper>? mappers = null) => new()
    {
        Id = Id(id),
        FactoryArgs = args ?? new(),
        BasePrefabs = baseId == null ? new() : new() { [Id(baseId)] = mappers ?? new() },
        Factory = (_, entity, a) =>
        {
            // Each factory logs its id followed by the argument values it received, so "A7" means
            // prefab A ran with N = 7.
            log.Add(id + string.Concat(a.Values));
            return entity;
        },
    };

    [Fact]
    public void DerivedPrefabBuildsItsWholeBaseChainBaseFirstWithMappedArguments()
    {
        var world = GameWorld.Create();
        // The dirt tile comes from the bootstrapped content and sits on a base chain that
        // contributes the floor tag and a walk speed of 0.5.
        var dirt = world.Prefabs.Create(MainContent.PrefabIds.DirtTile, new() { ["Position"] = Origin });
        Assert.Equal(MainContent.SpriteIds.Dirt, dirt.Get<Sprite>().SpriteId);
        Assert.Equal(Origin, dirt.Get<Position>());
        Assert.True(dirt.Has<FloorTag>());
        Assert.Equal(0.5f, dirt.Get<WalkSpeed>().Value);

        var log = new List<string>();
        world.Prefabs.Register(Logged(log, "A", args: new() { ["N"] = new() { Type = typeof(int) } }));
        // B sets A's required N to 7 through a mapper, so creating B or anything derived from it
        // never needs N from the caller.
        world.Prefabs.Register(Logged(log, "B", "A", mappers: new() { ["N"] = _ => 7 }));
        world.Prefabs.Register(Logged(log, "C", "B"));
        // Creating C builds A, then B, then C, giving "A7", "B", "C".
        world.Prefabs.Create(Id("C"));
        Assert.Equal(["A7", "B", "C"], log);

        // D names B before B's own base A: A is still built first, and once.
        var d = Logged(log, "D", "B");
        // D names A directly besides B. A still runs once and first, so the chain is ordered by
        // dependency rather than by listing order.
        d.BasePrefabs[Id("A")] = new();
        world.Prefabs.Register(d);
        log.Clear();
        world.Prefabs.Create(Id("D"));
        Assert.Equal(["A7", "B", "D"], log);
    }

    [Fact]
    public void EachDefinitionOfAnIdTakesItsArgumentOrItsDefault()
    {
        var world = new World();
        var log = new List<string>();
        world.Prefabs.Register(Logged(log, "A", args: new() { ["N"] = new() { Type = typeof(int), DefaultValueSupplier = () => 3 } }));
        // Two definitions share the id A, and one Create runs both in registration order, each
        // taking only the argument it declares.
        world.Prefabs.Register(Logged(log, "A", args: new() { ["M"] = new() { Type = typeof(int), DefaultValueSupplier = () => 5 } }));
        world.Prefabs.Create(Id("A"));
        world.Prefabs.Create(Id("A"), new() { ["N"] = 4, ["M"] = 6 });
        // With no arguments the defaults give "A3" and "A5". With N = 4 and M = 6 each definition
        // picks its own value, giving "A4" and "A6".
        Assert.Equal(["A3", "A5", "A4", "A6"], log);
    }

    [Fact]
    public void BadArgumentsThrowAndLeaveNoEntityBehind()
    {
        var world = GameWorld.Create();
        // Count taken before the failures, so the test can show that a failed Create leaves no
        // partly built entity.
        var before = world.EntitiesWithAll().Count();
        var zone = PenalTycoon.Base.PrefabIds.LabelledZone;
        var size = new Size { Width = 1, Height = 1 };

        var missing = Assert.ThrowsAny<Exception>(() => world.Prefabs.Create(zone, new() { ["Position"] = Origin, ["Size"] = size }));
        // The string "Yard" is not a Text, so the type check rejects it. In the next call the
        // extra "Colour" key trips the check for unknown arguments.
        var wrongType = Assert.ThrowsAny<Exception>(() => world.Prefabs.Create(zone,
            new() { ["Position"] = Origin, ["Size"] = size, ["Text"] = "Yard" }));
        var unknown = Assert.ThrowsAny<Exception>(() => world.Prefabs.Create(zone,
            new() { ["Position"] = Origin, ["Size"] = size, ["Text"] = new Text("Yard"), ["Colour"] = 1 }));

        // The registry wraps argument errors, so the reason is read from the inner exception.
        Assert.Contains("Missing required argument 'Text'", missing.InnerException!.Message);
        Assert.Contains("'Text'", Assert.IsType<ArgumentException>(wrongType.InnerException).Message);
        Assert.Contains("Unknown arguments", Assert.IsType<ArgumentException>(unknown.InnerException).Message);
        Assert.Equal(before, world.EntitiesWithAll().Count());
    }

    [Fact]
    public void AbstractPrefabsCyclesAndUnknownIdsAreRefused()
    {
        var world = GameWorld.Create();
        // Renderable can only serve as a base, so creating it directly fails with an
        // InvalidOperationException inside.
        var abstractPrefab = Assert.ThrowsAny<Exception>(() => world.Prefabs.Create(PenalTycoon.Base.PrefabIds.Renderable));
        Assert.IsType<InvalidOperationException>(abstractPrefab.InnerException);

        var log = new List<string>();
        world.Prefabs.Register(Logged(log, "A", "B"));
        world.Prefabs.Register(Logged(log, "B", "A"));
        var cycle = Assert.ThrowsAny<Exception>(() => world.Prefabs.Create(Id("A")));
        // The message traces the cycle through every id back to the start.
        Assert.Contains("Test/A -> Test/B -> Test/A", cycle.InnerException!.Message);

        // An unregistered id throws KeyNotFoundException directly, not wrapped like the other
        // failures.
        Assert.Throws<KeyNotFoundException>(() => world.Prefabs.Create(Id("Nothing")));
    }
}
