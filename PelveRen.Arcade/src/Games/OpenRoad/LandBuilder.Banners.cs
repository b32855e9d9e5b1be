using System;
using System.Linq;
using PelveRen.Arcade.Games.SkyRings;
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static PelveRen.Arcade.Games.SkyRings.Noise;

namespace PelveRen.Arcade.Games.OpenRoad;

public sealed partial class LandBuilder
{
    void Banners(LandPiece piece, int k)
    {
        float s0 = k * PieceLength, s1 = s0 + PieceLength;
        void Barriers(float from, float to)
        {
            // Barriers sit on a 6 m grid so that adjacent pieces line up. For example, from = -16
            // starts at -18.
            for (float u = MathF.Floor(from / BoardLength) * BoardLength; u < to; u += BoardLength)
            {
                // A barrier belongs to the piece that holds its start, so none is built twice
                // across a piece boundary.
                if (u < s0 || u >= s1) continue;
                // Both ends of the 6 m barrier must be off the river.
                if (_route.RiverAt(u) != null || _route.RiverAt(u + BoardLength) != null) continue;
                foreach (int side in new[] { -1, 1 })
                {
                    // Both ends of the barrier need a free 3 m verge slot at 4.75 m from the
                    // centre line.
                    if (!_route.Free(u, side * 4.75f, 3f) || !_route.Free(u + BoardLength, side * 4.75f, 3f)) continue;
                    Barrier(piece, u, side, Row(u, side));
                }
            }
        }
        // Overhead rolls use the piece's index within its lap, so every lap builds the same
        // boards. With a 2000 m lap and 100 m pieces, piece 23 rolls as piece 3.
        int look = _route.LapLength > 0 ? k % (int)(_route.LapLength / PieceLength) : k;
        Overhead(piece, s0, look);
        // A two-way circuit gets only overhead boards. Barriers and billboards are built only on
        // open roads or one-way circuits, and a null Circuit counts as two-way.
        if (_route.LapLength > 0 && _route.Circuit?.OneWay != true) return;
        Barriers(StartArch - BarriersBefore, StartArch + BarriersAfter); // around the start line
        if (_finish > 0f) Barriers(_finish - FinishBefore, _finish + FinishAfter);
        // Billboards on both verges 60 m and 110 m before the finish.
        if (_finish > 0f) foreach (float before in new[] { 60f, 110f })
        {
            float s = _finish - before;
            if (s < s0 || s >= s1 || _route.RiverAt(s) != null) continue;
            foreach (int side in new[] { -1, 1 })
            {
                float u = side * 8.5f;
                // The 12 m board needs its verge slot free at its centre and 6 m either side.
                if (_route.Free(s, u, 12f) && _route.Free(s - 6f, u, 12f) && _route.Free(s + 6f, u, 12f))
                    Billboard(piece, s, side, u, 0);
            }
        }
        // This is (c * 400) % 40, so the billboard lands 30 to 70 m into the piece. For c = 0.21,
        // 84 % 40 = 4, giving s0 + 34. The same c also gates placement below.
        float c = Noise.Cell(k, 7, _route.Seed + 61), ds = s0 + 30f + c * 400f % 40f;
        // The && binds before the ||, so this is true near the start or within the finish stretch.
        // Those stretches already carry barriers and the fixed finish billboards, so the random
        // billboard is skipped there.
        bool skip = ds < 140f || _finish > 0f && ds > _finish - FinishBefore - 60f && ds < _finish + FinishAfter + 30f;
        if (c > 0.3f || skip || _route.RiverAt(ds) != null) return;
        int dside = Noise.Cell(k, 9, _route.Seed + 62) < 0.5f ? -1 : 1;
        var dz = _route.ZoneAt(ds);
        // Moves the billboard to the land side when the lake or coast is on the rolled side.
        if (dz.Kind is Zone.Lakeside or Zone.Coast && dside == dz.LakeSide) dside = -dside;
        float du = dside * 8.5f;
        if (!_route.Free(ds, du, 12f) || !_route.Free(ds - 6f, du, 12f) || !_route.Free(ds + 6f, du, 12f)) return;
        Billboard(piece, ds, dside, du, (int)(Noise.Cell(k, 11, _route.Seed + 63) * 8) % 8);
    }

    /// <summary>Atlas row for a barrier at <paramref name="b"/>: row 0 near the start and the
    /// finish, otherwise a stride through all 8 rows that differs by side.</summary>
    int Row(float b, int side)
    {
        float s = b + 3f;
        // s is the barrier's midpoint. Row 0 is used within 20 m of s = 8 and within 36 m of the
        // finish.
        if (MathF.Abs(s - StartArch) < 20f || _finish > 0f && MathF.Abs(s - _finish) < 36f) return 0;
        // The addition binds before the mask, and clearing the sign bit keeps the modulo
        // non-negative for barriers before the origin. For b = -18 on the left side, -9 becomes
        // 2147483639, which gives row 7.
        int i = (int)MathF.Floor(b / BoardLength) * 3 + (side > 0 ? 5 : 0) & 0x7FFFFFFF;
        return i % 8;
    }
    /// <summary>V-span of atlas row <c>row</c> of 8, inset slightly.</summary>
    static (float V0, float V1) Row(int row) => (row / 8f + 0.001f, (row + 1) / 8f - 0.001f);

    /// <summary>A low roadside barrier: a banner strip facing the road in one-metre segments,
    /// backed by a painted quad, with a post and a short cross-beam at each end.</summary>
    void Barrier(LandPiece piece, float b, int side, int row)
    {
        var (_, bh, dtile) = BoardShape(row, BoardLength, 0.75f, BoardLength, 1.5f);
        float yBase = 0.1f, yTop = 0.1f + bh;
        float off = side * 4.75f;
        VertexPositionNormalTexture V(float d, float yOff, Vector3 n, float tu, float tv) =>
            new(_route.World(d, off, yOff), n, new Vector2(tu, tv));
        var (tv0, tv1) = Row(row);
        Color paint = Night ? new(70, 72, 80) : new(150, 154, 162);
        float l0 = b + 0.15f, l1 = b + BoardLength - 0.15f;
        // One-metre segments let the banner follow curves. With l1 - l0 = 5.7 this makes five full
        // segments and a 0.7 m last one, and the 0.01 margin stops float drift from adding an
        // empty segment.
        for (float s = l0; s < l1 - 0.01f; s += 1f)
        {
            float s1 = MathF.Min(l1, s + 1f);
            float t0 = (s - l0) / (l1 - l0), t1 = (s1 - l0) / (l1 - l0);
            float u0 = (side < 0 ? t0 : 1f - t0) * dtile, u1 = (side < 0 ? t1 : 1f - t1) * dtile;    // left road edge → centre, right → centre
            // Normals point from the verge toward the road on either side.
            var toRoad = _route.Right(s) * -side; var toRoad1 = _route.Right(s1) * -side;
            var a = V(s, yTop, toRoad, u0, tv0); var f = V(s1, yTop, toRoad1, u1, tv0);
            var d2 = V(s1, yBase, toRoad1, u1, tv1); var c = V(s, yBase, toRoad, u0, tv1);
            piece.Ads.AddRange(new ArraySegment<VertexPositionNormalTexture>(new[] { a, f, d2, a, d2, c }));
            // The painted backing sits just behind the banner.
            var behind = _route.Right(s) * side * 0.04f; var behind1 = _route.Right(s1) * side * 0.04f;
            piece.Lit.Quad(a.Position + behind, f.Position + behind1, d2.Position + behind1, c.Position + behind, paint, -toRoad);
        }
        // A post at each end, with a short cross-beam at its foot.
        foreach (float s in new[] { l0, l1 })
        {
            var q = _route.World(s, off, 0f);
            Props.Beam(piece.Lit, q, q + new Vector3(0f, yTop + 0.04f, 0f), 0.07f, paint);
            Props.Beam(piece.Lit, q - _route.Right(s) * 0.35f, q + _route.Right(s) * 0.35f, 0.07f, paint);
        }
    }

    /// <summary>A roadside billboard: the banner turned 35° toward oncoming traffic, raised
    /// 1.8 m above the lowest ground under it, on a dark backing with an edge frame and two
    /// legs.</summary>
    void Billboard(LandPiece piece, float s, int side, float u, int row)
    {
        var (bx, by, dtile) = BoardShape(row, 12f, 1.5f, 8f, 2f);
        var (tv0, tv1) = Row(row);
        var pos = _route.World(s, u, 0f);
        float yaw = MathHelper.ToRadians(35f);
        // Turning the normal against Forward angles the face 35° toward oncoming traffic.
        var normal = Vector3.Normalize(-side * _route.Right(s) * MathF.Cos(yaw) - _route.Forward(s) * MathF.Sin(yaw));
        VertexPositionNormalTexture V(Vector3 q, float tu, float tv) => new(q, normal, new Vector2(tu, tv));
        var alongFace = Vector3.Normalize(Vector3.Cross(-normal, Vector3.Up));   // along the face
        // Taking the lowest of three ground samples keeps the 1.8 m clearance true at the board's
        // edges on a slope.
        float ground = MathF.Min(_route.Ground(s, u), MathF.Min(_route.Ground(s, u - bx / 2f), _route.Ground(s, u + bx / 2f)));
        var mid = new Vector3(pos.X, ground + 1.8f + by / 2f, pos.Z);
        var bl = mid - alongFace * (bx / 2f) + Vector3.Up * (by / 2f); var br = mid + alongFace * (bx / 2f) + Vector3.Up * (by / 2f);
        var tr = mid + alongFace * (bx / 2f) - Vector3.Up * (by / 2f); var tl = mid - alongFace * (bx / 2f) - Vector3.Up * (by / 2f);
        piece.Ads.AddRange(new ArraySegment<VertexPositionNormalTexture>(new[]
            { V(bl, 0f, tv0), V(br, dtile, tv0), V(tr, dtile, tv1), V(bl, 0f, tv0), V(tr, dtile, tv1), V(tl, 0f, tv1) }));
        // Dark backing behind the banner.
        var cube = Night ? new Color(45, 47, 54) : new Color(64, 68, 78);
        var inward = -normal * 0.06f;
        piece.Lit.Quad(bl + inward, br + inward, tr + inward, tl + inward, cube, -normal);
        // Frame along the four edges.
        float m = 0.08f;
        Props.Beam(piece.Lit, bl - alongFace * m, br + alongFace * m, m, cube);
        Props.Beam(piece.Lit, bl - alongFace * m, tl - alongFace * m, m, cube);
        Props.Beam(piece.Lit, br + alongFace * m, tr + alongFace * m, m, cube);
        Props.Beam(piece.Lit, tl - alongFace * m, tr + alongFace * m, m, cube);
        // Two legs from below the lowest ground up to the middle of the board.
        foreach (float x in new[] { -bx / 2f + 0.8f, bx / 2f - 0.8f })
        {
            var foot = mid + alongFace * x + inward * 2f;
            Props.Beam(piece.Lit, new Vector3(foot.X, ground - 0.3f, foot.Z), foot + Vector3.Up * (by / 2f), 0.14f, cube);
        }
    }

    // ---------------------------------------------------- overhead kit
    /// <summary>Now and then a banner painted on the road and a gantry over it.
    /// <paramref name="look"/> is the piece's index within its lap, so every lap rolls the
    /// same dice and builds the same boards.</summary>
    void Overhead(LandPiece piece, float s0, int look)
    {
        // Neon mode has no painted banners or gantries.
        if (Neon) return;
        float mid = s0 + 50f;
        // Keep clear of the start, the finish, rivers and tight bends.
        bool clear = MathF.Abs(mid - StartArch) > 90f && (_finish <= 0f || MathF.Abs(mid - _finish) > 120f)
            && _route.RiverAt(mid) == null && !_route.Bends.Any(bend => bend.Radius < 40f && bend.End > mid - 30f && bend.Start < mid + 30f);
        // On a circuit, also keep clear of the start line on every later lap.
        if (_route.LapLength > 0f)
            for (float j = _route.LapLength + StartArch; j < s0 + 200f; j += _route.LapLength) clear &= MathF.Abs(mid - j) > 60f;
        if (!clear) return;
        // Only climbs raise the chance. A grade of 5 gives push 0.5, which lifts the
        // painted-banner threshold from 0.08 to 0.14.
        float push = MathF.Max(0f, _route.GradeAt(mid)) / 10f;   // climbs get painted banners more often
        // The % binds before the &, so this masks with 7 and always yields rows 0 to 7.
        if (Noise.Cell(look, 13, _route.Seed + 64) < 0.08f + 0.12f * push) Painted(piece, mid - 10f, (look * 7 + 3) & 0x7FFFFFFF % 8);
        if (Noise.Cell(look, 15, _route.Seed + 65) < 0.3f && _route.Free(mid + 20f, 6.4f, 2f) && _route.Free(mid + 20f, -6.4f, 2f))
            Gantry(piece, mid + 20f, (look * 5 + 1) & 0x7FFFFFFF % 8);
    }

    /// <summary>A banner painted flat on the tarmac, 4.5 m long and spanning the road, laid in
    /// 0.75 m strips.</summary>
    void Painted(LandPiece piece, float s, int row)
    {
        var (tv0, tv1) = Row(row);
        var n = Vector3.Up;
        VertexPositionNormalTexture V(float at, float u, float tu, float tv) =>
            new(_route.World(s + at, u, 0.03f), n, new Vector2(tu, tv));
        // The 4.49 bound stops float drift from adding a zero-length seventh strip, leaving six
        // 0.75 m strips.
        for (float d = 0; d < 4.49f; d += 0.75f)
        {
            float d1 = MathF.Min(4.5f, d + 0.75f);
            // The texture runs from its bottom row at the near end to its top row at the far end.
            float t0 = MathHelper.Lerp(tv1, tv0, d / 4.5f), t1 = MathHelper.Lerp(tv1, tv0, d1 / 4.5f);
            var a = V(d, -3.3f, 0f, t0); var b = V(d, 3.3f, 1f, t0);
            var c = V(d1, 3.3f, 1f, t1); var e = V(d1, -3.3f, 0f, t1);
            piece.Ads.AddRange(new ArraySegment<VertexPositionNormalTexture>(new[] { a, b, c, a, c, e }));
        }
    }

    /// <summary>A banner across the road, its bottom edge 5.5 m above the crown, hanging from a
    /// beam carried by two posts on the verges.</summary>
    void Gantry(LandPiece piece, float s, int row)
    {
        var (bx, by, dtile) = BoardShape(row, 8f, 1.2f, 8f, 2f);
        var (tv0, tv1) = Row(row);
        var paint = Night ? new Color(45, 47, 54) : new Color(70, 74, 84);
        var alongFace = _route.Right(s);
        var normal = -_route.Forward(s);
        VertexPositionNormalTexture V(Vector3 q, float u, float v) => new(q, normal, new Vector2(u, v));
        // Height is taken from the road crown at s, not from the World point, so the 5.5 m
        // clearance holds across the road.
        var board = _route.World(s, 0f, 0f); board.Y = _route.HeightAt(s) + 5.5f + by / 2f;
        var mid = board;
        var bl = mid - alongFace * (bx / 2f) + Vector3.Up * (by / 2f); var br = mid + alongFace * (bx / 2f) + Vector3.Up * (by / 2f);
        var tr = mid + alongFace * (bx / 2f) - Vector3.Up * (by / 2f); var tl = mid - alongFace * (bx / 2f) - Vector3.Up * (by / 2f);
        piece.Ads.AddRange(new ArraySegment<VertexPositionNormalTexture>(new[]
            { V(bl, 0f, tv0), V(br, dtile, tv0), V(tr, dtile, tv1), V(bl, 0f, tv0), V(tr, dtile, tv1), V(tl, 0f, tv1) }));
        var inward = -normal * 0.08f;
        piece.Lit.Quad(bl + inward, br + inward, tr + inward, tl + inward, paint, -normal);
        foreach (float x in new[] { -1f, 1f })
        {
            var foot = _route.World(s, x * 6.4f, 0f);
            // Posts rise 0.2 m above the board's top edge, where the cross beam runs.
            Props.Beam(piece.Lit, foot, foot with { Y = mid.Y + by / 2f + 0.2f }, 0.25f, paint);
        }
        Props.Beam(piece.Lit, _route.World(s, -6.4f, 0f) with { Y = mid.Y + by / 2f + 0.2f },
            _route.World(s, 6.4f, 0f) with { Y = mid.Y + by / 2f + 0.2f }, 0.25f, paint);
    }

    /// <summary>The finish prop at <paramref name="s"/>, turned along the road.</summary>
    void Arch(MeshBuilder m, float s)
    {
        Place(m, "finish", s, 0, 0.78f, AlongRoad(s), 0f);
    }

    /// <summary>The finish banner across the road, just above gantry height, on two thin posts.</summary>
    void ArchBanner(LandPiece piece, float s)
    {
        int row = 0;
        var (bx, by, dtile) = BoardShape(row, 8f, 1f, 6f, 1.5f);
        var (tv0, tv1) = Row(row);
        var alongFace = _route.Right(s);
        var normal = -_route.Forward(s);
        VertexPositionNormalTexture V(Vector3 q, float u, float v) => new(q, normal, new Vector2(u, v));
        // The extra 0.15 m puts the finish banner just above gantry height.
        var board = _route.World(s, 0f, 0f); board.Y = _route.HeightAt(s) + 5.5f + 0.15f + by / 2f;
        var mid = board;
        var bl = mid - alongFace * (bx / 2f) + Vector3.Up * (by / 2f); var br = mid + alongFace * (bx / 2f) + Vector3.Up * (by / 2f);
        var tr = mid + alongFace * (bx / 2f) - Vector3.Up * (by / 2f); var tl = mid - alongFace * (bx / 2f) - Vector3.Up * (by / 2f);
        piece.Ads.AddRange(new ArraySegment<VertexPositionNormalTexture>(new[]
            { V(bl, 0f, tv0), V(br, dtile, tv0), V(tr, dtile, tv1), V(bl, 0f, tv0), V(tr, dtile, tv1), V(tl, 0f, tv1) }));
        var paint = Night ? new Color(45, 47, 54) : new Color(70, 74, 84);
        var inward = -normal * 0.06f;
        piece.Lit.Quad(bl + inward, br + inward, tr + inward, tl + inward, paint, -normal);
        foreach (float x in new[] { -1f, 1f })
        {
            // Posts stand 0.3 m outside the banner's edges and reach 1.2 m below its bottom edge.
            var q = _route.World(s, x * (bx / 2f + 0.3f), 0f);
            Props.Beam(piece.Lit, q with { Y = mid.Y - by / 2f - 1.2f },
                q with { Y = mid.Y + by / 2f + 0.2f }, 0.08f, paint);
        }
    }

    /// <summary>Width, height and texture u-span of a board: the tiled size when the atlas row
    /// is tiled, otherwise the plain size.</summary>
    static (float W, float H, float DTile) BoardShape(int row, float w, float h, float tileW, float tileH) =>
        AdBoards.Tile("road", row) ? (tileW, tileH, 0.5f) : (w, h, 1f);
}
