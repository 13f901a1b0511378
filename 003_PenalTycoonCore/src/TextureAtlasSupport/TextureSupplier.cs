/*
 * Pairs a lazily loaded raw image with its timestamps, so the pixel data is produced only when
 * RawImage.Value is first read.
 */
namespace PenalTycoon.Core.TextureAtlasSupport;

public struct TextureSupplier
{
    public readonly Lazy<RawImage> RawImage;
    public readonly TextureMetadata Metadata;

    public TextureSupplier(Lazy<RawImage> rawImage, TextureMetadata metadata)
    {
        RawImage = rawImage;
        Metadata = metadata;
    }

    /// <summary>
    /// Builds the metadata from separate timestamps, each defaulting to null.
    /// </summary>
    public TextureSupplier(Lazy<RawImage> rawImage, DateTime? created = default, DateTime? lastModified = default,
        DateTime? lastAccessed = default)
    {
        RawImage = rawImage;
        Metadata = new TextureMetadata
        {
            Created = created,
            LastModified = lastModified,
            LastAccessed = lastAccessed
        };
    }
}
