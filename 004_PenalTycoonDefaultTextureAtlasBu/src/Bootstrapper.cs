/*
 * Adds one TextureAtlasBuilderSystem to the world at plugin start-up and always reports successful
 * initialization.
 */
using PenalTycoon.Core;
using PenalTycoon.Core.ECS;
using PenalTycoon.Core.PluginSupport;

namespace PenalTycoon.DefaultTextureAtlasBuilder
{
    public class Bootstrapper : IPluginBootstrapper
    {
        public bool Initialize(World world)
        {
            world.AddSystem(new TextureAtlasBuilderSystem());
            return true;
        }
    }
}
