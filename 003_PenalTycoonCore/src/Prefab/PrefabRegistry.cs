using System.Collections.Immutable;
using PenalTycoon.Core.ECS;

namespace PenalTycoon.Core.Prefab;

public class PrefabRegistry
{
    /// <summary>
    /// One id can hold several definitions; all of them are built, in registration order.
    /// </summary>
    private readonly Dictionary<NamespacedId, List<PrefabDef>> _prefabs = new();
    private readonly World _world;

    private struct PrefabWithArgs
    {
        public PrefabDef Prefab { get; init; }
        public Dictionary<string, PrefabDef.ArgMapper> ArgMappers { get; init; }

        public override string ToString() =>
            $"Prefab = {Prefab.Id}, ArgsMapped = [{string.Join(", ", ArgMappers.Keys)}]";
    }

    internal PrefabRegistry(World world)
    {
        _world = world;
    }

    /// <summary>
    /// Register a new prefab definition.
    /// </summary>
    public void Register(PrefabDef prefab)
    {
        // Registering the same id again adds a definition rather than replacing the earlier one.
        if (!_prefabs.ContainsKey(prefab.Id))
            _prefabs[prefab.Id] = new List<PrefabDef>();

        _prefabs[prefab.Id].Add(prefab);
    }

    /// <summary>
    /// Create (construct) a new Entity from a registered prefab.
    /// This includes setting all base prefabs (that own this prefab) defaults beforehand. 
    /// </summary>
    public Entity Create(NamespacedId id)
    {
        return Create(id, new Dictionary<string, object>());
    }

    /// <summary>
    /// Create (construct) a new Entity from a registered prefab.
    /// This includes setting all base prefabs (that own this prefab) defaults beforehand.
    /// You can provide args that wil be passed all the way to the built entity (if matched with an existing PrefabArg within this chain).
    /// </summary>
    public Entity Create(NamespacedId prefabId, Dictionary<string, object> args)
    {
        if (_prefabs.TryGetValue(prefabId, out var prefabs))
        {
            // The entity joins the world before factories run, so it must be removed again if any
            // step fails.
            var entity = _world.CreateEntity();
            try
            {
                // Bases already built by an earlier definition of this id are skipped by later
                // ones, so shared bases run once.
                var constructed = new HashSet<PrefabDef>();
                // An argument counts as used once any prefab in any definition's chain accepts it;
                // leftovers fail after construction.
                var nonUsedArgs = new HashSet<string>(args.Keys.ToArray());
                foreach (var nextPrefab in prefabs)
                {
                    Create(nextPrefab, args, ref entity, constructed, nonUsedArgs, out var constructedNew);
                    constructed.UnionWith(constructedNew);
                }

                // Factories have already run when this throws; the entity is removed below.
                if (nonUsedArgs.Count > 0)
                    throw new ArgumentException(
                        $"Unknown arguments for prefab '{prefabId}': {string.Join(", ", nonUsedArgs)}");

                return entity;
            }
            catch (Exception e)
            {
                // Rolls back the half-built entity; the original error stays as the inner
                // exception.
                _world.RemoveEntity(entity);
                throw new Exception($"Error creating entity with prefab '{prefabId}': {e.Message}", e);
            }
        }

        throw new KeyNotFoundException($"Prefab '{prefabId}' not found.");
    }

    /// <summary>
    /// Builds one definition: its base chain first, then the prefab itself, threading the entity
    /// through every factory.
    /// </summary>
    private void Create(PrefabDef prefab, Dictionary<string, object> args, ref Entity entity,
        in HashSet<PrefabDef> constructedBefore, HashSet<string> nonUsedArgs, out List<PrefabDef> constructedAfter)
    {
        if (prefab.IsAbstract)
            throw new InvalidOperationException($"Cannot create entity from abstract prefab '{prefab.Id}'.");

        // The visited list starts empty for each definition, so cycle detection covers only this
        // chain.
        var prefabsWithArgsToConstruct = GetBasePrefabsChain(prefab, constructedBefore.ToImmutableHashSet(), new List<NamespacedId>());
        prefabsWithArgsToConstruct.AddLast(
            new PrefabWithArgs
            {
                Prefab = prefab,
                ArgMappers = new Dictionary<string, PrefabDef.ArgMapper>() // we don't need arg mappers for this prefab!
            });

        constructedAfter = new List<PrefabDef>();
        // Constructing = bubbling from base to top
        foreach (var prefabWithArgs in prefabsWithArgsToConstruct)
        {
            var basePrefab = prefabWithArgs.Prefab;
            var argMappers = prefabWithArgs.ArgMappers;

            // Takes any args provided for this prefab, and the args mappers to map from derivative args to base prefabs args...
            var argsToPass = new Dictionary<string, object>(args);
            foreach (var (argName, argMapper) in argMappers)
            {
                // Mappers always read the caller's original args, not values mapped for other
                // bases.
                var argValue = argMapper(args);
                argsToPass[argName] = argValue;
            }

            // ... then gets any args needed for the base prefab... (and default ones from the prefab)
            var baseArgs = BuildArgsForPrefab(basePrefab, argsToPass, out var unrecognizedArgs);
            foreach (var usedArg in baseArgs.Keys)
                nonUsedArgs.Remove(usedArg);
            // ... and constructs it...
            entity = basePrefab.Factory(_world, entity, baseArgs);
            constructedAfter.Add(basePrefab);
        }
    }

    /// <summary>
    /// Returns the bases of a prefab ordered deepest first, excluding ones already discovered.
    /// </summary>
    private LinkedList<PrefabWithArgs> GetBasePrefabsChain(PrefabDef prefab,
        ImmutableHashSet<PrefabDef> alreadyDiscovered, List<NamespacedId> visitedBasePrefabIds)
    {
        // Push this id onto the current path; it is popped before returning, so only the active
        // path is checked for cycles.
        visitedBasePrefabIds.Add(prefab.Id);

        var basePrefabsChain = new LinkedList<PrefabWithArgs>();
        foreach (var basePrefabId in prefab.BasePrefabs.Keys)
        {
            // Reaching an id already on the path means A -> B -> A, reported with the full path.
            if (visitedBasePrefabIds.Contains(basePrefabId))
            {
                var cyclePath =
                    string.Join(" -> ", visitedBasePrefabIds.Append(basePrefabId));
                throw new InvalidOperationException($"Cyclic prefab dependency detected: {cyclePath}");
            }

            if (!_prefabs.TryGetValue(basePrefabId, out var baseDefs))
                throw new KeyNotFoundException($"Base prefab '{basePrefabId}' not found.");

            // Get arg mappers for THIS base prefab
            var argMappers = new Dictionary<string, PrefabDef.ArgMapper>(prefab.BasePrefabs[basePrefabId]);

            foreach (var
                     baseDef in
                     baseDefs) // If multiple prefab definitions have this ID, all of them will be constructed...
                if (!alreadyDiscovered.Contains(baseDef))
                    basePrefabsChain.AddLast(new PrefabWithArgs
                    {
                        Prefab = baseDef,
                        ArgMappers = argMappers
                    });
        }

        // Bases are marked discovered as they are reached, so deeper recursion does not add them
        // twice.
        var alreadyDiscoveredPlusDependencies = new HashSet<PrefabDef>(alreadyDiscovered);

        // bubbling from base to top (base prefabs must be constructed first)
        for (var node = basePrefabsChain.First; node != null; node = node.Next)
        {
            var opWithArgs = node.Value; // The prefab that owns the base prefabs points to a possibly wrong definition
            // A base that an earlier sibling's chain has already put before that sibling is dropped.
            if (!alreadyDiscoveredPlusDependencies.Add(opWithArgs.Prefab))
            {
                node = node.Previous!;
                basePrefabsChain.Remove(node.Next!);
                continue;
            }
            foreach (var baseOpWithArgs in GetBasePrefabsChain(opWithArgs.Prefab,
                         alreadyDiscoveredPlusDependencies.ToImmutableHashSet(), visitedBasePrefabIds))
            {
                // ... and wildcard with that and the arg mapper provided on register. This way, when we construct the base prefab,
                // it'll have the arg mappers defined on the prefab and the final entity has all the necessary constructed data to proceed.
                opWithArgs = node.Value;
                // Mappers from the nearer prefab fill only names the deeper base lacks, so a
                // base's own mapping wins.
                foreach (var (argName, mapper) in opWithArgs.ArgMappers)
                    if (!baseOpWithArgs.ArgMappers.ContainsKey(argName))
                        baseOpWithArgs.ArgMappers[argName] =
                            mapper; // Ignore new arg keys, so the prefab always has a chance to write it's own stuff down

                // Inserted before its dependent, so for C deriving B deriving A the chain becomes
                // A, B, C.
                basePrefabsChain
                    .AddBefore(node, baseOpWithArgs); // add before the node we are bubbling down (base prefabs first)
                alreadyDiscoveredPlusDependencies.Add(baseOpWithArgs.Prefab);
            }
        }

        visitedBasePrefabIds.RemoveAt(visitedBasePrefabIds.Count - 1);
        return basePrefabsChain;
    }

    public IEnumerable<NamespacedId> AllIds()
    {
        return _prefabs.Keys;
    }

    /// <summary>
    /// Picks only the args this prefab declares, adds defaults and checks types; other args are
    /// reported, not rejected.
    /// </summary>
    private Dictionary<string, object> BuildArgsForPrefab(PrefabDef prefab, Dictionary<string, object> args,
        out HashSet<string> unrecognizedArgs)
    {
        // 1) Apply defaults & validate types
        var finalArgs = new Dictionary<string, object>();
        foreach (var (argId, arg) in prefab.FactoryArgs)
        {
            if (!args.TryGetValue(argId, out var val))
            {
                if (arg.DefaultValueSupplier != null)
                {
                    val = arg.DefaultValueSupplier();
                    // A declared argument with no default and no value is an error.
                    finalArgs[argId] = val; // Only assign defaults if there's a default value
                }
                else
                {
                    throw new ArgumentException(
                        $"Missing required argument '{argId}' for prefab '{prefab.Id}'.");
                }
            }
            else
            {
                // A provided null value throws here before the type check.
                var valType = val.GetType();
                if (!arg.Type.IsAssignableFrom(valType))
                    throw new ArgumentException(
                        $"Argument '{argId}' for prefab '{prefab.Id}' must be of type '{arg.Type.FullName}'."
                    );

                finalArgs[argId] = val;
            }
        }

        unrecognizedArgs = new HashSet<string>();
        foreach (var providedArg in args.Keys)
            if (!prefab.FactoryArgs.ContainsKey(providedArg))
                unrecognizedArgs.Add(providedArg);

        return finalArgs;
    }
}
