/*
 * Drives the whole atlas path. It builds an atlas from every registered sprite, checks that each
 * frame keeps its size and pixels without overlap, writes the atlas to the cache, reads it back
 * through a fresh coordinator, and checks when the builder asks for a rebuild.
 */
using PenalTycoon.Core.TextureAtlasSupport;
using PenalTycoon.Game;
using PenalTycoon.Game.Conversions;

namespace PenalTycoon.Tests;

public class TextureAtlasPathTests
{
    [Fact]
    public void LoadContentBuildsCachesAndReadsBackTheAtlas()
    {
        // The cache goes to a folder of the test's own, not to the player's application data.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        var world = GameWorld.Create();
        var builder = world.GetSystemOf<ITextureAtlasBuilderSystem>();
        var holder = world.TextureHolder;
        var ids = holder.GetAllSpriteIds().ToList();

        // The builder packs every sprite in the holder into one baked texture and records a frame
        // for each id.
        var atlas = builder.BuildAtlas(holder);

        // The bootstrapped content registers 24 sprites, and the atlas must hold all of them.
        Assert.Equal(24, atlas.GetAllSpriteIds().Count());
        foreach (var id in ids)
        {
            var image = holder.Get(id).RawImage.Value;
            var frame = atlas.Get(id);
            Assert.Equal((image.Width, image.Height), (frame.Width, frame.Height));
            Assert.Equal(image, atlas.BakedTexture.GetSubImage(frame.X, frame.Y, frame.Width, frame.Height));
            // Each frame is compared with every other frame, so any overlap in the packing fails
            // here.
            Assert.DoesNotContain(ids, other => !other.Equals(id) && frame.ToXna().Intersects(atlas.Get(other).ToXna()));
        }

        // Separate coordinator instances write and read, so the round trip goes through the cache
        // on disk rather than shared memory.
        new TextureAtlasCoordinator().WriteTextureAtlas(atlas);
        Assert.True(new TextureAtlasCoordinator().TryReadCachedTextureAtlas(out var readHolder, out var readAtlas));
        foreach (var id in ids)
        {
            Assert.Equal(atlas.Get(id), readAtlas.Get(id));
            Assert.Equal(holder.Get(id).RawImage.Value, readHolder.Get(id).RawImage.Value);
        }

        // Sprites read back unchanged must not trigger a rebuild.
        Assert.False(builder.IsRebuildNeeded(holder, readHolder));
        var changed = new TextureHolder();
        foreach (var id in ids)
            changed.Register(id, id.Equals(ids[0])
                ? new TextureSupplier(new Lazy<RawImage>(new RawImage(128, 128, new byte[128 * 128 * 4])), lastModified: DateTime.Now)
                : holder.Get(id));
        Assert.True(builder.IsRebuildNeeded(changed, readHolder));
    }
}
