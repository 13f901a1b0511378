/*
 * Flips the shared DebugFlag component's Enabled value when F12 goes from up to down, using the
 * previous frame's keyboard state kept between calls.
 */
using PenalTycoon.Core;
using PenalTycoon.Core.ECS;
using Microsoft.Xna.Framework.Input;

namespace PenalTycoon.Game.DebugTools;

class DebugFlagSystem : ILogicSystem
{
    private World _world;

    private KeyboardState _prevKeyboard;

    public DebugFlagSystem(World world)
    {
        _world = world;

        // The flag component is looked up on the first F12 press, not at construction, and that
        // same instance is reused for every later toggle.
        _debugFlag = new(GetDebugFlag);
    }

    public void Update(World world, double deltaTime)
    {
        var keyboard = Keyboard.GetState();
        if (IsKeyJustPressed(keyboard, _prevKeyboard, Keys.F12)) _debugFlag.Value.Enabled = !_debugFlag.Value.Enabled;

        _prevKeyboard = keyboard;
    }

    private bool IsKeyJustPressed(KeyboardState current, KeyboardState previous, Keys key)
    {
        return current.IsKeyDown(key) && previous.IsKeyUp(key);
    }

    private Lazy<DebugFlag> _debugFlag;

    private DebugFlag GetDebugFlag()
    {
        var debugFlagEntities = _world.EntitiesWith<DebugFlag>(false).FirstOrDefault();
        return debugFlagEntities.Get<DebugFlag>();
    }
}
