/*
 * Checks that rotation values snap exact quarter turns to named modes and wrap other angles into
 * range, that namespaced ids split at the first slash and reject malformed text, and that a
 * quarter turn swaps a rectangle's bounding width and height.
 */
using PenalTycoon.Core;
using PenalTycoon.Core.Geometry;
using static PenalTycoon.Core.Geometry.RotationValue;

namespace PenalTycoon.Tests;

public class GeometryAndIdTests
{
    [Fact]
    public void RotationAnglesAreNormalisedAndPickTheirMode()
    {
        // Only an angle that equals a quarter turn exactly gets a named mode. Rotate270 is stored
        // as -π/2, so angles are kept in a signed range around zero.
        Assert.Equal(RotationMode.Rotate90, new RotationValue(MathF.PI / 2).Mode);
        Assert.Equal(RotationMode.Rotate180, new RotationValue(-MathF.PI).Mode);
        Assert.Equal(-MathF.PI / 2, new RotationValue(RotationMode.Rotate270).Angle);

        // 2.5π wraps to π/2, yet the mode stays Custom, so the mode is picked from the angle as
        // given and not from the wrapped one.
        var wrapped = new RotationValue(2.5f * MathF.PI);
        Assert.Equal(RotationMode.Custom, wrapped.Mode);
        Assert.Equal(MathF.PI / 2, wrapped.Angle, 0.0001f);
        Assert.Equal(-MathF.PI / 2, new RotationValue(-2.5f * MathF.PI).Angle, 0.0001f);
        // Custom has no angle of its own, so it cannot be built from the mode alone.
        Assert.Throws<ArgumentException>(() => new RotationValue(RotationMode.Custom));
    }

    [Fact]
    public void NamespacedIdParsesAtTheFirstSlash()
    {
        // Only the first slash splits the text, so "walls/brick" keeps its inner slash as part of
        // the id.
        var id = NamespacedId.Parse("MainContent/walls/brick");
        Assert.Equal(("MainContent", "walls/brick"), (id.Namespace, id.Id));

        // Blank text throws ArgumentException, while text with no slash or an empty side throws
        // FormatException.
        Assert.Throws<ArgumentException>(() => NamespacedId.Parse(" "));
        foreach (var bad in new[] { "brick", "/brick", "MainContent/" })
            Assert.Throws<FormatException>(() => NamespacedId.Parse(bad));
    }

    [Fact]
    public void QuarterTurnSwapsTheBoundingSize()
    {
        var bounds = Utils.RotateAndBoundRectangle(new Rectangle(0, 0, 96, 32), MathF.PI / 2);
        Assert.Equal((32u, 96u), (bounds.Width, bounds.Height));
    }
}
