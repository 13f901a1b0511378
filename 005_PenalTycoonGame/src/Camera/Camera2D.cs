/*
 * Holds a 2D camera's position, zoom, rotation and floor, and builds the matrix that maps world
 * coordinates to screen pixels with the camera's position at the viewport centre. The screen and
 * world conversions apply that matrix or its inverse. The visible rectangle comes from the
 * viewport size divided by zoom. ClampToBounds keeps Position inside WorldBounds, which by default
 * are sized from the map at 128 world units per tile and cached on first read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PenalTycoon.Core.MapTile;

namespace PenalTycoon.Game.Camera;

class Camera2D
{
    public Vector2 Position { get; set; } = Vector2.Zero;
    public float Zoom { get; set; } = 1f;
    public float Rotation { get; set; } // radians
    public int Floor { get; set; } = 0;
    public Viewport Viewport;

    public System.Drawing.RectangleF? WorldBounds
    {
        get
        {
            // A rectangle given through the setter takes priority; once the map-derived rectangle
            // is cached, later reads return it without looking at the map's size again.
            if (_worldBounds != null) return _worldBounds;
            if (_map != null)
            {
                int w = _map.Width * 128;
                int h = _map.Height * 128;

                _worldBounds = new System.Drawing.RectangleF(0, 0, w, h);
            }
            return _worldBounds;
        }
        set => _worldBounds = value;
    }
    private System.Drawing.RectangleF? _worldBounds;
    private WorldMap? _map;

    public Camera2D(Viewport viewport, WorldMap map)
    {
        Viewport = viewport;
        _map = map;
    }

    public Matrix GetTransform()
    {
        // Order matters: shift the camera position to the origin, rotate, scale by Zoom, then move
        // to the viewport centre. For example, with Position (100,50), zoom 2 and an 800x600
        // viewport, world (110,50) becomes (10,0), then (20,0), then screen (420,300).
        return Matrix.CreateTranslation(new Vector3(-Position, 0)) *
            Matrix.CreateRotationZ(Rotation) *
            Matrix.CreateScale(Zoom, Zoom, 1) *
            Matrix.CreateTranslation(new Vector3(Viewport.Width * 0.5f, Viewport.Height * 0.5f, 0));
    }

    public Vector2 ScreenToWorld(Vector2 screenPos)
    {
        return Vector2.Transform(screenPos, Matrix.Invert(GetTransform()));
    }

    public Vector2 WorldToScreen(Vector2 worldPos)
    {
        return Vector2.Transform(worldPos, GetTransform());
    }

    public Rectangle GetVisibleWorldRect()
    {
        // Rotation is not taken into account here; e.g. an 800-pixel-wide viewport at zoom 0.5
        // gives halfWidth 800, so 1600 world units are visible across.
        var halfWidth = Viewport.Width / Zoom / 2f;
        var halfHeight = Viewport.Height / Zoom / 2f;

        return new Rectangle(
            (int)(Position.X - halfWidth),
            (int)(Position.Y - halfHeight),
            (int)(halfWidth * 2),
            (int)(halfHeight * 2)
        );
    }

    public void ClampToBounds()
    {
        // Only the camera centre is clamped, so near an edge up to half the view can still lie
        // outside the bounds.
        if (WorldBounds == null) return;

        var bounds = WorldBounds.Value;
        var minX = bounds.Left;
        var maxX = bounds.Right;
        var minY = bounds.Top;
        var maxY = bounds.Bottom;

        Position = new Vector2(
            Math.Clamp(Position.X, minX, maxX),
            Math.Clamp(Position.Y, minY, maxY));
    }
}
