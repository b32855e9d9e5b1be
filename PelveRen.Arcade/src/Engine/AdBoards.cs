using PelveRen.Arcade.Games.Velodrome;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// The sponsors' boards. Each place's banners are drawn into eight rows of one atlas, which the
/// surfaces along the road map their own share of. Versions name what an atlas was built from, so
/// a change is picked up on the next Refresh() call.
/// </summary>
public static class AdBoards
{
    /// <summary>
    /// The atlas is square: 8 rows of 1024 / 8 = 128 pixels make it 1024 by 1024.
    /// </summary>
    public const int Rows = 8;
    public const int Width = 1024;
    public const int RowHeight = Width / Rows;
    public const int Height = Rows * RowHeight;

    // A picture narrower than this many times its height is drawn as a tile rather than a strip.
    public const float TileBelow = 6f;

    /// <summary>
    /// Tiles[row] is true where a decoded banner was drawn into that row. Ids lists each drawn
    /// banner once, in row order.
    /// </summary>
    private sealed record Atlas(Texture2D Texture, GraphicsDevice Device, int Version, IReadOnlyList<string> Ids, bool[] Tiles);
    private static readonly Dictionary<string, Atlas> _atlases = new();

    public static AdBanners? Source { get; set; }

    /// <summary>
    /// What should be on the boards for this place now - not what was when they were last built.
    /// Only go through with what needs it: a place already built at the current version stands
    /// unchanged.
    /// </summary>
    public static Texture2D Refresh(GraphicsDevice device, string place)
    {
        // Only an atlas still usable on this device but built at another version is dropped here.
        // One from another device, or with a disposed texture, is rebuilt by Texture anyway. With
        // no Source the current version counts as 0.
        if (_atlases.TryGetValue(place, out var atlas) && Fresh(atlas, device) && atlas.Version != (Source?.Version ?? 0))
        {
            atlas.Texture.Dispose();
            _atlases.Remove(place);
        }
        return Texture(device, place);
    }

    /// These boards' own texture: one atlas per place, built once per device and loaded version.
    public static Texture2D Texture(GraphicsDevice device, string place)
    {
        if (_atlases.TryGetValue(place, out var atlas) && Fresh(atlas, device)) return atlas.Texture;
        // A place whose atlas cannot be built shows a plain grey texture rather than losing the screen.
        try { atlas = Build(device, place); }
        catch (Exception ex) when (ex is InvalidOperationException or NotSupportedException or NotImplementedException or ArgumentException)
        {
            Texture2D grey = new Texture2D(device, 1, 1);
            grey.SetData([new Color(0x78, 0x7c, 0x84)]);
            // Stamped with the current version, so Refresh does not retry the build until the
            // version or the device changes. It has no ids and no rows with banners.
            atlas = new Atlas(grey, device, Source?.Version ?? 0, [], new bool[Rows]);
        }
        _atlases[place] = atlas;
        return atlas.Texture;
    }

    /// <summary>
    /// True where the atlas that was built for a place has a banner in the given row; places that
    /// were never built have none.
    /// </summary>
    public static bool Tile(string place, int row) => _atlases.TryGetValue(place, out var atlas) && row >= 0 && row < atlas.Tiles.Length && atlas.Tiles[row];

    /// <summary>The rows of a place's atlas that hold a banner, as a bit mask.</summary>
    public static int TileMask(string place)
    {
        int mask = 0;
        // Row n sets bit n, so banners in rows 0 and 2 give 0b101 = 5.
        for (int row = 0; row < Rows; row++) if (Tile(place, row)) mask |= 1 << row;
        return mask;
    }

    /// <summary>The place's sponsor, as the loaded banners name it.</summary>
    public static AdBanner? Sponsor(string place) => Source?.Sponsor(place);

    public static AdBanner? Turn(string place, double time) => Source?.Turn(place, time);

    private static readonly Dictionary<string, Texture2D> _pictures = new();

    /// <summary>A banner's own picture, cached per loaded version and device.</summary>
    public static Texture2D? Picture(GraphicsDevice device, AdBanner banner)
    {
        AdBanners? source = Source;
        if (source == null) return null;
        // The whole cache goes at once: on a new version, or if any one picture is disposed or
        // belongs to another device.
        if (_picturesVersion != source.Version || _pictures.Values.Any(t => t.IsDisposed || t.GraphicsDevice != device))
        {
            foreach (Texture2D old in _pictures.Values) old.Dispose();
            _pictures.Clear();
            _picturesVersion = source.Version;
        }
        // Keyed by file, so banners that share a file share one texture.
        if (_pictures.TryGetValue(banner.File, out Texture2D? texture)) return texture;
        try
        {
            using FileStream stream = File.OpenRead(source.PathOf(banner));
            Texture2D picture = Texture2D.FromStream(device, stream);
            _pictures[banner.File] = picture;
            return picture;
        }
        // See Build: what was stored may be corrupt, and not the picture this file is named after.
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException or NotSupportedException) { return null; }
    }

    /// <summary>The banner ids in a place's atlas rows.</summary>
    public static IReadOnlyList<string> Showing(string place) => _atlases.TryGetValue(place, out Atlas? atlas) ? atlas.Ids : [];

    // A device's resources are its own, so the atlas is rebuilt once a device stops being 'the' one.
    private static bool Fresh(Atlas atlas, GraphicsDevice device) => ReferenceEquals(atlas.Device, device) && !atlas.Texture.IsDisposed;

    /// <summary>
    /// Starts at -1 so the first source seen gets recorded. The cache is empty then, so the clear
    /// costs nothing.
    /// </summary>
    private static int _picturesVersion = -1;

    /// True when a picture is narrower than 6:1 and is drawn as a tile rather than a strip.
    public static bool IsTile(int width, int height) => width > 0 && height > 0 && width < height * TileBelow;

    /// The shape a picture is shown at: a tile keeps its own, held between 3:1 and 6:1; every other
    /// picture is cut to 8:1.
    public static float Aspect(int width, int height) => IsTile(width, height) ? Math.Clamp((float)width / height, 3f, TileBelow) : 8f;

    public static Rectangle Cover(int width, int height) => Cover(width, height, 8f);

    /// The region of a picture that fills an aspect ratio: at full size, centred, without stretching -
    /// the picture is cut, never scaled to fit. Degenerate pictures claim nothing.
    public static Rectangle Cover(int width, int height, float aspect)
    {
        if (width <= 0 || height <= 0) return Rectangle.Empty;
        // At 8:1, a 1000x100 picture gives cut = 800 and (100, 0, 800, 100), and a 400x100 picture
        // gives cut = 50 and (0, 25, 400, 50). Max(1, ...) keeps the cut at least one pixel.
        if (width >= height * aspect)
        {
            // Wide enough: the middle of it at the cell's height, `aspect` wide.
            int cut = Math.Max(1, (int)MathF.Round(height * aspect));
            return new Rectangle((width - cut) / 2, 0, cut, height);
        }
        else
        {
            // Too tall (or square): cropped top and bottom instead.
            int cut = Math.Max(1, (int)MathF.Round(width / aspect));
            return new Rectangle(0, (height - cut) / 2, width, cut);
        }
    }

    /// <summary>
    /// The region of a banner picture that is actually shown: cut to the shape it is shown at - at
    /// full size, without stretching.
    /// </summary>
    public static Rectangle Shown(int width, int height) => Cover(width, height, Aspect(width, height));

    private static Atlas Build(GraphicsDevice device, string place)
    {
        // Read once, so the banners and the version stamped on the atlas come from the same source
        // even if Source is replaced meanwhile.
        AdBanners? source = Source;
        int version = source?.Version ?? 0;
        List<AdBanner> group = source?.Ready.Where(b => b.On(place)).ToList() ?? [];
        // Read below at indexes 0 to Rows - 1, so it must hold at least Rows entries. A null entry
        // is an empty row.
        AdBanner?[] rows = AdBanners.Rows(group, Rows);
        // Only banners that got a row are decoded - a placed-but-unmounted one isn't on the board.
        Dictionary<string, Texture2D> decoded = new();
        // A banner placed in several rows is decoded once.
        foreach (AdBanner banner in rows.OfType<AdBanner>().DistinctBy(b => b.Id))
        {
            try
            {
                using FileStream stream = File.OpenRead(source!.PathOf(banner));
                decoded[banner.Id] = Texture2D.FromStream(device, stream);
            }
            // What was stored may not decode - corrupt, or of a format this build cannot read - and
            // that is the file's state, not this renderer's. Other banners still go up; a banner
            // without a decoded texture means an empty row.
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException or NotSupportedException) { continue; }
        }
        // The atlas's backdrop is kept across builds and made again only for a new device.
        if (_backdrop == null || _backdrop.IsDisposed || !ReferenceEquals(_backdrop.GraphicsDevice, device))
            _backdrop = TrackTextures.SponsorAtlas(device);

        // A render target of its own, whatever the device currently has - the caller's targets are
        // put back afterwards.
        RenderTargetBinding[] previousTargets = device.GetRenderTargets();
        // Saved apart from the targets because setting render targets resets the viewport to the
        // target's size.
        Viewport previousViewport = device.Viewport;
        using RenderTarget2D target = new(device, Width, Height);
        using SpriteBatch batch = new(device);
        using Texture2D white = new(device, 1, 1);
        white.SetData([Color.White]);

        device.SetRenderTarget(target);
        device.Clear(Color.White);
        batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, null, effect: null);
        // The backdrop stretched across the whole atlas.
        batch.Draw(_backdrop, new Rectangle(0, 0, Width, Height), Color.White);
        // Filled rather than listed: a banner that cannot be shown - deleted since sync, no longer
        // on disk - leaves its row empty instead of every banner after it shifting up a row, which
        // would put the wrong image against the wrong cell in every turn.
        List<string> ids = new();
        bool[] tiles = new bool[Rows];
        for (int row = 0; row < Rows; row++)
        {
            AdBanner? banner = rows[row];
            // A row with no banner, or whose picture did not decode, keeps only the backdrop and
            // stays false in tiles.
            if (banner == null || !decoded.TryGetValue(banner.Id, out Texture2D? picture)) continue;
            Rectangle region = new(0, row * RowHeight, Width, RowHeight);
            batch.Draw(white, region, Color.White);
            tiles[row] = true;
            // Each banner is drawn twice side by side on a white row: a tile at the row's full
            // height, a strip as a band through the middle of it.
            bool tile = IsTile(picture.Width, picture.Height);
            // The cut matches the drawn shape, so nothing stretches. A tile fills half a row, 512
            // by 128 = 4:1. A strip is a band 512 by 64 = 8:1, set (128 - 64) / 2 = 32 down.
            Rectangle cut = Cover(picture.Width, picture.Height, tile ? 4 : 8);
            Rectangle left = tile ? new Rectangle(0, region.Y, Width / 2, RowHeight) : new Rectangle(0, region.Y + 32, Width / 2, 64);
            batch.Draw(picture, left, cut, Color.White);
            Rectangle right = left;
            right.X = Width / 2;
            batch.Draw(picture, right, cut, Color.White);
            // A banner in two rows is listed once, so Ids can be shorter than the rows marked in
            // tiles.
            if (!ids.Contains(banner.Id)) ids.Add(banner.Id);
        }
        batch.End();

        // Targets go before the viewport; restored the other way round, setting the targets would
        // overwrite the viewport.
        device.SetRenderTargets(previousTargets);
        device.Viewport = previousViewport;
        // Freed only after End, once the batch no longer draws from them.
        foreach (Texture2D texture in decoded.Values) texture.Dispose();
        // The render target is disposed here, so the atlas keeps a copy of it.
        return new Atlas(TrackTextures.Copy(device, target), device, version, ids, tiles);
    }

    /// The backdrop the atlas is drawn over.
    private static Texture2D? _backdrop;
}
