/*
 * Registers the main content plugin's assets with a World. Each sprite image goes into the world's
 * texture holder under a namespaced id. Two WallSprites sets are built from those ids, and six
 * prefabs are registered, each configuring one base prefab from PenalTycoon.Base. Initialize
 * drives everything and calls RegisterSprite for each image before it builds the wall sets and
 * prefabs, which refer to images only by id. RegisterSprite reads file timestamps at once but
 * waits to decode pixels until the texture is first requested.
 */
using PenalTycoon.Core;
using PenalTycoon.Core.ECS.Component;
using PenalTycoon.Core.ECS.Component.Wall;
using PenalTycoon.Core.Geometry;
using PenalTycoon.Core.MapTile.Wall;
using PenalTycoon.Core.Prefab;
using PenalTycoon.Core.PluginSupport;
using PenalTycoon.Core.TextureAtlasSupport;
using SkiaSharp;

namespace PenalTycoon.MainContent;

/// <summary>
/// Implements IPluginBootstrapper; all registration happens in Initialize.
/// </summary>
public class Bootstrapper : IPluginBootstrapper
{
    /// <summary>
    /// Fills the world's texture holder and prefab registry, then returns true. No step checks a
    /// result, so the method returns true whenever it returns normally.
    /// </summary>
    public bool Initialize(World world)
    {
        // These paths are relative, so they are resolved against the process's current directory,
        // both for the timestamps and for the later decode.
        this.RegisterSprite(world, SpriteIds.Dirt, "Sprites/dirt.png");
        this.RegisterSprite(world, SpriteIds.Grass, "Sprites/grass.png");
        this.RegisterSprite(world, SpriteIds.Concrete, "Sprites/concrete.png");

        // Thirteen brick images; the vertical variants come from rotation below rather than from
        // their own files.
        this.RegisterSprite(world, SpriteIds.BrickWallBody, "Sprites/brick_wall_body.png");
        this.RegisterSprite(world, SpriteIds.BrickWallLeftCap, "Sprites/brick_wall_C_L.png");
        this.RegisterSprite(world, SpriteIds.BrickWallRightCap, "Sprites/brick_wall_C_R.png");
        this.RegisterSprite(world, SpriteIds.BrickWallJunction, "Sprites/brick_wall_junction.png");
        this.RegisterSprite(world, SpriteIds.BrickWallLTopLeft, "Sprites/brick_wall_L_TL.png");
        this.RegisterSprite(world, SpriteIds.BrickWallLTopRight, "Sprites/brick_wall_L_TR.png");
        this.RegisterSprite(world, SpriteIds.BrickWallLBottomRight, "Sprites/brick_wall_L_BR.png");
        this.RegisterSprite(world, SpriteIds.BrickWallLBottomLeft, "Sprites/brick_wall_L_BL.png");
        this.RegisterSprite(world, SpriteIds.BrickWallTTop, "Sprites/brick_wall_T_T.png");
        this.RegisterSprite(world, SpriteIds.BrickWallTRight, "Sprites/brick_wall_T_R.png");
        this.RegisterSprite(world, SpriteIds.BrickWallTBottom, "Sprites/brick_wall_T_B.png");
        this.RegisterSprite(world, SpriteIds.BrickWallTLeft, "Sprites/brick_wall_T_L.png");
        this.RegisterSprite(world, SpriteIds.BrickWallCross, "Sprites/brick_wall_cross.png");

        // Fence images come in separate horizontal and vertical body and junction files, so the
        // fence set below applies no rotation.
        this.RegisterSprite(world, SpriteIds.FenceHorizontalBody, "Sprites/fence_horizontal_body.png");
        this.RegisterSprite(world, SpriteIds.FenceVerticalBody, "Sprites/fence_vertical_body.png");
        this.RegisterSprite(world, SpriteIds.FenceHorizontalJunction, "Sprites/fence_horizontal_junction.png");
        this.RegisterSprite(world, SpriteIds.FenceVerticalJunction, "Sprites/fence_vertical_junction.png");
        this.RegisterSprite(world, SpriteIds.FenceLTopLeft, "Sprites/fence_L_TL.png");
        this.RegisterSprite(world, SpriteIds.FenceLTopRight, "Sprites/fence_L_TR.png");
        this.RegisterSprite(world, SpriteIds.FenceCross, "Sprites/fence_cross.png");

        // The single image used by the Prisoner prefab below.
        this.RegisterSprite(world, SpriteIds.PrisonerIdle, "Sprites/prisoner_idle.png");

        // The argument order is positional and must match the WallSprites constructor.
        // Horizontal-only images are reused for the vertical pieces through a quarter turn
        // clockwise (Rotate90), so the brick set needs no separate vertical files.
        WallSprites brickWallSprites = new(
            WallTypeIds.Brick,
            new Sprite(SpriteIds.BrickWallBody),
            new Sprite(SpriteIds.BrickWallBody) { Rotation = (RotationValue)RotationValue.RotationMode.Rotate90 },
            new Sprite(SpriteIds.BrickWallLeftCap),
            new Sprite(SpriteIds.BrickWallRightCap),
            new Sprite(SpriteIds.BrickWallLeftCap) { Rotation = (RotationValue)RotationValue.RotationMode.Rotate90 },
            new Sprite(SpriteIds.BrickWallRightCap) { Rotation = (RotationValue)RotationValue.RotationMode.Rotate90 },
            new Sprite(SpriteIds.BrickWallJunction),
            new Sprite(SpriteIds.BrickWallJunction) { Rotation = (RotationValue)RotationValue.RotationMode.Rotate90 },
            new Sprite(SpriteIds.BrickWallLTopLeft),
            new Sprite(SpriteIds.BrickWallLTopRight),
            new Sprite(SpriteIds.BrickWallLBottomRight),
            new Sprite(SpriteIds.BrickWallLBottomLeft),
            new Sprite(SpriteIds.BrickWallTTop),
            new Sprite(SpriteIds.BrickWallTRight),
            new Sprite(SpriteIds.BrickWallTBottom),
            new Sprite(SpriteIds.BrickWallTLeft),
            new Sprite(SpriteIds.BrickWallCross)
        );

        // Same positional order as the brick set, but only seven distinct images fill its
        // seventeen sprite slots. The positions that hold the brick caps take the fence junctions.
        // The bottom-right and bottom-left L positions reuse the top-right and top-left L images.
        // The four T positions alternate between the cross and the top L images.
        WallSprites fenceSprites = new(
            WallTypeIds.Fence,
            new Sprite(SpriteIds.FenceHorizontalBody),
            new Sprite(SpriteIds.FenceVerticalBody),
            new Sprite(SpriteIds.FenceHorizontalJunction),
            new Sprite(SpriteIds.FenceHorizontalJunction),
            new Sprite(SpriteIds.FenceVerticalJunction),
            new Sprite(SpriteIds.FenceVerticalJunction),
            new Sprite(SpriteIds.FenceHorizontalJunction),
            new Sprite(SpriteIds.FenceVerticalJunction),
            new Sprite(SpriteIds.FenceLTopLeft),
            new Sprite(SpriteIds.FenceLTopRight),
            new Sprite(SpriteIds.FenceLTopRight),
            new Sprite(SpriteIds.FenceLTopLeft),
            new Sprite(SpriteIds.FenceCross),
            new Sprite(SpriteIds.FenceLTopRight),
            new Sprite(SpriteIds.FenceCross),
            new Sprite(SpriteIds.FenceLTopLeft),
            new Sprite(SpriteIds.FenceCross)
        );

        // Each prefab takes no factory arguments of its own and maps onto exactly one base prefab.
        // The inner dictionary keys name the arguments handed to that base, and every ArgMapper
        // here ignores its input and returns a constant.
        world.Prefabs.Register(new PrefabDef()
        {
            Id = PrefabIds.Prisoner,
            FactoryArgs = [],
            BasePrefabs = new Dictionary<NamespacedId, Dictionary<string, PrefabDef.ArgMapper>>
            {
                [PenalTycoon.Base.PrefabIds.Renderable] = new Dictionary<string, PrefabDef.ArgMapper>
                {
                    ["Sprite"] = _ => SpriteIds.PrisonerIdle,
                },
            },
        });

        // Dirt gets WalkSpeed 0.5, half the 1 given to grass and concrete; apart from the sprite,
        // this is the only difference between the three floor prefabs.
        world.Prefabs.Register(new PrefabDef()
        {
            Id = PrefabIds.DirtTile,
            FactoryArgs = [],
            BasePrefabs = new Dictionary<NamespacedId, Dictionary<string, PrefabDef.ArgMapper>>
            {
                [PenalTycoon.Base.PrefabIds.Flooring] = new Dictionary<string, PrefabDef.ArgMapper>
                {
                    ["Sprite"] = _ => SpriteIds.Dirt,
                    ["WalkSpeed"] = _ => 0.5f,
                },
            },
        });

        world.Prefabs.Register(new PrefabDef()
        {
            Id = PrefabIds.GrassTile,
            FactoryArgs = [],
            BasePrefabs = new Dictionary<NamespacedId, Dictionary<string, PrefabDef.ArgMapper>>
            {
                [PenalTycoon.Base.PrefabIds.Flooring] = new Dictionary<string, PrefabDef.ArgMapper>
                {
                    ["Sprite"] = _ => SpriteIds.Grass,
                    ["WalkSpeed"] = _ => 1f,
                },
            },
        });

        world.Prefabs.Register(new PrefabDef()
        {
            Id = PrefabIds.ConcreteTile,
            FactoryArgs = [],
            BasePrefabs = new Dictionary<NamespacedId, Dictionary<string, PrefabDef.ArgMapper>>
            {
                [PenalTycoon.Base.PrefabIds.Flooring] = new Dictionary<string, PrefabDef.ArgMapper>
                {
                    ["Sprite"] = _ => SpriteIds.Concrete,
                    ["WalkSpeed"] = _ => 1f,
                },
            },
        });

        // Brick and fence both use the Wall base with IsCapital true. Brick blocks sight (None)
        // and is Solid, while fence leaves sight Full and is Barred. The lambda returns the
        // brickWallSprites value built above rather than building a set on each call.
        world.Prefabs.Register(new PrefabDef()
        {
            Id = PrefabIds.BrickWall,
            FactoryArgs = [],
            BasePrefabs = new Dictionary<NamespacedId, Dictionary<string, PrefabDef.ArgMapper>>
            {
                [PenalTycoon.Base.PrefabIds.Wall] = new Dictionary<string, PrefabDef.ArgMapper>
                {
                    ["Sprites"] = _ => brickWallSprites,
                    ["VisibilityThrough"] = _ => WallVisibilityThrough.None,
                    ["Passability"] = _ => WallPassability.Solid,
                    ["IsCapital"] = _ => true,
                },
            },
        });

        // Differs from the brick wall only in its sprite set, sight and passability values.
        world.Prefabs.Register(new PrefabDef()
        {
            Id = PrefabIds.Fence,
            FactoryArgs = [],
            BasePrefabs = new Dictionary<NamespacedId, Dictionary<string, PrefabDef.ArgMapper>>
            {
                [PenalTycoon.Base.PrefabIds.Wall] = new Dictionary<string, PrefabDef.ArgMapper>
                {
                    ["Sprites"] = _ => fenceSprites,
                    ["VisibilityThrough"] = _ => WallVisibilityThrough.Full,
                    ["Passability"] = _ => WallPassability.Barred,
                    ["IsCapital"] = _ => true,
                },
            },
        });

        return true;
    }

    /// <summary>
    /// Registers one texture under spriteId. The supplier pairs metadata read now with a Lazy
    /// decode, so a missing or unreadable image surfaces only when the Lazy value is first read,
    /// not during Initialize.
    /// </summary>
    private void RegisterSprite(World world, NamespacedId spriteId, string filePath)
    {
        // Timestamps are taken from the file system at registration and are not refreshed when the
        // pixels are decoded later.
        TextureMetadata textureMetadata = new()
        {
            Created = File.GetCreationTime(filePath),
            LastModified = File.GetLastWriteTime(filePath),
            LastAccessed = File.GetLastAccessTime(filePath),
        };

        // A Lazy<T> built with only a factory uses the thread-safe ExecutionAndPublication mode,
        // so the decode runs at most once, and a thrown exception is cached and rethrown on later
        // reads.
        TextureSupplier textureSupplier = new(new Lazy<RawImage>(() =>
        {
            using SKCodec codec = SKCodec.Create(filePath) ?? throw new InvalidOperationException($"Failed to load sprite from {filePath}");
            // The codec's reported size sets the target bitmap; for a 32×32 image the Rgba8888
            // buffer holds 32 × 32 × 4 = 4096 bytes.
            int width = codec.Info.Width;
            int height = codec.Info.Height;

            using SKBitmap bitmap = new(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
            // Decodes straight into the bitmap's pixel buffer, converting to its RGBA 8888
            // premultiplied format.
            codec.GetPixels(bitmap.Info, bitmap.GetPixels());

            // Bytes is read here, before the using declarations dispose the bitmap and codec at
            // the end of the lambda.
            return new RawImage((uint)bitmap.Width, (uint)bitmap.Height, bitmap.Bytes);
        }), textureMetadata);

        // Only the supplier is stored; no pixels have been decoded at this point.
        world.TextureHolder.Register(spriteId, textureSupplier);
    }
}
