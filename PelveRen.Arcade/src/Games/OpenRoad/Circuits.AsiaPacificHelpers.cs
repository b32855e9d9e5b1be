/*
 * Builds scenery for the Circuits class by pushing boxes, quads, eight-corner blocks and cylinders
 * into the mesh held in a context struct passed by ref, alongside pure curve functions that return
 * a height, radius or point for one parameter. The stall builder fills a StallFrame from its
 * position and facing, then sends every corner through StallPoint so local coordinates follow that
 * frame. Colour choices come from the stall context's random generator, so the order of calls
 * decides which colours are drawn.
 */
using System;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>Brick warehouse block with two string courses and a pitched roof;
    /// optionally fronted by arched loading doors with shuttered windows above.</summary>
    static void Lane(float x0, float x1, float z0, float z1, bool doors, ref LaneCtx a)
    {
        // Main body runs from ground to 7.6, the eave height the roof block below starts from.
        a.m.Box(new Vector3(x0, 0, z1), new Vector3(x1, 7.6f, z0), a.brick);
        // Each course is 0.4 tall and reaches 0.05 past every wall face, so it stands out from the
        // brick.
        foreach (float y in new[] { 3.6f, 7.2f })
        {
            a.m.Box(new Vector3(x0 - 0.05f, y, z1 - 0.05f),
                new Vector3(x1 + 0.05f, y + 0.4f, z0 + 0.05f), a.redBrick);
        }
        // Bottom four corners sit at the eave, overhanging 0.3 in x and 0.6 in z; the top four
        // form a 0.2-wide ridge at mid-depth at 10.2, a rise of 2.6.
        a.m.Block(new[]
        {
            new Vector3(x0 - 0.3f, 7.6f, z1 - .6f), new Vector3(x1 + 0.3f, 7.6f, z1 - .6f),
            new Vector3(x1 + 0.3f, 7.6f, z0 + .6f), new Vector3(x0 - 0.3f, 7.6f, z0 + .6f),
            new Vector3(x0 - 0.3f, 10.2f, (z0 + z1) / 2 - .1f),
            new Vector3(x1 + 0.3f, 10.2f, (z0 + z1) / 2 - .1f),
            new Vector3(x1 + 0.3f, 10.2f, (z0 + z1) / 2 + .1f),
            new Vector3(x0 - 0.3f, 10.2f, (z0 + z1) / 2 + .1f)
        }, ShanghaiTiles);
        if (!doors) return;
        // Bays sit 4.6 apart starting 2.3 in from x0 and stop once c reaches x1 - 1; for x0 = 0,
        // x1 = 14 this gives c = 2.3, 6.9 and 11.5.
        for (float c = x0 + 2.3f; c < x1 - 1; c += 4.6f)
        {
            // Later layers sit at f + 0.12, 0.14, 0.25 and 0.27, each a little further out than
            // the one behind it.
            float f = z0 + 0.05f;
            a.m.Box(new Vector3(c - 1.1f, 0, f - 0.1f), new Vector3(c + 1.1f, 3.3f, f + 0.25f),
                a.stone);
            // The door panel at f + 0.27 sits just in front of the stone surround, whose front
            // face is at f + 0.25.
            a.m.Quad(new Vector3(c - 0.7f, 0, f + 0.27f), new Vector3(c + 0.7f, 0, f + 0.27f),
                new Vector3(c + 0.7f, 2.8f, f + 0.27f), new Vector3(c - 0.7f, 2.8f, f + 0.27f),
                a.door, Vector3.UnitZ);
            // A stone arch 2.6 wide, then a red brick arch 1.6 wide a little further out, over the
            // door.
            CityParts.ArchOpening(a.m, c - 1.3f, c + 1.3f, 3.3f, 3.3f, f + 0.12f, a.stone, false);
            CityParts.ArchOpening(a.m, c - 0.8f, c + 0.8f, 3.4f, 3.4f, f + 0.14f, a.redBrick, false);
            // Two shuttered windows per bay, centred 1.1 either side of the door between heights
            // 4.6 and 6.6.
            foreach (float e in new[] { -1.1f, 1.1f })
            {
                a.m.Quad(new Vector3(c + e - 0.5f, 4.6f, f), new Vector3(c + e + 0.5f, 4.6f, f),
                    new Vector3(c + e + 0.5f, 6.6f, f), new Vector3(c + e - 0.5f, 6.6f, f),
                    a.timber, Vector3.UnitZ);
                // Glass pane inset 0.15 from each shutter edge and set 0.02 in front of the board.
                a.m.Quad(new Vector3(c + e - 0.35f, 4.75f, f + 0.02f),
                    new Vector3(c + e + 0.35f, 4.75f, f + 0.02f),
                    new Vector3(c + e + 0.35f, 6.45f, f + 0.02f),
                    new Vector3(c + e - 0.35f, 6.45f, f + 0.02f), new Color(70, 84, 96), Vector3.UnitZ);
            }
        }
    }
    /// <summary>
    /// Parabola peaking at 102.8 for x = 0 and falling to 2.8 at x = ±205, since 42025 is 205
    /// squared.
    /// </summary>
    internal static float Arch(float x)
    {
        return 2.8f + 100f * (1 - x * x / 42025f);
    }

    /// <summary>
    /// Parabola of 39 at x = 0 down to 15 at x = ±250, since 62500 is 250 squared.
    /// </summary>
    internal static float Roadway(float x)
    {
        return 15 + 24f * (1 - x * x / 62500f);
    }

    /// <summary>
    /// s picks the side; for s = 1 the result runs from -19 at x = 0 to -11 at x = ±205, and for s
    /// = -1 from -37 to -45, so the two sides spread apart around -28 toward the ends.
    /// </summary>
    internal static float ArchOff(float x, int s)
    {
        return s * (9 + 8f * x * x / 42025f) - 28;
    }

    /// <summary>Hall with a row of timber columns, an eave beam and a door panel,
    /// under a curved roof topped by a raised upper storey with its own roof.</summary>
    static void TempleHall(float x0, float x1, float z0, float z1, float y, float h, float rise, ref HallCtx a)
    {
        a.m.Box(new Vector3(x0, y, z1), new Vector3(x1, y + h, z0), a.wall);
        // Columns sit 4 apart from x0 + 1.5 while x < x1 - 1, set 0.6 out from the z0 face.
        for (float x = x0 + 1.5f; x < x1 - 1; x += 4)
        {
            Props.Cylinder(a.m, new Vector3(x, y, z0 + .6f), .35f, h, a.wood, 8);
        }
        // Eave beam fills the top metre of the wall and reaches out to z0 + 0.8 over the columns.
        a.m.Box(new Vector3(x0 - .2f, y + h - 1, z1 - .2f),
            new Vector3(x1 + .2f, y + h, z0 + .8f), a.wood);
        // Door covers the middle 30% of the width and 70% of the wall height.
        a.m.Quad(new Vector3(x0 + (x1 - x0) * .35f, y, z0 + .05f),
            new Vector3(x1 - (x1 - x0) * .35f, y, z0 + .05f),
            new Vector3(x1 - (x1 - x0) * .35f, y + h * .7f, z0 + .05f),
            new Vector3(x0 + (x1 - x0) * .35f, y + h * .7f, z0 + .05f),
            new Color(90, 40, 28), Vector3.UnitZ);
        // The upper storey starts at rise * 0.4, under the lower roof's rise of rise * 0.45, so
        // its base sits inside that roof.
        CityParts.Roof(a.m, x0, x1, z1, z0 + .8f, y + h, rise * .45f, 2.6f, ShanghaiGold, 1.2f);
        // Insetting 16% on each side leaves the upper storey 68% of the hall width.
        float inset = (x1 - x0) * .16f;
        a.m.Box(new Vector3(x0 + inset, y + h + rise * .4f, z1 + 2),
            new Vector3(x1 - inset, y + h + rise * .4f + 2.4f, z0 - 1.2f), a.wall);
        CityParts.Roof(a.m, x0 + inset, x1 - inset, z1 + 2, z0 - 1.2f,
            y + h + rise * .4f + 2.4f, rise * .6f, 2, ShanghaiGold, 1.4f);
    }
    static Vector3 CrownPoint(int r, int k, ref CrownBase a)
    {
        // Row r of 18 maps to y = 15r, up to 270; k of 24 steps round the ring.
        float y = r / 18f * 270, t = y / 270, j = k * MathF.PI * 2 / 24;
        // Radius is 18.72 at the base and swells through the sine; above t = 0.9 it shrinks
        // linearly to 60% at t = 1, and the cosine term adds three lobes that twist with height.
        float rad = 26 * (.72f + .42f * MathF.Sin(MathF.PI * MathF.Min(1, t * 1.1f)))
            * (t > .9f ? 1 - (t - .9f) * 4 : 1)
            * (1 + .22f * MathF.Cos(3 * (j - t * .9f)));
        return a.c + new Vector3(MathF.Cos(j) * rad, y, MathF.Sin(j) * rad);
    }

    static Vector3 JetPoint(float t, ref JetFoot a, ref JetDirection b)
    {
        // The point moves from 9.5 to 4 along dir as t goes 0 to 1, while its height arcs from 1.3
        // up to 4.5 at t = 0.5 and back.
        return a.c + b.dir * (9.5f - 5.5f * t) + new Vector3(0, 1.3f + 4 * t * (1 - t) * 3.2f, 0);
    }

    internal static float Taper(float y)
    {
        // Gives 77 at y = 0 and 7 at y = 250; above 250 MathF.Pow gets a negative base with
        // exponent 1.8 and returns NaN.
        return 70 * MathF.Pow(1 - y / 250, 1.8f) + 7;
    }

    internal static float SkytreeRadius(float y)
    {
        // Radius narrows linearly from 30 at ground to 10 at y = 300 and stays 10 above, with no
        // jump at 300.
        return y < 300 ? 30 - 20 * y / 300 : 10;
    }

    static Vector3 ScaledOffset(float x, float y, float z, ref FigureOrigin a)
    {
        // Offsets are scaled by 2.2 about the origin.
        return a.o + new Vector3(x, y, z) * 2.2f;
    }
    // Eight corners of a block between y0 and y1 that flares outward along -z, widened by grow.
    internal static Vector3[] FlaredWedge(float y0, float y1, float grow = 0)
        => new[] { new Vector3(-7 - grow, y0, -9), new Vector3(7 + grow, y0, -9),
            new Vector3(27 + grow, y0, -48 - grow), new Vector3(-27 - grow, y0, -48 - grow),
            new Vector3(-7 - grow, y1, -9), new Vector3(7 + grow, y1, -9),
            new Vector3(27 + grow, y1, -48 - grow), new Vector3(-27 - grow, y1, -48 - grow) };
    internal static float LowArchHeight(float x)
    {
        // Gives 12 at x = 0 and 10.6 at x = ±7.8, since 60.84 is 7.8 squared.
        return 10.6f + 1.4f * (1 - x * x / 60.84f);
    }

    static Vector3 SagPoint(float t, ref SagLine a)
    {
        // Spans x from -6.6 to 6.6 at a fixed z, sagging from 7.15 at the ends to 6.05 in the
        // middle.
        return new Vector3(-6.6f + 13.2f * t, 7.15f - 1.1f * MathF.Sin(MathF.PI * t), a.z);
    }

    static Vector3 RopePoint(float t, ref StallCtx a, ref RopeCorner b)
    {
        // Runs from the stall top to 5.5 above the corner, dropping up to 0.8 at the midpoint.
        return Vector3.Lerp(a.top, b.corner + new Vector3(0, 5.5f, 0), t)
               - new Vector3(0, .8f * MathF.Sin(MathF.PI * t), 0);
    }

    /// <summary>Market stall in front of a building face: a counter, a back board,
    /// two crates of goods, four posts, a striped awning with a valance and a lantern.</summary>
    static void MatsuriStall(Vector3 at, Vector3 f, Color awning, ref StallCtx a)
    {
        StallFrame b = new();
        // r is f turned a quarter turn in the horizontal plane; f = (0, 0, 1) gives r = (1, 0, 0).
        b.at = at; b.f = f; b.r = new Vector3(b.f.Z, 0, -b.f.X);
        StallBox(-1.5f, 1.5f, 0, 1, -.4f, .4f, TokyoWood, ref a, ref b);
        // Back board 2.2 tall sits behind the counter at b -1.1 to -1, its colour darkened 30%
        // toward black.
        StallBox(-1.5f, 1.5f, 0, 2.2f, -1.1f, -1, Color.Lerp(TokyoWood, Color.Black, .3f), ref a, ref b);
        // Each crate sits on the counter top at y = 1 and takes one of three colours from the
        // generator.
        StallBox(-1.2f, -.2f, 1, 1.25f, -.3f, .3f,
            new[] { new Color(240, 120, 40), new Color(250, 220, 90), new Color(240, 240, 235) }[a.rng.Next(3)], ref a, ref b);
        StallBox(.2f, 1.2f, 1, 1.15f, -.3f, .3f,
            new[] { new Color(200, 60, 50), new Color(120, 180, 220), new Color(250, 200, 200) }[a.rng.Next(3)],
            ref a, ref b);
        // Four posts at a = ±1.5 and b = ±1, each 2.5 tall.
        foreach (float rope in new[] { -1.5f, 1.5f })
        {
            foreach (float d in new[] { -1f, 1 })
            {
                Props.Beam(a.m, StallPoint(rope, 0, d, ref b), StallPoint(rope, 2.5f, d, ref b),
                    .1f, TokyoWood);
            }
        }
        // Six strips 0.534 wide cover a from -1.6 to about 1.6, sloping from 2.75 at the back to
        // 2.35 at the front, in alternating colours.
        for (int k = 0; k < 6; k++)
        {
            a.m.Quad(StallPoint(-1.6f + k * .534f, 2.75f, -1.2f, ref b), StallPoint(-1.6f + (k + 1) * .534f, 2.75f, -1.2f, ref b),
                StallPoint(-1.6f + (k + 1) * .534f, 2.35f, 1.1f, ref b), StallPoint(-1.6f + k * .534f, 2.35f, 1.1f, ref b),
                k % 2 == 0 ? awning : a.white, Vector3.UnitY);
        }
        // Valance hangs 0.4 below the awning's front edge, facing f.
        a.m.Quad(StallPoint(-1.6f, 2.35f, 1.1f, ref b), StallPoint(1.6f, 2.35f, 1.1f, ref b),
            StallPoint(1.6f, 1.95f, 1.1f, ref b), StallPoint(-1.6f, 1.95f, 1.1f, ref b), awning, b.f);
        Props.Cylinder(a.m, StallPoint(1.35f, 1.5f, 1.05f, ref b), .2f, .4f, a.red, 6, .17f);
    }

    static Vector3 StallPoint(float a, float y, float b, ref StallFrame c)
    {
        return c.at + c.r * a + new Vector3(0, y, 0) + c.f * b;
    }

    /// <summary>Axis-aligned-in-local-space box: a0..a1 along the stall,
    /// y0..y1 up, b0..b1 along the facing.</summary>
    static void StallBox(float a0, float a1, float y0, float y1, float b0, float b1, Color c, ref StallCtx a, ref StallFrame b)
    {
        // Bottom four corners first, then the top four in the same order, matching the other Block
        // calls.
        a.m.Block(new[]
        {
            StallPoint(a0, y0, b0, ref b), StallPoint(a1, y0, b0, ref b), StallPoint(a1, y0, b1, ref b), StallPoint(a0, y0, b1, ref b),
            StallPoint(a0, y1, b0, ref b), StallPoint(a1, y1, b0, ref b), StallPoint(a1, y1, b1, ref b), StallPoint(a0, y1, b1, ref b)
        }, c);
    }

    /// <summary>Height of the first arch within reach of z, or a fixed level below ground outside all arches.</summary>
    static float ArchSoffit(float z, ref ArchRow a)
    {
        // Returns for the first arch centre within 4.6 of z; the rest are not checked.
        foreach (float b in a.arches)
        {
            if (MathF.Abs(z - b) < 4.6f)
                return .25f + MathF.Sqrt(21.16f - (z - b) * (z - b));
        }
        return -.35f;
    }
}
