/*
 * Compares two texture holders sprite by sprite and hands each matching pair of suppliers to the
 * supplied-texture comparison.
 */
using PenalTycoon.Core.TextureAtlasSupport;
using System.Linq;

namespace PenalTycoon.DefaultTextureAtlasBuilder
{
    internal class TextureHolderEquator
    {
        private readonly SuppliedTextureEquator suppliedTextureEquator;

        internal TextureHolderEquator(
            SuppliedTextureEquator suppliedTextureEquator
        ) {
            this.suppliedTextureEquator = suppliedTextureEquator;
        }

        internal bool Equals(TextureHolder a, TextureHolder b)
        {
            // This cheap count check lets a size mismatch return before any supplier is examined.
            if (a.GetAllSpriteIds().Count() != b.GetAllSpriteIds().Count())
            {
                return false;
            }
            // Stops at the first id that is missing from b or whose suppliers differ. Two empty
            // holders compare equal.
            return a.GetAllSpriteIds().All(
                aSpriteDef => b.TryGet(
                    aSpriteDef, out var bSupplier
                    ) &&
                this.suppliedTextureEquator.Equals(
                    bSupplier, a.Get(aSpriteDef)
                )
            );
        }
    }
}
