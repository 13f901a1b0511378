/*
 * Holds one map cell's tiles keyed by floor index and picks the tile shown for a floor, falling
 * back to the nearest lower floor at or above ground, or to the nearest higher floor below it.
 */
using PenalTycoon.Core.Prefab;

namespace PenalTycoon.Core.MapTile;

public abstract class TileAbstractStack<T>
{
    public readonly int TileX;
    public readonly int TileY;
    public readonly Dictionary<int, T> Floors = new();

    public TileAbstractStack(int tileX, int tileY)
    {
        TileX = tileX;
        TileY = tileY;
    }

    /// <summary>
    /// Example: with floors {0, 2}, z = 5 checks 5, 4 and 3, then returns floor 2; if Floors is
    /// empty, Min or Max throws before the loop.
    /// </summary>
    public T GetVisibleTileForFloor(int z)
    {
        if (Floors.TryGetValue(z, out var exactTile))
            return exactTile;

        if (z >= 0)
        {
            var pos = Floors.Keys.Min();
            for (var lay = z; lay >= pos; lay--)
                if (Floors.TryGetValue(lay, out var tile))
                    return tile;
        }
        else
        {
            var neg = Floors.Keys.Max();
            for (var lay = z; lay <= neg; lay++)
                if (Floors.TryGetValue(lay, out var tile))
                    return tile;
        }

        throw new InvalidOperationException(
            $"No tile found for floor {z} at position ({TileX}, {TileY}).");
    }

    public T GetExactTileForFloor(int z)
    {
        if (Floors.TryGetValue(z, out var exactTile))
            return exactTile;

        return default;
    }
}
