/*
 * Builds cached landmark meshes for the circuits: a bandstand, a memorial, a flight of red steps
 * with seated figures and a statue, and a signage-clad tower. Each landmark property fills a
 * MeshBuilder inside a Make lambda and keeps the result in a backing field through ??=, so the
 * geometry is built on the first read and reused after that. The Ny helpers add geometry to
 * whatever builder they are passed. NyPerson and the statue place their parts through NyBox and a
 * rotate-then-translate matrix. The steps and the tower use fixed Random seeds, so every build
 * gives the same layout.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    static List<VertexPositionColorNormal> LondonBandstand => _londonBandstand ??= Make(m =>
    {
        var dark = new Color(40, 90, 60);
        // plinth
        Props.Cylinder(m, new Vector3(0f, -1f, 0f), 6.2f, 2.3f, new Color(150, 140, 125), 8, -1f);
        // Eight posts spaced 45 degrees apart on a 5.6 radius, each tied to the next post by a low
        // rail and a wide top beam.
        for (int n = 0; n < 8; n++)
        {
            float a = n * MathHelper.TwoPi / 8;
            Vector3 foot = new(MathF.Cos(a) * 5.6f, 1.3f, MathF.Sin(a) * 5.6f);
            // a + PiOver4 is the next post's angle, so the rails close the ring: post 7 links back
            // to post 0.
            Vector3 next = new(MathF.Cos(a + MathHelper.PiOver4) * 5.6f, 1.3f, MathF.Sin(a + MathHelper.PiOver4) * 5.6f);
            Props.Beam(m, foot, foot + new Vector3(0, 3.4f, 0), 0.16f, dark);
            Props.Beam(m, foot + new Vector3(0, 0.9f, 0), next + new Vector3(0, 0.9f, 0), 0.08f, dark);
            Props.Beam(m, foot + new Vector3(0, 3.2f, 0), next + new Vector3(0, 3.2f, 0), 0.25f, new Color(240, 238, 228));
        }
        for (int s = 0; s < 16; s++)
        {
            // The roof is a fan of 16 triangles running from the 6.6-radius eave ring at y 4.6 up
            // to a hub at 7.2, in alternating dark and cream, so the roof rises 2.6.
            float a = s * MathHelper.TwoPi / 16, b = (s + 1) * MathHelper.TwoPi / 16;
            Vector3 hub = new(0f, 7.2f, 0f);
            m.Triangle(new Vector3(MathF.Cos(a) * 6.6f, 4.6f, MathF.Sin(a) * 6.6f),
                       new Vector3(MathF.Cos(b) * 6.6f, 4.6f, MathF.Sin(b) * 6.6f),
                       hub, s % 2 == 0 ? dark : new Color(240, 238, 228), new Vector3(MathF.Cos(a + 0.2f), 1, MathF.Sin(a + 0.2f)));
        }
        Props.Cylinder(m, new Vector3(0, 7, 0), 0.6f, 0.8f, dark, 8, 0.3f);
        Props.Beam(m, new Vector3(0, 7.8f, 0), new Vector3(0, 8.8f, 0), 0.12f, LondonGold);
    });

    static List<VertexPositionColorNormal> LondonAlbertMemorial => _londonAlbertMemorial ??= Make(m =>
    {
        var stone = new Color(150, 150, 154);
        var pale = new Color(236, 233, 226);
        var terracotta = new Color(160, 96, 90);
        var bronze = new Color(46, 46, 52);

        // Three stone tiers and the pale core, each one starting at the top height of the tier
        // below, e.g. 0.6, 1.6, 2.8.
        m.Box(new Vector3(-22, -4, -22), new Vector3(22, 0.6f, 22), stone);
        m.Box(new Vector3(-18, 0.6f, -18), new Vector3(18, 1.6f, 18), stone);
        m.Box(new Vector3(-14, 1.6f, -14), new Vector3(14, 2.8f, 14), stone);
        m.Box(new Vector3(-10.5f, 2.8f, -10.5f), new Vector3(10.5f, 6.6f, 10.5f), pale);

        // frieze of parian sculpture, round the whole monument
        foreach (Vector3 o in new[] { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
        {
            // t is the face's horizontal direction, at right angles to o. For o = UnitZ, t =
            // UnitX, so the quad spans x from -10 to 10.
            Vector3 t = new(o.Z, 0, o.X);
            // 10.53 puts the frieze 0.03 outside the core box's 10.5 face.
            Vector3 c = o * 10.53f;
            m.Quad(c - t * 10 + new Vector3(0, 3.6f, 0), c + t * 10 + new Vector3(0, 3.6f, 0),
                   c + t * 10 + new Vector3(0, 6, 0), c - t * 10 + new Vector3(0, 6, 0), new Color(214, 210, 200), o);
        }

        // the four sculptural groups, each on its own pedestal
        foreach (float sx in new[] { -1f, 1f })
            foreach (float sz in new[] { -1f, 1f })
            {
                Vector3 c = new(sx * 17f, 1.6f, sz * 17f);
                m.Box(c + new Vector3(-2, 0, -2), c + new Vector3(2, 1.6f, 2), stone);
                // The seeds work out to -4, -2, 2 and 4 here, and to -6, -4, 4 and 6 on the next
                // line, so each corner gets a different value.
                m.Blob(c + new Vector3(0, 3.2f, 0), new Vector3(1.7f, 1.6f, 1.2f), pale, (int)(sx * 3 + sz));
                m.Blob(c + new Vector3(0, 5.2f, 0), new Vector3(0.5f, 0.9f, 0.5f), pale, (int)(sx * 5 + sz));
            }

        // clustered terracotta columns, three at each corner
        foreach (float sx in new[] { -1f, 1f })
            foreach (float sz in new[] { -1f, 1f })
                foreach (var (ox, oz) in new[] { (0f, 0f), (-0.9f, 0f), (0f, -0.9f) })
                    Props.Cylinder(m, new Vector3(sx * (6.6f + ox), 6.6f, sz * (6.6f + oz)), 0.5f, 9.4f, terracotta, 6, -1);

        // attic
        m.Box(new Vector3(-7.6f, 16, -7.6f), new Vector3(7.6f, 17.6f, 7.6f), pale);
        // p picks the +z/-z and +x/-x sides. Each Block lists four bottom corners at y 17.6 and
        // then four top corners at y 25, in the same order NyBox uses. The top corners narrow to
        // ±0.1, which gives a wedge-shaped gable.
        foreach (float p in new[] { -1f, 1f })
        {
            // a gable slab on each side
            m.Block(new[]{
                new Vector3(-7.6f, 17.6f, p * 7.6f), new Vector3(7.6f, 17.6f, p * 7.6f),
                new Vector3(7.6f, 17.6f, p * 7f),    new Vector3(-7.6f, 17.6f, p * 7f),
                new Vector3(-0.1f, 25, p * 7.6f),    new Vector3(0.1f, 25, p * 7.6f),
                new Vector3(0.1f, 25, p * 7f),       new Vector3(-0.1f, 25, p * 7f) }, pale);
            m.Block(new[]{
                new Vector3(p * 7.6f, 17.6f, -7.6f), new Vector3(p * 7.6f, 17.6f, 7.6f),
                new Vector3(p * 7f, 17.6f, 7.6f),    new Vector3(p * 7f, 17.6f, -7.6f),
                new Vector3(p * 7.6f, 25, -0.1f),    new Vector3(p * 7.6f, 25, 0.1f),
                new Vector3(p * 7f, 25, 0.1f),       new Vector3(p * 7f, 25, -0.1f) }, pale);
            // gilded gable faces
            m.Triangle(new Vector3(-5, 18.4f, p * 7.65f), new Vector3(5, 18.4f, p * 7.65f), new Vector3(0, 23.4f, p * 7.65f), LondonGold, new Vector3(0, 0, p));
            // The blue inset sits at 7.7, 0.05 in front of the gold triangle at 7.65. Both face
            // along p.
            m.Triangle(new Vector3(-3.4f, 18.9f, p * 7.7f), new Vector3(3.4f, 18.9f, p * 7.7f), new Vector3(0, 22.3f, p * 7.7f), new Color(40, 70, 140), new Vector3(0, 0, p));

            // The x-facing gables get only the gold triangle.
            m.Triangle(new Vector3(p * 7.65f, 18.4f, -5), new Vector3(p * 7.65f, 18.4f, 5), new Vector3(p * 7.65f, 23.4f, 0), LondonGold, new Vector3(p, 0, 0));
        }
        foreach (float sx in new[] { -1f, 1f })
            foreach (float sz in new[] { -1f, 1f })
            {
                Props.Cylinder(m, new Vector3(sx * 7.3f, 17.6f, sz * 7.3f), 0.8f, 5f, pale, 6, -1);
                m.Cone(new Vector3(sx * 7.3f, 22.6f, sz * 7.3f), 0.9f, 5f, 6, LondonGold, 0);
            }

        // octagonal drum above the canopy
        m.Box(new Vector3(-6.4f, 17.6f, -6.4f), new Vector3(6.4f, 26f, 6.4f), bronze);
        Props.Cylinder(m, new Vector3(0, 26, 0), 5f, 4f, bronze, 8, 4.2f);
        for (int s = 0; s < 8; s++)
        {
            float a = s * MathHelper.TwoPi / 8;
            m.Blob(new Vector3(MathF.Cos(a) * 4.6f, 31, MathF.Sin(a) * 4.6f), new Vector3(0.5f, 1.1f, 0.5f), LondonGold, s);
        }

        // spire: a tapered column with pierced bands and a tiny cross up top
        Props.Cylinder(m, new Vector3(0, 30, 0), 4.2f, 1f, LondonGold, 8, -1);
        m.Cone(new Vector3(0, 31, 0), 4f, 18f, 8, bronze, 0f);
        // This band radius follows a linear taper from 4 at y 31 to 0 at y 49, which matches the
        // cone's radius and height. The added 0.15 lifts the band clear of the cone. Example: at y
        // 40, 4 * (1 - 9/18) + 0.15 = 2.15.
        foreach (float by in new[] { 35f, 40f, 44f })
            Props.Cylinder(m, new Vector3(0, by, 0), 4f * (1 - (by - 31) / 18f) + 0.15f, 0.6f, LondonGold, 8, -1);
        // Upright of the cross. The next line adds the arm, 2.4 long at y 52.4.
        Props.Beam(m, new Vector3(0, 48, 0), new Vector3(0, 54, 0), 0.4f, LondonGold);
        Props.Beam(m, new Vector3(-1.2f, 52.4f, 0), new Vector3(1.2f, 52.4f, 0), 0.4f, LondonGold);

        // the seated gilded figure on its pedestal
        m.Box(new Vector3(-1.6f, 6.6f, -1.6f), new Vector3(1.6f, 8.6f, 1.6f), pale);
        m.Blob(new Vector3(0, 10, 0), new Vector3(1.1f, 1.6f, 1.1f), LondonGold, 9);
        m.Blob(new Vector3(0, 12, 0.1f), new Vector3(0.45f, 0.55f, 0.45f), LondonGold, 10);
        m.Box(new Vector3(-0.9f, 8.6f, 0.4f), new Vector3(0.9f, 9.4f, 1.8f), LondonGold);
    });

    // a box under a local frame, so a piece can be set at an angle without per-axis maths
    static void NyBox(MeshBuilder m, Matrix at, Vector3 min, Vector3 max, Color color)
    {
        // Turns local box coordinates into world space through 'at'. The eight corners go bottom
        // four first, then top four, in the same order as the gable Blocks.
        Vector3 P(float x, float y, float z) => Vector3.Transform(new Vector3(x, y, z), at);
        m.Block(new[]{
            P(min.X, min.Y, min.Z), P(max.X, min.Y, min.Z), P(max.X, min.Y, max.Z), P(min.X, min.Y, max.Z),
            P(min.X, max.Y, min.Z), P(max.X, max.Y, min.Z), P(max.X, max.Y, max.Z), P(min.X, max.Y, max.Z) }, color);
    }

    // A tiny blocky figure, dressed and set at an angle.
    static void NyPerson(MeshBuilder m, Vector3 foot, float yaw, int seed, bool sitting = false)
    {
        // The rotation comes first and the translation second, so the figure turns about its own
        // foot.
        Matrix at = Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(foot);
        // Math.Abs(int.MinValue) throws OverflowException. Any other seed maps to a non-negative
        // index.
        seed = Math.Abs(seed);
        Color coat = NyClothes[seed % NyClothes.Length];
        // Another palette entry, blended 65% toward a dark blue, is used for the legs.
        Color coatShade = Color.Lerp(NyClothes[(seed * 5 + 2) % NyClothes.Length], new Color(40, 46, 66), 0.65f);
        Color skin = NySkins[(seed / 3) % NySkins.Length];
        // One seed in four gets fair hair, e.g. seed 8. Seed 7 gives 7 % 4 = 3, so dark hair.
        Color hair = seed % 4 == 0 ? new Color(190, 160, 110) : new Color(45, 35, 30);
        float top = 0f;

        if (sitting)
        {
            // Sitting pose: thighs run forward along +z, and the shins drop 0.42 below the seat at
            // the front.
            NyBox(m, at, new Vector3(-0.17f, 0, -0.05f), new Vector3(0.17f, 0.15f, 0.45f), coatShade);
            NyBox(m, at, new Vector3(-0.16f, -0.42f, 0.32f), new Vector3(0.16f, 0.02f, 0.47f), coatShade);
            top = 0.08f;
        }
        else
        {
            NyBox(m, at, new Vector3(-0.16f, 0, -0.08f), new Vector3(-0.02f, 0.85f, 0.08f), coatShade);
            NyBox(m, at, new Vector3(0.02f, 0, -0.08f), new Vector3(0.16f, 0.85f, 0.08f), coatShade);
            // The torso starts at 0.82, 0.03 below the 0.85 leg tops, so the boxes overlap with no
            // gap.
            top = 0.82f;
        }
        NyBox(m, at, new Vector3(-0.2f, top, -0.11f), new Vector3(0.2f, top + 0.6f, 0.11f), coat);
        NyBox(m, at, new Vector3(-0.27f, top + 0.12f, -0.05f), new Vector3(-0.2f, top + 0.58f, 0.05f), coat);
        NyBox(m, at, new Vector3(0.2f, top + 0.12f, -0.05f), new Vector3(0.27f, top + 0.58f, 0.05f), coat);
        NyBox(m, at, new Vector3(-0.1f, top + 0.62f, -0.1f), new Vector3(0.1f, top + 0.86f, 0.1f), skin);
        NyBox(m, at, new Vector3(-0.11f, top + 0.8f, -0.12f), new Vector3(0.11f, top + 0.9f, 0.07f), hair);
    }

    static void NyDisc(MeshBuilder m, Vector3 c, float r, Vector3 normal, Color color, int sides = 12)
    {
        // If the normal is near vertical, its cross product with UnitY would be close to zero, so
        // UnitX is used as the first in-plane axis.
        Vector3 u = MathF.Abs(normal.Y) > 0.9f ? Vector3.UnitX
            : Vector3.Normalize(Vector3.Cross(normal, Vector3.UnitY));
        Vector3 v = Vector3.Cross(normal, u);
        for (int s = 0; s < sides; s++)
        {
            float a = s * MathHelper.TwoPi / sides, b = (s + 1) * MathHelper.TwoPi / sides;
            // A fan of 'sides' triangles around c, with every normal set to the given one.
            m.Triangle(c, c + (u * MathF.Cos(a) + v * MathF.Sin(a)) * r, c + (u * MathF.Cos(b) + v * MathF.Sin(b)) * r, color, normal);
        }
    }

    // A flat oval/round pad with no rim.
    static void NyFlat(MeshBuilder m, Vector3 c, float rx, float rz, Color color, int sides = 16)
    {
        for (int s = 0; s < sides; s++)
        {
            float a = s * MathHelper.TwoPi / sides, b = (s + 1) * MathHelper.TwoPi / sides;
            // An ellipse in the XZ plane at c's height, rx wide on x and rz on z, with every
            // normal pointing up.
            m.Triangle(c, c + new Vector3(MathF.Cos(a) * rx, 0, MathF.Sin(a) * rz), c + new Vector3(MathF.Cos(b) * rx, 0, MathF.Sin(b) * rz), color, Vector3.UnitY);
        }
    }

    // One face of a lancet: straight to the springing line, then up to a point.
    static void NyLancet(MeshBuilder m, Vector3 foot, Vector3 across, Vector3 normal, float w, float h, Color color)
    {
        // The face is pushed 0.06 along its normal, off the surface behind it.
        foot += normal * 0.06f;
        Vector3 l = foot - across * (w / 2), r = foot + across * (w / 2);
        // The straight sides stop 0.75 w below the top. Example: w = 2, h = 5 gives the springing
        // at 3.5 and the point at 5.
        Vector3 spring = new Vector3(0, h - w * 0.75f, 0);
        m.Quad(l, r, r + spring, l + spring, color, normal);
        m.Triangle(l + spring, r + spring, foot + new Vector3(0, h, 0), color, normal);
    }

    static List<VertexPositionColorNormal> NyRedSteps => _nyRedSteps ??= Make(m =>
    {
        var red = new Color(200, 28, 38);
        var redLight = new Color(240, 62, 64);
        var chrome = new Color(205, 215, 222);

        // the red steps, each row a little higher than the last
        int steps = 16;
        float run = 0.875f;
        m.Box(new Vector3(-16, 0f, -14f), new Vector3(9f, 0.06f, 1f), new Color(150, 146, 142));
        // Every step reaches to x = 5, and step i starts at -9 + i * 0.875 and is (i + 1) * 0.32
        // high. So the boxes overlap, and the top step (i = 15) starts at 4.125 and is 5.12 high.
        for (int i = 0; i < steps; i++)
            m.Box(new Vector3(-9 + i * run, 0, -12), new Vector3(5, (i + 1) * 0.32f, -1), red, redLight);

        // glazed front under the top of the steps
        m.Quad(new Vector3(5.02f, 0f, -11.5f), new Vector3(5.02f, 0f, -1.5f),
               new Vector3(5.02f, 3.82f + 1.0f, -1.5f), new Vector3(5.02f, 3.82f + 1.0f, -11.5f),
               NyGlass, Vector3.UnitX);

        // 5.12 to 6.22 is the top step's height plus the 1.1 rail height.
        m.Box(new Vector3(4.8f, 5.12f, -8f), new Vector3(5.1f, 6.22f, -5f), red);

        // chrome rail along both edges, with an upright every four steps
        foreach (float z in new[] { -12.1f, -0.9f })
        {
            // The rail runs from 1.1 above the bottom of the flight to 1.1 above the top step.
            Props.Beam(m, new Vector3(-9, 1.1f, z), new Vector3(5f, 6.22f, z), 0.12f, chrome);
            // n = 0, 4, 8, 12, 16 gives five uprights a side. Each one stands at the start of step
            // n, on height n * 0.32.
            for (int n = 0; n <= steps; n += 4)
                Props.Beam(m, new Vector3(-9 + n * run, n * 0.32f, z), new Vector3(-9 + n * run, n * 0.32f + 1.1f, z), 0.08f, chrome);
        }

        // people sitting on every other step
        var rnd = new Random(5);
        // Seven rows (i = 2 to 14) by six z slots (-10.8 to -2.8) make 42 spots, each taken with
        // 55% chance. Every draw comes from the one seeded rnd, so changing the number or order of
        // calls reshuffles the whole crowd.
        for (int i = 2; i < steps; i += 2)
            for (float z = -10.8f; z < -1.8f; z += 1.6f)
                if (rnd.NextDouble() < 0.55)
                    NyPerson(m, new Vector3(-9 + (i + 0.5f) * run - 0.2f, (i + 1) * 0.32f, z + (float)rnd.NextDouble() * 0.5f), -MathF.PI / 2, rnd.Next(100), sitting: true);

        // the statue of Father Duffy on his pedestal
        var bronze = new Color(120, 112, 108);
        m.Box(new Vector3(-13.2f, 0, -7.2f), new Vector3(-11.4f, 2.6f, -5.4f), bronze);
        // (-12.3, -6.3) is the centre of the pedestal box, and 2.6 its top, so the figure stands
        // on it.
        var mat = Matrix.CreateRotationY(-MathF.PI / 2) * Matrix.CreateTranslation(-12.3f, 2.6f, -6.3f);
        NyBox(m, mat, new Vector3(-0.3f, 0, -0.15f), new Vector3(0.3f, 1.2f, 0.15f), NyBronze);
        NyBox(m, mat, new Vector3(-0.35f, 1.2f, -0.2f), new Vector3(0.35f, 2f, 0.2f), NyBronze);
        NyBox(m, mat, new Vector3(-0.15f, 2f, -0.15f), new Vector3(0.15f, 2.35f, 0.15f), NyBronze);
        NyBox(m, mat, new Vector3(-0.25f, 2.33f, -0.25f), new Vector3(0.25f, 2.4f, 0.25f), NyBronze);
    });

    static List<VertexPositionColorNormal> NyTimesTower => _nyTimesTower ??= Make(m =>
    {
        // Storeys of changing height, each with its own signage bands.
        var signColours = new[]{
            new Color(235, 40, 50), new Color(40, 120, 230), new Color(250, 205, 40),
            new Color(245, 245, 245), new Color(60, 200, 120), new Color(240, 90, 170),
            new Color(250, 140, 30), new Color(110, 70, 200)};
        // The fixed seed keeps the storey heights, colours and sign placement the same on every
        // build.
        var rnd = new Random(9);

        m.Box(new Vector3(-10, 0, -18), new Vector3(10, 112, 0), new Color(205, 200, 190));
        float y = 4f;
        // h is in [6, 14) and a storey only starts while y < 98, so the last one ends below y 112,
        // the top of the core box.
        while (y < 98f)
        {
            float h = 6f + (float)rnd.NextDouble() * 8f;
            Color a = signColours[rnd.Next(signColours.Length)], b = signColours[rnd.Next(signColours.Length)];
            // Each storey adds a dark band 0.4 outside the core and a colour panel slightly
            // further out and 0.4 shorter at each end, which leaves dark seams between storeys.
            m.Box(new Vector3(-10.4f, y, -18.4f), new Vector3(10.4f, y + h, 0.4f), NyDark);
            m.Box(new Vector3(-10.5f, y + 0.4f, -17.6f), new Vector3(10.5f, y + h - 0.4f, 0.5f), a);
            float sx = -6 + (float)rnd.NextDouble() * 8;
            // The front sign is 4 wide and starts at x in [-6, 2), so it stays inside the 20-wide
            // front.
            m.Box(new Vector3(sx, y + h * 0.25f, 0.5f), new Vector3(sx + 4, y + h * 0.75f, 0.56f), b);
            m.Box(new Vector3(-10.56f, y + h * 0.3f, -12 + (float)rnd.NextDouble() * 6), new Vector3(-10.5f, y + h * 0.7f, -4), b);
            // Storeys are stacked with a 0.6 gap between them.
            y += h + 0.6f;
        }
        m.Box(new Vector3(-10.7f, 2f, -18.7f), new Vector3(10.7f, 3.4f, 0.7f), NyDark);
        // Lamps every 1.3 from -9.5 while below 9.5 make 15 lamps, the last at 8.7.
        for (float lx = -9.5f; lx < 9.5f; lx += 1.3f)
            m.Box(new Vector3(lx, 2.4f, 0.7f), new Vector3(lx + 0.8f, 3f, 0.75f), new Color(250, 225, 120));

        // roof block, lattice mast and the ball on top
        m.Box(new Vector3(-8, 112, -16), new Vector3(8, 116, -2), new Color(180, 178, 172));
        // The mast runs from the roof top at 116 to 140, and the ball sits on it at 136.
        CityParts.Lattice(m, new Vector3(0, 116, -9), new Vector3(0, 140f, -9), 2.4f, 1.4f, new Color(150, 152, 158), panels: 6, bar: 0.14f);
        Ball(m, new Vector3(0, 136f, -9), 2.2f, new Color(225, 235, 250));

        // sign board on the roof's front edge
        m.Box(new Vector3(-4.5f, 117, -2.2f), new Vector3(4.5f, 121, -1.8f), new Color(255, 230, 120));
    });
}
