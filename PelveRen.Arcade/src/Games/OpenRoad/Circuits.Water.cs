using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>
    /// Built once on first use and shared by every IstanbulAbove call.
    /// </summary>
    private static Route IstanbulRoad =>
        _istanbulRoad ??= Route.City(Istanbul, 0, Istanbul.Lap + 600f);

    /// <summary>How far the water level (or the road height at s) sits above
    /// the lowest ground at and either side of a point beside the road, less
    /// a small margin.</summary>
    private static float IstanbulAbove(float at, float u, float s,
        bool water = false)
    {
        var r = IstanbulRoad;
        // The shelf is the lowest of the road point itself and the ground 6 either side, less 0.3.
        // With Y 2.0 and grounds 1.5 and 2.4, shelf is 1.2.
        float shelf = Math.Min(r.World(at, u, 0).Y,
            Math.Min(r.Ground(at, u - 6), r.Ground(at, u + 6))) - 0.3f;
        // The water level is read at `at`, but the road height at `s`. With water 3.0 over that
        // shelf the result is 1.8. It goes negative when the level is below the shelf.
        return (water ? r.RiverAt(at).WaterLevel : r.HeightAt(s)) - shelf;
    }

    /// <summary>Simit Seller - a red barrow under a red awning, tiers of
    /// simit coils, push handles off one end, and the seller beside it.</summary>
    private static List<VertexPositionColorNormal> IstanbulSimit =>
        _istanbulSimit ??= Make(m =>
        {
            var canvas = new Color(200, 222, 228);  // pale canvas
            var simit = new Color(170, 100, 45);
            var wheel = new Color(30, 30, 32);
            // The barrow: a red box body with a white rim.
            m.Box(new(-0.85f, 0.45f, -0.95f), new(0.85f, 1.15f, -0.15f), IstanbulRed);
            // The white rim is 0.03 wider than the body on each side, so it shows over the red.
            m.Box(new(-0.88f, 1.0f, -0.98f), new(0.88f, 1.08f, -0.12f), Color.White);
            // Four wheels facing out front and back, and two push handles.
            foreach (float wx in new[] { -0.55f, 0.55f })
                foreach (float wz in new[] { -1f, -0.1f })
                    NyDisc(m, new(wx, 0.32f, wz), 0.32f, new(0, 0, (float)(wz < -0.5f ? -1 : 1)), wheel, 8);
            // Handles leave the +x end of the body and run out 0.6, dropping 0.1.
            foreach (float wz in new[] { -0.75f, -0.35f })
                Props.Beam(m, new(0.85f, 0.95f, wz), new(1.45f, 0.85f, wz), 0.05f, wheel);
            // Four corner posts holding up the awning.
            foreach (float px in new[] { -0.8f, 0.8f })
                foreach (float pz in new[] { -0.9f, -0.2f })
                    Props.Beam(m, new(px, 1.15f, pz), new(px, 1.85f, pz), 0.04f,
                        IstanbulRed);
            // The awning: a flat red roof and a canvas panel under it.
            m.Box(new(-0.85f, 1.85f, -0.95f), new(0.85f, 1.92f, -0.15f), IstanbulRed);
            // The canvas hangs at z -0.18, just in front of the back posts at -0.2, facing +Z.
            m.Quad(new(-0.8f, 1.15f, -0.18f), new(0.8f, 1.15f, -0.18f),
                new(0.8f, 1.85f, -0.18f), new(-0.8f, 1.85f, -0.18f), canvas, Vector3.UnitZ);
            // The tiers of simit coils.
            for (int tier = 0; tier < 4; tier++)
                for (int col = 0; col < 3; col++)
                {
                    // Here tier steps x by 0.37 (-0.55 to 0.56) and col steps y by 0.18. The %
                    // binds before *, so z alternates -0.55 and -0.43.
                    var at = new Vector3(-0.55f + tier * 0.37f,
                        1.2f + col * 0.18f, -0.55f + col % 2 * 0.12f);
                    Props.Cylinder(m, at, 0.15f, 0.05f, simit, 7, 0.13f);
                }
            // The seller beside the barrow.
            NyPerson(m, new(1.1f, 0, -0.5f), -0.3f, 3);
        });

    /// <summary>Bazaar Gate - a tall stone gate with an arched opening and
    /// dark doors, a tughra medallion and gold-studded plate band over it, a
    /// crenellated cornice, domed halls behind, and arched stalls with
    /// awnings and goods either side.</summary>
    private static List<VertexPositionColorNormal> IstanbulBazaarGate =>
        _istanbulBazaarGate ??= Make(m =>
        {
            var stone = new Color(226, 214, 190);   // warm sandstone
            // The sandstone darkened 18% toward black.
            var stone2 = Color.Lerp(stone, Color.Black, 0.18f); // shaded stone
            var plate = new Color(30, 100, 72);      // Ottoman emerald
            var door = new Color(55, 42, 35);
            // Fixed seed. The goods draw from it before the shoppers, so changing the bay count
            // reshuffles the shoppers too.
            var rng = new Random(23);
            // The bazaar block behind the gate.
            m.Box(new(-24, 0, -64), new(24, 8, -6), stone);
            // The halls behind: lead domes over stone drums.
            for (float hx = -20; hx <= 20; hx += 6.6f)
                for (float hz = -12; hz > -62; hz -= 7)
                {
                    // This grid is 7 by 8. The drums sit on the block top at 8, and each dome
                    // starts at the drum top, 8.8.
                    Props.Cylinder(m, new(hx, 8, hz), 2.6f, 0.8f, stone, 8);
                    CityParts.Dome(m, new(hx, 8.8f, hz), 2.7f, 2.2f, Lead, 8, 2);
                }

            // The gate slab, with the arch opening through it.
            m.Box(new(-8, 0, -6), new(8, 13, 0), stone);
            // Each layer sits slightly further out from the face at z 0: the shaded surround at
            // 0.03, the doors at 0.06. This keeps them from fighting for depth.
            CityParts.ArchOpening(m, -4.2f, 4.2f, 0, 6.6f, 0.03f, stone2, false);
            CityParts.ArchOpening(m, -3.3f, 3.3f, 0, 6.6f, 0.06f, door, false);
            // The tughra medallion over the arch: a gold ring, an emerald
            // field and a gold stroke.
            NyDisc(m, new(0, 11.3f, 0.05f), 1.35f, Vector3.UnitZ, IstanbulGold, 14);
            // The emerald field is 0.25 smaller than the gold disc and in front of it, leaving a
            // gold ring.
            NyDisc(m, new(0, 11.3f, 0.09f), 1.1f, Vector3.UnitZ, plate, 14);
            m.Box(new(-0.5f, 10.9f, 0.09f), new(0.5f, 11.7f, 0.13f), IstanbulGold);

            // The plate band with gold studs, a projecting cornice and its crenellations.
            m.Box(new(-7.4f, 12.2f, 0.02f), new(7.4f, 12.9f, 0.08f), plate);
            // Studs are 0.35 wide every 0.7 on the band's front face, 20 in all.
            for (float rx = -6.8f; rx < 6.8f; rx += 0.7f)
                m.Box(new(rx, 12.4f, 0.08f), new(rx + 0.35f, 12.7f, 0.1f), IstanbulGold);
            // The cornice overhangs the slab by 0.5 at both sides and the front.
            m.Box(new(-8.5f, 13, -6.5f), new(8.5f, 13.7f, 0.5f), stone2);
            // Merlons are 0.8 wide on 1.6 centres, so gaps match merlons.
            for (float tx = -8; tx <= 8; tx += 1.6f)
                m.Box(new(tx - 0.4f, 13.7f, -0.2f), new(tx + 0.4f, 14.6f, 0.5f), stone);
            // A gold panel under the medallion.
            m.Box(new(-1.4f, 9.6f, 0.03f), new(1.4f, 10.2f, 0.12f), IstanbulGold);

            // Stalls either side of the gate, their goods in bright colours.
            var rugs = new[] { new Color(220, 40, 40), new Color(40, 110, 210),
                new Color(245, 190, 40), new Color(60, 170, 90),
                new Color(200, 70, 170), new Color(250, 130, 40) };
            foreach (float bx in new[] { -1f, 1f })
            {
                // The left stalls span -18 to -8 and the right 8 to 18, meeting the slab's sides
                // at ±8.
                float inner = bx < 0 ? -18 : 8, outer = bx < 0 ? -8 : 18;
                // The stall front is at z -0.5, set back behind the gate face.
                m.Box(new(inner, 0, -6), new(outer, 7, -0.5f), stone); // the stalls
                // Two 5-wide bays per side, centred at ±10.5 and ±15.5.
                for (float rxs = inner + 2.5f; rxs < outer - 1; rxs += 5)
                {
                    // An arched doorway to every bay, a sloping awning above,
                    // and a row of goods in front.
                    CityParts.ArchOpening(m, rxs - 1.8f, rxs + 1.8f, 0, 3.2f, -0.45f, door, true);
                    // The awning drops from 5 on the wall to about 4.4 at z 1.4. It is red on the
                    // left, blue on the right.
                    m.Block(new[]
                    {
                        new Vector3(rxs - 2.2f, 4.9f, -0.5f), new Vector3(rxs + 2.2f, 4.9f, -0.5f),
                        new Vector3(rxs + 2.2f, 5.1f, -0.5f), new Vector3(rxs - 2.2f, 5.1f, -0.5f),
                        new Vector3(rxs - 2.2f, 4.3f, 1.4f), new Vector3(rxs + 2.2f, 4.3f, 1.4f),
                        new Vector3(rxs + 2.2f, 4.45f, 1.4f), new Vector3(rxs - 2.2f, 4.45f, 1.4f),
                    }, bx < 0 ? new Color(160, 40, 40) : new Color(40, 90, 140));
                    // Goods sit 0.6 apart, alternating heights 3.1 and 3.6. Each one takes two
                    // draws from the generator.
                    for (int t = 0; t < 6; t++)
                        m.Blob(new Vector3(rxs - 1.5f + t * 0.6f, 3.1f + ((t % 2) * 0.5f), 0.4f),
                            new Vector3(0.22f, 0.28f, 0.22f), rugs[rng.Next(rugs.Length)],
                            rng.Next());
                }
            }
            // Shoppers walking the ways.
            for (int i = 0; i < 6; i++)
                NyPerson(m, new(-14 + (float)rng.NextDouble() * 28, 0,
                    0.6f + (float)rng.NextDouble() * 1.6f),
                    (float)rng.NextDouble() * 6.3f, rng.Next(100));
        });
}
