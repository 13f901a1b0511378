using PenalTycoon.Core.Geometry;

namespace PenalTycoon.Core.TextureAtlasSupport;

/// <summary>
/// Maps named frames to rectangles inside one texture of any handle type.
/// </summary>
public class TextureAtlas<T>
{
    /// <summary>
    /// Shared default returned for frames registered without metadata.
    /// </summary>
    private static TextureMetadata BlankTextureMetadata = new();
    private readonly Dictionary<NamespacedId, Rectangle> _frames = new();
    private readonly Dictionary<NamespacedId, TextureMetadata> _frameMetadata = new();

    /// <summary>
    ///     Construct with a texture handle of any type, e.g. Raylib.Texture2D
    /// </summary>
    public TextureAtlas(T texture)
    {
        BakedTexture = texture;
    }

    /// <summary>
    ///     The single texture this atlas covers.
    /// </summary>
    public readonly T BakedTexture;

    /// <summary>
    ///     Register a named frame.
    /// </summary>
    public void Register(NamespacedId spriteId, Rectangle rect, TextureMetadata? textureMetadata)
    {
        // Duplicate ids throw instead of overwriting, so a frame rectangle cannot be silently
        // replaced.
        if (_frames.ContainsKey(spriteId))
            throw new InvalidOperationException($"Frame '{spriteId}' is already registered");

        _frames[spriteId] = rect;

        // Metadata is stored only when given; GetMetadata falls back to the blank value.
        if (textureMetadata != null)
            _frameMetadata[spriteId] = textureMetadata.Value;
    }

    /// <summary>
    ///     Retrieve the Rectangle for a frame, or throw if missing.
    /// </summary>
    public Rectangle Get(NamespacedId spriteId)
    {
        if (!_frames.TryGetValue(spriteId, out var r))
            throw new KeyNotFoundException($"No frame '{spriteId}' found.");
        return r;
    }

    /// <summary>
    ///     Try to get a Rectangle without throwing.
    /// </summary>
    public bool TryGet(NamespacedId spriteId, out Rectangle frame)
    {
        return _frames.TryGetValue(spriteId, out frame);
    }

    /// <summary>
    /// Throws only when the frame itself is unknown; a known frame without metadata yields the
    /// blank value.
    /// </summary>
    public TextureMetadata GetMetadata(NamespacedId spriteId)
    {
        if (!_frameMetadata.TryGetValue(spriteId, out var metadata))
        {
            if (!_frames.ContainsKey(spriteId))
                throw new KeyNotFoundException($"No frame '{spriteId}' found.");

            return BlankTextureMetadata;
        }

        return metadata;
    }

    /// <summary>
    ///     Iterate all registered sprite ids.
    /// </summary>
    public IEnumerable<NamespacedId> GetAllSpriteIds()
    {
        foreach (var kv in _frames) yield return kv.Key;
    }
}
