/*
 * Declares the namespaced ids under which Bootstrapper registers its six prefabs, all in the
 * MainContent namespace from Constants. Each Id comes from its field's own name through nameof, so
 * renaming a field also changes the id string it carries.
 */
using PenalTycoon.Core;

namespace PenalTycoon.MainContent;

public static class PrefabIds
{
    public static NamespacedId Prisoner = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = nameof(Prisoner),
    };

    public static NamespacedId DirtTile = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = nameof(DirtTile),
    };

    public static NamespacedId GrassTile = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = nameof(GrassTile),
    };

    public static NamespacedId ConcreteTile = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = nameof(ConcreteTile),
    };

    public static NamespacedId BrickWall = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = nameof(BrickWall),
    };

    public static NamespacedId Fence = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = nameof(Fence),
    };
}
