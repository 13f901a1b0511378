/*
 * Registry mapping sprite ids to texture suppliers; each id can be registered once until Clear
 * empties it, and lookups either throw or report absence through TryGet.
 */
namespace PenalTycoon.Core.TextureAtlasSupport;

public class TextureHolder
{
    private readonly Dictionary<NamespacedId, TextureSupplier> _textures = new();

    public void Register(NamespacedId spriteId, TextureSupplier textureSupplier)
    {
        if (_textures.ContainsKey(spriteId))
            throw new InvalidOperationException($"Texture '{spriteId}' is already registered");

        _textures[spriteId] = textureSupplier;
    }

    public TextureSupplier Get(NamespacedId spriteId)
    {
        if (!_textures.TryGetValue(spriteId, out var tex))
            throw new KeyNotFoundException($"No texture '{spriteId}' found.");
        return tex;
    }

    public bool TryGet(NamespacedId spriteId, out TextureSupplier textureSupplier)
    {
        return _textures.TryGetValue(spriteId, out textureSupplier);
    }

    /// <summary>
    /// Yields lazily over the live dictionary, so registering or clearing while enumerating makes
    /// the iteration throw.
    /// </summary>
    public IEnumerable<NamespacedId> GetAllSpriteIds()
    {
        foreach (var kv in _textures) yield return kv.Key;
    }
    
    public void Clear() => _textures.Clear();
}
