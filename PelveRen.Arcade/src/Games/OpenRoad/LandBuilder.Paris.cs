/*
 * Fills one stretch of road, from s0 to s0 + PieceLength, with Paris or downtown scenery. Places
 * are given as a distance s along the route and a side offset u, with negative u on one side and
 * positive on the other. The Paris method picks a layout from the scene, and helper methods place
 * crowds, trees, building rows and landmarks. Most models pass through Stand, which turns away
 * spots on a river, on ground that is not free or too near a road, then writes the transformed
 * mesh into the piece's lit and glow builders. Every random choice is drawn from the caller's rng
 * in call order, so the same seed and order give the same layout.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public sealed partial class LandBuilder
{
    /// <summary>
    /// One piece of Paris scenery, chosen by the scene the piece lies in.
    /// </summary>
    void Paris(LandPiece piece, System.Random rng, float s0, ZoneSpan zone, Scene scene)
    {
        // Distance already covered in the current lap, so s0 - into is where this lap began;
        // landmark marks are measured from that start.
        float into = _route.LapAt(s0).Item2;

        // Uniform random float in [lo, hi), drawn from the shared rng.
        float R(float lo, float hi) => lo + (float)rng.NextDouble() * (hi - lo);

        // Maps a lap-relative mark to a route distance and reports whether it falls in this
        // piece's half-open range. For example, a lap starting at 2000, s0 = 2300 and mark 2350
        // give at = 2350, which is placed only if 2350 < 2300 + PieceLength, so each landmark
        // appears once per lap.
        bool ParisAt(float mark, out float at)
        {
            at = s0 - into + mark;
            return at >= s0 && at < s0 + PieceLength;
        }

        MeshBuilder lit = piece.Lit;
        // Crowd row count: one row at the lowest detail levels, two otherwise.
        int step = (int)_detail <= 0 ? 1 : 2;
        // Leaf colour for the plane trees, a quarter of the way from the theme's first tree colour
        // toward its grass colour.
        Color light = Color.Lerp(_theme.Trees[0], _theme.Grass, 0.25f);
        float spot;
        float under;
        float hero;
        switch (scene)
        {
            case Scene.ParisAvenue:
                // Runs the same layout mirrored on both sides, with j = -1 and j = 1 used as the
                // sign of u.
                foreach (int j in new[] { -1, 1 })
                {
                    Crowd(piece, rng, s0, j, 5.3f, step, 0.85f);
                    // Two staggered tree lines: one every 12 at 9.5 out, and a second shifted 6
                    // further along at 19 out, both anchored by Grid to the lap start.
                    for (float u = Grid(s0, 12f); u < s0 + PieceLength; u += 12f)
                    {
                        PlaneTree(piece, rng, u, (float)j * 9.5f, 1.05f, light);
                        PlaneTree(piece, rng, u + 6f, (float)j * 19f, 1.0f, light);
                    }
                    // Flags every 24, shifted 4 past the grid, turned a quarter turn from the
                    // road's heading.
                    for (float v = Grid(s0, 24f) + 4f; v < s0 + PieceLength; v += 24f)
                        if (_route.Free(v, (float)j * 8f, 9f))
                            ParisLandmarks.Flag(lit, _route.World(v, (float)j * 8f), Facing(_route.Forward(v)) - MathHelper.PiOver2);
                    Blocks(piece, rng, s0, j, 24f, 6, 7);
                }
                // Barriers are anchored to multiples of BoardLength counted from route distance
                // zero, not from the lap start; the i >= s0 test drops the first multiple when it
                // lies before this piece.
                for (float i = MathF.Floor(s0 / BoardLength) * BoardLength; i < s0 + PieceLength; i += BoardLength)
                    if (i >= s0)
                        foreach (int k in new[] { -1, 1 })
                            if (_route.Free(i, (float)k * 4.75f, 3f))
                                Barrier(piece, i, k, Row(i, k));
                if (ParisAt(ArchAt, out spot))
                {
                    MeshBuilder meshBuilder = new MeshBuilder();
                    meshBuilder.Vertices.AddRange(ParisLandmarks.Arch);
                    // The arch is centred on the road itself (u = 0) and turned along it; its
                    // shadow is added only when Stand accepts the spot.
                    if (Stand(piece, meshBuilder, null, spot, 0f, AlongRoad(spot), 6f, 0.2f))
                        Shadow(spot, 0f, 26f, 50f);
                }
                break;
            case Scene.ParisStreets:
                foreach (int j in new[] { -1, 1 })
                {
                    // Rows of plain, unpainted five- to six-floor blocks close to the road at
                    // 10.5, with a single dense crowd row in front.
                    Blocks(piece, rng, s0, j, 10.5f, 5, 6, false);
                    Crowd(piece, rng, s0, j, 5f, 1, 2.2f);
                    // Lanterns every 20, with the positive side shifted by 10 so the two sides
                    // alternate.
                    for (float u = Grid(s0, 20f) + (j > 0 ? 10f : 0f); u < s0 + PieceLength; u += 20f)
                        if (_route.Free(u, (float)j * 4.8f, 9f))
                            ParisLandmarks.Lantern(lit, piece.Glow, _route.World(u, (float)j * 4.8f), Night);
                    // About six pieces in ten get up to four cafés per side at random distances 5
                    // to 95 past s0; each candidate is dropped if its spot is not free.
                    if (rng.NextDouble() < 0.6)
                        for (int n = 0; n < 4; ++n)
                        {
                            float v = s0 + R(5f, 95f);
                            if (_route.Free(v, (float)j * 8f, 9f))
                                ParisLandmarks.Cafe(lit, _route.World(v, (float)j * 8.2f), rng);
                        }
                }
                break;
            case Scene.MoulinRouge:
                foreach (int j in new[] { -1, 1 })
                {
                    // On the negative side, the piece that holds the mill leaves out the crowd and
                    // buildings there, keeping that ground open for the model placed after the
                    // loop.
                    bool millHere = j < 0 && ParisAt(MoulinAt, out spot);
                    if (!millHere)
                        Crowd(piece, rng, s0, j, 5.2f, step, 0.9f);
                    if (!millHere)
                        Blocks(piece, rng, s0, j, 11f, 5, 6);
                    for (float u = Grid(s0, 14f); u < s0 + PieceLength; u += 14f)
                        PlaneTree(piece, rng, u, (float)j * 8.6f, 0.9f, light);
                }
                // The mill always stands on the negative side (side -1), at the lap-relative
                // MoulinAt mark.
                if (ParisAt(MoulinAt, out hero))
                    MoulinRouge(piece, hero, -1);
                break;
            case Scene.Montmartre:
                foreach (int j in new[] { -1, 1 })
                {
                    // Same BoardLength-anchored barrier walk as on the avenue, done once per side
                    // here.
                    for (float i = MathF.Floor(s0 / BoardLength) * BoardLength; i < s0 + PieceLength; i += BoardLength)
                        if (i >= s0)
                            if (_route.Free(i, (float)j * 4.75f, 3f))
                                Barrier(piece, i, j, Row(i, j));
                    Crowd(piece, rng, s0, j, 5.2f, step, 0.75f);
                    // Painted blocks, four to five floors, set back 9.5; see Blocks for how paint
                    // is applied.
                    Blocks(piece, rng, s0, j, 9.5f, 4, 5, true);
                    // Lanterns every 18, with the positive side shifted by 9 so the two sides
                    // alternate.
                    for (float u = Grid(s0, 18f) + (j > 0 ? 9f : 0f); u < s0 + PieceLength; u += 18f)
                        if (_route.Free(u, (float)j * 8f, 9f))
                            ParisLandmarks.Lantern(lit, piece.Glow, _route.World(u, (float)j * 8.5f), Night);
                    for (float u = Grid(s0, 30f) + 15f; u < s0 + PieceLength; u += 30f)
                        if (_route.Free(u, (float)j * 7.8f, 9f))
                            ParisLandmarks.Flag(lit, _route.World(u, (float)j * 7.8f), Facing(_route.Forward(u)) - MathHelper.PiOver2);
                }
                break;
            case Scene.SacreCoeur:
                Crowd(piece, rng, s0, -1, 5.2f, step, 0.8f);
                Crowd(piece, rng, s0, 1, 5.2f, step, 0.8f);
                if (ParisAt(BasilicaAt, out under))
                {
                    MeshBuilder meshBuilder = new MeshBuilder();
                    meshBuilder.Vertices.AddRange(ParisLandmarks.Basilica);
                    // The basilica sits 48 out on the negative side, facing the road, with a 30
                    // radius for the free check and a deeper sink of 0.5; its shadow is offset
                    // further out, at -80.
                    if (Stand(piece, meshBuilder, null, under, -48f, TowardsRoad(under, -1), 30f, 0.5f))
                        Shadow(under, -80f, 45f, 60f);
                }
                // Ten tries at cafés, all on the positive side between 9 and 30 out; tries that
                // land on ground that is not free are skipped.
                for (int n = 0; n < 10; ++n)
                {
                    float u = s0 + R(5f, 95f);
                    float v = R(9f, 30f);
                    if (_route.Free(u, v, 9f))
                        ParisLandmarks.Cafe(lit, _route.World(u, v), rng);
                }
                Blocks(piece, rng, s0, 1, 34f, 4, 5, true);
                break;
            default:
                {
                    // Riverside layout. A zero LakeSide is treated as the water lying on the
                    // negative side, so lakeSide is always -1 or 1 below.
                    int lakeSide = zone.LakeSide == 0 ? -1 : zone.LakeSide;
                    float level = zone.WaterLevel;
                    // Quay wall in 5-long strips: a face from the road-side edge at 11 out down to
                    // one unit below the water level, with its normal pointing toward the water,
                    // plus a pale rail 0.3 above the edge.
                    for (float u = s0; u < s0 + PieceLength - 0.1f; u += 5f)
                    {
                        float u2 = u + 5f;
                        Vector3 from = _route.World(u, (float)lakeSide * 11f);
                        Vector3 to = _route.World(u2, (float)lakeSide * 11f);
                        lit.Quad(from, to, new Vector3(to.X, level - 1f, to.Z), new Vector3(from.X, level - 1f, from.Z), new Color(205, 195, 170), (float)lakeSide * _route.Right(u));
                        Props.Beam(lit, from + new Vector3(0f, 0.3f, 0f), to + new Vector3(0f, 0.3f, 0f), 0.6f, new Color(225, 215, 190));
                    }
                    // Dark green boxes every 27 along the quay, 2.2 long, 0.8 deep, raised from
                    // 0.6 to 1.2 above the route point.
                    for (float i = Grid(s0, 27f); i < s0 + PieceLength; i += 27f)
                    {
                        Vector3 at = _route.World(i, (float)lakeSide * 10.7f);
                        Vector3 ahead = _route.Forward(i);
                        Vector3 across = _route.Right(i);
                        lit.Block(new Vector3[8]
                        {
                            at - ahead * 1.1f - across * 0.4f + new Vector3(0f, 0.6f, 0f),
                            at + ahead * 1.1f - across * 0.4f + new Vector3(0f, 0.6f, 0f),
                            at + ahead * 1.1f + across * 0.4f + new Vector3(0f, 0.6f, 0f),
                            at - ahead * 1.1f + across * 0.4f + new Vector3(0f, 0.6f, 0f),
                            at - ahead * 1.1f - across * 0.4f + new Vector3(0f, 1.2f, 0f),
                            at + ahead * 1.1f - across * 0.4f + new Vector3(0f, 1.2f, 0f),
                            at + ahead * 1.1f + across * 0.4f + new Vector3(0f, 1.2f, 0f),
                            at - ahead * 1.1f + across * 0.4f + new Vector3(0f, 1.2f, 0f)
                        }, new Color(40, 90, 60));
                    }
                    // Plane trees on both sides at 7.5, with the land-side line shifted 6 along so
                    // the two lines alternate.
                    for (float i = Grid(s0, 12f); i < s0 + PieceLength; i += 12f)
                    {
                        PlaneTree(piece, rng, i, (float)lakeSide * 7.5f, 1f, light);
                        PlaneTree(piece, rng, i + 6f, (float)(-lakeSide) * 7.5f, 1f, light);
                    }
                    // The crowd and building row go only on the land side, -lakeSide.
                    Crowd(piece, rng, s0, -lakeSide, 5f, 1, 2.5f);
                    Blocks(piece, rng, s0, -lakeSide, 13f, 6, 7);
                    // Each bridge mark that falls in this piece gets a 124 by 8 span, turned to
                    // point across the water and set at the quay foot, one unit below the water
                    // level.
                    foreach (float s in RiverBridgesAt)
                    {
                        float bridgeAt;
                        if (ParisAt(s, out bridgeAt))
                        {
                            MeshBuilder meshBuilder = new MeshBuilder();
                            ParisLandmarks.RiverBridge(meshBuilder, 124f, 8f);
                            Vector3 foot = _route.World(bridgeAt, (float)lakeSide * 11f);
                            Props.Append(lit, meshBuilder.Vertices, Matrix.CreateRotationY(Facing((float)lakeSide * _route.Right(bridgeAt))) * Matrix.CreateTranslation(foot.X, level - 1f, foot.Z));
                        }
                    }
                    // A far row of blocks across the water at 145 out, spaced by random gaps of 17
                    // to 24.
                    for (float j = s0 + R(0f, 4f); j < s0 + PieceLength; j += R(17f, 24f))
                        TowerOfBlocks(piece, rng, j, (float)lakeSide * 145f);
                    float towerAt;
                    if (ParisAt(IronTowerAt, out towerAt))
                    {
                        MeshBuilder meshBuilder = new MeshBuilder();
                        meshBuilder.Vertices.AddRange(ParisLandmarks.Tower);
                        // The tower stands 260 out on the water side and skips Stand, so none of
                        // its free, river or road checks apply; it gets a fixed 0.4 turn.
                        Vector3 foot = _route.World(towerAt, (float)lakeSide * 260f);
                        Props.Append(lit, meshBuilder.Vertices, Matrix.CreateRotationY(0.4f) * Matrix.CreateTranslation(foot));
                        Shadow(towerAt, (float)lakeSide * 260f, 60f, 300f);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// First point at or after s0 on a grid of the given step, counted from the lap start so the
    /// spacing carries on between pieces and repeats each lap. For example, lap start 1000, s0 1030
    /// and step 12 give ceil(30 / 12) = 3, so 1036; an s0 exactly on the grid is returned
    /// unchanged.
    /// </summary>
    float Grid(float s0, float step)
    {
        float lapStart = s0 - _route.LapAt(s0).Item2;
        return lapStart + MathF.Ceiling((s0 - lapStart) / step) * step;
    }

    /// <summary>
    /// One block 16 to 26 wide with six floors and no paint, facing the road from the side given by
    /// the sign of u.
    /// </summary>
    void TowerOfBlocks(LandPiece piece, System.Random rng, float s, float u)
    {
        MeshBuilder lit = new MeshBuilder();
        MeshBuilder glow = new MeshBuilder();
        float width = 16f + ((float)rng.NextDouble() * 10f);
        ParisLandmarks.Block(lit, glow, width, 14f, 6, rng, Night, 0f);
        int side = MathF.Sign(u);
        Stand(piece, lit, glow, s, u, TowardsRoad(s, side), 5f, 0.5f);
    }

    void Blocks(LandPiece piece, System.Random rng, float s0, int side, float setback, int fewest, int most, bool painted = false)
    {
        // Walks along the piece from a random start 0 to 2 past s0, one block width plus a 0.05
        // gap at a time, whether or not a block gets placed.
        for (float s = s0 + (float)rng.NextDouble() * 2f; s < s0 + PieceLength;)
        {
            float width = 12f + ((float)rng.NextDouble() * 10f);
            // Checks the block's middle at setback + 7, which is where its shadow goes as well;
            // reserved spans are skipped without building a mesh, so no further random numbers are
            // drawn for them.
            if (Reserved(s + width / 2f, side * (setback + 7f), width / 2f, true))
            {
                s += width + 0.05f;
            }
            else
            {
                MeshBuilder lit = new MeshBuilder();
                MeshBuilder glow = new MeshBuilder();
                // rng.Next's upper bound is exclusive, so most + 1 makes the floor count run from
                // fewest to most inclusive. The last argument is drawn from the full range 0 to 1
                // for painted rows and from 0 to 0.3 otherwise.
                ParisLandmarks.Block(lit, glow, width, 14f, rng.Next(fewest, most + 1), rng, Night, painted ? ((float)rng.NextDouble()) : (((float)rng.NextDouble()) * 0.3f));
                // Half the painted blocks get a tint: only light vertices, with red above 200 and
                // green above 180, move 60% toward one of four pastel colours.
                if (painted && rng.NextDouble() < 0.5)
                {
                    Color[] paints = new Color[4]
                    {
                        new Color(240, 200, 170),
                        new Color(200, 220, 200),
                        new Color(245, 225, 160),
                        new Color(225, 200, 215)
                    };
                    Color paint = paints[rng.Next(paints.Length)];
                    for (int j = 0; j < lit.Vertices.Count; j++)
                    {
                        if (lit.Vertices[j].Color.R > 200 && lit.Vertices[j].Color.G > 180)
                        {
                            lit.Vertices[j] = new VertexPositionColorNormal(lit.Vertices[j].Position, Color.Lerp(lit.Vertices[j].Color, paint, 0.6f), lit.Vertices[j].Normal);
                        }
                    }
                }
                float middle = s + width / 2f;
                // The shadow is added only if Stand placed the block; the walk moves on by the
                // same width either way.
                if (Stand(piece, lit, glow, middle, (float)side * setback, TowardsRoad(middle, side), 4f, 0.6f))
                    Shadow(middle, (float)side * (setback + 7f), width * 0.55f, 22f);
                s += width + 0.05f;
            }
        }
    }

    void PlaneTree(LandPiece piece, System.Random rng, float s, float u, float size, Color leaves)
    {
        // Skips trees before the route start, on a river, on ground that is not free, or inside a
        // reserved radius of 2.
        if (s < 0f || _route.RiverAt(s) != null || !_route.Free(s, u, 9f) || Reserved(s, u, 2f, true))
            return;
        // Set 0.1 below ground level; the shadow scales with size.
        ParisLandmarks.PlaneTree(piece.Lit, _route.World(s, u, -0.1f), size, rng, leaves);
        Shadow(s, u, 3.4f * size, 9f * size);
    }

    void Crowd(LandPiece piece, System.Random rng, float s0, int side, float from, int rows, float spacing, FlagKind flag = FlagKind.France, Color? shirt = null)
    {
        // The lowest detail level thins crowds by spacing people 2.5 times further apart.
        if (_detail == GraphicsLevel.Lowest)
            spacing *= 2.5f;
        for (int row = 0; row < rows; row++)
        {
            // Each row starts at a random point within one spacing of s0 and steps by 0.7 to 1.3
            // times the spacing. For example, a spacing of 2 gives gaps of 1.4 to 2.6.
            for (float s = s0 + (float)rng.NextDouble() * spacing; s < s0 + PieceLength; s += spacing * (0.7f + 0.6f * (float)rng.NextDouble()))
            {
                // Each row sits 0.75 further out than the last, plus up to 0.3 of jitter, on the
                // given side.
                float u = side * (from + (float)row * 0.75f + (float)rng.NextDouble() * 0.3f);
                if (_route.RiverAt(s) == null && _route.Free(s, u, 9f))
                {
                    // Each fan faces the road, give or take 0.7 radians.
                    float yaw = TowardsRoad(s, side) + ((float)rng.NextDouble() - 0.5f) * 1.4f;
                    // When a shirt colour is given, about eight fans in ten wear it and the rest
                    // get a null shirt.
                    ParisLandmarks.Fan(piece.Lit, _route.World(s, u), yaw, rng, flag, (shirt.HasValue && rng.NextDouble() < 0.8) ? shirt : null);
                }
            }
        }
    }

    void MoulinRouge(LandPiece piece, float s, int side)
    {
        MeshBuilder meshBuilder = new MeshBuilder();
        meshBuilder.Vertices.AddRange(ParisLandmarks.MoulinRouge);
        float yaw = TowardsRoad(s, side);
        // Everything after the model (sails, shadow, dancers) is added only when Stand accepted
        // the spot 14 out.
        if (Stand(piece, meshBuilder, null, s, side * 14f, yaw, 10f, 0.2f))
        {
            Vector3 at = _route.World(s, side * 14f);
            // Base height: the lowest of the centre point and the ground 7 to either side, minus
            // 0.2, so the sails and dancers line up with the building.
            float floor = MathF.Min(at.Y, MathF.Min(_route.Ground(s, (float)side * 14f - 7f), _route.Ground(s, (float)side * 14f + 7f))) - 0.2f;
            Matrix turn = Matrix.CreateRotationY(yaw);
            Vector3 foot = new Vector3(at.X, floor, at.Z);
            // The sails turn about a point 17 up, 6 along and 1.4 in, in the model's own frame,
            // turned by the same yaw as the building.
            piece.Turbines.Add(new Turbine(foot + Vector3.Transform(new Vector3(-6f, 17f, -1.4f), turn), yaw, 1f, 0f, SpinnerKind.RedSails));
            Shadow(s, side * 24f, 15f, 12f);
            // Six dancers 3 apart, from -7.5 to 7.5 along the front at local z = 2. Each gets a
            // Kick spinner near its hip, with phases 0.7 apart so the kicks do not move in step.
            for (int j = 0; j < 6; j++)
            {
                Vector3 pos = new Vector3(-7.5f + (float)j * 3f, 0.9f, 2f);
                Matrix trans = Matrix.CreateTranslation(pos) * turn * Matrix.CreateTranslation(foot);
                Props.Append(piece.Lit, ParisLandmarks.Dancer, trans);
                piece.Turbines.Add(new Turbine(Vector3.Transform(new Vector3(-0.12f, 0.95f, 0f), trans), yaw, 1f, (float)j * 0.7f, SpinnerKind.Kick));
            }
        }
    }

    /// <summary>
    /// Common placement gate. It returns false, adding nothing, on a river, where the ground within
    /// radius + 4 is not free, or where the footprint comes too close to a road. Otherwise it
    /// appends the lit mesh, and the glow mesh if given, with one shared transform and returns
    /// true.
    /// </summary>
    bool Stand(LandPiece piece, MeshBuilder lit, MeshBuilder glow, float s, float u, float yaw, float radius, float sink = 0.3f)
    {
        if (_route.RiverAt(s) != null || !_route.Free(s, u, radius + 4f))
            return false;
        // The footprint test runs only where _route.Shares(s) holds. Elsewhere the free check alone
        // decides.
        if (_route.Shares(s) && !ClearOfRoads(lit, s, u, yaw))
            return false;
        // Rests the model on the lowest of three ground samples, at the centre and 0.7 × radius to
        // either side, then sinks it by sink so it does not float on slopes.
        float floor = MathF.Min(_route.Ground(s, u), MathF.Min(_route.Ground(s, u - radius * 0.7f), _route.Ground(s, u + radius * 0.7f)));
        Vector3 at = _route.World(s, u);
        // XNA matrices multiply left to right: the model is turned about its own origin first,
        // then moved to the spot.
        Matrix place = Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(at.X, floor - sink, at.Z);
        // At night the lit mesh is blended 40% toward a dark blue; the glow mesh below is appended
        // without that tint.
        Props.Append(piece.Lit, lit.Vertices, place, Night ? new Color(20, 25, 50) : null, Night ? 0.4f : 0f);
        if (glow != null)
            Props.Append(piece.Glow, glow.Vertices, place);
        return true;
    }

    /// <summary>
    /// Whether the model's footprint, turned and set down at the spot, keeps
    /// its corners and edge middles at least 5.5 away from every road.
    /// </summary>
    bool ClearOfRoads(MeshBuilder lit, float s, float u, float yaw)
    {
        // An empty mesh has no footprint and passes.
        if (lit.Vertices.Count == 0)
            return true;
        // Axis-aligned bounds of the model in its own frame, on the ground plane (x and z) only.
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minZ = float.MaxValue;
        float maxZ = float.MinValue;
        foreach (VertexPositionColorNormal vertex in lit.Vertices)
        {
            minX = MathF.Min(minX, vertex.Position.X);
            maxX = MathF.Max(maxX, vertex.Position.X);
            minZ = MathF.Min(minZ, vertex.Position.Z);
            maxZ = MathF.Max(maxZ, vertex.Position.Z);
        }
        Vector3 at = _route.World(s, u);
        Matrix turn = Matrix.CreateRotationY(yaw);
        float midX = (minX + maxX) / 2f;
        float midZ = (minZ + maxZ) / 2f;
        (float, float)[] probes = new (float, float)[8]
        {
            (minX, minZ),
            (maxX, minZ),
            (maxX, maxZ),
            (minX, maxZ),
            (midX, minZ),
            (midX, maxZ),
            (minX, midZ),
            (maxX, midZ)
        };
        foreach ((float x, float z) in probes)
        {
            // Turns each probe by the yaw and offsets it to the spot; only the resulting x and z
            // are used.
            Vector3 point = Vector3.Transform(new Vector3(x, 0f, z), turn) + at;
            // Road distances are looked up with world z negated as the second coordinate. A null
            // distance means no road answered, and that probe does not block placement.
            float? distance = _route.RoadDistance(new Vector2(point.X, -point.Z));
            if (distance.HasValue && distance.GetValueOrDefault() < 5.5f)
                return false;
        }
        return true;
    }

    /// <summary>
    /// The transform that lays a part along the segment from a to b:
    /// along is x, up is y, across is z, centred between the two ends.
    /// </summary>
    static Matrix Span(Vector3 a, Vector3 b)
    {
        Vector3 along = b - a;
        // A zero-length segment has no direction, so the part is only moved to a.
        if (along.LengthSquared() < 0.000001f)
            return Matrix.CreateTranslation(a);
        along.Normalize();
        Vector3 across = Vector3.Cross(along, Vector3.Up);
        // A vertical segment has no horizontal across direction, so the part is only moved to the
        // midpoint, without turning.
        if (across.LengthSquared() < 0.000001f)
            return Matrix.CreateTranslation((a + b) / 2f);
        across.Normalize();
        // Builds an orthonormal frame from the segment. For example, a = (0,0,0) and b = (2,0,0)
        // give along (1,0,0), across (0,0,1), up (0,1,0) and a middle of (1,0,0).
        Vector3 up = Vector3.Cross(across, along);
        Vector3 middle = (a + b) / 2f;
        return new Matrix(along.X, along.Y, along.Z, 0f, up.X, up.Y, up.Z, 0f, across.X, across.Y, across.Z, 0f, middle.X, middle.Y, middle.Z, 1f);
    }

    /// <summary>
    /// Floor step for towers: 1 above the lowest detail level, 3 otherwise.
    /// </summary>
    int FloorStep => (int)_detail > 0 ? 1 : 3;

    void TowerAt(LandPiece piece, System.Random rng, float s, int side, float setback, float w, float d, float h, int floorStep)
    {
        MeshBuilder lit = new MeshBuilder();
        MeshBuilder glow = new MeshBuilder();
        // The mesh is built before the free check, so the rng advances by the same amount whether
        // or not the tower is placed.
        Landmarks.Tower(lit, glow, w, d, h, rng, Night, floorStep);
        // Checks the tower's middle, half its depth behind the setback, with a radius of 0.6 × its
        // larger side.
        if (!_route.Free(s, side * (setback + d / 2f), MathF.Max(w, d) * 0.6f))
            return;
        if (Stand(piece, lit, glow, s, side * setback, TowardsRoad(s, side), MathF.Min(w, d) * 0.5f, 1f))
            Shadow(s, side * (setback + d / 2f), MathF.Max(w, d) * 0.6f, h);
    }

    void Downtown(LandPiece landPiece, System.Random random, float s0, ZoneSpan zone)
    {
        float R(float a, float b) => a + ((float)random.NextDouble() * (b - a));
        MeshBuilder lit = landPiece.Lit;
        // Height boost that peaks at 1 in the middle of the zone and falls to 0 near either end.
        // For example, a piece centre a quarter of the way in gives |0.25 - 0.5| × 2.2 = 0.55, so
        // amp is 0.45 and front-row heights reach up to 60 + 150 × 0.45 = 127.5.
        float amp = 1f - MathF.Min(1f, MathF.Abs((s0 + PieceLength / 2f - zone.Start) / zone.Length - 0.5f) * 2.2f);
        int fs = FloorStep;
        // Piece index along the route, used below to space out traffic lights, overpasses and the
        // big wheel.
        int idx = (int)(s0 / PieceLength);
        foreach (int p in new[] { -1, 1 })
        {
            for (float u = s0 + R(0, 6); u < s0 + PieceLength;)
            {
                float w = R(16, 30), d = R(16, 28), h = R(28, 60 + 150 * amp);
                // About one slot in seven becomes a small plaza with three trees and, half the
                // time, a fountain, instead of a tower.
                if (random.NextDouble() < 0.15)
                {
                    for (int k = 0; k < 3; k++) Place(lit, "q-commontree-" + random.Next(1, 6), u + R(2, 14), p * R(13, 22), R(3.5f, 4.5f), R(0, 6.3f), 0);
                    if (random.NextDouble() < 0.5) Place(lit, "fountain", u + 8, p * 18, 6, 0, 0);
                    u += R(16, 22);
                    continue;
                }
                // Front row: each tower is centred half its width past u and set back 11 to 13.5,
                // then the walk moves past it with a gap of 3 to 7.
                TowerAt(landPiece, random, u + w / 2f, p, R(11, 13.5f), w, d, h, fs);
                u += w + R(3, 7);
            }
            for (float u = s0 + R(0, 15); u < s0 + PieceLength;)
            {
                // Second row, set back 48 to 80, taller and more widely spaced.
                TowerAt(landPiece, random, u, p, R(48, 80), R(20, 34), R(20, 30), R(50, 90 + 160 * amp), fs);
                u += R(28, 45);
            }
            // The far skyline row, 130 to 300 out, is always built above the lowest detail level
            // and in about half the pieces otherwise.
            if ((int)_detail > 0 || random.NextDouble() < 0.5)
                for (float u = s0 + R(0, 30); u < s0 + PieceLength;)
                {
                    TowerAt(landPiece, random, u, p, R(130, 300), R(25, 40), R(25, 40), R(80, 260), 4);
                    u += R(40, 70);
                }
            // Streetlights and planters every 24, with start offsets that differ by side so the
            // two sides alternate.
            for (float u = s0 + (p > 0 ? 6f : 18f); u < s0 + PieceLength; u += 24f)
                Place(lit, "q-streetlight-single", u, p * 4.7f, 6.5f, TowardsRoad(u, p), 0);
            for (float u = s0 + (p > 0 ? 12f : 0f); u < s0 + PieceLength; u += 24f)
                Planter(landPiece, random, u, p * 7.6f);
            if (random.NextDouble() < 0.3)
            {
                float u = s0 + R(15, 85);
                MeshBuilder glass = new MeshBuilder();
                glass.Vertices.AddRange(Landmarks.BusStop);
                Stand(landPiece, glass, null, u, p * 6.2f, TowardsRoad(u, p), 2f, 0);
            }
        }
        // Traffic lights on both sides at mid-piece in every other piece, facing against the
        // direction of travel.
        if (idx % 2 == 0)
            foreach (int p in new[] { -1, 1 })
                Place(lit, "q-trafficlight", s0 + 50, p * 4.6f, 5.2f, Facing(-_route.Forward(s0 + 50)), 0);
        Traffic(landPiece, random, s0);
        // Every ninth piece, starting at index 4, may get an overpass if mid-piece has no river
        // and the ground 60 out on each side is free within 20. It is set at the road's height and
        // appended directly, without going through Stand.
        if (idx % 9 == 4 && _route.RiverAt(s0 + 50) == null && _route.Free(s0 + 50, 60, 20) && _route.Free(s0 + 50, -60, 20))
        {
            MeshBuilder bridge = new MeshBuilder();
            Landmarks.Overpass(bridge, 150, 8);
            Vector3 vector = _route.World(s0 + 50, 0);
            Matrix trans = Matrix.CreateRotationY(AlongRoad(s0 + 50)) * Matrix.CreateTranslation(vector.X, _route.HeightAt(s0 + 50), vector.Z);
            Props.Append(lit, bridge.Vertices, trans, Night ? new Color(20, 25, 50) : null, Night ? 0.4f : 0);
        }
        // Every thirteenth piece, starting at index 6, gets a big wheel; even indices put it on
        // the negative side and odd ones on the positive side.
        if (idx % 13 == 6)
            BigWheel(landPiece, s0 + 50, (idx & 1) == 0 ? -1 : 1, R(55, 75));
    }
}
