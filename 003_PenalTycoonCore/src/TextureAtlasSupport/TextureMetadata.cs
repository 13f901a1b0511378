/*
 * Optional timestamps for a texture; any of them may be null.
 */
namespace PenalTycoon.Core.TextureAtlasSupport;

public struct TextureMetadata
{
    public DateTime? Created { get; init; }
    public DateTime? LastModified { get; init; }
    public DateTime? LastAccessed { get; init; }
}
