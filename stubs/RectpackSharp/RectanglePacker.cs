// Stand-in for the RectpackSharp package, which the registry does not serve. It holds only what
// TextureAtlasBuilderSystem calls, and packs with plain shelves of its own.
namespace RectpackSharp;

public struct PackingRectangle
{
    public uint X;
    public uint Y;
    public uint Width;
    public uint Height;
    public int Id;

    public PackingRectangle(uint x, uint y, uint width, uint height, int id = 0)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
        Id = id;
    }
}

public enum PackingHints
{
    FindBest,
}

public static class RectanglePacker
{
    /// <summary>
    /// Places every rectangle so that none overlaps another, tallest first on shelves that are
    /// filled left to right. FindBest tries each shelf width that the rectangles can end on and
    /// keeps the one whose bounds have the smallest area. The array is left sorted by height.
    /// </summary>
    public static void Pack(Span<PackingRectangle> rectangles, out PackingRectangle bounds, PackingHints packingHint)
    {
        rectangles.Sort((a, b) => b.Height.CompareTo(a.Height));

        uint maxWidth = 0;
        foreach (var rectangle in rectangles)
            maxWidth = Math.Max(maxWidth, rectangle.Width);

        uint bestShelfWidth = maxWidth;
        ulong bestArea = ulong.MaxValue;
        uint rowWidth = 0;
        foreach (var rectangle in rectangles)
        {
            rowWidth += rectangle.Width;
            var shelfWidth = Math.Max(maxWidth, rowWidth);
            var size = PlaceOnShelves(rectangles, shelfWidth);
            var area = (ulong)size.Width * size.Height;
            if (area < bestArea)
            {
                bestArea = area;
                bestShelfWidth = shelfWidth;
            }
        }

        bounds = PlaceOnShelves(rectangles, bestShelfWidth);
    }

    private static PackingRectangle PlaceOnShelves(Span<PackingRectangle> rectangles, uint shelfWidth)
    {
        uint x = 0, y = 0, shelfHeight = 0, width = 0;
        for (var i = 0; i < rectangles.Length; i++)
        {
            if (x > 0 && x + rectangles[i].Width > shelfWidth)
            {
                x = 0;
                y += shelfHeight;
                shelfHeight = 0;
            }
            rectangles[i].X = x;
            rectangles[i].Y = y;
            x += rectangles[i].Width;
            width = Math.Max(width, x);
            shelfHeight = Math.Max(shelfHeight, rectangles[i].Height);
        }
        return new PackingRectangle(0, 0, width, y + shelfHeight);
    }
}
