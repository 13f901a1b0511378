/*
 * Central container of a game: it owns the entity list, the systems, the prefab registry, the
 * texture holder and at most one map. Entities are created and tracked here and queried by
 * component type. Each frame, Update runs the logic systems and Draw runs the render systems, each
 * in registration order.
 */
using System.Linq;
using PenalTycoon.Core.ECS;
using PenalTycoon.Core.MapTile;
using PenalTycoon.Core.Prefab;
using PenalTycoon.Core.TextureAtlasSupport;

namespace PenalTycoon.Core;

using System.Collections.Generic;

public class World
{
    private readonly List<Entity> _entities = new();
    private readonly List<ISystem> _systems = new();
    public readonly PrefabRegistry Prefabs;


    public readonly TextureHolder TextureHolder = new();
    public WorldMap Map { get; private set; }

    /// <summary>
    /// Passes itself to the registry, which creates and removes entities through this world.
    /// </summary>
    public World()
    {
        Prefabs = new PrefabRegistry(this);
    }

    public void CreateWorldMap(int mapWidth, int mapHeight, NamespacedId defaultFloorTilePrefabId)
    {
        if (Map != null)
            throw new InvalidOperationException(
                "World Map has already been created. Create an entire new World if needed.");

        Map = new WorldMap(this, mapWidth, mapHeight, defaultFloorTilePrefabId);
    }


    // Entity helpers
    // -------------------
    public Entity CreateEntity()
    {
        var entity = new Entity(this);
        _entities.Add(entity);
        return entity;
    }


    /// <summary>
    /// Removes the first match under the type's equality and returns false when none is found.
    /// </summary>
    public bool RemoveEntity(Entity entity)
    {
        return _entities.Remove(entity);
    }

    /// <summary>
    /// Filtering is deferred: the query runs over the live list each time it is enumerated, so
    /// adding or removing entities during enumeration throws.
    /// </summary>
    public IEnumerable<Entity> EntitiesWith<T>(bool lookupBaseTypes = false) where T : IComponent
    {
        return _entities.Where((e) => e.Has<T>(lookupBaseTypes));
    }

    public IEnumerable<Entity> EntitiesWith<T1, T2>() where T1 : IComponent where T2 : IComponent
    {
        return _entities.Where((e) => e.Has<T1>(false) && e.Has<T2>(false));
    }

    /// <summary>
    /// An empty type array matches every entity, because hasAll starts true.
    /// </summary>
    public IEnumerable<Entity> EntitiesWithAll(params Type[] componentTypes)
    {
        foreach (var entity in _entities)
        {
            var hasAll = true;
            foreach (var ct in componentTypes)
                if (!entity.Has(ct, false))
                {
                    hasAll = false;
                    break;
                }

            if (hasAll) yield return entity;
        }
    }

    // System helpers
    // -------------------
    public void AddSystem(ISystem system)
    {
        _systems.Add(system);
    }

    public IEnumerable<T> SystemsOf<T>() where T : ISystem
    {
        return _systems.OfType<T>();
    }

    public T GetSystemOf<T>() where T : ISystem
    {
        // Returns the first matching system in registration order.
        var maybeSystem = _systems.OfType<T>().FirstOrDefault();
        if (maybeSystem == null)
            throw new KeyNotFoundException($"No system of type {typeof(T).Name} found.");

        return maybeSystem;
    }

    // Update / per frame tick
    // -------------------
    public void Update(double deltaTime)
    {
        // A system that implements both interfaces is updated here and also drawn in Draw.
        foreach (var sys in _systems.OfType<ILogicSystem>()) sys.Update(this, deltaTime);
    }

    public void Draw(double deltaTime)
    {
        foreach (var sys in _systems.OfType<IRenderSystem>()) sys.Draw(this, deltaTime);
    }
}
