using PenalTycoon.Core.ECS;

namespace PenalTycoon.Core.Prefab;

public class PrefabDef
{
    /// <summary>
    /// A small record describing one constructor argument.
    /// </summary>
    public class ArgDef
    {
        public delegate object Supplier();

        public required Type Type { get; init; }
        /// <summary>
        /// Invoked once per creation, so each entity gets a fresh default value.
        /// </summary>
        public Supplier        DefaultValueSupplier { get; init; }      // null if there is no default
        public string Description { get; init; }
    }


    /// <summary>
    /// Maps the named args given to a derived prefab to the value of one base prefab argument.
    /// </summary>
    public delegate object ArgMapper(Dictionary<string, object> args);
    
    /// <summary>
    /// A prefab factory is nothing but a function of the world + a pack of parts to construct the prefab with.
    /// </summary>
    public delegate Entity PrefabFactory(World world, Entity baseEntity, Dictionary<string, object> args);
    
    public required NamespacedId Id { get; init; }
    public string SourceMod { get; init; }
    public string Description { get; init; }
    
    /// <summary>
    /// Defines whether we want to construct an entity out of this prefab or not.
    /// Abstract prefabs can be seen as constructor function shells.
    /// If this is set to <c>true</c>, we'll throw an exception when attempting to create an entity from this prefab.
    /// </summary>
    public bool IsAbstract { get; init; } = false;

    /// <summary>
    /// Requirements when the prefab function is invoked. Used for error handling and documentation via editor.
    /// </summary>
    public required Dictionary<string, ArgDef> FactoryArgs { get; init; }
    /// <summary>
    /// For each base prefab id, the mappers that compute that base's arguments from the derived
    /// prefab's arguments.
    /// </summary>
    public Dictionary<NamespacedId, Dictionary<string, ArgMapper>> BasePrefabs { get; init; } = new();
    /// <summary>
    /// The default factory returns the entity unchanged, useful for pure argument or inheritance
    /// shells.
    /// </summary>
    public PrefabFactory Factory { get; init; } = (world, entity, args) => entity;

    public override string ToString() => $"PrefabId = {Id}, Description = {Description}, SourceMod = {SourceMod}";
}
