/*
 * Draws a text overlay in the top-left corner while the first DebugFlag component is enabled. Each
 * frame it gathers lines from every IDebugOverlayComponent on every entity, measures them to size
 * a translucent black backdrop, then draws the backdrop and the lines in one sprite batch. The
 * backdrop uses a 1x1 white texture that is created on first draw and tinted by the draw colour.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MempoolECS = PenalTycoon.Core.ECS;
using PenalTycoon.Core;
using PenalTycoon.Core.ECS;

namespace PenalTycoon.Game.DebugTools.DebugOverlay;

/// <summary>
/// Should only be used for debug mode
/// </summary>
class DebugOverlaySystem : IRenderSystem
{
    private readonly SpriteBatch _spriteBatch;
    private readonly SpriteFont _font;
    private readonly World _world;

    public DebugOverlaySystem(SpriteBatch spriteBatch, SpriteFont font, World world)
    {
        _spriteBatch = spriteBatch;
        _font = font;
        _world = world;

        _solid = new(GetSolidTexture);
    }

    public void Draw(World world, double deltaTime)
    {
        // Only draw if debug mode is on...
        if (!IsDebugEnabled(world)) return;

        var lines = new List<string>();

        // Collect from all entities that have debug info
        foreach (var entity in _world.EntitiesWith<IDebugOverlayComponent>(true))
        {
            foreach (var d in entity.GetAll<IDebugOverlayComponent>())
            {
                lines.AddRange(d.ProvideDebugLines());
            }
        }

        // Size of the overlay box
        var size = Vector2.Zero;
        // The box width is the widest line and its height is the sum of the line heights; e.g.
        // lines measuring 120x20 and 80x20 give a 120x40 box.
        foreach (var line in lines)
        {
            var measure = _font.MeasureString(line);
            if (measure.X > size.X)
                size.X = measure.X;
            size.Y += measure.Y;
        }

        var rect = new Rectangle(0, 0, (int)(size.X), (int)(size.Y));

        _spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, null);
        // Drawn before the text so the text sits on top under deferred sorting; an alpha of 180
        // out of 255 leaves the backdrop partly see-through.
        _spriteBatch.Draw(_solid.Value, rect, new Color(0, 0, 0, 180)); // dark backdrop

        // Draw lines
        var pos = new Vector2(0, 0);
        foreach (var line in lines)
        {
            _spriteBatch.DrawString(_font, line, pos, Color.White);
            pos.Y += _font.LineSpacing;
        }

        _spriteBatch.End();
    }

    private bool IsDebugEnabled(World world)
    {
        // A missing flag entity counts as disabled, so the overlay stays off until a DebugFlag
        // exists.
        var dbg = world.EntitiesWith<DebugFlag>(false).FirstOrDefault()?.Get<DebugFlag>();
        return dbg?.Enabled == true;
    }

    private Lazy<Texture2D> _solid;

    /// <summary>
    /// Dummy pixel to draw rect
    /// </summary>
    private Texture2D GetSolidTexture()
    {
        var solid = new Texture2D(_spriteBatch.GraphicsDevice, 1, 1);
        // A white pixel lets the colour passed to Draw set the final tint.
        solid.SetData([Color.White]);
        return solid;
    }
}
