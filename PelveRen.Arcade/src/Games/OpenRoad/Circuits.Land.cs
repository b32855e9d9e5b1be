using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>Desert Camp (Dubai) - a camp inside low sand walls: five tents around a firepit,
    /// rugs with low teak tables, six lanterns on teak poles, three camels (one kneeling), an SUV,
    /// date palms outside and a flag by the gate.</summary>
    private static List<VertexPositionColorNormal> DubaiCamp =>
        _dubaiCamp ??= Make(m =>
        {
            // Fixed seed, so the camp comes out the same on every build. The tents draw from this
            // generator before the palms, so adding a draw earlier moves every palm after it.
            var rng = new Random(31);
            var sand = new Color(200, 168, 115);
            // Low sand walls around the camp
            m.Box(new(-24, 0, -34), new(24, 1.4f, -33.6f), sand);
            // The side walls are 0.4 thick, so the right one starts at 23.6 to keep its outer face
            // at 24, matching the back wall.
            foreach (float dx in new[] { -24f, 23.6f })
                m.Box(new(dx, 0, -34), new(dx + 0.4f, 1.4f, 4), sand);
            // The front runs in two 17-long pieces, -24 to -7 and 7 to 24, leaving a 14-wide
            // opening between the gateway posts.
            foreach (float ex in new[] { -24f, 7f })
                m.Box(new(ex, 0, 3.6f), new(ex + 17, 1.4f, 4), sand);
            // Gateway beams over the opening in the front wall
            Props.Beam(m, new(-7, 0, 4), new(-7, 4.5f, 4), 0.3f, DubaiTeak);
            Props.Beam(m, new(7, 0, 4), new(7, 4.5f, 4), 0.3f, DubaiTeak);
            // The crossbeam runs 0.4 past each post and sits just below the post tops (4.5), so
            // the joints overlap with no gap.
            Props.Beam(m, new(-7.4f, 4.4f, 4), new(7.4f, 4.4f, 4), 0.4f, DubaiTeak);
            // Five tents around a hearth in the open middle
            var hearth = new Vector3(0, 0, -15);
            (float ang, float rad)[] spots =
                { (0, 14f), (-1.05f, 13), (1.05f, 13), (-2.1f, 13), (2.1f, 13) };
            foreach (var (ang, rad) in spots)
            {
                // Angle 0 puts a tent straight behind the hearth, at z -29. The ±1.05 and ±2.1
                // radian pairs fan out to the sides, with ±2.1 reaching about x ±11.2, z -8.4.
                // That leaves the side toward the gate open.
                var pos = hearth + new Vector3(
                    MathF.Sin(ang) * rad, 0, -MathF.Cos(ang) * rad);
                // Scale, then turn, then move. Turning by -ang gives every tent the same pose
                // relative to the hearth.
                DubaiTent(m,
                    Matrix.CreateScale(1.5f) * Matrix.CreateRotationY(-ang) * Matrix.CreateTranslation(pos),
                    rng);
            }
            // Four rugs around the hearth, each with a low table
            var rugColors = new[] { new Color(160, 30, 40), new Color(120, 40, 70), new Color(180, 90, 40) };
            for (int i = 0; i < 4; i++)
            {
                // Rugs sit 90° apart, shifted 0.4 rad off the axes, at radius 5 inside the lantern
                // ring (9) and the tents (13 to 14).
                float d = i * MathF.PI / 2 + 0.4f;
                var dir = new Vector3(MathF.Cos(d), 0, MathF.Sin(d));
                var at = hearth + dir * 5;
                // Only three colours for four rugs, so the fourth rug reuses the first.
                Color rug = rugColors[i % rugColors.Length];
                // The rug's top at 0.36 is exactly where the table box starts, so the table rests
                // on it.
                m.Box(at + new Vector3(-2, 0.3f, -1.5f), at + new Vector3(2, 0.36f, 1.5f), rug);
                m.Box(at + new Vector3(-0.6f, 0.36f, -0.6f), at + new Vector3(0.6f, 0.75f, 0.6f),
                    DubaiTeak);
            }
            // Central firepit and its flames
            Props.Cylinder(m, hearth, 1.6f, 0.6f, new Color(120, 110, 100), 10, 1.4f);
            m.Cone(hearth + new Vector3(0, 0.5f, 0), 1.0f, 1.6f, 6, new Color(250, 140, 30));
            m.Cone(hearth + new Vector3(0.3f, 0.5f, 0.2f), 0.55f, 2.2f, 5, new Color(255, 210, 60));
            // Brass cooking pot to the side
            Props.Cylinder(m, hearth + new Vector3(1.2f, 0.6f, 0), 0.25f, 0.5f, DubaiGold, 8, 0.12f);
            // Six dim lanterns on teak poles
            for (int i = 0; i < 6; i++)
            {
                // Lanterns sit every 60° at radius 9, between the rugs and the tents.
                float ang = i * MathF.PI * 2 / 6;
                var at = hearth + new Vector3(MathF.Cos(ang) * 9, 0, MathF.Sin(ang) * 9);
                Props.Beam(m, at, at + new Vector3(0, 2.6f, 0), 0.1f, DubaiTeak);
                // The lamp box starts at the pole top, 2.6.
                m.Box(at + new Vector3(-0.2f, 2.6f, -0.2f), at + new Vector3(0.2f, 3.1f, 0.2f),
                    new Color(255, 205, 110));
            }
            // Three camels in the open - one kneeling
            DubaiCamel(m, Matrix.CreateRotationY(0.4f)
                * Matrix.CreateTranslation(-12, 0.3f, 9), false);
            DubaiCamel(m, Matrix.CreateRotationY(-0.2f)
                * Matrix.CreateTranslation(-15.5f, 0.3f, 8), false);
            DubaiCamel(m, Matrix.CreateRotationY(1.4f)
                * Matrix.CreateTranslation(-9, 0.3f, 12), true);
            // The SUV that brought them
            Props.Append(m, CityParts.VehicleMesh(Vehicle.Suv, 0),
                Matrix.CreateRotationY(1.2f) * Matrix.CreateTranslation(13, 0.3f, 10));
            // Date palms on the sand outside
            (float x, float z)[] palms =
                { (-20, -30), (20, -28), (-19, 0), (21, -4) };
            foreach (var (x, z) in palms)
                CityParts.Tree(m, new Vector3(x, 0, z), CityTree.Palm, 1.2f, rng, Microsoft.Xna.Framework.Color.Green);
            // Just outside the right gateway post (x 7) and 2 in front of the front wall.
            CityParts.FlagPole(m, new Vector3(7.5f, 0, 6), 0f, FlagKind.Emirates);
        });

    /// <summary>Etihad Stadium (Dubai) - a stepped white stand shell on a podium, a tinted
    /// back wall with steel ribs, raking struts to the rim, a plaza deck, a round drum
    /// building to one side and a tall flag mast.</summary>
    private static List<VertexPositionColorNormal> DubaiEtihad =>
        _dubaiEtihad ??= Make(m =>
        {
            var white = new Color(244, 244, 240);
            var tint = new Color(90, 130, 158);
            // The stand: a stepped white shell rising from the front row to
            // the crest and dropping back behind it.
            (float z, float top)[] rows =
                { (-22f, 6f), (-10f, 11f), (2f, 15.5f), (12f, 18f), (20f, 17.8f), (25f, 15.5f) };
            // Four column spans across the stand. Each corner takes BowlDepth() at its own x, with the
            // same value added to top and underside, so the shell stays s thick wherever it bends.
            float[] edges = { -46, -24, 0, 24, 46 };
            // Six row heights give five spans, times four columns, for 20 blocks. The crest row (z
            // 12, 18) is followed by lower rows, so the shell falls away behind it.
            for (int r = 0; r + 1 < rows.Length; r++)
            for (int c2 = 0; c2 + 1 < edges.Length; c2++)
            {
                const float s = 1.2f; // the shell's thickness
                // The first four corners are the underside and the last four the top, in the same
                // order.
                m.Block(new[]
                {
                    new Vector3(edges[c2], rows[r].top + BowlDepth(edges[c2]) - s, rows[r].z),
                    new Vector3(edges[c2 + 1], rows[r].top + BowlDepth(edges[c2 + 1]) - s, rows[r].z),
                    new Vector3(edges[c2 + 1], rows[r + 1].top + BowlDepth(edges[c2 + 1]) - s, rows[r + 1].z),
                    new Vector3(edges[c2], rows[r + 1].top + BowlDepth(edges[c2]) - s, rows[r + 1].z),
                    new Vector3(edges[c2], rows[r].top + BowlDepth(edges[c2]), rows[r].z),
                    new Vector3(edges[c2 + 1], rows[r].top + BowlDepth(edges[c2 + 1]), rows[r].z),
                    new Vector3(edges[c2 + 1], rows[r + 1].top + BowlDepth(edges[c2 + 1]), rows[r + 1].z),
                    new Vector3(edges[c2], rows[r + 1].top + BowlDepth(edges[c2]), rows[r + 1].z),
                }, white);
            }
            // What the stand stands on: a podium.
            m.Box(new(-44, 0, -22), new(44, 5f, 14), white);
            // The end flanks of the lower rows, so the stand is not a cut-off slab.
            for (int r = 0; r + 3 < rows.Length; r++)
                foreach (float fx in new[] { -44f, 44f })
                    m.Quad(new(fx, 0, rows[r].z), new(fx, 0, rows[r + 1].z),
                        new(fx, rows[r + 1].top + BowlDepth(fx) - 1.2f, rows[r + 1].z),
                        new(fx, rows[r].top + BowlDepth(fx) - 1.2f, rows[r].z), white, new(fx, 0, 0));
            // The tinted back wall and its steel ribs.
            m.Quad(new(-44, 0, 14), new(44, 0, 14), new(44, 16.5f, 19), new(-44, 16.5f, 19),
                tint, Vector3.UnitZ);
            // Ribs run every 6 from -42 to 42 (15 in all). The bound of 43 keeps 42 in. Each rib
            // follows the wall's slope, 0.1 in front of it.
            for (float fx = -42; fx < 43; fx += 6)
                Props.Beam(m, new(fx, 0, 14.1f), new(fx, 16.5f, 19.1f), 0.25f,
                    new Color(70, 80, 90));
            // Seven raking struts from the plaza up to the stand's rim.
            for (int i = 0; i < 7; i++)
            {
                // Struts at x -36 to 36, 12 apart. Each widens from 0.3 at the plaza (z 24.5) to
                // 1.4 at y 16.8, leaning back toward the stand.
                float x = -36 + i * 12;
                m.Block(new[]
                {
                    new Vector3(x - 0.15f, 0, 24.5f), new Vector3(x + 0.15f, 0, 24.5f),
                    new Vector3(x + 0.15f, 0, 24.9f), new Vector3(x - 0.15f, 0, 24.9f),
                    new Vector3(x - 0.7f, 16.8f, 21f), new Vector3(x + 0.7f, 16.8f, 21f),
                    new Vector3(x + 0.7f, 16.8f, 22.4f), new Vector3(x - 0.7f, 16.8f, 22.4f),
                }, white);
            }
            // The plaza deck in front.
            m.Box(new Vector3(-46, 0, 26), new Vector3(46, 0.45f, 34), new Color(60, 150, 190));
            // A round drum building to one side: its wall, a wide cap ring,
            // and a tinted band of glazing.
            var tower = new Vector3(-72, 0, 4);
            Props.Cylinder(m, tower, 12, 6, white, 18);
            // The cap ring is 3 wider than the drum wall (15 against 12), so it overhangs at the
            // top.
            Props.Cylinder(m, tower + new Vector3(0, 6, 0), 15, 0.8f, white, 18);
            // The glazing is 0.05 wider than the wall so it draws over it instead of fighting it
            // for depth.
            Props.Cylinder(m, tower + new Vector3(0, 0.5f, 0), 12.05f, 4, tint, 18, 12.05f);
            // The tall flag mast.
            var mast = new Vector3(-72, 0, 30);
            Props.Cylinder(m, mast, 0.9f, 88, new Color(205, 208, 212), 8, 0.45f);
            // The flag hangs 1 below the 88-high mast top, 30 long and 15 deep.
            CityParts.Flag(m, mast + new Vector3(0.4f, 87, 0),
                new Vector3(30, 0, 0), new Vector3(0, -15, 0), FlagKind.Emirates, false);
        });
}
