/*
 * Contract for setting up a plugin against a World, reporting success as a bool.
 */
namespace PenalTycoon.Core.PluginSupport
{
    public interface IPluginBootstrapper
    {
        public bool Initialize(World world);
    }
}
