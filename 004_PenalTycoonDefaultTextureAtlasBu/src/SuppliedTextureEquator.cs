/*
 * Decides whether two texture suppliers hold the same image. When both have the same non-null
 * modification timestamp they count as equal; otherwise the lazily loaded pixel content is
 * compared.
 */
using System;

using PenalTycoon.Core.TextureAtlasSupport;

namespace PenalTycoon.DefaultTextureAtlasBuilder
{
    internal class SuppliedTextureEquator
    {
        internal bool Equals(TextureSupplier a, TextureSupplier b)
        {
            // Content is skipped only when both timestamps are present and equal, so this branch
            // always returns true without forcing either lazy RawImage.
            if (!NeedToCompareContent(a, b))
            {
                return a.Metadata.LastModified == b.Metadata.LastModified;
            }
            return a.RawImage.Value.Equals(b.RawImage.Value);
        }

        private bool NeedToCompareContent(TextureSupplier a, TextureSupplier b)
        {
            if (a.Metadata.LastModified != null &&
                b.Metadata.LastModified != null)
            {
                return a.Metadata.LastModified != b.Metadata.LastModified;
            }
            return true;
        }
    }
}
