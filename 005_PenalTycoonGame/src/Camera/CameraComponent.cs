/*
 * Wraps a Camera2D in an ECS component, building the camera from the given viewport and map.
 */
using PenalTycoon.Core.ECS;
using Microsoft.Xna.Framework.Graphics;
using PenalTycoon.Core.MapTile;

namespace PenalTycoon.Game.Camera;

class CameraComponent : IComponent
{
    public Camera2D Camera;

    public CameraComponent(Viewport viewport, WorldMap map)
    {
        Camera = new Camera2D(viewport, map);
    }
}
