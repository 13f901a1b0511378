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
}
