/*
 * Draws a scrolling stadium backdrop in layers from top to bottom: an animated crowd, an
 * advertising band, a striped wall with lane lines and distance markers, and a striped grass
 * infield. The constants fix the vertical layout in logical pixels. The two crowd frames are
 * generated at construction from fixed seeds. The hurdle and flag textures are baked here too and
 * exposed to callers. Horizontal scrolling is driven by cameraX times pxPerMeter. The crowd moves
 * at 0.4 of that rate, which puts it visually behind the track.
 */
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>
/// The whole game lives on a 352 px wide logical screen.
/// World meters map to screen pixels by <c>pxPerMeter</c>.
/// </summary>
public sealed class Stadium : IDisposable
{
    /// <summary>
    /// Vertical bands: the crowd occupies y 0–62, the advert band 62–74, the wall and track 74–206,
    /// and the grass 206–270. The feet constants are baselines that fall inside these bands.
    /// </summary>
    public const int Width = 352;
    public const int CrowdBottom = 62;
    public const int WallBottom = 74;
    public const int TrackBottom = 206;
    public const int LaneLine1 = 100;
    public const int LaneLine2 = 146;
    public const int LaneLine3 = 196;
    public const int RivalFeet = 140;
    public const int PlayerFeet = 190;
    public const int FieldFeet = 186;

    /// <summary>
    /// All four textures are created in the constructor and released in Dispose, including the two
    /// handed out through Hurdle and Flag.
    /// </summary>
    Texture2D _crowdA, _crowdB, _hurdle, _flag;

    public Stadium(GraphicsDevice device)
    {
        _crowdA = MakeCrowd(device, 11);
        _crowdB = MakeCrowd(device, 12);
        _hurdle = PixelArt.Create(device, HexSprites.Hurdle, HexSprites.PropPalette);
        _flag = PixelArt.Create(device, HexSprites.Flag, HexSprites.PropPalette);
    }

    public Texture2D Hurdle => _hurdle;
    public Texture2D Flag => _flag;

    /// <summary>8 rows of spectators; one animation frame per seed.</summary>
    static Texture2D MakeCrowd(GraphicsDevice device, int seed)
    {
        // The texture is 128 px wide, fitting 32 seats of 4 px each. Its height matches the crowd
        // band.
        const int w = 32 * 4, h = CrowdBottom;
        // A fixed seed rebuilds the same crowd every run. Seeds 11 and 12 give the two animation
        // frames, which differ only in placement and colors.
        var rnd = new Random(seed);
        var data = new Color[w * h];
        Array.Fill(data, new Color(38, 28, 58));
        Color[] colors = [new(230, 60, 60), new(60, 120, 230), new(250, 220, 60),
                          new(60, 200, 90), new(240, 240, 240), new(200, 90, 220)];
        Color[] skins = [new(240, 190, 140), new(200, 140, 90), new(140, 90, 60)];
        for (int row = 0; row < 8; row++)
            for (int i = 0; i < 32; i++)
            {
                // About one seat in eight is left empty.
                if (rnd.Next(8) == 0) continue;
                // Each row is 7 px tall, and x and y jitter by 0 or 1 px. The lowest shirt ends at
                // y 56, inside the 62 px band. At i = 0 the shirt can reach x = -1, which Set
                // clips.
                int x0 = i * 4 + rnd.Next(2), y0 = row * 7 + 2 + rnd.Next(2);
                var skin = skins[rnd.Next(skins.Length)];
                var shirt = colors[rnd.Next(colors.Length)];
                // Each spectator is a 2×2 head above a 4×3 shirt that sits one pixel further left.
                for (int dy = 0; dy < 2; dy++)
                    for (int dx = 0; dx < 2; dx++)
                        Set(data, w, x0 + dx, y0 + dy, skin);
                for (int dy = 2; dy < 5; dy++)
                    for (int dx = -1; dx < 3; dx++)
                        Set(data, w, x0 + dx, y0 + dy, shirt);
            }
        var texture = new Texture2D(device, w, h);
        texture.SetData(data);
        return texture;
    }

    static void Set(Color[] data, int w, int x, int y, Color c)
    {
        // Writes outside the texture are dropped. The height is recovered from data.Length / w.
        if (x < 0 || x >= w || y < 0 || y >= data.Length / w) return;
        data[y * w + x] = c;
    }

    /// <summary>
    /// Example: worldX 25, cameraX 20 and 8 px per meter give 40 px from the left edge.
    /// </summary>
    public static float ScreenX(double worldX, double cameraX, float pxPerMeter)
        => (float)((worldX - cameraX) * pxPerMeter);

    public void Draw(Canvas c, double cameraX, float pxPerMeter, float clock,
        bool twoLanes, double markEvery = 10, double markFrom = 0, int width = Width)
    {
        // crowd band
        var crowd = ((int)(clock * 3)) % 2 == 0 ? _crowdA : _crowdB;
        // The offset is wrapped into 0..width-1, and the correction below handles negative camera
        // positions. Example: cameraX 50 at 8 px per meter gives 160 × 0.4 = 160 % 128 = 32, so
        // tiles are drawn at -32, 96 and 224, which covers all 352 px.
        int scroll = (int)(cameraX * pxPerMeter * 0.4) % crowd.Width;
        if (scroll < 0) scroll += crowd.Width;
        for (int x = -scroll; x < width; x += crowd.Width)
            c.Batch.Draw(crowd, new Vector2(x, 0), Color.White);
        // advertising band
        c.Fill(0, CrowdBottom, width, 12, new Color(25, 50, 140));
        c.Fill(0, CrowdBottom, width, 1, new Color(120, 160, 255));
        // The text repeats every 120 px and scrolls at full camera speed. The start is one extra
        // tile to the left so text sliding in from that edge is drawn. Tile parity alternates the
        // color.
        for (int x = -((int)(cameraX * pxPerMeter) % 120) - 120; x < width + 120; x += 120)
            c.Text("FITRACE", x + 20, 65, (x / 120) % 2 == 0 ? Palette.Accent : Color.White);

        // perimeter wall
        c.Fill(0, WallBottom, width, TrackBottom - WallBottom, new Color(180, 72, 48));
        // A darker 1 px stripe is drawn every 6 px down the wall.
        for (int y = WallBottom + 3; y < TrackBottom; y += 6)
            c.Fill(0, y, width, 1, new Color(170, 66, 44));

        // lane lines
        if (twoLanes)
            c.Fill(0, LaneLine1, width, 1, Color.White);
        c.Fill(0, LaneLine2, width, 1, Color.White);
        c.Fill(0, LaneLine3, width, 1, Color.White);

        // distance markers
        for (double wx = Math.Max(markFrom, Math.Ceiling((cameraX - markFrom) / markEvery) * markEvery + markFrom);
             ScreenX(wx, cameraX, pxPerMeter) < width; wx += markEvery)
        {
            int xx = (int)ScreenX(wx, cameraX, pxPerMeter);
            // The 4 px tick rises from the topmost lane line that is drawn.
            c.Fill(xx, (twoLanes ? LaneLine1 : LaneLine2) - 4, 1, 4, Color.White);
            c.TextCentered($"{wx - markFrom:0}", xx, WallBottom + 3, Color.White * 0.8f);
        }

        // infield: grass with stripes
        c.Fill(0, TrackBottom, width, 64, new Color(56, 140, 60));
        // Grass stripes are 16 px wide every 32 px and scroll at full camera speed, unlike the
        // crowd.
        for (int x = -((int)(cameraX * pxPerMeter) % 32); x < width; x += 32)
            c.Fill(x, TrackBottom, 16, 64, new Color(64, 152, 68));
    }

    public void Dispose()
    {
        _crowdA.Dispose();
        _crowdB.Dispose();
        _hurdle.Dispose();
        _flag.Dispose();
    }
}
