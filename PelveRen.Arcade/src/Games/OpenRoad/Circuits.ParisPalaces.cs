/*
 * Three lazily cached meshes on the partial Circuits class each assemble one Paris landmark inside
 * a Make lambda, from boxes, quads and triangles plus shared helpers such as ParisArch, Pediment,
 * CityParts and Props. The y axis is up and the main facade faces +Z, so front panels carry
 * Vec3.UnitZ normals and sit a few hundredths in front of the face they decorate. Domes and
 * lanterns are placed from a local anchor (vaultBase, rp, dm), and each stacked piece starts at
 * the height where the one below it ends.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Color = Microsoft.Xna.Framework.Color;
using Vec3 = Microsoft.Xna.Framework.Vector3;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>
    /// The ??= operator evaluates Make only while _parisGrandPalais is null, so the mesh is built
    /// on the first read and the same list is returned after that; the other two meshes are cached
    /// the same way.
    /// </summary>
    private static List<VertexPositionColorNormal> ParisGrandPalais => _parisGrandPalais ??= Make(m =>
    {
        // The Beaux-Arts steel-and-glass Grand Palais (1900), low from the avenue, three central
        // entry arches, and a cast-bronze quadriga raised on each end of the colonnade.
        Color limestone = new(234, 226, 206), glass = new(168, 196, 200), green = new(72, 98, 90), dark = new(70, 78, 86);
        m.Box(new Vec3(-66, -5f, -44), new Vec3(66, 4f, 21), limestone);
        m.Box(new Vec3(-66, 4f, -44), new Vec3(66, 20f, 14), limestone);
        ParisWindows(m, new Vec3(-62, 0f, 14), Vec3.UnitX, 124, 6f, 17f, 3.9f, 1f, 2.2f, 10f, Vec3.UnitZ, dark);
        CityParts.Columns(m, -62, 62, 18f, 4f, 15.5f, 33, 0.62f, limestone);
        m.Box(new Vec3(-66, 19.5f, 13), new Vec3(66, 22f, 20), limestone);
        // Balusters start at x = −65 and repeat every 2.4 while x < 65, giving 55 posts with the
        // last at 64.6; the rail box below caps them at y 23.1.
        for (float x = -65f; x < 65f; x += 2.4f) m.Box(new Vec3(x, 22f, 19.3f), new Vec3(x + 0.5f, 23.1f, 19.8f), limestone);
        m.Box(new Vec3(-66, 23.1f, 19.2f), new Vec3(66, 23.4f, 19.9f), limestone);
        // The central pavilion reaches z 24, standing 3 units proud of the colonnade block's z =
        // 21 front, and rises to 27, where the pediment starts.
        m.Box(new Vec3(-14, -5f, 14), new Vec3(14, 27f, 24), limestone);
        foreach (float ax in new[] { -8.5f, 0f, 8.5f })
            ParisArch(m, new Vec3(ax, 4f, 24), Vec3.UnitX, 6, 10, Vec3.UnitZ, dark, false);
        // Thirteen 2-wide tiles cover x −13 to 13; (x + 13) / 2 gives indices 0 to 12, so x = −13
        // is blue and x = −11 is gold, making 7 blue and 6 gold.
        for (float x = -13f; x < 13f; x += 2f)
            m.Quad(new Vec3(x, 21, 24.07f), new Vec3(x + 2, 21, 24.07f), new Vec3(x + 2, 24, 24.07f), new Vec3(x, 24, 24.07f), ((int)((x + 13) / 2) % 2 == 0) ? new Color(40, 90, 150) : ParisGold, Vec3.UnitZ);
        Pediment(m, -14, 14, 27f, 4f, 15f, 24f, limestone);
        foreach (float x in new[] { -60f, 60f }) ParisQuadriga(m, new Vec3(x, 23.4f, 16.5f), 1.6f, ParisBronze);

        // The glazed barrel vault of the nave with its steel ribs, and the glass dome over the
        // crossing, ribbed and topped with a lantern and the flag.
        Vec3 vaultBase = new(0f, 20f, -15f);
        // x depends only on i, stepping 11.6 from −58 across ten strips; ax feeds only the two
        // sine terms of the z offset, and y stays at vaultBase's height.
        Vec3 VaultPoint(float ax, int i) => vaultBase + new Vec3(-58f + 116f * i / 10, 0f, 2.2f * MathF.Sin(ax * 0.6f) + 0.5f * MathF.Sin(ax * 2.1f + i));
        for (int i = 0; i < 10; i++)
        {
            // The normal is the strip's midpoint offset from vaultBase. Even strips use plain glass and
            // odd ones glass lightened 15% toward white.
            m.Quad(VaultPoint(-58f, i), VaultPoint(58f, i), VaultPoint(58f, i + 1), VaultPoint(-58f, i + 1), i % 2 == 0 ? glass : Color.Lerp(glass, Color.White, 0.15f), (VaultPoint(0f, i) + VaultPoint(0f, i + 1)) / 2f - vaultBase);
            // Each strip is closed at both ends by a triangle fanned from vaultBase + (±58, 0, 0),
            // with its normal along ±x.
            foreach (float ex in new[] { -58f, 58f })
                m.Triangle(vaultBase + new Vec3(ex, 0f, 0f), VaultPoint(ex, i), VaultPoint(ex, i + 1), glass, new Vec3(ex, 0f, 0f));
        }
        // Ribs sit every 8 units from −58, giving 15 ribs with the last at 54, each made of ten
        // beams raised 0.2 off the glass; the spine below is lifted 0.4 to clear both.
        for (float x = -58f; x <= 58f; x += 8f)
            for (int i = 0; i < 10; i++)
                Props.Beam(m, VaultPoint(x, i) + new Vec3(0f, 0.2f, 0f), VaultPoint(x, i + 1) + new Vec3(0f, 0.2f, 0f), 0.6f, green);
        Props.Beam(m, VaultPoint(-58f, 5) + new Vec3(0f, 0.4f, 0f), VaultPoint(58f, 5) + new Vec3(0f, 0.4f, 0f), 0.8f, green);
        // Heights above vaultBase chain: 16 + 7 = 23 where the dome starts, 23 + 15 = 38 for the lantern,
        // and 38 + 3 = 41 for the foot of the flagpole.
        Props.Cylinder(m, vaultBase + new Vec3(0f, 16f, 0f), 17f, 7f, glass, 16, -1f);
        CityParts.Dome(m, vaultBase + new Vec3(0f, 23f, 0f), 17.4f, 15f, glass, 16, 5);
        // Stepping k by 2 through the dome's 16 segments gives 8 ribs, 45° apart.
        for (int k = 0; k < 16; k += 2)
        {
            float ph = k * MathF.PI * 2f / 16f;
            for (int i = 0; i < 5; i++)
            {
                // Each rib climbs 0 to 90° in five 18° steps at radius 17.6 and height 15.2, just
                // outside the 17.4 by 15 dome. For i = 0 it runs from radius 17.6 at height 23 to
                // about 16.74 at 27.7, and the last segment ends on the axis at 38.2.
                float a0 = i / 5f * MathF.PI * 0.5f, a1 = (i + 1) / 5f * MathF.PI * 0.5f;
                Props.Beam(m, vaultBase + new Vec3(MathF.Cos(ph) * MathF.Cos(a0) * 17.6f, 23f + MathF.Sin(a0) * 15.2f, MathF.Sin(ph) * MathF.Cos(a0) * 17.6f),
                    vaultBase + new Vec3(MathF.Cos(ph) * MathF.Cos(a1) * 17.6f, 23f + MathF.Sin(a1) * 15.2f, MathF.Sin(ph) * MathF.Cos(a1) * 17.6f), 0.5f, green);
            }
        }
        Props.Cylinder(m, vaultBase + new Vec3(0f, 38f, 0f), 2.2f, 3f, green, 8, 1.6f);
        Props.Beam(m, vaultBase + new Vec3(0f, 41f, 0f), vaultBase + new Vec3(0f, 50f, 0f), 0.25f, new Color(220, 220, 225));
        CityParts.Flag(m, vaultBase + new Vec3(0f, 49.8f, 0f), new Vec3(5.4f, 0f, 0f), new Vec3(0f, -3.6f, 0f), FlagKind.France);
    });

    private static List<VertexPositionColorNormal> ParisOpera => _parisOpera ??= Make(m =>
    {
        // The Garnier Opera facade (1874): paired columns, gilded medallions, and the golden
        // groups crowning the wings; low from Opéra avenue.
        Color stone = new(228, 212, 176), green = new(95, 150, 125), dark = new(58, 52, 50);
        m.Box(new Vec3(-36f, -5f, -90f), new Vec3(36f, 26f, 0f), stone);
        // Each lower step reaches farther out: k = 0 tops at y 1.4 and z 2, and k = 3 tops at 0.35
        // but reaches z 6.8.
        for (int k = 0; k < 4; k++) m.Box(new Vec3(-30f, -5f, 0f), new Vec3(30f, 1.4f - k * 0.35f, 2f + k * 1.6f), stone);
        for (int i = -3; i <= 3; i++) ParisArch(m, new Vec3(i * 7.4f, 1.4f, 0), Vec3.UnitX, 4.6f, 5.5f, Vec3.UnitZ, dark, false);
        m.Box(new Vec3(-28f, 10f, 0), new Vec3(28f, 10.8f, 1.6f), stone);
        for (int i = -3; i <= 3; i++)
        {
            float cx = i * 7.4f;
            // Mirroring each s gives four columns per bay at cx ± 1.7 and cx ± 2.9, 28 in all.
            // From the ledge at 10.8, their 11-unit height ends at 21.8, where the entablature box
            // starts.
            foreach (float s in new[] { -2.9f, -1.7f }) { Props.Cylinder(m, new Vec3(cx + s, 10.8f, 1.1f), .55f, 11f, stone, 8, -1f); Props.Cylinder(m, new Vec3(cx - s, 10.8f, 1.1f), .55f, 11f, stone, 8, -1f); }
            m.Quad(new Vec3(cx - 1.2f, 11.5f, .05f), new Vec3(cx + 1.2f, 11.5f, .05f), new Vec3(cx + 1.2f, 19, .05f), new Vec3(cx - 1.2f, 19, .05f), dark, Vec3.UnitZ);
            ParisDisc(m, new Vec3(cx, 20.5f, 0), Vec3.UnitX, 0.9f, Vec3.UnitZ, ParisGold); // golden medallion
        }
        m.Box(new Vec3(-30f, 21.8f, -0.5f), new Vec3(30f, 23.2f, 2.2f), stone);
        m.Box(new Vec3(-36f, 26f, -10f), new Vec3(36f, 30f, 0.5f), stone);
        m.Quad(new Vec3(-30f, 27f, .57f), new Vec3(30f, 27f, .57f), new Vec3(30f, 29f, .57f), new Vec3(-30f, 29f, .57f), ParisGold, Vec3.UnitZ);
        foreach (float x in new[] { -32f, 32f })
        {
            // Each wing is 9 wide around x = ±32 and rises to 31, above the 26-high main block.
            m.Box(new Vec3(x - 4.5f, -5f, -6f), new Vec3(x + 4.5f, 31f, 2.2f), stone);
            ParisArch(m, new Vec3(x, 12f, 2.2f), Vec3.UnitX, 3f, 6f, Vec3.UnitZ, dark, false);
            Pediment(m, x - 4.5f, x + 4.5f, 31f, 2.5f, -2f, 2.2f, stone);
            // The wings pass different final arguments: 3 on the +x side and 4 on the −x side.
            ParisWinged(m, new Vec3(x, 33.5f, -0.5f), 2.4f, ParisGold, x > 0 ? 3 : 4);
        }

        // Central rotunda on the roof: green dome with gilded ribs and a lantern; behind it the
        // tall stage house with its green gable crowned by a gilded winged figure, and the
        // windowed side walls.
        Vec3 rp = new(0f, 26f, -36f);
        Props.Cylinder(m, rp, 20f, 5f, stone, 20, -1f);
        CityParts.Dome(m, rp + new Vec3(0f, 5f, 0f), 20.5f, 10f, green, 20, 4);
        // Ten straight beams run from the dome rim (radius 20.5, height 5.2) to radius 4 at 14.6,
        // just above the lantern base at 14.5.
        for (int k = 0; k < 10; k++) { float ph = k * MathF.PI * 2 / 10; Props.Beam(m, rp + new Vec3(MathF.Cos(ph) * 20.5f, 5.2f, MathF.Sin(ph) * 20.5f), rp + new Vec3(MathF.Cos(ph) * 4, 14.6f, MathF.Sin(ph) * 4), 0.5f, ParisGold); }
        Props.Cylinder(m, rp + new Vec3(0f, 14.5f, 0f), 3.5f, 3f, green, 10, 2.4f);
        m.Blob(rp + new Vec3(0f, 18.5f, 0f), new Vec3(1.5f, 1.2f, 1.5f), ParisGold, 5);
        m.Box(new Vec3(-27f, 26f, -82f), new Vec3(27f, 42f, -58f), stone);
        // The 13-high gable on the 42-high stage house peaks at 55, where the winged figure is
        // placed.
        Pediment(m, -27f, 27f, 42f, 13f, -82f, -58f, green);
        ParisWinged(m, new Vec3(0f, 55f, -58f), 2.6f, ParisGold, 6);
        Props.Beam(m, new Vec3(-1.6f, 61f, -57.6f), new Vec3(1.6f, 61f, -57.6f), 0.35f, ParisGold);
        foreach (float x in new[] { -26f, 26f })
            m.Blob(new Vec3(x, 43.6f, -58f), new Vec3(0.7f, 1.6f, 1.4f), ParisBronze, 8);
        // Windows run 88 units toward −Z along the 90-deep block, and MathF.Sign(x) points each
        // normal outward along ±x.
        foreach (float x in new[] { -36f, 36f })
            ParisWindows(m, new Vec3(x, 0f, 0f), -Vec3.UnitZ, 88f, 4f, 24f, 5f, 6.5f, 1.8f, 4f, new Vec3(MathF.Sign(x), 0, 0), dark);
    });

    private static List<VertexPositionColorNormal> ParisPantheon => _parisPantheon ??= Make(m =>
    {
        // The Panthéon (1790), the national mausoleum: the hilltop Greek cross, a deep Corinthian
        // portico on a stepped podium, and the steep dome over its colonnaded drum with a small
        // lantern and cross, up Rue Soufflot.
        Color stone = new(226, 218, 196), dark = new(80, 78, 74);
        m.Box(new Vec3(-22, -7f, -88), new Vec3(22, 30f, 0), stone);          // nave
        // The transept is centred at z −43, the z of the dome anchor dm, so the dome sits over the
        // crossing.
        m.Box(new Vec3(-40, -7f, -60), new Vec3(40, 30f, -26), stone);         // transept
        foreach (float yy in new[] { 26f, 30f })
            m.Box(new Vec3(-22.4f, yy - .6f, -88.4f), new Vec3(22.4f, yy, .4f), Color.Lerp(stone, Color.Black, .05f)); // moulding bands
        m.Box(new Vec3(-40.4f, 29.4f, -60.4f), new Vec3(40.4f, 30f, -25.6f), Color.Lerp(stone, Color.Black, .05f));
        // Unlike the opera, higher steps stop shorter: at k = 0 the step tops at y 0.5 and reaches
        // z 22, while at k = 3 it tops at 1.55 and reaches only 19.3.
        for (int k = 0; k < 4; k++) m.Box(new Vec3(-24, -7, 0), new Vec3(24, .5f + k * .35f, 22 - k * .9f), stone);
        CityParts.Columns(m, -18, 18, 19.5f, 1.6f, 21f, 6, 1.25f, stone); // three rows of portico columns
        CityParts.Columns(m, -18, 18, 12f, 1.6f, 21f, 6, 1.25f, stone);
        CityParts.Columns(m, -18, 18, 4.5f, 1.6f, 21f, 6, 1.25f, stone);
        m.Box(new Vec3(-20, 22.6f, 0), new Vec3(20, 26, 21.5f), stone);
        Pediment(m, -20, 20, 26, 8.5f, 0, 21.5f, stone);                      // west pediment
        // The darker carved tympanum set into the pediment.
        m.Block(new[] { new Vec3(-16, 26.6f, 21.55f), new Vec3(16, 26.6f, 21.55f), new Vec3(16, 26.6f, 21.6f), new Vec3(-16, 26.6f, 21.6f), new Vec3(-.2f, 32.6f, 21.55f), new Vec3(.2f, 32.6f, 21.55f), new Vec3(.2f, 32.6f, 21.6f), new Vec3(-.2f, 32.6f, 21.6f) }, Color.Lerp(stone, Color.Black, .18f));
        m.Quad(new Vec3(-8, 2, .06f), new Vec3(8, 2, .06f), new Vec3(8, 16, .06f), new Vec3(-8, 16, .06f), dark, Vec3.UnitZ); // great portal void
        Vec3 dm = new(0f, 30f, -43f);
        Props.Cylinder(m, dm, 15f, 5f, stone, 20, -1f);                       // drum
        Props.Cylinder(m, dm + new Vec3(0, 5, 0), 13f, 14f, stone, 20, -1f);  // upper drum
        // Twenty-four columns at radius 15.2 run from the lower drum's top at 5 to 18, where the
        // 16-radius ring caps them up to 19.6.
        for (int k = 0; k < 24; k++) { float ph = k * MathF.PI * 2 / 24; Props.Cylinder(m, dm + new Vec3(MathF.Cos(ph) * 15.2f, 5f, MathF.Sin(ph) * 15.2f), .6f, 13f, stone, 6, -1f); } // peristyle
        Props.Cylinder(m, dm + new Vec3(0, 18, 0), 16f, 1.6f, stone, 24, -1f);
        for (int k = 0; k < 20; k++) { // drum windows
            float ph = k * MathF.PI * 2 / 20; Vec3 n = new(MathF.Cos(ph), 0, MathF.Sin(ph));
            // (−n.Z, 0, n.X) is the horizontal tangent at ph. Each window is 1.6 wide, spans
            // heights 8 to 15, and faces out along n at radius 13.05, just outside the upper drum.
            m.Quad(dm + n * 13.05f + new Vec3(-n.Z, 0, n.X) * .8f + new Vec3(0, 8, 0), dm + n * 13.05f - new Vec3(-n.Z, 0, n.X) * .8f + new Vec3(0, 8, 0), dm + n * 13.05f - new Vec3(-n.Z, 0, n.X) * .8f + new Vec3(0, 15, 0), dm + n * 13.05f + new Vec3(-n.Z, 0, n.X) * .8f + new Vec3(0, 15, 0), dark, n);
        }
        // This attic lifts the stack from 19.6 to 23.6, where the dome starts; at 17 high the
        // dome's apex is at 40.6, just above the lantern base at 40.4.
        Props.Cylinder(m, dm + new Vec3(0, 19.6f, 0), 13.5f, 4f, stone, 20, -1f);
        CityParts.Dome(m, dm + new Vec3(0, 23.6f, 0), 13.2f, 17f, new Color(205, 205, 200), 20, 6);
        // Eight thin columns at radius 2.9 ring the 2.4-radius lantern core, and both end at 44.9,
        // where the cap dome starts.
        for (int k = 0; k < 8; k++) { float ph = k * MathF.PI * 2 / 8; Props.Cylinder(m, dm + new Vec3(MathF.Cos(ph) * 2.9f, 40.4f, MathF.Sin(ph) * 2.9f), .25f, 4.5f, stone, 5, -1f); }
        Props.Cylinder(m, dm + new Vec3(0, 40.4f, 0), 2.4f, 4.5f, stone, 10, -1f);
        CityParts.Dome(m, dm + new Vec3(0, 44.9f, 0), 3.1f, 3f, new Color(205, 205, 200), 10, 3);
        Props.Beam(m, dm + new Vec3(0, 47.5f, 0), dm + new Vec3(0, 52.5f, 0), .35f, new Color(200, 180, 120));
        Props.Beam(m, dm + new Vec3(-1.4f, 51, 0), dm + new Vec3(1.4f, 51, 0), .35f, new Color(200, 180, 120));
    });
}
