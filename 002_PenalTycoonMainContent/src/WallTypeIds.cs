/*
 * Declares the wall type ids that Bootstrapper passes first to each WallSprites set; Fence has the
 * same namespace and Id as PrefabIds.Fence.
 */
using PenalTycoon.Core;

namespace PenalTycoon.MainContent;

public static class WallTypeIds
{
    public static NamespacedId Brick = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = nameof(Brick),
    };

    public static NamespacedId Fence = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = nameof(Fence),
    };
}
