using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.GearTower;

/// <summary>
/// One girder of the tower. Y increases downward (screen space). The robot climbs in the
/// direction of <see cref="PlayerDir"/>; tires roll the opposite way, downhill. Slopes alternate
/// floor by floor.
/// </summary>
public sealed class Floor
{
    readonly float yLeft, yRight;

    /// <summary>
    /// XRight must exceed XLeft, because YAt divides by their difference.
    /// </summary>
    public Floor(float xLeft, float xRight, float yLeft, float yRight, int playerDir)
    {
        this.yLeft = yLeft;
        this.yRight = yRight;
        XLeft = xLeft;
        XRight = xRight;
        PlayerDir = playerDir;
    }

    /// <summary>Left/right ends of the girder in x.</summary>
    public float XLeft { get; }
    public float XRight { get; }
    public int PlayerDir { get; }

    /// <summary>+1 toward increasing x.</summary>
    public int TireDir => -PlayerDir;

    /// <summary>Top-surface y at x.</summary>
    public float YAt(float x) => yLeft + (yRight - yLeft) * (x - XLeft) / (XRight - XLeft);
}

/// <summary>
/// A ladder: a catwalk from <see cref="Bottom"/> up to <see cref="Top"/> (both
/// y of its floors at <see cref="X"/>).
/// </summary>
public sealed record Ladder(float X, float Bottom, float Top);

/// <summary>One entry in a level's generated obstacle course.</summary>
public sealed class Hazard
{
    public Hazard(HazardKind kind, int floor, float x, float width)
    {
        Kind = kind;
        Floor = floor;
        X = x;
        Width = width;
        Moving = 1;
    }

    public HazardKind Kind { get; }
    public int Floor { get; }
    public float X { get; }
    public float Width { get; }
    public float Left => X - Width / 2f;
    public float Right => X + Width / 2f;
    public float Position;
    /// <summary>Per-kind knob: a spark's wander radius, a conveyor's push direction (±1).</summary>
    public float Param { get; init; }
    /// <summary>Spark burst phase offset on a 4 s cycle.</summary>
    public float Phase { get; init; }
    public int Moving;
    public bool Done;
    /// <summary>The conveyor's push this frame.</summary>
    public float LastDx;

    /// <summary>
    /// Depends on the declaration order of HazardKind: every kind declared at or before Conveyor
    /// counts as jumpable.
    /// </summary>
    public bool IsJumpable => Kind <= HazardKind.Conveyor;
    public bool IsZone => Kind == HazardKind.Conveyor || Kind == HazardKind.Fan;
}

/// <summary>
/// The tower at one zoom: alternating sloped girders joined by <see cref="Ladder"/>s,
/// each set <see cref="LevelDef.LadderInset"/> in from the end where one floor meets the next.
/// </summary>
public sealed class TowerLevel
{
    public const int Width = 352;   // full screen
    public const int Height = 270;
    /// <summary>Clear run kept at each end of a floor's course, free of generated items.</summary>
    const float PathMargin = 30;
    public const float GirderHeight = 6;
    public float DrumRight => 24;   // noise drum centered on the top-left corner

    /// <summary>The knobs this instance was built from.</summary>
    public LevelDef Def { get; }
    public IReadOnlyList<Floor> Floors { get; }
    public IReadOnlyList<Ladder> Ladders { get; }
    public IReadOnlyList<Hazard> Hazards { get; }

    public TowerLevel(LevelDef def)
    {
        Def = def;
        // Girder y's: the bottom one at 246, each one up is Spacing higher.
        List<Floor> floors = [];
        for (int i = 0; i < def.Floors; i++)
        {
            // Example: floor 0 at 246 runs from y 249 at x 4 to y 243 at x 344.
            float y = 246 - i * def.Spacing;     // girder middle height
            bool low = i % 2 == 0;               // even floors climb to the right
            // Floor 0 reaches x 4, so StartX 44 lies on it. The other even floors start at
            // PathMargin.
            float lo = low ? (i == 0 ? 4 : PathMargin) : 4;
            float hi = low ? 344 : 322;
            floors.Add(low
                ? new Floor(lo, hi, y + GirderHeight / 2, y - GirderHeight / 2, 1)
                : new Floor(lo, hi, y - GirderHeight / 2, y + GirderHeight / 2, -1));
        }
        Floors = floors;
        // There is one ladder between each pair of adjacent floors. Enumerable.Range throws for
        // def.Floors of zero, so at least one floor is required.
        Ladders = Enumerable.Range(0, def.Floors - 1).Select(i =>
        {
            // Even ladders sit near x 344 and odd ones near x 10, each at the high end of the
            // floor below.
            float x = i % 2 == 0 ? 344 - def.LadderInset : 10 + def.LadderInset;
            return new Ladder(x, floors[i].YAt(x), floors[i + 1].YAt(x));
        }).ToList();
        Hazards = PlaceHazards(def);
    }

    public int TopFloor => Floors.Count - 1;

    /// <summary>Robot end of the generated course: <see cref="StartX"/> on floor 0, the ladder
    /// up onto every other floor.</summary>
    public float EntryX(int floor) => floor == 0 ? StartX : Ladders[floor - 1].X;
    public float StartX => 44;

    /// <summary>Exit end: the goal on the top floor, the ladder up from every other floor.</summary>
    public float TargetX(int floor) => floor == TopFloor ? GoalX : Ladders[floor].X;

    /// <summary>Robot spot on the top floor, toward its high end.</summary>
    public float RobotX => Floors[TopFloor].PlayerDir > 0 ? 296 : 8;
    public float GoalX => Floors[TopFloor].PlayerDir > 0 ? 262 : 90;
    public float TireSpawnX => Floors[TopFloor].PlayerDir > 0 ? RobotX - 4 : RobotX + 28;

    /// <summary>
    /// Gap edges count as solid: x must be more than 1 px inside the gap on both sides. A 20 px gap
    /// centered at 100 counts only for x between 91 and 109.
    /// </summary>
    public bool IsOverGap(int floor, float x) => Hazards.Any(h => h.Kind == HazardKind.Gap
        && h.Floor == floor && x > h.Left + 1 && x < h.Right - 1);

    /// <summary>
    /// Generates the <see cref="LevelDef"/>'s items for each floor, shuffled and spread in
    /// equal slots along the course between its entry and exit. The layout is seed-driven
    /// and identical on every machine.
    /// </summary>
    List<Hazard> PlaceHazards(LevelDef def)
    {
        Random rng = new(def.Seed);
        List<Hazard> hazards = [];
        for (int floor = 0; floor < def.Floors; floor++)
        {
            List<HazardKind> kinds = [];
            kinds.AddRange(Enumerable.Repeat(HazardKind.Cone, def.Cones));
            kinds.AddRange(Enumerable.Repeat(HazardKind.Crate, def.Crates));
            kinds.AddRange(Enumerable.Repeat(HazardKind.Gap, def.Gaps));
            kinds.AddRange(Enumerable.Repeat(HazardKind.Spark, def.Sparks));
            kinds.AddRange(Enumerable.Repeat(HazardKind.Fan, def.Fans));
            kinds.AddRange(Enumerable.Repeat(HazardKind.Conveyor, def.Conveyors));
            // Shuffles by sorting on random keys. The shuffle, each item's jitter and phase, and
            // the extra-bottle draws all come from one stream in this order, so adding, removing
            // or reordering a draw changes the layout of that floor and of every floor above.
            kinds = kinds.OrderBy(_ => rng.Next()).ToList();
            float entry = EntryX(floor);
            float target = TargetX(floor);
            int dir = Floors[floor].PlayerDir;
            // Example: entry 44 and target 314 give a span of 210, and five items give slots of
            // 42.
            float span = MathF.Abs(target - entry) - 2 * PathMargin;   // course length between the margins
            // With no items the slot is unused, and the guard only avoids dividing by zero.
            float slot = kinds.Count > 0 ? span / kinds.Count : span;
            List<Hazard> row = [];
            for (int i = 0; i < kinds.Count; i++)
            {
                HazardKind kind = kinds[i];
                float width = kind switch
                {
                    HazardKind.Cone => 7,
                    HazardKind.Crate => 10,
                    HazardKind.Gap => def.GapWidth,
                    // The spark wanders around its slot within its Param radius.
                    HazardKind.Spark => 6,
                    // The fan is clipped to its slot.
                    HazardKind.Fan => MathF.Min(48, slot - 20),
                    // The conveyor fills its slot.
                    _ => MathF.Min(60, slot - 20),
                };
                // Example: a 42 px slot gives a wander of 7, clamped to 6..20.
                float wander = Math.Clamp(slot / 2 - 14, 6, 20);
                float sparkRadius = kind == HazardKind.Spark ? wander + 4 : width / 2;
                // Jitter is ±reach/4 around the slot center. A crate in a 42 px slot has radius 5
                // and reach 22, so it moves at most 5.5 px.
                float reach = MathF.Max(0, slot - 2 * sparkRadius - 10);
                float position = entry + dir * (PathMargin + slot * (i + 0.5f)
                    + ((float)rng.NextDouble() - 0.5f) * reach / 2);
                Hazard h = new(kind, floor, position, width) { Param = kind switch
                {
                    HazardKind.Spark => wander,
                    // A conveyor runs toward the floor's high end on even floors, or on every
                    // floor when all are set against the robot.
                    HazardKind.Conveyor => def.ConveyorsAllAgainst || floor % 2 == 0 ? -1 : 1,
                    _ => 0,
                }, Phase = (float)rng.NextDouble() * 4 };
                h.Position = position;
                row.Add(h);
            }
            // Bottles sit on the jumpable items first, then at random spots along the course.
            List<Hazard> slots = row.Where(h => h.IsJumpable && h.Kind != HazardKind.Spark).ToList();
            for (int b = 0; b < def.Bottles; b++)
            {
                // Bottles take the first jumpable non-spark items in shuffled order. Extra bottles
                // fall in the middle 60% of the span, and only they draw from rng.
                float x = b < slots.Count
                    ? slots[b].X
                    : entry + dir * (PathMargin + span * (0.2f + 0.6f * (float)rng.NextDouble()));
                row.Add(new Hazard(HazardKind.Bottle, floor, x, 5));
            }
            hazards.AddRange(row);
        }
        return hazards;
    }

    /// <summary>The starfield, girders and ladder catwalks drawn once into one texture.</summary>
    public Texture2D RenderStatic(GraphicsDevice device)
    {
        Color[] data = new Color[Width * Height];
        // The offset from the hazard seed gives the starfield its own stream. Stars are drawn
        // first so ladders and girders overwrite them.
        Random rng = new(Def.Seed + 100);           // starfield: same on every machine
        for (int i = 0; i < 90; i++)
        {
            int sx = rng.Next(Width), sy = rng.Next(Height);
            data[sy * Width + sx] = rng.Next(3) == 0
                ? new Color(120, 120, 170) : new Color(55, 55, 90);
        }
        Color rung = new(90, 220, 255);
        // Ladders are drawn before girders, so the girders cover the ladder ends.
        foreach (var ladder in Ladders)
        {
            int cx = (int)ladder.X;
            // Top has the smaller y, so this runs downward to Bottom, exclusive. A rung falls
            // every 5 px, the first one 2 px above Bottom.
            for (int y = (int)ladder.Top; y < (int)ladder.Bottom; y++)
            {
                Set(data, cx - 5, y, rung); Set(data, cx - 4, y, rung);
                Set(data, cx + 4, y, rung); Set(data, cx + 5, y, rung);
                if (((int)ladder.Bottom - y) % 5 == 2)
                    for (int x = cx - 3; x <= cx + 3; x++) Set(data, x, y, rung);
            }
        }
        Color girder = Def.Girder;
        Color highlight = Color.Lerp(girder, Color.White, 0.45f);
        Color shade = Color.Lerp(girder, Color.Black, 0.5f);
        Color studs = Color.Lerp(girder, Color.Black, 0.8f);
        for (int f = 0; f < Floors.Count; f++)
        {
            Floor floor = Floors[f];
            // Pits stay open, with a striped guard edge on either side of each gap hazard.
            List<Hazard> pits = Hazards.Where(h => h.Kind == HazardKind.Gap && h.Floor == f).ToList();
            for (int x = (int)floor.XLeft; x < (int)floor.XRight; x++)
            {
                // Pixel centers strictly inside a gap stay empty, so the pits show the background.
                if (pits.Any(g => x + 0.5f > g.Left && x + 0.5f < g.Right)) continue;
                // Only pixels outside a gap reach here, so the guard is the 3 px band just beyond
                // each edge.
                bool guard = pits.Any(g => MathF.Abs(x + 0.5f - g.Left) < 3
                    || MathF.Abs(x + 0.5f - g.Right) < 3);
                int top = (int)MathF.Round(floor.YAt(x + 0.5f));
                for (int dy = 0; dy < GirderHeight; dy++)
                {
                    // This puts a 2×2 stud every 8 px.
                    bool seam = x % 8 is >= 3 and <= 4 && dy is >= 2 and <= 3;
                    Color at = dy == 0 ? highlight : dy == GirderHeight - 1 ? shade : seam ? studs : girder;
                    if (guard && dy > 0 && dy < GirderHeight - 1)
                        at = (x + dy) % 4 < 2 ? new Color(250, 210, 40) : new Color(30, 30, 30);
                    Set(data, x, top + dy, at);
                }
            }
        }
        Texture2D tex = new(device, Width, Height);
        tex.SetData(data);
        return tex;
    }

    static void Set(Color[] data, int x, int y, Color c)
    {
        // Clips to the texture, so rails and stripes past the screen edge are dropped instead of
        // wrapping into the next row.
        if (x >= 0 && x < Width && y >= 0 && y < Height) data[y * Width + x] = c;
    }
}
