using System;
using System.Collections.Generic;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace PelveRen.Arcade.Games.OpenRoad;

public static class Coplanar
{
    /// <summary>Overlays (dirt, paint, kerb strips) laid on the same plane as the surface
    /// beneath them z-fight. Faces are grouped by plane; within a plane, every face that
    /// overlaps earlier faces is moved by Gap per level of stacking, along its own normal.</summary>
    public const float Gap = 0.015f;
    private const float Same = 0.004f;  // plane offsets closer than this count as one plane
    private const int MostInPlane = 2000; // larger runs of coplanar faces are left alone
    private const int Corners = 3;

    public static void Separate(List<VertexPositionColorNormal> v)
    {
        // The list is read as triangles of three vertices. Trailing vertices that don't complete a
        // face are ignored.
        int faces = v.Count / Corners;
        // With fewer than two faces there is nothing to overlap.
        if (faces < 2) return;
        // `normals` keep each face's own orientation; the grouping key and the offset use the
        // normal turned towards Canon, so coplanar faces facing opposite ways share a group.
        var normals = new Vector3[faces];
        var offsets = new float[faces];
        var areas = new float[faces];
        var groups = new Dictionary<(int, int, int), List<int>>();
        for (int f = 0; f < faces; f++)
        {
            var p0 = v[f * Corners].Position;
            var cross = Vector3.Cross(v[f * Corners + 1].Position - p0, v[f * Corners + 2].Position - p0);
            float length = cross.Length();
            // A degenerate face joins no group, so its level stays 0 and it never moves.
            if (length < 1e-6f) continue; // degenerate face: left alone
            var normal = cross / length;
            if (Vector3.Dot(normal, v[f * Corners].Normal) < 0) normal = -normal; // face the way the vertex normal points
            normals[f] = normal;
            // The cross product's length is twice the triangle's area.
            areas[f] = length / 2;
            var towards = Vector3.Dot(normal, Canon) < 0 ? -normal : normal;
            offsets[f] = Vector3.Dot(towards, p0);
            // Normals are quantised to hundredths, so (0, 0.999, 0.04) gives the key (0, 100, 4).
            var key = ((int)MathF.Round(towards.X * 100), (int)MathF.Round(towards.Y * 100), (int)MathF.Round(towards.Z * 100));
            if (!groups.TryGetValue(key, out var group)) groups[key] = group = new();
            group.Add(f);
        }
        var levels = new int[faces]; // stacking level per face
        foreach (var group in groups.Values)
        {
            if (group.Count < 2) continue; // a lone face in its orientation needs nothing
            // Sorting by plane offset puts faces of one plane next to each other.
            group.Sort((f, g) => offsets[f].CompareTo(offsets[g]));
            int start = 0;
            // Running to group.Count inclusive flushes the final run. Runs chain neighbour to
            // neighbour, so one run can span more than Same in total.
            for (int at = 1; at <= group.Count; at++)
            {
                if (at < group.Count && offsets[group[at]] - offsets[group[at - 1]] < Same) continue;
                if (at - start >= 2 && at - start <= MostInPlane) Plane(v, group.GetRange(start, at - start), normals, areas, levels);
                start = at;
            }
        }
        // Move every stacked face by one Gap per level.
        for (int f = 0; f < faces; f++)
            if (levels[f] != 0)
            {
                // A level-2 face moves 0.03 units against its normal.
                var shift = -normals[f] * (Gap * levels[f]); // along the face's own normal, so it stays flat
                for (int i = 0; i < Corners; i++)
                {
                    var vertex = v[f * Corners + i];
                    v[f * Corners + i] = new VertexPositionColorNormal(vertex.Position + shift, vertex.Color, vertex.Normal);
                }
            }
    }

    /// <summary>One run of coplanar faces, projected onto their plane and sorted by area
    /// (smaller first, the later face first on a tie). Each face takes one level more than the
    /// highest earlier face it truly overlaps.</summary>
    private static void Plane(List<VertexPositionColorNormal> v, List<int> list, Vector3[] normals, float[] areas, int[] depth)
    {
        var along = normals[list[0]];
        // The axis the normal leans on least gives a stable basis within the plane.
        var towards = MathF.Abs(along.X) <= MathF.Abs(along.Y) && MathF.Abs(along.X) <= MathF.Abs(along.Z) ? Vector3.UnitX
                    : MathF.Abs(along.Y) <= MathF.Abs(along.Z) ? Vector3.UnitY : Vector3.UnitZ;
        // The chosen axis is never parallel to the normal, so this cross product cannot vanish.
        var axis = Vector3.Normalize(Vector3.Cross(along, towards));
        var other = Vector3.Cross(along, axis);
        // The smallest face keeps level 0 and stays put. Larger faces that overlap it sink behind
        // it.
        list.Sort((f, g) => areas[f] != areas[g] ? areas[f].CompareTo(areas[g]) : g.CompareTo(f));
        var h = new Vector2[list.Count, Corners];
        var bounds = new (Vector2 Low, Vector2 High)[list.Count];
        for (int a = 0; a < list.Count; a++)
        {
            var low = new Vector2(float.MaxValue);
            var high = new Vector2(float.MinValue);
            for (int i = 0; i < Corners; i++)
            {
                var position = v[list[a] * Corners + i].Position;
                var point = new Vector2(Vector3.Dot(position, axis), Vector3.Dot(position, other));
                h[a, i] = point;
                low = Vector2.Min(low, point);
                high = Vector2.Max(high, point);
            }
            bounds[a] = (low, high);
        }
        for (int i = 1; i < list.Count; i++)
        {
            int level = 0;
            // Only a face already at or above the current best level can raise it. The cheap box
            // test, with a Same margin, runs before the exact triangle test.
            for (int j = 0; j < i; j++)
                if (depth[list[j]] >= level && !(bounds[i].Low.X > bounds[j].High.X - Same) && !(bounds[j].Low.X > bounds[i].High.X - Same)
                    && !(bounds[i].Low.Y > bounds[j].High.Y - Same) && !(bounds[j].Low.Y > bounds[i].High.Y - Same) && Overlap(h, i, j))
                    level = depth[list[j]] + 1;
            // The level only ever rises.
            if (level > depth[list[i]]) depth[list[i]] = level;
        }
    }

    /// <summary>Overlap MEANS overlap, not grazing: a separating-axis test on the two projected
    /// triangles, using the edge normals of both. Faces whose projections overlap by less than
    /// a hairline only touch (shared seams, corner grazes) and don't count.</summary>
    private static bool Overlap(Vector2[,] h, int i, int j)
    {
        // For two triangles in a plane, their six edge normals are enough candidate axes.
        for (int pair = 0; pair < 2; pair++) // the edges of both triangles
        {
            int piece = pair == 0 ? i : j;
            for (int edge = 0; edge < Corners; edge++)
            {
                var from = h[piece, edge];
                var to = h[piece, (edge + 1) % Corners];
                var axis = new Vector2(to.Y - from.Y, from.X - to.X);
                var length = axis.Length();
                if (length < 1e-9f) continue; // a degenerate edge gives no axis
                axis /= length;
                float low = float.MaxValue, high = float.MinValue, lowOther = float.MaxValue, highOther = float.MinValue;
                for (int k = 0; k < Corners; k++)
                {
                    float mine = Vector2.Dot(axis, h[i, k]), theirs = Vector2.Dot(axis, h[j, k]);
                    low = MathF.Min(low, mine); high = MathF.Max(high, mine);
                    lowOther = MathF.Min(lowOther, theirs); highOther = MathF.Max(highOther, theirs);
                }
                if (high - lowOther < 0.002f || highOther - low < 0.002f) return false; // a real gap: the faces only TOUCH
            }
        }
        return true;
    }

    /// <summary>
    /// Every component is nonzero, so an axis-aligned normal always has a nonzero dot with Canon
    /// and falls on a definite side.
    /// </summary>
    private static readonly Vector3 Canon = Vector3.Normalize(new(0.5f, 0.7f, 0.6f));
}
