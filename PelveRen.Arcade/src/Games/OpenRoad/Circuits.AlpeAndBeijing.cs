/*
 * Builds the Alpe d'Huez circuit from the road data in AlpeData.Road, along with the Beijing
 * landmark, pedicab and bicycle meshes. The Alpe road is cut into back-to-back flat stretches: the
 * valley village, the foot of the climb, one stretch per hairpin gap named for that hairpin's
 * winner, and the summit village. Each landmark property builds its vertex list through Make on
 * first read and keeps it in a backing field, so later reads return the same list. The vehicle
 * helpers write into a MeshBuilder the caller passes in.
 */
namespace PelveRen.Arcade.Games.OpenRoad;

using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;
using static RideThemes;
using static Microsoft.Xna.Framework.Color;
using static FlagKind;
using static Zone;
using static Circuits;
using static CityParts;
using static Props;

public static partial class Circuits
{
    /// <summary>Every circuit, in terrain order from Paris on.</summary>
    public static City[] All => _all ??= [Paris, NewYork, London, Tokyo, Shanghai, Dubai, Rome, Sydney, Rio, Istanbul, Beijing, Copenhagen, AlpeDHuez];

    /// <summary>The circuit for a terrain, or null for the terrains that come before Paris.</summary>
    public static City? For(TerrainKind terrain) => terrain < TerrainKind.Paris ? null : All[terrain - TerrainKind.Paris];

    /// <summary>
    /// Shorthand for a stretch with one grade over its whole length; the value is wrapped in a
    /// one-element array so both overloads build a Stretch the same way.
    /// </summary>
    static Stretch S(float length, float grade, string name, Scene look, Zone kind = Zone.City, int lakeSide = 0, float across = 0f) =>
        new(length, new float[] { grade }, name, kind, look, lakeSide, across);

    /// <summary>
    /// Same as the single-grade form, but takes several grade values, which are passed to Stretch
    /// unchanged.
    /// </summary>
    static Stretch S(float length, float[] grades, string name, Scene look, Zone kind = Zone.City, int lakeSide = 0, float across = 0f) =>
        new(length, grades, name, kind, look, lakeSide, across);

    /// <summary>
    /// Runs the build callback on a fresh MeshBuilder and returns the vertices it collected. The
    /// landmark properties call it inside `??=`, so each mesh is built only on its first read.
    /// </summary>
    static List<VertexPositionColorNormal> Make(Action<MeshBuilder> build)
    {
        var mesh = new MeshBuilder();
        build(mesh);
        return mesh.Vertices;
    }

    /// <summary>
    /// Road distance, in metres, at which the climb starts; hairpin and summit positions are
    /// measured from it.
    /// </summary>
    public static float AlpeClimbFrom => AlpeData.Road.ClimbFrom;

    /// <summary>The climb's hairpins: km from the foot of the climb, and the winner each one is named for.</summary>
    public static (float Km, string Rider)[] AlpeHairpins => [.. AlpeData.Road.Virages.Select((v, i) => ((v.At - AlpeClimbFrom) / 1000f, AlpeWinners[i]))];

    /// <summary>
    /// Returns the road position 15 units before hairpin i's marker, which is where that hairpin's
    /// stretch begins, together with the marker's number.
    /// </summary>
    public static (float Z, int Num) AlpeHairpin(int i) => (AlpeData.Road.Virages[i].At - 15f, AlpeData.Road.Virages[i].Value);

    /// <summary>
    /// Lays the climb out as contiguous stretches. Each one starts where the previous one ends, so
    /// their lengths add up to the lap. The lap is the road length rounded up to whole hundreds:
    /// for example, 13 850 becomes 13 900.
    /// </summary>
    static City Alpe()
    {
        // Every part is flat (grade 0) and runs from a to n, so its length is n − a.
        static Stretch Part(float a, float n, string name, Zone kind, Scene look) => new(n - a, new float[] { 0f }, name, kind, look);
        var a = AlpeData.Road;
        float from = a.ClimbFrom;
        float Km(float km) => from + km * 1000f;
        float finish = a.Finish;
        // Rounding up makes the final summit stretch reach past the end of the road data instead
        // of stopping short.
        float lap = MathF.Ceiling(a.Length / 100f) * 100f;
        // The summit village starts 12.9 km above the foot of the climb.
        float huez = Km(12.9f);
        var parts = new List<Stretch>
        {
            Part(0f, from, "BOURG D'OISANS", Village, Scene.Village),
            Part(from, AlpeHairpin(0).Z, "THE FOOT OF THE ALPE", Mountains, Scene.Alpine),
        };
        // Hairpins are numbered downward: index 0 gets the highest number (the hairpin count), and
        // the last loop pass gets 2. The pass before the final marker runs up to huez instead, so
        // the last marker never starts a stretch. AlpeWinners needs an entry for at least every
        // index used here.
        for (int i = 0; i < a.Virages.Length - 1; i++)
        {
            float lo = AlpeHairpin(i).Z, hi = i + 2 < a.Virages.Length ? AlpeHairpin(i + 1).Z : huez;
            int n = a.Virages.Length - i;
            // Hairpins 16, 7 and 6 pass through settlements, so they get the village zone and
            // scene instead of open mountain.
            bool village = n is 7 or 6 or 16;
            string name = $"VIRAGE {n} · {AlpeWinners[i]}" + (n == 16 ? " · LA GARDE" : n == 7 ? " · DUTCH CORNER" : n == 6 ? " · HUEZ" : "");
            parts.Add(Part(lo, hi, name, village ? Zone.Village : Mountains, village ? Scene.Village : Scene.Alpine));
        }
        parts.Add(Part(huez, lap, "ALPE D'HUEZ", Village, Scene.Village));
        // The theme is a copy of HighSummer with a new name and snow line. There are no corners,
        // so the road is shaped only by its stretches.
        return new City
        {
            Terrain = TerrainKind.AlpeDHuez, Lap = lap,
            Stretches = [.. parts], Corners = [],
            Real = a,
            Theme = HighSummer with { Name = "ALPINE SUMMER", SnowLine = 150f }, SnowFrom = 400f,
            Hills = 1.8f, Backdrop = 1.9f,
            Flag = France, OneWay = true, Finish = finish, Wild = true,
            Traffic = new Vehicle[1],
        };
    }

    /// <summary>The Gate of Heavenly Peace: red wall with five arches, the marble terrace, the hall under double roofs,
    /// the bridges in front, the columns and the two flagpoles.</summary>
    static List<VertexPositionColorNormal> Tiananmen => _tiananmen ??= Make(m =>
    {
        // The top four corners are inset by 2 in x and 1 in z from the base, so the red wall
        // slopes inward as it rises to 13.
        m.Block(new Vector3[]
        {
            new(-62f, 0f, -34f), new(62f, 0f, -34f), new(62f, 0f, 0f), new(-62f, 0f, 0f),
            new(-60f, 13f, -33f), new(60f, 13f, -33f), new(60f, 13f, -1f), new(-60f, 13f, -1f),
        }, PalaceRed);
        // The middle arch is the largest: 6 wide and 6 high, against 4.4 wide and 4.6 high for the
        // other four.
        foreach (float x in new[] { -40f, -20f, 0f, 20f, 40f })
        {
            float half = x == 0f ? 3f : 2.2f;
            CityParts.ArchOpening(m, x - half, x + half, 0f, x == 0f ? 6f : 4.6f, 0.05f, new Color(55, 40, 35), false);
        }
        // A light frame with a darker panel set just in front of it, both above the central arch.
        // Each sits slightly farther out in z so the faces do not overlap.
        m.Box(new Vector3(-3f, 7.6f, 0.05f), new Vector3(3f, 12f, 0.3f), new Color(210, 200, 190));
        m.Box(new Vector3(-2.5f, 8f, 0.31f), new Vector3(2.5f, 11.6f, 0.35f), new Color(110, 95, 85));
        m.Box(new Vector3(-61f, 13f, -34f), new Vector3(61f, 14.4f, 0f), WhiteMarble);
        // x steps by 6.5 from −26 to 26, giving 9 columns in each of two rows (18 in total) on the
        // terrace top at 14.4.
        for (float x = -26f; x <= 26f; x += 6.5f)
            foreach (float z in new[] { -26f, -6f })
                Props.Cylinder(m, new Vector3(x, 14.4f, z), 0.7f, 9f, PalaceRed, 8, -1f);
        m.Box(new Vector3(-24f, 14.4f, -25f), new Vector3(24f, 23f, -8f), new Color(190, 60, 45));
        // Lower eave over the hall. A narrower upper storey runs from 26.4 to 28.5 and carries the
        // second roof, which together make the double roof.
        CityParts.Roof(m, -30f, 30f, -28f, -4f, 23.4f, 3f, 2.5f, ImperialYellow, 1.4f);
        m.Box(new Vector3(-22f, 26.4f, -23f), new Vector3(22f, 28.5f, -9f), PalaceRed);
        CityParts.Roof(m, -26f, 26f, -25f, -7f, 28.5f, 6f, 2.2f, ImperialYellow, 1.6f);
        // Five marble bridges lie in front of the gate (z 8 to 22), each with a railing beam along
        // both edges at deck height.
        foreach (float x in new[] { -24f, -12f, 0f, 12f, 24f })
        {
            m.Box(new Vector3(x - 3f, 0f, 8f), new Vector3(x + 3f, 1.6f, 22f), WhiteMarble);
            foreach (float side in new[] { -3f, 3f })
                Props.Beam(m, new Vector3(x + side, 1.6f, 8f), new Vector3(x + side, 1.6f, 22f), 0.35f, WhiteMarble);
        }
        foreach (float x in new[] { -40f, 40f })
            Props.Cylinder(m, new Vector3(x, 0f, 14f), 0.9f, 10f, WhiteMarble, 8, -1f);
        // Flagpoles stand at x ±16 and rise to 22. Each flag hangs from 21.8, running 5 along x
        // and 3.4 down.
        foreach (float x in new[] { -16f, 16f })
        {
            Props.Beam(m, new Vector3(x, 0f, 28f), new Vector3(x, 22f, 28f), 0.3f, new Color(210, 210, 215));
            CityParts.Flag(m, new Vector3(x, 21.8f, 28f), new Vector3(5f, 0f, 0f), new Vector3(0f, -3.4f, 0f), FlagKind.China, false);
        }
    });

    /// <summary>A Forbidden City corner tower on its wall, roofs stacked three high under a gilded finial.</summary>
    static List<VertexPositionColorNormal> CornerTower => _cornerTower ??= Make(m =>
    {
        // The wall block comes first, and the red pavilion sits on top of it from height 10.
        m.Box(new Vector3(-16f, 0f, -30f), new Vector3(16f, 10f, 2f), new Color(150, 140, 130));
        m.Box(new Vector3(-10f, 10f, -24f), new Vector3(10f, 16f, -4f), PalaceRed);
        // The two roofs on each tier cross at right angles: one is wider in x, the other longer in
        // z. Pairs sit at 16/16.6 and 21/21.4, and a single roof caps the top at 25.5.
        CityParts.Roof(m, -12f, 12f, -26f, -2f, 16f, 2.4f, 1.8f, ImperialYellow, 1.2f);
        CityParts.Roof(m, -6f, 6f, -30f, 2f, 16.6f, 2.4f, 1.6f, ImperialYellow, 1.2f);
        m.Box(new Vector3(-7f, 18.4f, -20f), new Vector3(7f, 21f, -8f), PalaceRed);
        CityParts.Roof(m, -8.5f, 8.5f, -21.5f, -6.5f, 21f, 2.6f, 1.6f, ImperialYellow, 1.3f);
        CityParts.Roof(m, -4.5f, 4.5f, -24f, -4f, 21.4f, 2.6f, 1.4f, ImperialYellow, 1.3f);
        m.Box(new Vector3(-4f, 23.6f, -17f), new Vector3(4f, 25.5f, -11f), PalaceRed);
        CityParts.Roof(m, -5f, 5f, -18f, -10f, 25.5f, 4f, 1.4f, ImperialYellow, 1.4f);
        m.Blob(new Vector3(0f, 30f, -14f), new Vector3(0.6f, 0.9f, 0.6f), new Color(205, 170, 70), 3);
    });

    /// <summary>The Temple of Heaven: three marble terraces with railings, the round hall and its three blue roofs.</summary>
    static List<VertexPositionColorNormal> TempleOfHeaven => _templeOfHeaven ??= Make(m =>
    {
        var roofBlue = new Color(40, 75, 150);
        var at = new Vector3(0f, 0f, -45f);
        // Three marble terraces, each 2.2 high, with radii 45, 39 and 33.
        CityParts.Stack(m, at, 24, new (float, float, Color)[] { (2.2f, 45f, WhiteMarble), (2.2f, 39f, WhiteMarble), (2.2f, 33f, WhiteMarble) });
        float level;
        foreach (float r in new[] { 45f, 39f, 33f })
        {
            for (int i = 0; i < 32; i++)
            {
                float t = i * MathF.Tau / 32f;
                // Lifts each railing onto its own terrace top: radius 45 gives rise 0, 39 gives
                // 2.2 and 33 gives 4.4. The posts then run from rise + 2.2 to rise + 3.2.
                float rise = (45f - r) / 6f * 2.2f;
                Props.Beam(m, at + new Vector3(MathF.Cos(t) * r, rise + 2.2f, MathF.Sin(t) * r), at + new Vector3(MathF.Cos(t) * r, rise + 3.2f, MathF.Sin(t) * r), 0.3f, WhiteMarble);
            }
        }
        // 6.6 is the top of the three 2.2-high terraces, where the main hall starts.
        level = 6.6f;
        Props.Cylinder(m, at + new Vector3(0f, level, 0f), 15f, 9f, PalaceRed, 20, -1f);
        // Each pass adds a green band at level + 9, a blue roof just above it, and then a narrower
        // red drum 8.5 higher. Levels go 6.6, 15.1, 23.6 and end at 32.1, so the finial sits at
        // 43.1.
        foreach (float r in new[] { 18f, 14.5f, 10.5f })
        {
            Props.Cylinder(m, at + new Vector3(0f, level + 9f, 0f), r, 1.2f, new Color(40, 110, 90), 20, -1f);
            m.Cone(at + new Vector3(0f, level + 10.2f, 0f), r + 1.5f, r * 0.42f, 20, roofBlue, 0f);
            level += 8.5f;
            Props.Cylinder(m, at + new Vector3(0f, level, 0f), r * 0.72f, 3.1999998f, PalaceRed, 20, -1f);
        }
        m.Blob(at + new Vector3(0f, level + 11f, 0f), new Vector3(1.4f, 2.2f, 1.4f), new Color(225, 185, 70), 4);
    });

    /// <summary>The CCTV headquarters: the base slab, two leaning towers and the overhanging bridge, with its diagrid braces.</summary>
    static List<VertexPositionColorNormal> Cctv => _cctv ??= Make(m =>
    {
        var glass = new Color(90, 98, 110);
        var steel = new Color(170, 175, 180);
        var at = new Vector3(0f, 0f, -45f);
        // The context struct is passed by ref to every GlassBlock call and carries the builder and
        // glass colour.
        var c = new GlassCtx { m = m, glass = glass };
        // Four blocks, each given by its bottom edge, top edge and depth: the 48-high base, two
        // towers leaning 14 inward over 112 of height, and the bridge across their tops from 160
        // to 192.
        GlassBlock(at + new Vector3(-50f, 0f, 0f), at + new Vector3(50f, 0f, 0f), at + new Vector3(-50f, 48f, 0f), at + new Vector3(50f, 48f, 0f), 70f, ref c);
        GlassBlock(at + new Vector3(-50f, 48f, 0f), at + new Vector3(-20f, 48f, 0f), at + new Vector3(-36f, 160f, 0f), at + new Vector3(-6f, 160f, 0f), 34f, ref c);
        GlassBlock(at + new Vector3(20f, 48f, 0f), at + new Vector3(50f, 48f, 0f), at + new Vector3(6f, 160f, 0f), at + new Vector3(36f, 160f, 0f), 34f, ref c);
        GlassBlock(at + new Vector3(-36f, 160f, 0f), at + new Vector3(36f, 160f, 0f), at + new Vector3(-36f, 192f, 0f), at + new Vector3(36f, 192f, 0f), 34f, ref c);
        // x runs −45, −27, −9, 9, 27, giving five 18-wide X braces across the base face. The z of
        // 35.2 is 0.2 past half the base's 70 depth.
        for (float x = -45f; x < 44f; x += 18f)
        {
            Props.Beam(m, at + new Vector3(x, 0f, 35.2f), at + new Vector3(x + 18f, 48f, 35.2f), 0.6f, steel);
            Props.Beam(m, at + new Vector3(x + 18f, 0f, 35.2f), at + new Vector3(x, 48f, 35.2f), 0.6f, steel);
        }
        // Bands start at y 48, 70, 92, 114 and 136, each 22 high, with 17.2 being 0.2 past half
        // the 34 tower depth. t0 and t1 are fractions of the 112 rise, so each brace follows the
        // lean. For example, the first brace goes from x 50 at height 48 to x 17.25 at height 70.
        for (float y = 48f; y < 158f; y += 22f)
        {
            foreach (float side in new[] { -1f, 1f })
            {
                float t0 = (y - 48f) / 112f;
                float t1 = (y + 22f - 48f) / 112f;
                Props.Beam(m, at + new Vector3(side * (50f - 14f * t0), y, 17.2f), at + new Vector3(side * (20f - 14f * t1), y + 22f, 17.2f), 0.6f, steel);
            }
        }
    });

    /// <summary>The CITIC Tower: a waisted skin of glass panels ringed every other band.</summary>
    static List<VertexPositionColorNormal> ChinaZun => _chinaZun ??= Make(m =>
    {
        var skin = new Color(150, 170, 190);
        var ribs = new Color(205, 215, 225);
        var at = new Vector3(0f, 0f, -32f);
        var c = new TowerBase { c = at };
        // A 16 × 12 grid of panels across the 370-high skin. Each panel's normal points from the
        // tower axis, at that row's middle height, out to the panel's centre.
        for (int row = 0; row < 16; row++)
        {
            for (int col = 0; col < 12; col++)
            {
                m.Quad(TowerPoint(row, col, ref c), TowerPoint(row, col + 1, ref c), TowerPoint(row + 1, col + 1, ref c), TowerPoint(row + 1, col, ref c), skin,
                    (TowerPoint(row, col, ref c) + TowerPoint(row + 1, col + 1, ref c)) / 2f - (at + new Vector3(0f, (row + 0.5f) / 16f * 370f, 0f)));
            }
        }
        // Rings go on even rows 2 to 16, giving eight in all. Each is 1.2 high and ends exactly at
        // its row's line.
        for (int row = 2; row <= 16; row += 2)
            Props.Cylinder(m, at + new Vector3(0f, row / 16f * 370f - 1.2f, 0f), TowerRadius(row / 16f) * 0.85f, 1.2f, ribs, 12, -1f);
    });

    /// <summary>The Bird's Nest: red bowl wall, the roof ring, and the woven steel lattice over it.</summary>
    static List<VertexPositionColorNormal> BirdsNest => _birdsNest ??= Make(m =>
    {
        var steel = new Color(180, 182, 178);
        var bowl = new Color(175, 45, 40);
        var at = new Vector3(0f, 0f, -95f);
        var c = new NestCentre { c = at };
        for (int i = 0; i < 32; i++)
        {
            float a0 = i * MathF.Tau / 32f;
            float a1 = (i + 1) * MathF.Tau / 32f;
            // The sum of the two edge points minus twice the centre points out from the middle of
            // the oval. Zeroing Y keeps the wall normal horizontal.
            Vector3 outward = OvalPoint(a0, 0f, 0f, ref c) + OvalPoint(a1, 0f, 0f, ref c) - at * 2f;
            outward.Y = 0f;
            m.Quad(OvalPoint(a0, 0f, -6f, ref c), OvalPoint(a1, 0f, -6f, ref c), OvalPoint(a1, NestRimHeight(a1) - 4f, -8f, ref c), OvalPoint(a0, NestRimHeight(a0) - 4f, -8f, ref c), bowl, outward);
            // The roof ring runs from the rim inward to offset −30, dropping 2, and is lit as if
            // facing straight up.
            m.Quad(OvalPoint(a0, NestRimHeight(a0), 0f, ref c), OvalPoint(a1, NestRimHeight(a1), 0f, ref c), OvalPoint(a1, NestRimHeight(a1) - 2f, -30f, ref c), OvalPoint(a0, NestRimHeight(a0) - 2f, -30f, ref c), new Color(200, 200, 195), Vector3.Up);
        }
        // The fixed seed makes the strut jitter the same on every build.
        var rng = new Random(8);
        for (int i = 0; i < 60; i++)
        {
            // Sixty struts are evenly spaced with up to 0.05 rad of jitter. Each splits into a V
            // that reaches the rim 0.25 to 0.5 rad to either side.
            float angle = i * MathF.Tau / 60f + (float)rng.NextDouble() * 0.05f;
            float spread = 0.25f + 0.25f * (float)rng.NextDouble();
            foreach (float side in new[] { -1f, 1f })
                Props.Beam(m, OvalPoint(angle, 0f, 4f, ref c), OvalPoint(angle + side * spread, NestRimHeight(angle + side * spread), 0f, ref c), 1.6f, steel);
        }
        for (int ring = 0; ring < 3; ring++)
        {
            for (int i = 0; i < 32; i++)
            {
                float a0 = i * MathF.Tau / 32f;
                float a1 = (i + 1) * MathF.Tau / 32f;
                // Three hoops at 0.3, 0.6 and 0.9 of the rim height. Their offset falls from 2.4
                // through 1.8 to 1.2 as they rise.
                float t = 0.3f + ring * 0.3f;
                Props.Beam(m, OvalPoint(a0, NestRimHeight(a0) * t, 3f - 2f * t, ref c), OvalPoint(a1, NestRimHeight(a1) * t, 3f - 2f * t, ref c), 1.1f, steel);
            }
        }
    });

    /// <summary>
    /// A triangle fan of `sides` wedges around center. It is a true circle only when axisA and
    /// axisB are unit length and at right angles to each other.
    /// </summary>
    static void BeijingDisc(MeshBuilder m, Vector3 center, Vector3 axisA, Vector3 axisB, float radius, int sides, Color color, Vector3 normal)
    {
        for (int i = 0; i < sides; i++)
        {
            float t0 = i * MathF.Tau / sides;
            float t1 = (i + 1) * MathF.Tau / sides;
            m.Triangle(center, center + (axisA * MathF.Cos(t0) + axisB * MathF.Sin(t0)) * radius, center + (axisA * MathF.Cos(t1) + axisB * MathF.Sin(t1)) * radius, color, normal);
        }
    }

    /// <summary>
    /// An octagon of thin beams in the plane spanned by axis and world up; passing UnitX gives a
    /// wheel that rolls along x.
    /// </summary>
    static void BeijingWheel(MeshBuilder m, Vector3 center, Vector3 axis, float radius, Color color)
    {
        for (int i = 0; i < 8; i++)
        {
            float t0 = i * MathF.Tau / 8f;
            float t1 = (i + 1) * MathF.Tau / 8f;
            Props.Beam(m, center + axis * MathF.Cos(t0) * radius + Vector3.UnitY * MathF.Sin(t0) * radius,
                center + axis * MathF.Cos(t1) * radius + Vector3.UnitY * MathF.Sin(t1) * radius, 0.05f, color);
        }
    }

    /// <summary>A pedicab: front wheel and rider's frame, the two-wheeled red seat box behind, and a folding hood.</summary>
    static void BeijingPedicab(MeshBuilder m, Color hood)
    {
        var tyre = new Color(36, 36, 38);
        var frame = new Color(150, 30, 30);
        // The front wheel is at x 1.3, and the two rear wheels at z ±0.6 share one axle beam, so
        // +x is forward.
        BeijingWheel(m, new Vector3(1.3f, 0.33f, 0f), Vector3.UnitX, 0.33f, tyre);
        foreach (float z in new[] { -0.6f, 0.6f })
            BeijingWheel(m, new Vector3(-0.6f, 0.33f, z), Vector3.UnitX, 0.33f, tyre);
        Props.Beam(m, new Vector3(-0.6f, 0.33f, -0.6f), new Vector3(-0.6f, 0.33f, 0.6f), 0.05f, tyre);
        Props.Beam(m, new Vector3(1.3f, 0.33f, 0f), new Vector3(1.2f, 1.15f, 0f), 0.05f, frame);
        Props.Beam(m, new Vector3(1.2f, 1.15f, -0.25f), new Vector3(1.2f, 1.15f, 0.25f), 0.04f, tyre);
        // The down tube goes from below the fork back to the crank at (0.45, 0.5). A seat post
        // rises from there to the saddle, and a rear beam runs on toward the seat box.
        Props.Beam(m, new Vector3(1.25f, 0.6f, 0f), new Vector3(0.45f, 0.5f, 0f), 0.07f, frame);
        Props.Beam(m, new Vector3(0.45f, 0.5f, 0f), new Vector3(0.5f, 0.95f, 0f), 0.06f, frame);
        m.Box(new Vector3(0.38f, 0.95f, -0.08f), new Vector3(0.65f, 1f, 0.08f), tyre);
        Props.Beam(m, new Vector3(0.45f, 0.5f, 0f), new Vector3(-0.2f, 0.5f, 0f), 0.07f, frame);
        m.Box(new Vector3(-1.05f, 0.45f, -0.65f), new Vector3(-0.15f, 0.55f, 0.65f), frame);
        m.Box(new Vector3(-0.95f, 0.55f, -0.6f), new Vector3(-0.25f, 0.85f, 0.6f), new Color(196, 40, 40));
        m.Box(new Vector3(-1.05f, 0.55f, -0.62f), new Vector3(-0.95f, 1.35f, 0.62f), new Color(196, 40, 40));
        // The hood's profile in the xy plane, swept across z ±0.68 to form four curved panels.
        Vector3[] arc =
        {
            new(-1.08f, 0.9f, 0f), new(-1.12f, 1.6f, 0f), new(-0.9f, 1.95f, 0f), new(-0.5f, 2.02f, 0f), new(-0.15f, 1.9f, 0f),
        };
        for (int i = 0; i < arc.Length - 1; i++)
        {
            // The normal is twice the vector from point (−1.2, 1.6) to each segment's midpoint, so
            // it faces away from that point. For the third segment it is (1.0, 0.77), pointing
            // forward and up.
            m.Quad(arc[i] - new Vector3(0f, 0f, 0.68f), arc[i + 1] - new Vector3(0f, 0f, 0.68f), arc[i + 1] + new Vector3(0f, 0f, 0.68f), arc[i] + new Vector3(0f, 0f, 0.68f),
                hood, arc[i] + arc[i + 1] - new Vector3(-1.2f, 1.6f, 0f) * 2f);
        }
        // The side panels close the hood at z ±0.68, and their normals point outward along z.
        foreach (float z in new[] { -0.68f, 0.68f })
            m.Quad(new Vector3(-1.08f, 0.9f, z), new Vector3(-0.6f, 1.2f, z), new Vector3(-0.5f, 2f, z), new Vector3(-1.1f, 1.6f, z), hood, new Vector3(0f, 0f, z));
        m.Box(new Vector3(-0.2f, 1.75f, -0.7f), new Vector3(-0.1f, 1.92f, 0.7f), ImperialYellow);
    }

    /// <summary>
    /// Both wheels share one plane at z 0, so the frame, handlebar and front box are all built
    /// about that centreline.
    /// </summary>
    static void BeijingBike(MeshBuilder m, Color paint)
    {
        var tyre = new Color(36, 36, 38);
        foreach (float x in new[] { -0.5f, 0.5f })
            BeijingWheel(m, new Vector3(x, 0.33f, 0f), Vector3.UnitX, 0.33f, tyre);
        Props.Beam(m, new Vector3(-0.5f, 0.33f, 0f), new Vector3(0f, 0.75f, 0f), 0.05f, paint);
        Props.Beam(m, new Vector3(0f, 0.75f, 0f), new Vector3(0.5f, 0.33f, 0f), 0.05f, paint);
        Props.Beam(m, new Vector3(-0.1f, 0.85f, 0f), new Vector3(0.45f, 0.85f, 0f), 0.05f, paint);
        Props.Beam(m, new Vector3(0.45f, 0.85f, -0.25f), new Vector3(0.45f, 0.85f, 0.25f), 0.04f, tyre);
        m.Box(new Vector3(0.38f, 0.6f, -0.17f), new Vector3(0.62f, 0.75f, 0.17f), paint);
    }
}
