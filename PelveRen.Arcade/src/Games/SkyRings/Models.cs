using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.SkyRings;

/// <summary>The course's own models, built once: the ring, the shadow disc, the propeller and the
/// plane. Sizes are in metres; the plane faces -Z, the way it flies.</summary>
public static class Models
{
    /// <summary>A ring of radius 1 standing in the XY plane (facing the plane), its tube
    /// <paramref name="tube"/> thick.</summary>
    public static MeshBuilder Torus(float tube, int segments, int sides)
    {
        var m = new MeshBuilder();
        Vector3 Point(int seg, int side, out Vector3 normal)
        {
            float a = MathHelper.TwoPi * seg / segments, b = MathHelper.TwoPi * side / sides;
            var round = new Vector3(MathF.Cos(a), MathF.Sin(a), 0);
            normal = round * MathF.Cos(b) + Vector3.UnitZ * MathF.Sin(b);
            return round + normal * tube;
        }
        for (var i = 0; i < segments; i++)
            for (var j = 0; j < sides; j++)
            {
                var a = Point(i, j, out var n);
                var b = Point(i + 1, j, out _);
                var c = Point(i + 1, j + 1, out _);
                var d = Point(i, j + 1, out _);
                m.Quad(a, b, c, d, Color.White, n);
            }
        return m;
    }

    /// <summary>A flat disc of radius 1 lying in the XZ plane, facing up.</summary>
    public static MeshBuilder Disc(int sides)
    {
        var m = new MeshBuilder();
        for (var i = 0; i < sides; i++)
        {
            float a0 = MathHelper.TwoPi * i / sides, a1 = MathHelper.TwoPi * (i + 1) / sides;
            m.Triangle(Vector3.Zero, new Vector3(MathF.Cos(a0), 0, MathF.Sin(a0)), new Vector3(MathF.Cos(a1), 0, MathF.Sin(a1)), Color.White, Vector3.Up);
        }
        return m;
    }

    /// <summary>Two blades and a hub in the XY plane, turning about Z.</summary>
    public static MeshBuilder Propeller()
    {
        var m = new MeshBuilder();
        var blade = new Color(45, 45, 50);
        m.Box(new Vector3(-1.1f, -0.07f, -0.02f), new Vector3(1.1f, 0.07f, 0.02f), blade);
        m.Cone(new Vector3(0, 0, 0), 0.16f, 0.1f, 8, new Color(220, 220, 225));
        return m;
    }

    /// <summary>A small high-wing plane in the given colour, nose to -Z.</summary>
    public static MeshBuilder Plane(Color color)
    {
        var m = new MeshBuilder();
        var dark = Color.Lerp(color, Color.Black, 0.35f);
        var glass = new Color(70, 110, 150);
        // Fuselage, tapering to the tail.
        m.Block(
        [
            new(-0.45f, -0.5f, -2.6f), new(0.45f, -0.5f, -2.6f), new(0.2f, 0.05f, 3.4f), new(-0.2f, 0.05f, 3.4f),
            new(-0.45f, 0.45f, -2.6f), new(0.45f, 0.45f, -2.6f), new(0.2f, 0.35f, 3.4f), new(-0.2f, 0.35f, 3.4f),
        ], color);
        m.Box(new Vector3(-0.38f, 0.45f, -1.6f), new Vector3(0.38f, 0.85f, -0.4f), glass);
        // Wings on top, the tailplane and the fin.
        m.Box(new Vector3(-4.2f, 0.85f, -1.2f), new Vector3(4.2f, 0.97f, 0.2f), color, Color.Lerp(color, Color.White, 0.15f));
        m.Box(new Vector3(-1.5f, 0.12f, 2.7f), new Vector3(1.5f, 0.2f, 3.4f), dark);
        m.Block(
        [
            new(-0.05f, 0.3f, 2.4f), new(0.05f, 0.3f, 2.4f), new(0.05f, 0.3f, 3.4f), new(-0.05f, 0.3f, 3.4f),
            new(-0.05f, 1.3f, 3.1f), new(0.05f, 1.3f, 3.1f), new(0.05f, 1.3f, 3.5f), new(-0.05f, 1.3f, 3.5f),
        ], dark);
        // Wheels under the nose and the wings.
        m.Box(new Vector3(-0.9f, -0.95f, -1.3f), new Vector3(-0.7f, -0.5f, -0.9f), new Color(30, 30, 30));
        m.Box(new Vector3(0.7f, -0.95f, -1.3f), new Vector3(0.9f, -0.5f, -0.9f), new Color(30, 30, 30));
        return m;
    }
}
