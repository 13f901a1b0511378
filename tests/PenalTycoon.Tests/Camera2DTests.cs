/*
 * Checks the camera against an 800 by 480 viewport over a 30-tile dirt map: that screen and world
 * conversions invert each other, what the visible rectangle covers at a given zoom, and how
 * clamping bounds the position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PenalTycoon.Game.Camera;

namespace PenalTycoon.Tests;

public class Camera2DTests
{
    private static Camera2D Camera() => new CameraComponent(new Viewport(0, 0, 800, 480), GameWorld.WithMap(30).Map).Camera;

    [Fact]
    public void WorldAndScreenConversionsUndoEachOther()
    {
        var camera = Camera();
        camera.Position = new Vector2(1000, 600);
        camera.Zoom = 0.5f;
        camera.Rotation = 0.3f;

        // The camera position always lands on the viewport centre, (400, 240), whatever the zoom
        // and rotation, so the round trip below is the real test of the rotation.
        Assert.Equal(new Vector2(400, 240), camera.WorldToScreen(camera.Position));
        var back = camera.ScreenToWorld(camera.WorldToScreen(new Vector2(130, 70)));
        Assert.Equal(130, back.X, 0.01f);
        Assert.Equal(70, back.Y, 0.01f);
    }

    [Fact]
    public void VisibleRectAtHalfZoomCoversTwiceTheViewport()
    {
        var camera = Camera();
        camera.Position = new Vector2(1000, 600);
        camera.Zoom = 0.5f;
        // At zoom 0.5 the view spans 800 / 0.5 = 1600 by 480 / 0.5 = 960, so the left edge is 1000
        // - 800 = 200 and the top is 600 - 480 = 120.
        Assert.Equal(new Rectangle(200, 120, 1600, 960), camera.GetVisibleWorldRect());
    }

    [Fact]
    public void ClampKeepsTheCentreInsideTheMap()
    {
        var camera = Camera();
        camera.Position = new Vector2(-50, 5000);
        camera.ClampToBounds();
        // Clamping bounds each axis separately: the negative x is raised to 0 and the oversized y
        // is lowered to 30 * 128.
        Assert.Equal(new Vector2(0, 30 * 128), camera.Position);
    }
}
