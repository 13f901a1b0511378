/*
 * Covers the texture atlas building blocks: sub-image copying and bounds, image equality,
 * duplicate and missing ids in the atlas and the holder, and the rules by which the builder
 * decides whether a cached atlas must be rebuilt.
 */
using PenalTycoon.Core;
using PenalTycoon.Core.Geometry;
using PenalTycoon.Core.TextureAtlasSupport;

namespace PenalTycoon.Tests;

public class TextureAtlasSupportTests
{
    private static readonly NamespacedId Sprite = new() { Namespace = "Test", Id = "sprite" };

    /// <summary>
    /// Fills an image with bytes counting up from first, four per pixel, so every byte reveals its
    /// own offset.
    /// </summary>
    private static RawImage Image(uint width, uint height, byte first = 0) =>
        new(width, height, Enumerable.Range(first, (int)(width * height * 4)).Select(i => (byte)i).ToArray());

    /// <summary>
    /// Wraps an image in a lazy supplier with an optional last-modified time, the two things the
    /// rebuild check looks at.
    /// </summary>
    private static TextureSupplier Supplier(RawImage image, DateTime? lastModified) => new(new Lazy<RawImage>(image), lastModified: lastModified);

    private static TextureHolder Holder(params TextureSupplier[] suppliers)
    {
        var holder = new TextureHolder();
        for (var i = 0; i < suppliers.Length; i++)
            holder.Register(new NamespacedId { Namespace = "Test", Id = i.ToString() }, suppliers[i]);
        return holder;
    }

    [Fact]
    public void SubImageCopiesItsRowsAndStaysInBounds()
    {
        var image = Image(3, 2);
        var sub = image.GetSubImage(1, 1, 2, 1);
        // A row of the 3 by 2 image spans 3 * 4 = 12 bytes. The sub-image at (1, 1), 2 pixels
        // wide, starts at 12 + 4 = 16 and copies 8 bytes, 16 to 23.
        Assert.Equal(Enumerable.Range(16, 8).Select(i => (byte)i), sub.Pixels);
        // x = 2 with width 2 would reach column 4 of a 3-wide image, so it throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => image.GetSubImage(2, 0, 2, 1));
    }

    [Fact]
    public void ImagesAreEqualBySizeAndPixels()
    {
        Assert.Equal(Image(2, 1), Image(2, 1));
        Assert.Equal(Image(2, 1).GetHashCode(), Image(2, 1).GetHashCode());
        Assert.NotEqual(Image(2, 1), Image(1, 2));
        // Images of the same size but with pixels shifted by one are unequal, so equality compares
        // the pixel bytes, not only the dimensions.
        Assert.NotEqual(Image(2, 1), Image(2, 1, first: 1));
    }

    [Fact]
    public void AtlasAndHolderRefuseDuplicatesAndMissingIds()
    {
        var atlas = new TextureAtlas<RawImage>(Image(1, 1));
        atlas.Register(Sprite, new Rectangle(0, 0, 1, 1), null);
        // A second frame under an existing id throws rather than replacing the first.
        Assert.Throws<InvalidOperationException>(() => atlas.Register(Sprite, new Rectangle(0, 0, 1, 1), null));
        Assert.Null(atlas.GetMetadata(Sprite).LastModified);
        var other = new NamespacedId { Namespace = "Test", Id = "other" };
        Assert.Throws<KeyNotFoundException>(() => atlas.Get(other));
        Assert.Throws<KeyNotFoundException>(() => atlas.GetMetadata(other));

        var holder = Holder(Supplier(Image(1, 1), null));
        Assert.Throws<InvalidOperationException>(() => holder.Register(holder.GetAllSpriteIds().Single(), Supplier(Image(1, 1), null)));
        Assert.Throws<KeyNotFoundException>(() => holder.Get(other));
    }

    [Fact]
    public void RebuildCheckTrustsEqualTimestampsAndComparesPixelsOtherwise()
    {
        var builder = GameWorld.Create().GetSystemOf<ITextureAtlasBuilderSystem>();
        var monday = new DateTime(2026, 12, 7);
        // Reading this supplier's pixels throws, which proves that the check never loads them when
        // the timestamps match.
        var untouchable = new TextureSupplier(new Lazy<RawImage>(() => throw new InvalidOperationException("pixels read")), lastModified: monday);

        Assert.False(builder.IsRebuildNeeded(Holder(untouchable), Holder(Supplier(Image(1, 1), monday))));
        // One missing timestamp sends the check to the pixels, and identical pixels mean no
        // rebuild.
        Assert.False(builder.IsRebuildNeeded(Holder(Supplier(Image(1, 1), null)), Holder(Supplier(Image(1, 1), monday))));
        // Different timestamps alone do not force a rebuild when the pixels still match.
        Assert.False(builder.IsRebuildNeeded(Holder(Supplier(Image(1, 1), monday.AddDays(1))), Holder(Supplier(Image(1, 1), monday))));
        Assert.True(builder.IsRebuildNeeded(Holder(Supplier(Image(1, 1, first: 1), null)), Holder(Supplier(Image(1, 1), monday))));
        // The sprite is absent from the cached holder, so a rebuild is needed.
        Assert.True(builder.IsRebuildNeeded(Holder(Supplier(Image(1, 1), monday)), Holder()));
    }
}
