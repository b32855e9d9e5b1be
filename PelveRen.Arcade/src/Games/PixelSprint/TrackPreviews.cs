/*
 * Creates one silhouette texture per track index the first time it is asked for, and returns the
 * same texture after that. Each texture is rendered at the configured size, optionally enlarged by
 * whole-pixel nearest-neighbour copying, and owned by the cache until Dispose.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>
/// Silhouette thumbnails for track tiles, one per track, rendered lazily and kept until
/// disposed.
/// </summary>
public sealed class TrackPreviews : IDisposable
{
    private readonly GraphicsDevice _device;
    private readonly Dictionary<int, Texture2D> _textures;
    private readonly int _width, _height;
    private readonly int _upscale;

    public TrackPreviews(GraphicsDevice device, int width, int height, int upscale = 1)
    {
        _device = device;
        _width = width;
        _height = height;
        _upscale = upscale;
        _textures = new Dictionary<int, Texture2D>();
    }

    /// <summary>Cached silhouette for a track index.</summary>
    public Texture2D Get(int index)
    {
        if (!_textures.TryGetValue(index, out var texture))
        {
            var track = Tracks.All[index];
            texture = track.Render(_device, new TrackView(track, new Rectangle(0, 0, _width, _height)));
            if (_upscale > 1)
            {
                var scaled = Upscale(texture, _upscale);
                texture.Dispose();
                texture = scaled;
            }
            _textures[index] = texture;
        }
        return texture;
    }

    /// <summary>
    /// Each source pixel becomes a factor x factor block by integer division of the destination
    /// coordinates. With factor 4, destination (9,5) reads source (2,1).
    /// </summary>
    private Texture2D Upscale(Texture2D source, int factor)
    {
        int w = source.Width, h = source.Height;
        int nw = w * factor;
        var src = new Color[w * h];
        source.GetData(src);
        var dst = new Color[nw * h * factor];
        for (int y = 0; y < h * factor; y++)
        {
            for (int x = 0; x < nw; x++)
            {
                dst[y * nw + x] = src[(y / factor) * w + (x / factor)];
            }
        }
        var result = new Texture2D(_device, nw, h * factor);
        result.SetData(dst);
        return result;
    }

    /// <summary>
    /// Clearing after disposal means a later Get renders a new texture instead of returning a
    /// disposed one.
    /// </summary>
    public void Dispose()
    {
        foreach (var texture in _textures.Values)
        {
            texture.Dispose();
        }
        _textures.Clear();
    }
}
