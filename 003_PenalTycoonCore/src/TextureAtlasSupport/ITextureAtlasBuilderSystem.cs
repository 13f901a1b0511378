/*
 * System contract converting between raw-image atlases and texture holders, and deciding from a
 * new and a cached holder whether to rebuild.
 */
using PenalTycoon.Core.ECS;

namespace PenalTycoon.Core.TextureAtlasSupport
{
    public interface ITextureAtlasBuilderSystem : ISystem
    {
        TextureHolder ConvertAtlasToHolder(TextureAtlas<RawImage> atlas);

        bool IsRebuildNeeded(TextureHolder newHolder, TextureHolder cachedHolder);

        TextureAtlas<RawImage> BuildAtlas(TextureHolder textureHolder);
    }
}
