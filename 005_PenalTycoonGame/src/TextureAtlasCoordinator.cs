/*
 * Saves a texture atlas to the game's file storage as a PNG image plus a JSON map from sprite id
 * to frame rectangle and timestamps, and loads it back. Loading parses the JSON and registers each
 * sprite's frame and metadata on a new core atlas. It also registers a supplier in a texture
 * holder that cuts the sprite out of the atlas image on first use. The PNG is decoded once through
 * a lazy field shared by the atlas and every supplier, so it is read when first needed and then
 * reused.
 */
using PenalTycoon.Core.AppDataSupport;
using SkiaSharp;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using CoreNamespacedId = PenalTycoon.Core.NamespacedId;
using CoreRect = PenalTycoon.Core.Geometry.Rectangle;
using CoreTextureAtlas = PenalTycoon.Core.TextureAtlasSupport.TextureAtlas<PenalTycoon.Core.TextureAtlasSupport.RawImage>;
using CoreTextureHolder = PenalTycoon.Core.TextureAtlasSupport.TextureHolder;
using CoreTextureMetadata = PenalTycoon.Core.TextureAtlasSupport.TextureMetadata;
using CoreTextureSupplier = PenalTycoon.Core.TextureAtlasSupport.TextureSupplier;
using RawImage = PenalTycoon.Core.TextureAtlasSupport.RawImage;

namespace PenalTycoon.Game;

internal class TextureAtlasCoordinator
{
    private readonly FileStorageCoordinator _fileStorageCoordinator = FileStorageCoordinator.Instance;

    internal TextureAtlasCoordinator()
    {
        // Decoding into an Rgba8888 premultiplied bitmap fixes the layout at four bytes per pixel,
        // whatever the PNG's own format.
        CachedAtlasBakedTexture = new(() =>
        {
            using var atlasFileStream = _fileStorageCoordinator.OpenFile("Game", "textureAtlas.png", FileMode.Open, FileAccess.Read);
            if (atlasFileStream is null) throw new FileNotFoundException("Texture atlas file not found.");

            using var codec = SKCodec.Create(atlasFileStream);
            if (codec is null) throw new InvalidOperationException($"Failed to read atlas file image header: {atlasFileStream}");

            var w = codec.Info.Width;
            var h = codec.Info.Height;

            using var image = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Premul));
            codec.GetPixels(image.Info, image.GetPixels());

            // SKBitmap.Bytes returns a copy, so the RawImage keeps its pixels after the bitmap is
            // disposed.
            return new RawImage((uint)image.Width, (uint)image.Height, image.Bytes);
        });
    }

    private readonly Lazy<RawImage> CachedAtlasBakedTexture;

    internal bool TryReadCachedTextureAtlas(
        [NotNullWhen(true)] out CoreTextureHolder textureHolder,
        [NotNullWhen(true)] out CoreTextureAtlas coreTextureAtlas)
    {
        // A missing JSON file means there is no cached atlas and is reported as false rather than
        // thrown.
        FileStream? jsonDefinitionFileStream = null;
        try
        {
            jsonDefinitionFileStream = _fileStorageCoordinator.OpenFile("Game", "textureAtlas.json", FileMode.Open, FileAccess.Read);
        }
        catch (FileNotFoundException)
        {
            textureHolder = null;
            coreTextureAtlas = null;
            return false;
        }

        // Disposes the stream when the method exits; the braces below only scope code.
        using var fileStream = jsonDefinitionFileStream;
        {
            if (jsonDefinitionFileStream is null)
            {
                textureHolder = null;
                coreTextureAtlas = null;
                return false;
            }

            // Matching names case-insensitively lets the PascalCase names written by
            // WriteTextureAtlas read back.
            var bakedAtlasResources = JsonSerializer.Deserialize<Dictionary<string, SpriteDefinition>>(jsonDefinitionFileStream,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            textureHolder = new();
            // Reading Value here decodes the PNG now, so a missing image throws from this method
            // even when the JSON exists.
            coreTextureAtlas = new CoreTextureAtlas(CachedAtlasBakedTexture.Value);

            foreach (var (key, spriteDefinition) in bakedAtlasResources)
            {
                var spriteId = CoreNamespacedId.Parse(key);
                var metadata = new CoreTextureMetadata
                {
                    Created = spriteDefinition.Created.DateTime,
                    LastModified = spriteDefinition.LastModified.DateTime,
                    LastAccessed = spriteDefinition.LastAccessed.DateTime
                };

                // Each supplier gets its own lazy cut of the shared atlas, so a sprite's pixels
                // are copied only when they are first requested.
                textureHolder.Register(spriteId, new CoreTextureSupplier(spriteFromAtlasLoader(spriteDefinition.Frame, CachedAtlasBakedTexture), metadata));
                coreTextureAtlas.Register(spriteId, spriteDefinition.Frame, metadata);
            }
            return true;
        }
    }

    private Lazy<RawImage> spriteFromAtlasLoader(CoreRect frame, Lazy<RawImage> atlas)
    {
        return new Lazy<RawImage>(() => atlas.Value.GetSubImage(frame.X, frame.Y, frame.Width, frame.Height));
    }

    internal void WriteTextureAtlas(CoreTextureAtlas textureAtlas)
    {
        // Save atlas resources image:
        using var atlasWriteFileStream = _fileStorageCoordinator.OpenFile("Game", "textureAtlas.png", FileMode.Create, FileAccess.Write);
        if (atlasWriteFileStream is null) throw new IOException("Failed to create texture atlas baked texture file.");

        var w = textureAtlas.BakedTexture.Width;
        var h = textureAtlas.BakedTexture.Height;
        // The baked pixels are copied byte for byte, so they must already be RGBA with
        // premultiplied alpha; CopyTo throws if there are more bytes than the bitmap holds.
        using var skBitmap = new SKBitmap(new SKImageInfo((int)w, (int)h, SKColorType.Rgba8888, SKAlphaType.Premul));
        var pixels = skBitmap.GetPixelSpan();
        var bakedTexturePixels = textureAtlas.BakedTexture.Pixels.AsSpan();
        bakedTexturePixels.CopyTo(pixels);

        using var encodedImage = skBitmap.Encode(SKEncodedImageFormat.Png, 100);
        encodedImage.SaveTo(atlasWriteFileStream);

        // Save atlas resource properties:
        using var atlasDefinitionFileStream = _fileStorageCoordinator.OpenFile("Game", "textureAtlas.json", FileMode.Create, FileAccess.Write);
        if (atlasDefinitionFileStream is null) throw new IOException("Failed to create texture atlas definition file.");

        var definitions = new Dictionary<string, SpriteDefinition>();
        {
            foreach (var id in textureAtlas.GetAllSpriteIds())
            {
                var frame = textureAtlas.Get(id);
                var metadata = textureAtlas.GetMetadata(id);
                // Missing timestamps are filled with the current time, so after a save and load
                // every sprite has all three dates set.
                definitions[id.ToString()] = new SpriteDefinition
                {
                    Frame = frame,
                    Created = metadata.Created ?? DateTimeOffset.Now,
                    LastModified = metadata.LastModified ?? DateTimeOffset.Now,
                    LastAccessed = metadata.LastAccessed ?? DateTimeOffset.Now,
                };
            }
        }

        JsonSerializer.Serialize(atlasDefinitionFileStream, definitions);
    }

    /// <summary>
    /// One JSON entry per sprite: its frame within the atlas image and three timestamps; on load
    /// only the DateTime part of each timestamp is kept, dropping the offset.
    /// </summary>
    private struct SpriteDefinition
    {
        public CoreRect Frame { get; init; }
        public DateTimeOffset Created { get; init; }
        public DateTimeOffset LastModified { get; init; }
        public DateTimeOffset LastAccessed { get; init; }
    }
}
