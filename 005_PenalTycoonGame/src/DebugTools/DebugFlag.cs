using MempoolECS = PenalTycoon.Core.ECS;
using PenalTycoon.Core.ECS;

namespace PenalTycoon.Game.DebugTools;

/// <summary>
/// Holds whether debug mode is enabled
/// </summary>
class DebugFlag : MempoolECS.IComponent
{
    /// <summary>
    /// Starts off; only DebugFlagSystem toggles it.
    /// </summary>
    public bool Enabled = false;
}
