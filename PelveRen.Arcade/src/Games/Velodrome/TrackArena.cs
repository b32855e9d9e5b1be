/*
 * Builds the fixed scenery of a velodrome around the curve that TrackShape describes: the floor
 * and infield bands, the rail, stepped stands filled with box spectators, roof trusses and lamps,
 * team areas, a lap board, ad strips and a small ambient cubemap. The constructor passes shared
 * MeshBuilders through the Build methods and then uploads each builder into its own vertex buffer.
 * The riding surface and the ads are written straight into textured buffers. One Random seeded
 * with 250 is drawn from first by the stands and then by the infield, so reordering those calls
 * changes the crowd and the team areas. BuildRoof fills the light list that BuildEnvironment later
 * samples, so the roof has to be built before the cubemap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.Velodrome;

/// The velodrome around the track: a lit bowl of stands (spectators are individual boxes with random
/// shirts), a lit truss roof above them, the infield's team areas and a local ambient cubemap captured
/// from the interior.
///
/// Nothing in here changes after construction, so everything is built once and shared per device.
public sealed class TrackArena
{
    /// The stands are a stepped bowl beside the track. These numbers are lateral offsets and heights
    /// relative to the track's ground plane (y = 0).
    public const float StandsFrom = 9.6f;   // nearest tier lip
    public const float StandsHeight = 6.2f; // first tier's height; successive tiers rise 0.5
    public const float TierDepth = 0.85f;
    public const float TierRise = 0.5f;
    public const float RoofHeight = 24f;
    public const int Tiers = 10;
    public const int CrowdGroups = 4; // spectators are split over 4 crowd meshes
    public const float StandsBack = 20.14f;

    // The big 16:9 screen hanging above the infield.
    public const float ScreenW = 12f, ScreenH = 6.75f;
    /// <summary>
    /// Width of the infield band inside the track, used as a negative lateral offset to Beside and
    /// to place infield props.
    /// </summary>
    public const float Infield = 3.2f;
    /// <summary>
    /// Distance along the track at which BuildLapBoard places the lap board.
    /// </summary>
    public const float LapBoardS = 244f;

    /// <summary>
    /// Cache for Get: one instance, the device it was built for and the ad tile mask it was built
    /// with.
    /// </summary>
    static TrackArena? _shared;
    static GraphicsDevice? _sharedFor;
    static int _sharedTiles;
    public static TrackArena Get(GraphicsDevice device)
    {
        // The mask is read on every call because BuildAds and RailHeight shape geometry from it,
        // so a change in ad tiling needs new buffers.
        int tiles = AdBoards.TileMask("track");
        // A rebuild happens on first use, on a new device, when the Boards buffer has been
        // disposed, or when the tile mask differs from the one cached.
        if (_shared is null || _sharedFor != device || _shared.Boards.IsDisposed || _sharedTiles != tiles)
        { _shared = new TrackArena(device); _sharedFor = device; _sharedTiles = tiles; }
        return _shared;
    }

    public VertexBuffer Lit { get; }            // world-lit geometry
    public VertexBuffer Glow { get; }           // emissive (unlit)
    /// <summary>
    /// Holds CrowdGroups buffers, and each spectator is assigned at random to one of them.
    /// </summary>
    public VertexBuffer[] Crowd { get; }        // spectators per crowd mesh
    public VertexBuffer Boards { get; }         // the track's riding surface
    public VertexBuffer Ads { get; }            // the two ad strips around the track + the two rear rail screens
    public Texture2D BoardTexture { get; }
    public Texture2D Soft { get; }
    public Texture2D ShadowSprite { get; }
    public TextureCube Environment { get; }
    /// Overhead light positions (world).
    public IReadOnlyList<Vector3> Lights { get; }
    /// Each team area's rollers: placement, team colour and whether they spin.
    public IReadOnlyList<(Matrix transform, Color colour, bool spinning)> Rollers { get; }
    /// World-space corners of the lap board's face.
    public Vector3[] LapBoardFace { get; }

    /// <summary>
    /// Fills the MeshBuilders in a fixed order and then converts each one into a GPU buffer; the
    /// textures and cubemap are created last.
    /// </summary>
    TrackArena(GraphicsDevice device)
    {
        var lit = new MeshBuilder();
        var glow = new MeshBuilder();
        // One builder per crowd group, which BuildStands picks from at random for each spectator.
        var rowSegments = Enumerable.Range(0, CrowdGroups).Select(_ => new MeshBuilder()).ToArray();
        // A fixed seed, so the crowd and the infield come out the same on each rebuild within a
        // run.
        var rng = new Random(250);
        var lights = new List<Vector3>();
        var rollers = new List<(Matrix transform, Color colour, bool spinning)>();
        // The Random is drawn from by BuildStands and then by BuildInfield; adding draws to either
        // method shifts every later random choice.
        BuildTrackSurrounds(lit);
        BuildStands(lit, rowSegments, rng);
        // BuildRoof adds a light for each lamp to the list, and BuildEnvironment at the end of the
        // constructor reads that list.
        BuildRoof(lit, glow, lights);
        BuildInfield(lit, glow, rng, rollers);
        // The lap board's body goes into the lit mesh, and the corners of its front face are kept
        // so that its face can be placed on top of it.
        LapBoardFace = BuildLapBoard(lit);
        Lit = lit.Build(device);
        Glow = glow.Build(device);
        Crowd = rowSegments.Select(c => c.Build(device)).ToArray();
        // Boards and Ads need texture coordinates, so they are built as
        // VertexPositionNormalTexture buffers and not through MeshBuilder.
        Boards = BuildBoards(device);
        Ads = BuildAds(device);
        BoardTexture = TrackTextures.BoardTexture(device);
        Lights = lights;
        Rollers = rollers;
        Soft = TrackTextures.Soft(device, 64, 2.2f);
        ShadowSprite = TrackTextures.Soft(device, 64, 1.1f);
        // Must come after BuildRoof, because EnvironmentColour reads lights[0] and loops over all
        // the lamps.
        Environment = BuildEnvironment(device, lights);
    }

    /// A point at lateral offset out (+) / in (-) from the track's inner edge at s, at height y.
    public static Vector3 Beside(float s, float @out, float y)
    {
        // Starts from the inner edge (u = 0) and moves along Outward by 0.2 + out, so out = 0
        // already lies 0.2 past the inner edge. Beside(s, -Infield, 0) sits 3.0 inward. The
        // track's height at s is then discarded for the absolute y.
        Vector3 point = TrackShape.World(s, 0f, 0f) + TrackShape.Outward(s) * (0.2f + @out);
        point.Y = y;
        return point;
    }

    /// <summary>
    /// Tessellates the riding surface into cells one unit of s long and one eighth of the width
    /// across, with two triangles per cell.
    /// </summary>
    static VertexBuffer BuildBoards(GraphicsDevice device)
    {
        VertexPositionNormalTexture Chord(float s, float u, Vector3 normal) =>
            new(TrackShape.World(s, u, 0f), normal, new Vector2(u / TrackShape.Width, s / TrackTextures.TileLength));
        var vertices = new List<VertexPositionNormalTexture>();
        for (int i = 0; i < TrackShape.Lap; i++)
        {
            float s0 = i, s1 = i + 1;
            // Normals are taken at each end of the segment, so shading changes smoothly with
            // banking instead of stepping per cell.
            var n0 = TrackShape.Normal(s0);
            var n1 = TrackShape.Normal(s1);
            for (int k = 0; k < 8; k++)
            {
                float u0 = k * TrackShape.Width / 8f, u1 = (k + 1) * TrackShape.Width / 8f;
                var v00 = Chord(s0, u0, n0);
                var v10 = Chord(s1, u0, n1);
                var v11 = Chord(s1, u1, n1);
                var v01 = Chord(s0, u1, n0);
                // Winding is v00, v10, v11 and then v00, v11, v01, the same order the ad quads
                // below use.
                vertices.AddRange(new[] { v00, v10, v11, v00, v11, v01 });
            }
        }
        var buffer = new VertexBuffer(device, VertexPositionNormalTexture.VertexDeclaration, vertices.Count, BufferUsage.WriteOnly);
        buffer.SetData(vertices.ToArray());
        return buffer;
    }

    /// <summary>
    /// Writes two ad strips running around the whole lap plus two rear screens. All of them sample
    /// one atlas of eight rows, each rowV high in v.
    /// </summary>
    static VertexBuffer BuildAds(GraphicsDevice device)
    {
        var vertices = new List<VertexPositionNormalTexture>();
        float rowV = 0.125f;

        // Emits one quad per unit of s. Each ad spans six units. The atlas row is the ad index
        // plus rowShift, modulo 8, so the row pattern repeats every eight ads.
        void Strip(Func<float, float, float, Vector3> at, int rowShift, float h, float tileH) // world point at (s, y on the strip, strip height)
        {
            for (float s0 = 0; s0 < TrackShape.Lap; s0++)
            {
                float s1 = MathF.Min(TrackShape.Lap, s0 + 1);
                // Example: at s0 = 7, tile = 1. The offset into that ad is 1, so u0 = (1 -
                // 1/6)·uScale ≈ 0.833·uScale and u1 ≈ 0.667·uScale. u therefore falls from uScale
                // to 0 across each ad.
                int tile = (int)(s0 / 6f);
                int row = (tile + rowShift) % 8;
                // Tiled rows use the taller strip and only half the texture width; see TileSize.
                var (height, uScale) = TileSize(row, h, tileH);
                float u0 = (1 - (s0 - tile * 6f) / 6f) * uScale;
                float u1 = (1 - (s1 - tile * 6f) / 6f) * uScale;
                if (u1 >= u0) u1 = 0;
                // v is pulled 0.0008 inside the row's band, so sampling stays away from the
                // neighbouring rows of the atlas.
                float v0 = row * rowV + 0.0008f, v1 = (row + 1) * rowV - 0.0008f;
                // Faces inward, towards the track.
                var normal = -TrackShape.Outward(s0);
                // The callback receives (s, y on the strip, strip height). The top vertices pass y
                // = height and the bottom ones y = 0.
                var v00 = new VertexPositionNormalTexture(at(s0, height, height), normal, new Vector2(u0, v0));
                var v10 = new VertexPositionNormalTexture(at(s1, height, height), normal, new Vector2(u1, v0));
                var v11 = new VertexPositionNormalTexture(at(s1, 0, height), normal, new Vector2(u1, v1));
                var v01 = new VertexPositionNormalTexture(at(s0, 0, height), normal, new Vector2(u0, v1));
                vertices.AddRange(new[] { v00, v10, v11, v00, v11, v01 });
            }
        }

        // First strip: on the track's outer edge, pushed 0.02 outward, rising from the surface
        // height there.
        Strip((s, y, _) => TrackShape.World(s, TrackShape.Width, 0f) + TrackShape.Outward(s) * 0.02f + Vector3.Up * y, 0, 1f, 1.5f);
        // Second strip: on the stands' front wall, just inside StandsFrom. Its top is fixed 0.15
        // below StandsHeight, so a tiled row grows downward. rowShift 3 makes it show a different
        // ad from the strip below at the same s.
        Strip((s, y, h) => Beside(s, 9.58f, StandsHeight - 0.15f - h + y), 3, 1f, 1.5f);

        // Rear rail screens.
        foreach (var (s, row) in new[] { (0f, 0), (125f, 1) })
        {
            // Screens at s = 0 and s = 125 use atlas rows 0 and 1. A tiled row doubles the height
            // and shows half the texture width.
            bool tiled = AdBoards.Tile("track", row);
            float width = 24f;
            float height = tiled ? 6f : 3f;
            float uMax = tiled ? 0.5f : 1f;
            // The centre rises by half the height, so the screen's bottom edge stays at 7.7 in
            // both sizes. Its lateral offset of 20.74 is beyond the stands' back wall at 18.1.
            Vector3 station = Beside(s, 20.74f, 7.7f + height / 2f);

            var normal = -TrackShape.Outward(s);
            // The 24-unit width runs along the track at s, facing inward like the strips.
            Vector3 spineDirection = -TrackShape.Forward(s);
            float v0 = row * rowV + 0.0008f, v1 = (row + 1) * rowV - 0.0008f;
            var v00 = new VertexPositionNormalTexture(station - spineDirection * (width / 2f) + Vector3.Up * (height / 2f), normal, new Vector2(0, v0));
            var v10 = new VertexPositionNormalTexture(station + spineDirection * (width / 2f) + Vector3.Up * (height / 2f), normal, new Vector2(uMax, v0));
            var v11 = new VertexPositionNormalTexture(station + spineDirection * (width / 2f) - Vector3.Up * (height / 2f), normal, new Vector2(uMax, v1));
            var v01 = new VertexPositionNormalTexture(station - spineDirection * (width / 2f) - Vector3.Up * (height / 2f), normal, new Vector2(0, v1));
            vertices.AddRange(new[] { v00, v10, v11, v00, v11, v01 });
        }

        var buffer = new VertexBuffer(device, VertexPositionNormalTexture.VertexDeclaration, vertices.Count, BufferUsage.WriteOnly);
        buffer.SetData(vertices.ToArray());
        return buffer;
    }

    /// <summary>
    /// 1 when no track row is tiled and 1.5 otherwise, matching the 1 and 1.5 strip heights that
    /// the first ad strip is given.
    /// </summary>
    static float RailHeight => AdBoards.TileMask("track") == 0 ? 1f : 1.5f;

    /// <summary>
    /// Builds, for each unit of s, a band from the middle of the infield out to the stands wall.
    /// After that come the rail posts, the line markings across the track and the start marking.
    /// </summary>
    static void BuildTrackSurrounds(MeshBuilder m)
    {
        // Flattens a point onto a spine along x, clamped to ±20 with z = 0, so each infield fill
        // quad fans in from the infield edge to the middle.
        static Vector3 Axis(Vector3 p) => new(Math.Clamp(p.X, -20f, 20f), -0.01f, 0f);
        float rail = RailHeight;
        // Ground plane 220 by 160, kept just below y = 0 so that the bands above it win the depth
        // test.
        m.Quad(new Vector3(-110f, -0.06f, -80f), new Vector3(110f, -0.06f, -80f), new Vector3(110f, -0.06f, 80f), new Vector3(-110f, -0.06f, 80f), new Color(34, 38, 50), Vector3.Up);
        for (int i = 0; i < TrackShape.Lap; i++)
        {
            float s0 = i, s1 = i + 1;
            Vector3 inner0 = TrackShape.World(s0, 0f, 0f), inner1 = TrackShape.World(s1, 0f, 0f);
            // The apron spans from 1.0 inside the inner edge (0.2 - 1.2) up to the edge itself.
            Vector3 apron0 = Beside(s0, -1.2f, 0.005f), apron1 = Beside(s1, -1.2f, 0.005f);
            m.Quad(apron0, apron1, inner1, inner0, new Color(64, 140, 214), Vector3.Up);
            // Grey band from the apron out to the infield edge, 3.0 inside the inner edge.
            Vector3 edge0 = Beside(s0, -Infield, 0f), edge1 = Beside(s1, -Infield, 0f);
            m.Quad(edge0, edge1, apron1, apron0, new Color(132, 140, 156), Vector3.Up);
            Vector3 low0 = edge0 + Vector3.Down * 0.01f, low1 = edge1 + Vector3.Down * 0.01f;
            // Dropped a further 0.01. i / 5 % 2 alternates the two blues every five units of s.
            m.Quad(low0, low1, Axis(low1), Axis(low0), i / 5 % 2 == 0 ? new Color(36, 54, 84) : new Color(38, 57, 88), Vector3.Up);
            Vector3 line0 = Beside(s0, -Infield + 0.08f, 0.006f), line1 = Beside(s1, -Infield + 0.08f, 0.006f);
            // A white line about 0.08 wide, laid just above the infield edge.
            m.Quad(edge0 + Vector3.Up * 0.006f, edge1 + Vector3.Up * 0.006f, line1, line0, new Color(225, 228, 235), Vector3.Up);

            Vector3 outer0 = TrackShape.World(s0, TrackShape.Width, 0f), outer1 = TrackShape.World(s1, TrackShape.Width, 0f);
            Vector3 outward0 = TrackShape.Outward(s0), outward1 = TrackShape.Outward(s1);
            // Rail: a flat cap tilted slightly outward, a face strip above it, and a dark outer
            // face 0.08 outside the edge.
            Vector3 top0 = outer0 + Vector3.Up * rail, top1 = outer1 + Vector3.Up * rail;
            m.Quad(top0, top1, top1 + outward1 * 0.14f + Vector3.Up * 0.04f, top0 + outward0 * 0.14f + Vector3.Up * 0.04f, new Color(235, 236, 240), Vector3.Up);
            m.Quad(top0 + Vector3.Up * 0.04f, top1 + Vector3.Up * 0.04f, top1 + Vector3.Up * 0.12f, top0 + Vector3.Up * 0.12f, new Color(210, 212, 218), -outward0);
            m.Quad(outer0 + outward0 * 0.08f, outer1 + outward1 * 0.08f, top1 + outward1 * 0.08f, top0 + outward0 * 0.08f, new Color(50, 54, 66), outward0);

            // Floor from behind the rail out to the stands, at the height of the track's outer
            // edge.
            Vector3 foot0 = Beside(s0, StandsFrom, outer0.Y), foot1 = Beside(s1, StandsFrom, outer1.Y);
            m.Quad(outer0 + outward0 * 0.08f, outer1 + outward1 * 0.08f, foot1, foot0, new Color(62, 66, 78), Vector3.Up);
            Vector3 wall0 = Beside(s0, StandsFrom, -0.05f), wall1 = Beside(s1, StandsFrom, -0.05f);
            Vector3 wallTop0 = Beside(s0, StandsFrom, StandsHeight), wallTop1 = Beside(s1, StandsFrom, StandsHeight);
            // The stands' front wall, from just below the ground up to StandsHeight, facing the
            // track.
            m.Quad(wall0, wall1, wallTop1, wallTop0, new Color(30, 33, 45), -outward0);
        }
        // A post every 2.5 units of s, 6 cm square, standing 0.05 above the rail.
        for (float s = 0f; s < TrackShape.Lap; s += 2.5f)
        {
            Vector3 post = TrackShape.World(s, TrackShape.Width, 0f) + TrackShape.Outward(s) * 0.06f;
            m.Box(post + new Vector3(-0.03f, 0f, -0.03f), post + new Vector3(0.03f, rail + 0.05f, 0.03f), new Color(190, 192, 200), null);
        }
        // At s = 0 a black line at lift 0.009 sits over the wider white one at 0.007. The lines at
        // 50, 125 and 0.4 follow.
        Across(m, 0f, 0.5f, Color.White, 0.007f);
        Across(m, 0f, 0.04f, new Color(20, 20, 24), 0.009f);
        Across(m, 50f, 0.05f, Color.White, 0.007f);
        Across(m, 125f, 0.06f, new Color(210, 40, 40), 0.007f);
        Across(m, 0.4f, 0.06f, new Color(210, 40, 40), 0.008f);
        // Start marking on the infield band, spanning s from -0.25 to 0.25 around the line.
        Vector3 start0 = Beside(-0.25f, -Infield, 0.008f), start1 = Beside(0.25f, -Infield, 0.008f);
        m.Quad(start0, start1, TrackShape.World(0.25f, 0f, 0.008f), TrackShape.World(-0.25f, 0f, 0.008f), Color.White, Vector3.Up);
    }

    /// <summary>
    /// Lays a band of the given width in s across the full track width, in 0.5 pieces, so it
    /// follows the surface at s. The last piece is clamped to Width.
    /// </summary>
    static void Across(MeshBuilder m, float s, float width, Color color, float lift)
    {
        for (float u0 = 0f; u0 < TrackShape.Width; u0 += 0.5f)
        {
            float u1 = MathF.Min(TrackShape.Width, u0 + 0.5f);
            m.Quad(TrackShape.World(s - width / 2f, u0, lift), TrackShape.World(s + width / 2f, u0, lift), TrackShape.World(s + width / 2f, u1, lift), TrackShape.World(s - width / 2f, u1, lift), color, TrackShape.Normal(s));
        }
    }

    /// <summary>
    /// Builds ten tiers every two units of s, each with a seat top and a riser. Then a back wall
    /// and a front parapet, and finally a pass along each tier that places spectators.
    /// </summary>
    static void BuildStands(MeshBuilder m, MeshBuilder[] crowd, Random rng)
    {
        for (float s = 0f; s < TrackShape.Lap; s += 2f)
        {
            Vector3 outward = TrackShape.Outward(s);
            for (int tier = 0; tier < Tiers; tier++)
            {
                // Example: tier 9 runs from 9.6 + 7.65 = 17.25 to 18.1 at height 6.2 + 4.5 = 10.7.
                // The back wall at 18.1 closes the last tier.
                float from = StandsFrom + tier * TierDepth;
                float to = from + TierDepth;
                float y = StandsHeight + tier * TierRise;
                // The seat colour switches every 14 units of s.
                Color seat = (int)(s / 14f) % 2 == 0 ? new Color(26, 60, 132) : new Color(150, 34, 46);
                m.Quad(Beside(s, from, y), Beside(s + 2f, from, y), Beside(s + 2f, to, y), Beside(s, to, y), seat, Vector3.Up);
                m.Quad(Beside(s, from, y - TierRise), Beside(s + 2f, from, y - TierRise), Beside(s + 2f, from, y), Beside(s, from, y), new Color(52, 56, 70), -outward);
            }
            // backFloor - 0.5 equals the top tier's height of 10.7, so the back wall starts at the
            // top tier and reaches the roof.
            float back = 18.1f, backFloor = 11.2f;
            m.Quad(Beside(s, back, backFloor - 0.5f), Beside(s + 2f, back, backFloor - 0.5f), Beside(s + 2f, back, RoofHeight), Beside(s, back, RoofHeight), new Color(24, 26, 34), -outward);
            // Parapet face along the stands' lip, from StandsHeight up to 7.1.
            m.Quad(Beside(s, StandsFrom + 0.05f, StandsHeight), Beside(s + 2f, StandsFrom + 0.05f, StandsHeight), Beside(s + 2f, StandsFrom + 0.05f, 7.1f), Beside(s, StandsFrom + 0.05f, 7.1f), new Color(70, 84, 104), -outward);
        }
        for (int tier = 0; tier < Tiers; tier++)
        {
            // Spectators sit 0.5 into each tier's depth.
            float at = StandsFrom + tier * TierDepth + 0.5f;
            float y = StandsHeight + tier * TierRise;
            // The crowd darkens 3.5% per tier; tier 9 is scaled by 0.685.
            float light = 1f - tier * 0.035f;
            float s = 0f;
            while (s < TrackShape.Lap)
            {
                // The step in s shrinks on curves, keeping seats about 0.6 apart along the tier's
                // own arc. With a curvature of 0.05 at 10.1 out, the step is about 0.6 / 1.5 ≈
                // 0.4. s is advanced before a seat is placed.
                s += 0.6f / (1f + TrackShape.Curvature(s) * at);
                // Within 40 units of either end of the lap, 85% of seats are filled; elsewhere
                // 62%.
                double fill = MathF.Min(s, TrackShape.Lap - s) < 40f ? 0.85 : 0.62;
                // An empty seat still advances s and uses one draw.
                if (rng.NextDouble() > fill) continue;
                MeshBuilder group = crowd[rng.Next(CrowdGroups)];
                Vector3 seat = Beside(s, at, y);
                Color shirt = Shade(Shirts[rng.Next(Shirts.Length)], light);
                Color skin = Shade(Skins[rng.Next(Skins.Length)], light);
                Color hair = Shade(Hair[rng.Next(Hair.Length)], light);
                // 22% of spectators stand.
                bool standing = rng.NextDouble() < 0.22;
                Spectator(group, seat, TrackShape.Outward(s), shirt, skin, hair, standing, rng);
            }
        }
    }

    /// <summary>
    /// Scales RGB and leaves alpha at 255. For example, (230, 60, 60) at 0.685 gives (157, 41, 41).
    /// </summary>
    static Color Shade(Color c, float f) => new((int)(c.R * f), (int)(c.G * f), (int)(c.B * f));

    /// <summary>
    /// Every Part emits four faces: the front towards the track, the top, and both sides, with no
    /// back or bottom. In At, 'back' is measured towards the track.
    /// </summary>
    static void Spectator(MeshBuilder m, Vector3 p, Vector3 outward, Color shirt, Color skin, Color hair, bool standing, Random rng)
    {
        // side is perpendicular to outward in the horizontal plane.
        Vector3 side = Vector3.Cross(Vector3.Up, outward);
        Vector3 towards = -outward;
        Vector3 At(float across, float up, float back) => p + side * across + Vector3.Up * up + towards * back;
        void Part(float a0, float a1, float u0, float u1, float b0, float b1, Color c, Color? top = null)
        {
            m.Quad(At(a0, u0, b1), At(a1, u0, b1), At(a1, u1, b1), At(a0, u1, b1), c, towards);
            m.Quad(At(a0, u1, b0), At(a1, u1, b0), At(a1, u1, b1), At(a0, u1, b1), top ?? c, Vector3.Up);
            m.Quad(At(a0, u0, b0), At(a0, u0, b1), At(a0, u1, b1), At(a0, u1, b0), c, -side);
            m.Quad(At(a1, u0, b0), At(a1, u0, b1), At(a1, u1, b1), At(a1, u1, b0), c, side);
        }

        // Seated legs start at 0.2 and reach 0.3 towards the track. Standing figures have longer
        // legs from the ground.
        float hip = standing ? 0.55f : 0.28f;
        float shoulder = hip + 0.55f;
        Color legs = new(40, 44, 58);
        if (standing) Part(-0.15f, 0.15f, 0f, hip, -0.08f, 0.08f, legs);
        else Part(-0.15f, 0.15f, 0.2f, hip, -0.05f, 0.3f, legs);
        Part(-0.19f, 0.19f, hip, shoulder, -0.11f, 0.11f, shirt);
        // The head's top face takes the hair colour.
        Part(-0.1f, 0.1f, shoulder + 0.02f, shoulder + 0.24f, -0.1f, 0.1f, skin, hair);
        if (!standing) return;

        // Of the standing spectators, 45% raise both arms, 20% wave a flag, and the other 35% get
        // no arms.
        double pose = rng.NextDouble();
        if (pose < 0.45)
        {
            // both arms up
            Part(-0.29f, -0.2f, shoulder - 0.1f, shoulder + 0.42f, -0.05f, 0.05f, shirt);
            Part(0.2f, 0.29f, shoulder - 0.1f, shoulder + 0.42f, -0.05f, 0.05f, shirt);
            return;
        }
        if (pose < 0.65)
        {
            // waving a flag
            Part(0.2f, 0.27f, shoulder - 0.1f, shoulder + 0.3f, -0.04f, 0.04f, shirt);
            // Flag pole, grey, rising from the raised arm.
            Part(0.23f, 0.25f, shoulder + 0.2f, shoulder + 0.95f, -0.01f, 0.01f, new Color(200, 200, 200));
            Color flag = rng.Next(4) switch
            {
                0 => new Color(200, 16, 46),
                1 => new Color(255, 112, 67),
                2 => new Color(30, 90, 200),
                _ => new Color(250, 200, 40),
            };
            Part(0.25f, 0.85f, shoulder + 0.55f, shoulder + 0.95f, -0.005f, 0.005f, flag);
            // Only the red flag gets a white vertical and a white horizontal bar.
            if (flag == new Color(200, 16, 46))
            {
                Part(0.39f, 0.45f, shoulder + 0.55f, shoulder + 0.95f, -0.007f, 0.007f, Color.White);
                Part(0.25f, 0.85f, shoulder + 0.72f, shoulder + 0.78f, -0.007f, 0.007f, Color.White);
            }
        }
    }

    /// <summary>
    /// Puts a roof plane at RoofHeight facing down, and 11 trusses at x = -70..70 every 14. Each
    /// truss has two chords along z and posts every 4.
    /// </summary>
    static void BuildRoof(MeshBuilder m, MeshBuilder glow, List<Vector3> lights)
    {
        m.Quad(new Vector3(-110f, RoofHeight, -80f), new Vector3(110f, RoofHeight, -80f), new Vector3(110f, RoofHeight, 80f), new Vector3(-110f, RoofHeight, 80f), new Color(22, 24, 32), Vector3.Down);
        Color steel = new(64, 70, 84);
        for (float x = -70f; x <= 70f; x += 14f)
        {
            m.Box(new Vector3(x - 0.25f, 23.5f, -58f), new Vector3(x + 0.25f, 23.9f, 58f), steel, null);
            m.Box(new Vector3(x - 0.2f, 21.7f, -58f), new Vector3(x + 0.2f, 22f, 58f), steel, null);
            for (float z = -56f; z < 56f; z += 4f)
                m.Box(new Vector3(x - 0.07f, 21.9f, z - 0.07f), new Vector3(x + 0.07f, 23.7f, z + 0.07f), steel, null);
        }
        // The lamp grid has 10 columns (x = -63..63) midway between the trusses and 9 rows (z =
        // -44..44), so 90 lamps in all.
        for (float x = -63f; x <= 63f; x += 14f)
        {
            for (float z = -44f; z <= 44f; z += 11f)
            {
                Vector3 lamp = new(x, 21.4f, z);
                m.Box(lamp + new Vector3(-2.7f, 0f, -0.85f), lamp + new Vector3(2.7f, 0.3f, 0.85f), new Color(40, 44, 54), null);
                // Emissive panel 5 by 1.4, just under its housing. EnvironmentColour uses the same
                // half-extents, 2.5 and 0.7.
                glow.Quad(lamp + new Vector3(-2.5f, -0.02f, -0.7f), lamp + new Vector3(2.5f, -0.02f, -0.7f), lamp + new Vector3(2.5f, -0.02f, 0.7f), lamp + new Vector3(-2.5f, -0.02f, 0.7f), new Color(255, 248, 232), Vector3.Down);
                // Every light sits at one height, which EnvironmentColour treats as the ceiling
                // plane.
                lights.Add(lamp + new Vector3(0f, -0.05f, 0f));
            }
        }
    }

    /// <summary>
    /// Builds six team areas: four on side -1 and two on side +1, colours taken in order from the
    /// eight in teams. After them come the officials' desk, a lamp post and the hanging screen.
    /// </summary>
    static void BuildInfield(MeshBuilder m, MeshBuilder glow, Random rng, List<(Matrix transform, Color colour, bool spinning)> rollers)
    {
        Color[] teams =
        {
            new(200, 30, 40), new(30, 90, 200), new(250, 200, 40), new(38, 160, 120),
            new(255, 112, 67), new(120, 60, 180), new(240, 240, 245), new(30, 30, 36),
        };
        int next = 0;
        foreach (var (side, xs) in new[] { (-1f, new[] { -15f, -5f, 5f, 15f }), (1f, new[] { -16f, 14f }) })
        {
            foreach (float x in xs)
            {
                Color team = teams[next++ % teams.Length];
                // The barrier's z, mirrored by side. On side -1 it is -(Radius - 4.0), and the
                // area extends 7.5 away from the track.
                float rail = side * (TrackShape.Radius - 0.2f - Infield - 0.6f);
                float back = rail - side * 7.5f;
                // Min and Max order the corners, so the same code works for both signs of side.
                float z0 = Math.Min(rail, back), z1 = Math.Max(rail, back);
                m.Quad(new Vector3(x - 4.2f, 0.004f, z0), new Vector3(x + 4.2f, 0.004f, z0), new Vector3(x + 4.2f, 0.004f, z1), new Vector3(x - 4.2f, 0.004f, z1), Color.Lerp(team, new Color(30, 32, 40), 0.75f), Vector3.Up);
                m.Box(new Vector3(x - 4.2f, 0f, rail - 0.05f), new Vector3(x + 4.2f, 0.8f, rail + 0.05f), Color.Lerp(team, Color.White, 0.15f), null);

                // team cabin
                float front = back + side * 1.6f;
                m.Box(new Vector3(x - 3f, 0f, Math.Min(back, front)), new Vector3(x + 3f, 2.3f, Math.Max(back, front)), new Color(230, 232, 238), team);
                m.Box(new Vector3(x - 3.1f, 2.3f, Math.Min(back, front) - 0.1f), new Vector3(x + 3.1f, 2.5f, Math.Max(back, front) + 0.1f), team, null);

                for (int c = 0; c < 3; c++)
                {
                    Vector3 chair = new(x - 2.6f + c * 1f, 0f, front + side * 0.8f);
                    m.Box(chair + new Vector3(-0.22f, 0.42f, -0.22f), chair + new Vector3(0.22f, 0.47f, 0.22f), new Color(30, 30, 36), null);
                    // The backrest goes on the cabin side for either sign of side, so the chairs
                    // face the barrier.
                    m.Box(chair + new Vector3(-0.22f, 0.47f, side > 0f ? -0.22f : 0.18f), chair + new Vector3(0.22f, 0.9f, side > 0f ? -0.18f : 0.22f), new Color(30, 30, 36), null);
                    foreach (float lx in new[] { -0.19f, 0.19f })
                        foreach (float lz in new[] { -0.19f, 0.19f })
                            m.Box(chair + new Vector3(lx - 0.015f, 0f, lz - 0.015f), chair + new Vector3(lx + 0.015f, 0.42f, lz + 0.015f), new Color(150, 150, 158), null);
                }
                m.Box(new Vector3(x + 0.8f, 0f, front + side * 0.4f - 0.3f), new Vector3(x + 2.6f, 0.75f, front + side * 0.4f + 0.3f), new Color(56, 60, 74), new Color(80, 86, 104));

                // Two spare bikes, 0.5 apart, stand 3.2 in from the barrier.
                for (int b = 0; b < 2; b++)
                    SpareBike(m, new Vector3(x - 3.6f + b * 0.5f, 0f, rail - side * Infield), team);

                Vector3 roller = new(x + 1.6f, 0.11f, rail - side * Infield);
                m.Box(roller + new Vector3(-0.3f, -0.11f, -0.75f), roller + new Vector3(0.3f, -0.07f, 0.75f), new Color(70, 74, 86), null);
                foreach (float rz in new[] { -0.48f, 0.38f, 0.62f })
                    m.Box(roller + new Vector3(-0.28f, -0.06f, rz - 0.05f), roller + new Vector3(0.28f, 0f, rz + 0.05f), new Color(170, 172, 180), null);
                // Rotation by ±90° about Y, then translation to the rig. 40% of rigs are marked as
                // spinning.
                rollers.Add((Matrix.CreateRotationY(side > 0f ? MathHelper.PiOver2 : -MathHelper.PiOver2) * Matrix.CreateTranslation(roller), team, rng.NextDouble() < 0.4));

                // A standing team member 0.6 from the barrier, facing it.
                Person(m, new Vector3(x - 1.2f, 0f, rail - side * 0.6f), new Vector3(0f, 0f, side), team, rng, false);
            }
        }

        // officials' desk
        float z = TrackShape.Radius - 0.2f - Infield - 0.6f;
        // The officials' desk sits on the side +1 barrier line, 1.4 to 2.2 in from it, with three
        // seated officials behind it facing +z.
        m.Box(new Vector3(-3.4f, 0f, z - 2.2f), new Vector3(-0.6f, 0.78f, z - 1.4f), new Color(235, 236, 240), new Color(30, 90, 200));
        for (int i = 0; i < 3; i++)
            Person(m, new Vector3(-3f + i * 0.9f, 0f, z - 2.7f), Vector3.UnitZ, new Color(30, 40, 70), rng, true);

        Vector3 pole = new(0.6f, 0f, z - 1f);
        m.Box(pole + new Vector3(-0.06f, 0f, -0.06f), pole + new Vector3(0.06f, 3.4f, 0.06f), new Color(40, 42, 50), null);
        m.Box(pole + new Vector3(-0.18f, 3.4f, -0.25f), pole + new Vector3(0.18f, 3.75f, 0.25f), new Color(20, 22, 28), null);
        // Red glow panel 0.002 in front of the lamp box's +z face.
        glow.Quad(pole + new Vector3(-0.08f, 3.5f, 0.252f), pole + new Vector3(0.08f, 3.5f, 0.252f), pole + new Vector3(0.08f, 3.65f, 0.252f), pole + new Vector3(-0.08f, 3.65f, 0.252f), new Color(255, 60, 60), Vector3.UnitZ);

        // hanging screen
        Vector3 screen = ScreenCentre;
        // Frame 12.7 by 7.45, slightly larger than ScreenW by ScreenH.
        m.Box(screen - new Vector3(6.35f, 3.725f, 0.4f), screen + new Vector3(6.35f, 3.725f, 0.4f), new Color(16, 18, 24), null);
        foreach (float hx in new[] { -6f, 6f })
            m.Box(screen + new Vector3(hx - 0.05f, 3.375f, -0.05f), screen + new Vector3(hx + 0.05f, RoofHeight - screen.Y, 0.05f), new Color(60, 60, 66), null);
    }

    /// <summary>
    /// Draws each wheel as 12 rim segments. Each segment is an 8-corner Block from the rim to 12%
    /// of the way to the hub, 2.4 cm thick. The wheels sit at z ±0.5 with a frame bar in the team
    /// colour.
    /// </summary>
    static void SpareBike(MeshBuilder m, Vector3 at, Color colour)
    {
        for (int wheel = 0; wheel < 2; wheel++)
        {
            Vector3 hub = at + new Vector3(0f, 0.33f, wheel == 0 ? -0.5f : 0.5f);
            for (int c = 0; c < 12; c++)
            {
                float a0 = c * MathHelper.TwoPi / 12f;
                float a1 = (c + 1) * MathHelper.TwoPi / 12f;
                Vector3 rim0 = hub + new Vector3(0f, MathF.Sin(a0), MathF.Cos(a0)) * 0.33f;
                Vector3 rim1 = hub + new Vector3(0f, MathF.Sin(a1), MathF.Cos(a1)) * 0.33f;
                Vector3 left = new(-0.012f, 0f, 0f), right = new(0.012f, 0f, 0f);
                m.Block(new[]
                {
                    rim0 + left, rim1 + left, rim1 + right, rim0 + right,
                    rim0 + (hub - rim0) * 0.12f + left, rim1 + (hub - rim1) * 0.12f + left,
                    rim1 + (hub - rim1) * 0.12f + right, rim0 + (hub - rim0) * 0.12f + right,
                }, wheel == 1 ? new Color(30, 30, 34) : new Color(50, 50, 56), null);
            }
        }
        m.Box(at + new Vector3(-0.015f, 0.33f, -0.5f), at + new Vector3(0.015f, 0.75f, 0.5f), colour, null);
    }

    /// <summary>
    /// Unlike Spectator's four-faced parts, every part here is a closed 8-corner Block oriented by
    /// facing. Skin and hair are always drawn from rng, whatever the pose.
    /// </summary>
    static void Person(MeshBuilder m, Vector3 p, Vector3 facing, Color top, Random rng, bool seated = false)
    {
        Color skin = Skins[rng.Next(Skins.Length)];
        Color hair = Hair[rng.Next(Hair.Length)];
        Vector3 side = Vector3.Normalize(Vector3.Cross(Vector3.Up, facing));
        Vector3 At(float across, float up, float forward) => p + side * across + Vector3.Up * up + facing * forward;
        void Part(float a0, float a1, float u0, float u1, float f0, float f1, Color c, Color? lid = null) =>
            m.Block(new[]
            {
                At(a0, u0, f0), At(a1, u0, f0), At(a1, u0, f1), At(a0, u0, f1),
                At(a0, u1, f0), At(a1, u1, f0), At(a1, u1, f1), At(a0, u1, f1),
            }, c, lid);

        float hip = seated ? 0.48f : 0.9f;
        Color legs = new(34, 36, 46);
        // When seated, the thighs run forward from 0.42 to the hip and the lower legs stand at
        // 0.25..0.37 in front. Otherwise the legs run straight to 0.9.
        if (seated) Part(-0.16f, 0.16f, 0.42f, hip, -0.1f, 0.35f, legs);
        Part(-0.16f, -0.02f, 0f, seated ? 0.42f : hip, seated ? 0.25f : -0.07f, seated ? 0.37f : 0.07f, legs);
        Part(0.02f, 0.16f, 0f, seated ? 0.42f : hip, seated ? 0.25f : -0.07f, seated ? 0.37f : 0.07f, legs);
        Part(-0.2f, 0.2f, hip, hip + 0.6f, -0.11f, 0.11f, top);
        Part(-0.28f, -0.2f, hip + 0.05f, hip + 0.56f, -0.05f, 0.05f, top);
        Part(0.2f, 0.28f, hip + 0.05f, hip + 0.56f, -0.05f, 0.05f, top);
        Part(-0.1f, 0.1f, hip + 0.62f, hip + 0.86f, -0.1f, 0.1f, skin, hair);
    }

    static Vector3[] BuildLapBoard(MeshBuilder m)
    {
        // 2.3 inside the inner edge. The board faces back along the track and is turned 0.55
        // towards the outside before normalising.
        Vector3 foot = Beside(LapBoardS, -2.5f, 0f);
        Vector3 ahead = TrackShape.Forward(LapBoardS);
        Vector3 outward = TrackShape.Outward(LapBoardS);
        Vector3 facing = Vector3.Normalize(-ahead + outward * 0.55f);
        Vector3 side = Vector3.Normalize(Vector3.Cross(Vector3.Up, facing));
        m.Box(foot + new Vector3(-0.06f, 0f, -0.06f), foot + new Vector3(0.06f, 1.6f, 0.06f), new Color(40, 42, 50), null);
        Vector3 centre = foot + Vector3.Up * 2.2f;
        Vector3 C(float across, float up, float forward) => centre + side * across + Vector3.Up * up + facing * forward;
        // A 1.62 by 1.22 slab, 0.2 deep behind the plane forward = 0, centred 2.2 above the foot.
        m.Block(new[]
        {
            C(-0.81f, -0.61f, -0.2f), C(0.81f, -0.61f, -0.2f), C(0.81f, -0.61f, 0f), C(-0.81f, -0.61f, 0f),
            C(-0.81f, 0.61f, -0.2f), C(0.81f, 0.61f, -0.2f), C(0.81f, 0.61f, 0f), C(-0.81f, 0.61f, 0f),
        }, new Color(18, 20, 26), null);

        // bell on top
        Vector3 bell = centre + Vector3.Up * 0.85f;
        m.Box(bell + new Vector3(-0.02f, -0.3f, -0.02f), bell + new Vector3(0.02f, 0.05f, 0.02f), new Color(40, 42, 50), null);
        m.Cone(bell + Vector3.Down * 0.22f, 0.16f, 0.24f, 10, new Color(230, 180, 60), 0f);

        float lift = 0.012f;
        // The face is 1.5 by 1.1, lifted 0.012 in front of the slab. Corners are in order
        // top-left, top-right, bottom-right, bottom-left along side.
        return new[] { C(-0.75f, 0.55f, lift), C(0.75f, 0.55f, lift), C(0.75f, -0.55f, lift), C(-0.75f, -0.55f, lift) };
    }

    /// <summary>
    /// Samples EnvironmentColour for each texel of a 64-pixel cube from an eye 2 units above the
    /// origin. One array is refilled for each face before SetData.
    /// </summary>
    static TextureCube BuildEnvironment(GraphicsDevice device, List<Vector3> lights)
    {
        var cube = new TextureCube(device, 64, false, SurfaceFormat.Color);
        Vector3 eye = new(0f, 2f, 0f);
        var data = new Color[64 * 64];
        foreach (CubeMapFace face in Enum.GetValues<CubeMapFace>())
        {
            for (int row = 0; row < 64; row++)
            {
                for (int col = 0; col < 64; col++)
                {
                    // Texel centres are mapped to -1..1; col 0 gives x = -1 + 1/64.
                    float x = 2f * (col + 0.5f) / 64f - 1f;
                    float y = 2f * (row + 0.5f) / 64f - 1f;
                    Vector3 dir = face switch
                    {
                        CubeMapFace.PositiveX => new Vector3(1f, -y, -x),
                        CubeMapFace.NegativeX => new Vector3(-1f, -y, x),
                        CubeMapFace.PositiveY => new Vector3(x, 1f, y),
                        CubeMapFace.NegativeY => new Vector3(x, -1f, -y),
                        CubeMapFace.PositiveZ => new Vector3(x, -y, 1f),
                        _ => new Vector3(-x, -y, -1f),
                    };
                    data[row * 64 + col] = EnvironmentColour(eye, Vector3.Normalize(dir), lights);
                }
            }
            cube.SetData(face, data);
        }
        return cube;
    }

    /// <summary>
    /// Splits on dir.Y into ceiling, stands and floor. Only the ceiling writes a non-zero alpha.
    /// </summary>
    static Color EnvironmentColour(Vector3 eye, Vector3 dir, List<Vector3> lights)
    {
        if (dir.Y > 0.18f)
        {
            // ceiling: bright near the lamp panels
            float t = (lights[0].Y - eye.Y) / dir.Y;
            Vector3 hit = eye + dir * t;
            float nearest = float.MaxValue;
            foreach (Vector3 light in lights)
            {
                // Squared distance from the hit point to the nearest lamp rectangle; it is zero
                // inside a panel.
                float dx = MathF.Max(0f, MathF.Abs(hit.X - light.X) - 2.5f);
                float dz = MathF.Max(0f, MathF.Abs(hit.Z - light.Z) - 0.7f);
                nearest = MathF.Min(nearest, dx * dx + dz * dz);
            }
            // On a panel glow is 1, giving colour (255, 246, 228) and alpha 255. Two units off a
            // panel, glow ≈ e^-1.4 ≈ 0.247, and the alpha of 255·glow² ≈ 15.
            float glow = MathF.Exp(-nearest * 0.35f);
            Vector3 c = Vector3.Lerp(new Vector3(22f, 24f, 32f), new Vector3(255f, 246f, 228f), glow);
            return new Color((int)c.X, (int)c.Y, (int)c.Z, (int)(255f * glow * glow));
        }
        if (dir.Y > -0.05f)
        {
            // stands: noisy crowd colours
            float angle = MathF.Atan2(dir.Z, dir.X);
            float n1 = Noise.Value(angle * 40f, dir.Y * 60f, 3);
            float n2 = Noise.Value(angle * 90f, dir.Y * 120f, 4);
            Vector3 c = Vector3.Lerp(new Vector3(60f, 56f, 72f), new Vector3(150f, 90f, 80f), n1) * (0.7f + 0.5f * n2);
            // A narrow band just above the horizon gets a fixed warm colour.
            if (dir.Y < 0.02f) c = new Vector3(200f, 120f, 90f);
            return new Color((int)MathF.Min(255f, c.X), (int)MathF.Min(255f, c.Y), (int)MathF.Min(255f, c.Z), 0);
        }
        return new Color(150, 118, 84, 0);
    }

    public static readonly Vector3 ScreenCentre = new(0f, 11f, 0f);

    static readonly Color[] Shirts =
    {
        new(230, 60, 60), new(60, 110, 230), new(250, 210, 50), new(240, 240, 240),
        new(40, 40, 46), new(60, 180, 90), new(250, 140, 40), new(160, 80, 200),
        new(90, 200, 220), new(220, 120, 160), new(200, 30, 45), new(255, 112, 67),
    };
    /// <summary>
    /// Used both for the crowd, shaded per tier, and for the unshaded infield people.
    /// </summary>
    static readonly Color[] Skins = { new(240, 200, 170), new(210, 160, 120), new(160, 110, 80), new(100, 70, 50) };
    static readonly Color[] Hair = { new(60, 45, 35), new(30, 26, 24), new(150, 110, 60), new(200, 170, 110), new(120, 120, 120) };

    /// Strip height and texture width for an ad row: tiled rows use the taller strip and half the texture.
    internal static (float, float) TileSize(int row, float h, float tileH) =>
        AdBoards.Tile("track", row) ? (tileH, 0.5f) : (h, 1f);
}
