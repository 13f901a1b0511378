/*
 * Each update drives the first camera entity from input: arrow or WASD keys pan, the wheel or
 * plus/minus keys zoom within 0.1 to 1.0, and PageUp/PageDown step the floor once per press. An
 * entity carrying CameraTargetTag and a Position then overrides panning by snapping the camera
 * onto it, and the result is clamped to the world bounds. Wheel and keyboard values are kept
 * between calls to turn absolute state into per-frame changes.
 */
using Microsoft.Xna.Framework.Input;
using PenalTycoon.Core;
using PenalTycoon.Core.ECS;
using MempoolECS = PenalTycoon.Core.ECS;
using PenalTycoon.Core.ECS.Component;

namespace PenalTycoon.Game.Camera;

class CameraSystem : ILogicSystem
{
    private MouseState _lastMouse;
    private int _lastScroll;
    private KeyboardState _prevKeyboard;

    public void Update(World world, double deltaTime)
    {
        var entity = world.EntitiesWith<CameraComponent>(false).FirstOrDefault();
        if (entity == null) return;

        var cam = entity.Get<CameraComponent>().Camera;

        var mouse = Mouse.GetState();
        var keyboard = Keyboard.GetState();

        // WASD + arrow keys panning
        float panSpeed = 500 * (float)deltaTime / cam.Zoom; // adjust speed
        var move = System.Numerics.Vector2.Zero;

        // Later checks overwrite earlier ones on the same axis, so holding opposite keys moves
        // down or right.
        if (keyboard.IsKeyDown(Keys.W) || keyboard.IsKeyDown(Keys.Up)) move.Y =  -panSpeed;
        if (keyboard.IsKeyDown(Keys.S) || keyboard.IsKeyDown(Keys.Down)) move.Y = panSpeed;
        if (keyboard.IsKeyDown(Keys.A) || keyboard.IsKeyDown(Keys.Left)) move.X = -panSpeed;
        if (keyboard.IsKeyDown(Keys.D) || keyboard.IsKeyDown(Keys.Right)) move.X = panSpeed;

        if (move != System.Numerics.Vector2.Zero) cam.Position += move;

        // Zoom with mouse wheel
        var scroll = mouse.ScrollWheelValue;
        // ScrollWheelValue is cumulative, so only the change since the last frame counts; a
        // 120-step notch adds 0.18 zoom.
        var scrollDelta = (scroll - _lastScroll) * 0.0015f; // zoom speed
        float zoomSpeed = 1.5f * (float)deltaTime;
        // A held zoom key replaces the wheel delta for this frame instead of adding to it, and
        // minus wins if both are held.
        if (keyboard.IsKeyDown(Keys.OemPlus) || keyboard.IsKeyDown(Keys.Add)) scrollDelta = zoomSpeed;
        if (keyboard.IsKeyDown(Keys.OemMinus) || keyboard.IsKeyDown(Keys.Subtract)) scrollDelta = -zoomSpeed;
        cam.Zoom = Math.Clamp(cam.Zoom + scrollDelta, 0.1f, 1.0f);
        _lastScroll = scroll;

        // Floor up/down
        if (IsKeyJustPressed(keyboard, _prevKeyboard, Keys.PageUp)) cam.Floor++;
        if (IsKeyJustPressed(keyboard, _prevKeyboard, Keys.PageDown)) cam.Floor--;

        // Lock follow target
        var targeted = world.EntitiesWith<CameraTargetTag, MempoolECS.Component.Position>().FirstOrDefault();
        if (targeted != null)
        {
            var t = targeted.Get<MempoolECS.Component.Position>();
            cam.Position = new System.Numerics.Vector2((float)t.X, (float)t.Y);
        }

        // Runs after the follow snap, so a followed position is clamped too.
        cam.ClampToBounds();

        _prevKeyboard = keyboard;
    }

    private bool IsKeyJustPressed(KeyboardState current, KeyboardState previous, Keys key)
    {
        return current.IsKeyDown(key) && previous.IsKeyUp(key);
    }
}

class CameraTargetTag : MempoolECS.IComponent
{

}
