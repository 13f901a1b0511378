using PenalTycoon.Core;

namespace PenalTycoon.Tests;

/// <summary>
/// The world that Game1.Initialize sets up: the three plug-ins bootstrapped in its order.
/// </summary>
internal static class GameWorld
{
    internal static World Create()
    {
        var world = new World();
        new PenalTycoon.Base.Bootstrapper().Initialize(world);
        new PenalTycoon.MainContent.Bootstrapper().Initialize(world);
        new PenalTycoon.DefaultTextureAtlasBuilder.Bootstrapper().Initialize(world);
        return world;
    }

    /// <summary>
    /// The same world with the square dirt map that Game1 creates before the demo prison.
    /// </summary>
    internal static World WithMap(int size)
    {
        var world = Create();
        world.CreateWorldMap(size, size, PenalTycoon.MainContent.PrefabIds.DirtTile);
        return world;
    }
}
