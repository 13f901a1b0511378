/*
 * Declares the namespaced ids for each sprite image Bootstrapper loads, all in the MainContent
 * namespace. Unlike PrefabIds, each Id is a literal string equal to its image's file name without
 * the Sprites/ folder and the .png extension, so a field can be renamed without changing its id.
 * Bootstrapper passes each field to RegisterSprite with its file path. After that it refers to the
 * image only through these ids, in WallSprites sets and prefab arguments.
 */
using PenalTycoon.Core;

namespace PenalTycoon.MainContent;

public static class SpriteIds
{
    public static NamespacedId PrisonerIdle = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "prisoner_idle",
    };

    public static NamespacedId Dirt = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "dirt",
    };

    public static NamespacedId Grass = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "grass",
    };

    public static NamespacedId Concrete = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "concrete",
    };

    public static NamespacedId BrickWallBody = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_body",
    };

    /// <summary>
    /// C_L and C_R are the left and right caps; Bootstrapper also uses them, rotated a quarter
    /// turn, for the vertical cap positions.
    /// </summary>
    public static NamespacedId BrickWallLeftCap = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_C_L",
    };

    public static NamespacedId BrickWallRightCap = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_C_R",
    };

    public static NamespacedId BrickWallJunction = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_junction",
    };

    /// <summary>
    /// The four brick L ids end in TL, TR, BR and BL, and the T ids below end in T, R, B and L.
    /// </summary>
    public static NamespacedId BrickWallLTopLeft = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_L_TL",
    };

    public static NamespacedId BrickWallLTopRight = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_L_TR",
    };

    public static NamespacedId BrickWallLBottomRight = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_L_BR",
    };

    public static NamespacedId BrickWallLBottomLeft = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_L_BL",
    };

    public static NamespacedId BrickWallTTop = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_T_T",
    };

    public static NamespacedId BrickWallTRight = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_T_R",
    };

    public static NamespacedId BrickWallTBottom = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_T_B",
    };

    public static NamespacedId BrickWallTLeft = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_T_L",
    };

    public static NamespacedId BrickWallCross = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "brick_wall_cross",
    };

    /// <summary>
    /// Fences have separate horizontal and vertical body and junction images instead of rotated
    /// ones.
    /// </summary>
    public static NamespacedId FenceHorizontalBody = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "fence_horizontal_body",
    };

    public static NamespacedId FenceVerticalBody = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "fence_vertical_body",
    };

    public static NamespacedId FenceHorizontalJunction = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "fence_horizontal_junction",
    };

    public static NamespacedId FenceVerticalJunction = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "fence_vertical_junction",
    };

    /// <summary>
    /// Only the top L corners exist for fences; Bootstrapper reuses them for the bottom L positions
    /// and for two of the T positions.
    /// </summary>
    public static NamespacedId FenceLTopLeft = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "fence_L_TL",
    };

    public static NamespacedId FenceLTopRight = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "fence_L_TR",
    };

    public static NamespacedId FenceCross = new()
    {
        Namespace = Constants.MainContentNamespace,
        Id = "fence_cross",
    };
}
