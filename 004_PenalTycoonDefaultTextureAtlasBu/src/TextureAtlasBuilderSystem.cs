/*
 * Packs the sprite images from a holder into one RGBA atlas image, and turns an atlas back into a
 * holder of per-sprite suppliers. BuildAtlas reads every supplier's image, packs padded
 * rectangles, draws each image at its packed corner and registers the unpadded rectangles with
 * their metadata. IsRebuildNeeded compares a new holder with a cached one. ConvertAtlasToHolder
 * yields suppliers whose images are cut from the baked atlas only on first use.
 */
using System;

using SkiaSharp;
using System.Linq;
using RectpackSharp;

using PenalTycoon.Core.TextureAtlasSupport;
using PenalTycoon.Core.Geometry;

namespace PenalTycoon.DefaultTextureAtlasBuilder
{
    internal class TextureAtlasBuilderSystem : ITextureAtlasBuilderSystem
    {
        /// <summary>
        /// Added to each packing rectangle's size to leave a transparent gap between neighbouring
        /// sprites, then subtracted again when sprite rectangles are registered.
        /// </summary>
        public const int PaddingX = 2;
        public const int PaddingY = 2;

        private readonly TextureHolderEquator textureHolderEquator = new(
            new SuppliedTextureEquator()
        );

        public TextureHolder ConvertAtlasToHolder(TextureAtlas<RawImage> atlas)
        {
            var holder = new TextureHolder();

            foreach (var spriteId in atlas.GetAllSpriteIds())
            {
                var subImageRect = atlas.Get(spriteId);
                var metadata = atlas.GetMetadata(spriteId);

                // Deferred, so the sub-image is copied out of the baked texture only when the
                // supplier's RawImage is first read.
                Func<RawImage> rawImageProvider = () =>
                {
                    var baked = atlas.BakedTexture;
                    var subImage = baked.GetSubImage(
                        subImageRect.X, subImageRect.Y,
                        subImageRect.Width, subImageRect.Height
                    );
                    return subImage;
                };
                var supplier = new TextureSupplier(
                    new Lazy<RawImage>(rawImageProvider),
                    metadata
                );

                holder.Register(spriteId, supplier);
            }
            return holder;
        }

        /// <summary>
        /// A rebuild is needed when the holders differ in sprite count, in ids, or in any pair of
        /// suppliers under the timestamp-or-content rule.
        /// </summary>
        public bool IsRebuildNeeded(TextureHolder newHolder, TextureHolder cachedHolder)
        {
            return !this.textureHolderEquator.Equals(newHolder, cachedHolder);
        }

        public TextureAtlas<RawImage> BuildAtlas(TextureHolder textureHolder)
        {
            var spriteIds = textureHolder.GetAllSpriteIds().ToArray();

            var packingRects = new PackingRectangle[spriteIds.Length];

            for (int i = 0; i < spriteIds.Length; i++)
            {
                var spriteDef = textureHolder.Get(spriteIds[i]);
                var texture = spriteDef.RawImage.Value;

                // The packer chooses positions, so X and Y start at zero. Index i is stored as the
                // Id so results can be mapped back to sprite ids even if packing reorders the
                // array.
                packingRects[i] = new PackingRectangle(
                    0, 0,
                    texture.Width + PaddingX,
                    texture.Height + PaddingY,
                    i
                );
            }
            RectanglePacker.Pack(packingRects, out var packingSummary, PackingHints.FindBest);

            // The atlas takes exactly the packed bounds. For example, a single 30x20 image packs
            // as 32x22, giving a 32x22 atlas whose right and bottom two pixel rows stay
            // transparent.
            var atlasBitmapInfo = new SKImageInfo(
                (int)packingSummary.Width,
                (int)packingSummary.Height,
                SKColorType.Rgba8888,
                SKAlphaType.Premul);
            using var atlasBitmap = new SKBitmap(atlasBitmapInfo);
            using var canvas = new SKCanvas(atlasBitmap);
            canvas.Clear(SKColors.Transparent);

            for (int i = 0; i < packingRects.Length; i++)
            {
                var packedRect = packingRects[i];
                var originalId = spriteIds[packedRect.Id];
                var originalRawImage = textureHolder
                    .Get(originalId)
                    .RawImage
                    .Value;

                using var textureBitmap = new SKBitmap(
                    (int)originalRawImage.Width,
                    (int)originalRawImage.Height,
                    SKColorType.Rgba8888,
                    SKAlphaType.Premul
                );
                var textureBitmapPixels = textureBitmap.GetPixelSpan();
                // The bytes are copied unchanged into a premultiplied RGBA8888 bitmap, so they are
                // treated as four bytes per pixel in that format.
                originalRawImage.Pixels.AsSpan().CopyTo(textureBitmapPixels);

                canvas.DrawBitmap(textureBitmap, packedRect.X, packedRect.Y);
            }

            // The pixels are copied into a fresh array because atlasBitmap is disposed when the
            // method returns.
            var pixelBytes = new byte[atlasBitmap.Bytes.Length];
            atlasBitmap.Bytes.AsSpan().CopyTo(pixelBytes);
            var atlas = new TextureAtlas<RawImage>(
                new RawImage(
                    (uint)atlasBitmap.Width,
                    (uint)atlasBitmap.Height,
                    pixelBytes
                )
            );
            for (int i = 0; i < packingRects.Length; i++)
            {
                var packedRect = packingRects[i];
                var originalId = spriteIds[packedRect.Id];
                var metadata = textureHolder.Get(originalId).Metadata;

                // Padding is subtracted, so each registered rectangle covers only the sprite's own
                // pixels, starting at its packed top-left corner.
                atlas.Register(
                    originalId,
                    new Rectangle(
                        packedRect.X, packedRect.Y,
                        packedRect.Width - PaddingX, packedRect.Height - PaddingY
                    ),
                    metadata
                );
            }
            return atlas;
        }
    }
}
