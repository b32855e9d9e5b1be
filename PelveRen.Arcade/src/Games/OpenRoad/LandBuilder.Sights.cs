/*
 * Sorts generated roadside geometry into per-piece buckets and scatters landmarks along each piece
 * of the route. LandPiece holds one list per kind of geometry, and Clear empties all of them so
 * the object can be filled again. Sights rolls each landmark's chance with Pick, which is keyed on
 * the chunk index, a slot number and the route seed. Positions, sizes and colours come from the
 * shared rng. PowerLine places a row of pylons across the road and strings sagging wires between
 * neighbours that both stand.
 */
using System.Runtime.CompilerServices;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.OpenRoad;

public sealed class LandPiece
{
    public MeshBuilder Lit { get; } = new();
    public List<VertexPositionColorNormalTexture> Ground { get; } = new();
    /// <summary>
    /// Holds one vertex list per road kind, Surfaces.RoadKinds lists in all, so each surface type
    /// can be drawn separately.
    /// </summary>
    public List<VertexPositionColorNormalTexture>[] Road { get; } =
        Enumerable.Range(0, Surfaces.RoadKinds).Select(_ => new List<VertexPositionColorNormalTexture>()).ToArray();
    public List<VertexPositionColorNormalTexture> Water { get; } = new();
    /// Shadow blobs draped over the terrain
    public List<VertexPositionColorTexture> Shadows { get; } = new();
    public MeshBuilder Glow { get; } = new();
    public List<VertexPositionNormalTexture> Cobbles { get; } = new();
    public List<VertexPositionNormalTexture> Ads { get; } = new();
    public List<Turbine> Turbines { get; } = new();

    /// <summary>
    /// Lit and Glow are emptied through their Vertices lists; the Road lists are cleared one by
    /// one, and the array itself is kept.
    /// </summary>
    public void Clear()
    {
        Lit.Vertices.Clear();
        Ground.Clear();
        Water.Clear();
        foreach (var r in Road) r.Clear();
        Shadows.Clear();
        Glow.Vertices.Clear();
        Cobbles.Clear();
        Ads.Clear();
        Turbines.Clear();
    }
}

public sealed partial class LandBuilder
{
    static readonly Color Orange = new(245, 120, 20);
    static readonly List<VertexPositionColorNormal>[] _campers =
        new List<VertexPositionColorNormal>[4];

    static readonly float[] Columns = BuildColumns();

    void Sights(LandPiece piece, Random rng, float s0, ZoneSpan zone, Scene scene)
    {
        // Truncates to the piece index along the route; for example, s0 at 2.5 piece lengths gives
        // chunk 2.
        var chunk = (int)(s0 / PieceLength);
        // Adding 300 to k keeps these slots apart from other uses of the same cell; each landmark
        // reads its own k.
        float Pick(int k) => Noise.Cell(chunk, 300 + k, _route.Seed);
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);

        // the big landmarks only stand out in the open country
        var b = !Landscapes.Urban(scene) && scene is not (Scene.Village or Scene.Pinewoods);

        // balloons, by day in clear weather
        if (!Night && _theme.Clouds < 0.55f && _theme.Haze >= 1f && Pick(0) < 0.07f)
            for (int i = 0, n = 1 + (int)(Pick(1) * 3f); i < n; i++)
            {
                var balloon = new MeshBuilder();
                var (body, gondola) = Landmarks.BalloonColors[rng.Next(Landmarks.BalloonColors.Length)];
                Landmarks.Balloon(balloon, body, gondola);
                // Each balloon sits somewhere inside this piece, 50 to 320 units to a random side
                // of the road, and 50 to 180 units above the road height at that point.
                var s = s0 + R(0, PieceLength);
                var world = _route.World(s, (rng.Next(2) == 0 ? -1 : 1) * R(50, 320), 0);
                // Scale and spin are applied before the translation, so the balloon grows and
                // turns about its own origin and is then moved into place.
                Props.Append(piece.Lit, balloon.Vertices,
                    Matrix.CreateScale(R(0.9f, 1.2f)) * Matrix.CreateRotationY(R(0, 6.3f)) *
                    Matrix.CreateTranslation(world.X, _route.HeightAt(s) + R(50f, 180f), world.Z));
            }

        // power lines, never across a river
        if (b && Pick(2) < 0.035f && _route.RiverAt(s0 + 50f) == null) PowerLine(piece, s0 + 50f);

        // a castle set back from the road, facing it
        if (b && scene != Scene.Harbour && Pick(3) < 0.03f)
        {
            var side = Pick(4) < 0.5f ? -1 : 1;
            var ms = new MeshBuilder();
            ms.Vertices.AddRange(Landmarks.Castle);
            // The castle stands 50 units into the piece and 160 to 260 units out, turned toward
            // the road; it gets a shadow only when Stand reports that it was placed.
            var s = s0 + 50f; var across = side * R(160f, 260);
            if (Stand(piece, ms, null, s, across, TowardsRoad(s, side), 20f, 0.5f)) Shadow(s, across, 22f, 25f);
        }

        // a water tower out on the open land
        if (scene is Scene.Farmland or Scene.FlowerFields or Scene.Suburbs or Scene.Industrial)
            if (Pick(5) < 0.04f)
            {
                var ms = new MeshBuilder();
                ms.Vertices.AddRange(Landmarks.WaterTower);
                var side = Pick(6) < 0.5f ? -1 : 1;
                // The tower stands closer in than the castle, 45 to 110 units out, at a random
                // point 20 to 80 units into the piece.
                var s = s0 + R(20, 80); var across = side * R(45, 110);
                if (Stand(piece, ms, null, s, across, 0, 6f, 0.3f)) Shadow(s, across, 6f, 30f);
            }

        // a tall mast with a red beacon on top
        if (b && Pick(7) < 0.02f)
        {
            var ms = new MeshBuilder();
            ms.Vertices.AddRange(Landmarks.Mast);
            var side = Pick(8) < 0.5f ? -1 : 1;
            var s = s0 + R(20, 80); var across = side * R(180, 350);
            // Builds the beacon as a small red box 1.4 units tall at height 90 and passes it to
            // Stand beside the mast; Stand's result is ignored, so the mast gets no shadow.
            var bb = new MeshBuilder();
            bb.Box(new Vector3(-0.7f, 90, -0.7f), new Vector3(0.7f, 91.4f, 0.7f), new Color(255, 60, 50));
            Stand(piece, ms, bb, s, across, 0, 3f, 0f);
        }

        // downtown towers in the distance, outside the urban core
        if (!Landscapes.Urban(scene) &&
            scene != Scene.Pinewoods &&
            Landscapes.NearDowntown(_route, s0 + PieceLength / 2, 2500))
            if (Pick(9) < (_detail <= GraphicsLevel.Low ? 0.3f : 0.7f))
                foreach (var side in new[] { -1, 1 })
                    if (Pick(10 + side) < 0.7f)
                        TowerAt(piece, rng, s0 + R(0, PieceLength), side,
                            R(300f, 400f), R(25f, 40f), R(25f, 40f), R(90f, 230f), 4);
    }

    // a row of pylons across the road, wired wherever two neighbours both stand
    void PowerLine(LandPiece piece, float s)
    {
        // Every pylon and wire is turned to match the route's right-hand direction at s.
        var a = Facing(_route.Right(s));
        var top = new List<(Vector3 Top, bool Dry)>();
        // Eight fixed offsets mirrored about the road, leaving a 56-unit gap over the carriageway.
        foreach (var across in new[] { -385f, -265f, -145f, -28f, 28f, 145f, 265f, 385f })
        {
            // A pylon stands only if the spot is free within 10 units and there is no river at s.
            var dry = _route.Free(s, across, 10) && _route.RiverAt(s) == null;
            var w = _route.World(s, across, -0.3f);
            if (dry)
            {
                Props.Append(piece.Lit, Landmarks.Pylon, Matrix.CreateRotationY(a) * Matrix.CreateTranslation(w));
                Shadow(s, across, 4, 34);
            }
            // Dry and wet slots are both recorded, so index i always pairs a slot with its true
            // neighbour.
            top.Add((w, dry));
        }
        // Cross-arm direction, along which the four wire attachments sit at ±9.3 and ±6.3 units.
        var wire = Vector3.Transform(Vector3.UnitX, Matrix.CreateRotationY(a));
        var soot = new Color(45, 45, 50);
        for (var i = 0; i + 1 < top.Count; i++)
            if (top[i].Dry && top[i + 1].Dry)
                foreach (var (along, drop) in new[] { (-9.3f, 24f), (9.3f, 24f), (-6.3f, 31f), (6.3f, 31f) })
                {
                    // Attachment heights are 24 and 31 units, lowered by 0.6 to meet the
                    // insulators.
                    var p = top[i].Top + wire * along + new Vector3(0, drop - .6f, 0);
                    var q = top[i + 1].Top + wire * along + new Vector3(0, drop - .6f, 0);
                    // Each span is drawn as two straight beams meeting at a midpoint 3 units
                    // below, which reads as a droop.
                    var sag = (p + q) / 2 - new Vector3(0, 3, 0);
                    Props.Beam(piece.Lit, p, sag, .07f, soot);
                    Props.Beam(piece.Lit, sag, q, .07f, soot);
                }
    }
    static readonly string[] Fans =
    {
        "q-fan-male-standing-waving",   "q-fan-male-sitting-cheering",
        "q-fan-male-standing-hips",     "q-fan-woman-standing-waving",
        "q-fan-female-sitting-cheering", "q-fan-female-standing-hips",
    };
    /// <summary>
    /// Compares keys by reference, so two distinct objects with equal values get separate entries.
    /// </summary>
    static readonly Dictionary<object, (float W, float H)> Sizes = new(ReferenceEqualityComparer.Instance);
    static readonly float[] RiverBridgesAt = { 4250, 4720 };
}
