// The vertex every mesh is made of is MonoGame's own; the scenery code names it without its namespace.
global using VertexPositionColorNormal = Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.SkyRings;

/// <summary>
/// Coloured, lit triangles gathered into one list and made into a vertex buffer: the scenery of
/// the sky, the road and the track is built from these shapes. Every shape is flat-shaded, and the
/// renderers draw without culling, so the winding of a triangle doesn't matter.
/// </summary>
public sealed class MeshBuilder
{
    public List<VertexPositionColorNormal> Vertices { get; } = [];

    /// <summary>A triangle list of everything added; null when nothing was.</summary>
    public VertexBuffer? Build(GraphicsDevice device)
    {
        if (Vertices.Count == 0) return null;
        var buffer = new VertexBuffer(device, VertexPositionColorNormal.VertexDeclaration, Vertices.Count, BufferUsage.WriteOnly);
        buffer.SetData(Vertices.ToArray());
        return buffer;
    }

    public void Triangle(Vector3 a, Vector3 b, Vector3 c, Color color, Vector3 normal)
    {
        Vertices.Add(new VertexPositionColorNormal(a, color, normal));
        Vertices.Add(new VertexPositionColorNormal(b, color, normal));
        Vertices.Add(new VertexPositionColorNormal(c, color, normal));
    }

    /// <summary>Four corners in order round the edge.</summary>
    public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color color, Vector3 normal)
    {
        Triangle(a, b, c, color, normal);
        Triangle(a, c, d, color, normal);
    }

    /// <summary>An upright box between two corners; <paramref name="top"/> colours its lid.</summary>
    public void Box(Vector3 min, Vector3 max, Color color, Color? top = null) => Block(
    [
        new(min.X, min.Y, min.Z), new(max.X, min.Y, min.Z), new(max.X, min.Y, max.Z), new(min.X, min.Y, max.Z),
        new(min.X, max.Y, min.Z), new(max.X, max.Y, min.Z), new(max.X, max.Y, max.Z), new(min.X, max.Y, max.Z),
    ], color, top);

    /// <summary>Any six-sided solid: the bottom four corners round the edge, then the four above
    /// them in the same order. Each face is lit by its own outward normal.</summary>
    public void Block(Vector3[] corners, Color color, Color? top = null)
    {
        var centre = Vector3.Zero;
        foreach (var c in corners) centre += c;
        centre /= corners.Length;
        void Face(int a, int b, int c, int d, Color colour)
        {
            var (pa, pb, pc, pd) = (corners[a], corners[b], corners[c], corners[d]);
            var normal = Vector3.Cross(pc - pa, pb - pa) + Vector3.Cross(pd - pb, pc - pb);
            // A face squashed to a line has no direction of its own: it takes the way out from the middle.
            if (normal.LengthSquared() < 1e-12f) normal = (pa + pb + pc + pd) / 4 - centre;
            if (Vector3.Dot(normal, (pa + pb + pc + pd) / 4 - centre) < 0) normal = -normal;
            Quad(pa, pb, pc, pd, colour, normal.LengthSquared() > 0 ? Vector3.Normalize(normal) : Vector3.Up);
        }
        Face(0, 1, 2, 3, color);
        Face(4, 5, 6, 7, top ?? color);
        for (var i = 0; i < 4; i++)
        {
            var j = (i + 1) % 4;
            Face(i, j, j + 4, i + 4, color);
        }
    }

    /// <summary>An upright cone on its base's centre, coming to a point. <paramref name="turn"/> turns
    /// its sides about the upright, in radians: four sides turned by π/4 sit square on a box.</summary>
    public void Cone(Vector3 @base, float radius, float height, int sides, Color color, float turn = 0)
    {
        var apex = @base + new Vector3(0, height, 0);
        for (var i = 0; i < sides; i++)
        {
            float a0 = turn + MathHelper.TwoPi * i / sides, a1 = turn + MathHelper.TwoPi * (i + 1) / sides;
            Vector3 Round(float angle) => @base + new Vector3(MathF.Cos(angle) * radius, 0, MathF.Sin(angle) * radius);
            var mid = (a0 + a1) / 2;
            // The side leans in by the slope, so its light follows the cone's flank.
            var normal = Vector3.Normalize(new Vector3(MathF.Cos(mid) * height, radius, MathF.Sin(mid) * height));
            Triangle(Round(a0), Round(a1), apex, color, normal);
            Triangle(@base, Round(a0), Round(a1), color, Vector3.Down);
        }
    }

    /// <summary>A rounded lump (a treetop, a rock, a statue's head): an ellipsoid with the given
    /// half-widths, its surface pushed in and out a little by the seed.</summary>
    public void Blob(Vector3 centre, Vector3 radii, Color color, int seed)
    {
        const int rings = 5, segments = 8;
        Vector3 Point(int ring, int segment)
        {
            float lat = MathHelper.Pi * ring / rings - MathHelper.PiOver2, lon = MathHelper.TwoPi * segment / segments;
            // The poles stay put so the lump closes; between them each point sits 12 % in or out.
            var bump = ring == 0 || ring == rings ? 1f : 0.88f + 0.24f * Noise.Cell(ring, segment % segments, seed);
            var dir = new Vector3(MathF.Cos(lat) * MathF.Cos(lon), MathF.Sin(lat), MathF.Cos(lat) * MathF.Sin(lon));
            return centre + dir * radii * bump;
        }
        for (var r = 0; r < rings; r++)
            for (var s = 0; s < segments; s++)
            {
                Vector3 a = Point(r, s), b = Point(r, s + 1), c = Point(r + 1, s + 1), d = Point(r + 1, s);
                var normal = Vector3.Cross(c - a, b - a) + Vector3.Cross(d - a, c - a);
                var outward = (a + b + c + d) / 4 - centre;
                if (Vector3.Dot(normal, outward) < 0) normal = -normal;
                Quad(a, b, c, d, color, normal.LengthSquared() > 0 ? Vector3.Normalize(normal) : Vector3.Up);
            }
    }
}
