using PenalTycoon.Core.ECS;
using System.Collections.Generic;

namespace PenalTycoon.Game.DebugTools.DebugOverlay;

/// <summary>
/// Components that implement this expose debug info for the overlay.
/// </summary>
interface IDebugOverlayComponent : IComponent
{
    /// <summary>
    /// Called every overlay frame, so it should be cheap; each string is one line of text.
    /// </summary>
    List<string> ProvideDebugLines();
}
