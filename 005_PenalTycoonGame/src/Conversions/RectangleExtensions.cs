/*
 * Converts between MonoGame and core rectangles by casting each field; negative MonoGame values
 * wrap when cast to uint.
 */
using MonoRect = Microsoft.Xna.Framework.Rectangle;
using CoreRect = PenalTycoon.Core.Geometry.Rectangle;

namespace PenalTycoon.Game.Conversions;

static class RectangleExtensions
{
    public static CoreRect ToCore(this MonoRect r) => new((uint)r.X, (uint)r.Y, (uint)r.Width, (uint)r.Height);

    public static MonoRect ToXna(this CoreRect r) => new((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
}
