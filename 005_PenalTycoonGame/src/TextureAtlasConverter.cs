/*
 * Copies texture atlases between the engine-neutral RawImage form and the MonoGame Texture2D form.
 * Each direction converts the baked atlas image, then registers every sprite id on the new atlas
 * with the same frame and metadata, so only the pixel storage changes. Going to the GPU uploads
 * the raw pixels as Color-format texture data. Going back reads the texture into Color values and
 * reinterprets them as bytes, four per pixel.
 */
using Microsoft.Xna.Framework.Graphics;
using MonoTexture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using MonoColor = Microsoft.Xna.Framework.Color;
using CoreRawImage = PenalTycoon.Core.TextureAtlasSupport.RawImage;
using CoreTextureAtlas = PenalTycoon.Core.TextureAtlasSupport.TextureAtlas<PenalTycoon.Core.TextureAtlasSupport.RawImage>;
using MonoTextureAtlas = PenalTycoon.Core.TextureAtlasSupport.TextureAtlas<Microsoft.Xna.Framework.Graphics.Texture2D>;

namespace PenalTycoon.Game;

class TextureAtlasConverter
{
    public static MonoTextureAtlas ConvertAtlas(GraphicsDevice graphics, CoreTextureAtlas coreAtlas)
    {
        var monoAtlas = new MonoTextureAtlas(
            RawImageToTexture2D(graphics, coreAtlas.BakedTexture));

        foreach (var id in coreAtlas.GetAllSpriteIds())
        {
            var frame = coreAtlas.Get(id);
            var metadata = coreAtlas.GetMetadata(id);
            monoAtlas.Register(id, frame, metadata);
        }

        return monoAtlas;
    }

    public static CoreTextureAtlas ConvertAtlas(MonoTextureAtlas monoAtlas)
    {
        var coreAtlas = new CoreTextureAtlas(
            Texture2DToRawImage(monoAtlas.BakedTexture));

        foreach (var id in monoAtlas.GetAllSpriteIds())
        {
            var frame = monoAtlas.Get(id);
            var metadata = monoAtlas.GetMetadata(id);
            coreAtlas.Register(id, frame, metadata);
        }

        return coreAtlas;
    }

    private static MonoTexture2D RawImageToTexture2D(GraphicsDevice graphics, CoreRawImage rawImage)
    {
        var texture = new MonoTexture2D(graphics, (int)rawImage.Width, (int)rawImage.Height, false, SurfaceFormat.Color);
        // The pixels are uploaded as they are, so they need four bytes per pixel in row order; a
        // 4x2 image needs 32 bytes.
        texture.SetData(rawImage.Pixels);
        return texture;
    }

    private static CoreRawImage Texture2DToRawImage(MonoTexture2D texture)
    {
        var w = texture.Width;
        var h = texture.Height;

        var colors = new MonoColor[w * h];
        texture.GetData(colors);
        var bytes = new byte[colors.Length * 4];
        // Views the Color array as raw bytes in R, G, B, A order and copies it in one step instead
        // of looping over each pixel.
        System.Runtime.InteropServices.MemoryMarshal.AsBytes(colors.AsSpan()).CopyTo(bytes);
        return new CoreRawImage((uint)w, (uint)h, bytes);
    }
}
