using System.Linq;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// "Where to ride?" — one destinations grid in three sections: the open-road terrains,
/// the city circuits, and The Great Climb. Picking a tile hands it to the caller and
/// closes the screen; the current pick carries a check mark.
/// </summary>
public sealed class WhereScreen : ModernScreen
{
    private static readonly (string Name, TerrainKind[] Spots)[] Sections =
    {
        ("OPEN ROAD", new[] { TerrainKind.Flat, TerrainKind.Rolling, TerrainKind.Hilly, TerrainKind.Alpine }),
        ("CITY CIRCUITS", Enum.GetValues<TerrainKind>().Where(t => Circuits.For(t) is { OneWay: false }).ToArray()),
        ("THE GREAT CLIMB", Enum.GetValues<TerrainKind>().Where(t => Circuits.For(t) is { OneWay: true }).ToArray()),
    };

    /// <summary>
    /// The one flat index space that Box, the keys and the pointer share; it follows section order,
    /// so paging runs across section ends.
    /// </summary>
    private static readonly TerrainKind[] Order =
        Sections.SelectMany(s => s.Spots).ToArray();

    private TerrainKind _current;
    private Action<TerrainKind> _chosen;
    private const int Columns = 4;
    private int _selected;
    private const float TileW = 104f, TileH = 29f, Gap = 5f, Left = 23f;

    public WhereScreen(TerrainKind current, Action<TerrainKind> chosen)
    {
        _current = current;
        _chosen = chosen;
    }

    /// <summary>a tile's flag: the country a venue is somewhere in. Nothing for the made-up ones.</summary>
    private static string? Country(TerrainKind t) => t switch
    {
        TerrainKind.Paris or TerrainKind.AlpeDHuez => "FR",
        TerrainKind.NewYork => "US",
        TerrainKind.London => "GB",
        TerrainKind.Tokyo => "JP",
        TerrainKind.Shanghai or TerrainKind.Beijing => "CN",
        TerrainKind.Dubai => "AE",
        TerrainKind.Rome => "IT",
        TerrainKind.Sydney => "AU",
        TerrainKind.Rio => "BR",
        TerrainKind.Istanbul => "TR",
        TerrainKind.Copenhagen => "DK",
        _ => null,
    };

    /// <summary>the one fact a tile leads with: what the place is really like under the wheel.</summary>
    private static string About(TerrainKind t) => t switch
    {
        TerrainKind.Flat => "FIELDS, LAKES AND COAST",
        TerrainKind.Rolling => "UP AND DOWN, VILLAGES",
        TerrainKind.Hilly => "STEEPER CLIMBS",
        TerrainKind.Alpine => "PASSES AND HAIRPINS",
        _ when Circuits.For(t) is { OneWay: true } => $"{13.8f:0.0} KM AT 8% · 21 HAIRPINS",
        _ when Circuits.For(t) is { } c => $"LAPS OF {c.Lap / 1000f:0.#} KM",
        _ => "",
    };

    /// <summary>
    /// IndexOf gives -1 when the current terrain is in no section, and that falls back to the first
    /// tile.
    /// </summary>
    public override void OnEnter() => _selected = Math.Max(0, Array.IndexOf(Order, _current));

    /// <summary>the grid's boxes, recomputed the same way every frame that draws or hits them.</summary>
    private static RectangleF Box(int index)
    {
        // The layout here must match DrawUi line for line (start at 48, 13 for each header, rows
        // of TileH + Gap, 2 after each section), or clicks and arrow moves land on different tiles
        // than the ones drawn.
        float yCursor = 48;
        int before = 0;
        foreach (var (_, spots) in Sections)
        {
            yCursor += 13f;
            if (index < before + spots.Length)
            {
                int j = index - before;
                // j % Columns is the column and j / Columns the row: j = 5 sits in column 1, row
                // 1, at X = 23 + 109 = 132.
                return new RectangleF(Left + j % Columns * (TileW + Gap), yCursor + j / Columns * (TileH + Gap), TileW, TileH);
            }
            // Ceiling division gives whole rows: 5 spots in 4 columns take 2 rows, so the next
            // header starts 2 * (29 + 5) + 2 = 70 lower.
            yCursor += (spots.Length + Columns - 1) / Columns * (TileH + Gap) + 2;
            before += spots.Length;
        }
        // An index past the last tile gets an empty box at the origin.
        return default;
    }

    private readonly record struct RectangleF(float X, float Y, float W, float H)
    {
        public float X { get; init; } = X;
        public float Y { get; init; } = Y;
        public float W { get; init; } = W;
        public float H { get; init; } = H;
        public bool Contains(Vector2 p) => p.X >= X && p.X <= X + W && p.Y >= Y && p.Y <= Y + H;
    }

    /// <summary>the tile one row below/above, as the crow flies — left/right keep page order.</summary>
    private int Vertical(int from, int dir)
    {
        var here = Box(from);
        int best = from;
        float bestDist = float.MaxValue;
        for (int i = 0; i < Order.Length; i++)
        {
            var q = Box(i);
            float dy = (q.Y - here.Y) * dir;
            // Skips tiles in the same row and those in the other direction; with none left, the
            // selection stays put and no sound plays.
            if (dy < 1) continue;
            // Row distance counts Columns times as much as sideways offset, so a nearer row tends
            // to win over a farther, better-aligned tile.
            float d = dy * Columns + MathF.Abs(q.X - here.X);
            if (d < bestDist) { bestDist = d; best = i; }
        }
        return best;
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        var i = Ctx.Input;
        if (i.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }

        int before = _selected;
        // the pager's rule: from the last tile right wraps to the first; left, the reverse.
        if (i.PressedOrRepeat(InputAction.Right)) _selected = (_selected + 1) % Order.Length;
        // Adding Order.Length keeps the value non-negative before %, so from tile 0 this moves to
        // the last tile.
        if (i.PressedOrRepeat(InputAction.Left)) _selected = (_selected + Order.Length - 1) % Order.Length;
        if (i.PressedOrRepeat(InputAction.Down)) _selected = Vertical(_selected, +1);
        if (i.PressedOrRepeat(InputAction.Up)) _selected = Vertical(_selected, -1);
        if (_selected != before) Ctx.Sfx.Play("move");

        if (i.PointerActive || i.PointerPressed)
            for (int k = 0; k < Order.Length; k++)
                if (Box(k).Contains(i.Pointer))
                {
                    // Returns at once so Confirm in the same frame can't run Choose a second time
                    // after the screen is popped.
                    if (i.PointerPressed) { _selected = k; Choose(); return; }
                    // Hover only selects when the mouse moves, so a resting pointer doesn't undo
                    // keyboard moves.
                    if (i.MouseMoved) _selected = k;
                }

        if (i.Pressed(InputAction.Confirm)) Choose();
    }

    private void Choose()
    {
        Ctx.Sfx.Play("select");
        _chosen(Order[_selected]);
        Ctx.Screens.Pop();
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.3f);
        // The title describes the highlighted tile, not the current pick.
        var current = Order[_selected];
        Title(ui, "Where to ride",
            Circuits.For(current) is { Wild: false }
                ? RideSettings.TerrainName((int)current) + ": A CITY CIRCUIT · ITS OWN RECORDS · LIVE CITY RACES EVERY 15 MINUTES"
                : current == TerrainKind.AlpeDHuez
                    ? "THE REAL CLIMB FROM BOURG D'OISANS · ROAD © OPENSTREETMAP CONTRIBUTORS, LAND NASA SRTM"
                    : "A NEW ROAD EVERY TIME (NEW ROUTE), THE SAME FOR EVERYONE IN A LIVE RACE");

        float yCursor = 48;
        int before = 0;
        foreach (var (name, spots) in Sections)
        {
            ui.Text(name, Left, yCursor, 6.5f, UiColors.Accent, UiWeight.Bold);
            yCursor += 13;
            int rows = (spots.Length + Columns - 1) / Columns;
            for (int j = 0; j < spots.Length; j++)
                Tile(ui, before + j, spots[j]);
            yCursor += rows * (TileH + Gap) + 2;
            before += spots.Length;
        }
        Hint(ui, Ctx.TouchFirst ? "TAP TO CHOOSE" : "ARROWS CHOOSE   ENTER RIDE HERE   ESC BACK");
    }

    private void Tile(UiCanvas ui, int index, TerrainKind t)
    {
        var r = Box(index);
        bool sel = index == _selected;

        // the menu's own stock put in a box: selection is a light wash with an accent frame
        if (sel) ui.RoundOutline(r.X - 1.5f, r.Y - 1.5f, r.W + 3, r.H + 3, 6, 1.5f, UiColors.Accent, Color.Transparent);
        ui.Panel(r.X, r.Y, r.W, r.H, 5, sel ? UiColors.GlassLight : UiColors.Glass);

        // its own flag's little pill at the front, and a line that says what it is
        float x = r.X + 7;
        if (Country(t) is { } cc)
            x += Flags.Flag(ui, cc, x, r.Y + 6.5f, h: 7f) + 4;
        // The name gets only the width left after the flag.
        var name = ui.Fit(RideSettings.TerrainName((int)t), r.X + r.W - x - 6, 8f, UiWeight.Bold);
        ui.Text(name, x, r.Y + 5, 8f, sel ? Color.White : UiColors.Text, UiWeight.Bold);

        var about = ui.Fit(About(t), r.W - 14, 5.5f, UiWeight.SemiBold);
        ui.Text(about, r.X + 7, r.Y + 18, 5.5f, UiColors.TextDim, UiWeight.SemiBold);

        // the current pick carries a green check at the corner
        if (t == _current)
            ui.Text("✓", r.X + r.W - 6, r.Y + 4, 7f, UiColors.Good, UiWeight.Bold, UiAlign.Right);
    }
}
