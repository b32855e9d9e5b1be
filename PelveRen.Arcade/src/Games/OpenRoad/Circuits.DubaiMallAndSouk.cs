using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits {
    // ---- Dubai Mall arm: a long flat hall, walls on both long sides and a wall at the far end --
    static List<VertexPositionColorNormal> DubaiMall => _dubaiMall ??= Make(m => {
        // This lambda runs only on the first read; after that ??= returns the cached list.
        var pale = new Color(234, 220, 192);
        var dark = new Color(198, 178, 145);
        var frame = new Color(85, 125, 155);
        var trim = new Color(245, 245, 242);
        // Floor, walls and ceiling.
        m.Box(new Vector3(-85, 0, -55), new Vector3(85, 27,  30), pale, new Color(214, 210, 200));
        // The cornice overhangs the hall by 1 on every side. Its top, 28.2, is where the roof
        // pyramids stand.
        m.Box(new Vector3(-86, 27, -56), new Vector3(86, 28.2f, 31), dark);
        // Bays start every 7 from -84, so 24 bays fit the 170-wide front, each with a mullion
        // centred on its left edge.
        for (float x = -84; x < 84; x += 7) {
            // boutique windows with a thin grille
            m.Quad(new Vector3(x + 1, 1, 30.05f), new Vector3(x + 6, 1, 30.05f), new Vector3(x + 6, 6, 30.05f), new Vector3(x + 1, 6, 30.05f), frame, Vector3.UnitZ);
            m.Quad(new Vector3(x + 2, 11, 30.05f), new Vector3(x + 5, 11, 30.05f), new Vector3(x + 5, 23, 30.05f), new Vector3(x + 2, 23, 30.05f), Color.Lerp(frame, pale, 0.35f), Vector3.UnitZ);
            m.Box(new Vector3(x - 0.5f, 0, 30), new Vector3(x + 0.5f, 27, 30.6f), dark);     // mullion between bays
        }
        m.Box(new Vector3(-85, 8, 30), new Vector3(85, 9, 30.7f), dark); // marble band
        for (int s = -1; s <= 1; s += 2) { // side walls, windows facing each other over the floor
            // 85.05 puts the windows just off the side faces at x = ±85, so they don't share a
            // plane with the wall. The normal points away from the hall along x.
            float x = s * 85.05f;
            var n = new Vector3(s, 0, 0);
            // z = -53 to 25 in steps of 7 gives 12 bays on each side wall.
            for (float z = -53; z < 28; z += 7) {
                m.Quad(new Vector3(x, 1, z + 1), new Vector3(x, 1, z + 6), new Vector3(x, 6, z + 6), new Vector3(x, 6, z + 1), frame, n);
                m.Quad(new Vector3(x, 11, z + 2), new Vector3(x, 11, z + 5), new Vector3(x, 23, z + 5), new Vector3(x, 23, z + 2), Color.Lerp(frame, pale, 0.35f), n);
                m.Box(new Vector3(x - 0.3f, 0, z - 0.5f), new Vector3(x + 0.3f, 27, z + 0.5f), dark);
            }
            m.Box(new Vector3(x - 0.35f, 8, -55), new Vector3(x + 0.35f, 9, 30), dark);
        }
        // Dubai Mall shopfront sign, close in the rider's face
        m.Box(new Vector3(-20, 0, 30), new Vector3(20, 34, 38), frame);
        for (float x = -18; x <= 18; x += 4) m.Box(new Vector3(x - 0.3f, 0, 38), new Vector3(x + 0.3f, 34, 38.3f), trim);
        m.Box(new Vector3(-21, 34, 29), new Vector3(21, 36, 39), trim);
        m.Box(new Vector3(-28, 8, 38), new Vector3(28, 9.2f, 45), trim);              // canopy at boutique-door height
        foreach (float x in new[] { -26f, 26 }) Props.Beam(m, new Vector3(x, 0, 44), new Vector3(x, 8, 44), 0.8f, trim);
        m.Box(new Vector3(-19, 26, 38.3f), new Vector3(19, 32, 38.5f), new Color(40, 35, 30)); // illuminated sign face
        DubaiText(m, "THE DUBAI MALL", new Vector3(0, 29, 38.5f), 0.42f, DubaiGold);
        // Glass pyramids on the roof.
        for (float x = -65; x <= 65; x += 26)
            foreach (float z in new[] { -30f, 5 })
                m.Cone(new Vector3(x, 28.2f, z), 9, 7, 4, frame, MathHelper.PiOver4);

        // Palms behind the windows and the Emirates flag between the boutiques.
        var rng = new Random(9);
        // A step of 16 gives x = -80 to 80. Dropping |x| <= 30 removes -16, 0 and 16, which leaves
        // eight palms clear of the canopy at x = ±28.
        for (float x = -80; x <= 80; x += 16)
            if (MathF.Abs(x) > 30) CityParts.Tree(m, new Vector3(x, 0.3f, 36), CityTree.Palm, 1.3f, rng, Color.Green);
        foreach (float x in new[] { -34f, 34 }) CityParts.FlagPole(m, new Vector3(x, 0.3f, 42), 0, FlagKind.Emirates);
    });

    // ---- Gold souk: cloth-roofed alleys lined with sandstone and teak ribs ------------
    static List<VertexPositionColorNormal> DubaiGoldSouk => _dubaiSouk ??= Make(m => {
        var stone = DubaiCoral;
        var wood = DubaiTeak;
        var metal = new Color(55, 38, 28);
        foreach (float cx in new[] { -7.7f, 7.7f }) {
            m.Box(new Vector3(cx - 1.6f, 0, -2), new Vector3(cx + 1.6f, 13.5f, 2), stone);
            // Three merlons 0.7 wide at 1.2 spacing cover the pier top from cx - 1.6 to cx + 1.5.
            for (int i = 0; i < 3; i++) m.Box(new Vector3(cx - 1.6f + i * 1.2f, 13.5f, -2), new Vector3(cx - 0.9f + i * 1.2f, 14.6f, 2), stone);
            // shop arch through each wall, facing into the alley
            foreach (float sign in new[] { 2.05f, -2.05f }) {
                m.Quad(new Vector3(cx - 1.1f, 1.6f, sign), new Vector3(cx + 1.1f, 1.6f, sign), new Vector3(cx + 1.1f, 4.6f, sign), new Vector3(cx - 1.1f, 4.6f, sign), DubaiGold, new Vector3(0, 0, sign));
                CityParts.ArchOpening(m, cx - 0.6f, cx + 0.6f, 6.5f, 8.5f, sign, metal, pointed: true);
            }
        }
        m.Box(new Vector3(-9.3f, 10, -1.6f), new Vector3(9.3f, 13.5f, 1.6f), stone); // lintel bridging the gap
        // Six equal slices of 12.2/6 ≈ 2.03 fill the gap between the inner pier faces at x = ±6.1.
        // Each slice runs from SoukArchHeight at its two ends down to y 10, the lintel's underside.
        for (int i = 0; i < 6; i++) {
            float x = -6.1f + i * 12.2f / 6, x2 = x + 12.2f / 6;
            m.Block(new[] { new Vector3(x, SoukArchHeight(x), -1.4f), new Vector3(x2, SoukArchHeight(x2), -1.4f), new Vector3(x2, SoukArchHeight(x2), 1.4f), new Vector3(x, SoukArchHeight(x), 1.4f),
                new Vector3(x, 10, -1.4f), new Vector3(x2, 10, -1.4f), new Vector3(x2, 10, 1.4f), new Vector3(x, 10, 1.4f) }, stone);
        }
        // The board runs from the lintel face at z 1.6 out to z 1.8, and the text sits on that
        // same far plane.
        m.Box(new Vector3(-6.4f, 10.6f, 1.6f), new Vector3(6.4f, 12.9f, 1.8f), metal);
        DubaiText(m, "GOLD SOUK", new Vector3(0, 11.75f, 1.8f), 0.22f, DubaiGold);
        // teak ribs at intervals down both sides
        for (float z = -3.5f; z >= -15; z -= 3.5f)
            foreach (int s in new[] { -1, 1 }) {
                Props.Beam(m, new Vector3(s * 7.1f, 0, z), new Vector3(s * 7.1f, 6.2f, z), 0.35f, wood);
                Props.Beam(m, new Vector3(s * 7.1f, 6.2f, z), new Vector3(s * 7.1f * 0.5f, 8, z), 0.3f, wood);
                Props.Beam(m, new Vector3(s * 7.1f * 0.5f, 8, z), new Vector3(0, 8.6f, z), 0.3f, wood);
            }
        // canvas awning over the alley, on both sides
        foreach (int s in new[] { -1, 1 }) {
            // The canvas sits 0.2 above each rib segment (6.2 to 6.4, 8 to 8.2, 8.6 to 8.8), so
            // the ribs stay under the cloth.
            m.Quad(new Vector3(s * 7.1f, 6.4f, -2), new Vector3(s * 7.1f * 0.5f, 8.2f, -2), new Vector3(s * 7.1f * 0.5f, 8.2f, -15), new Vector3(s * 7.1f, 6.4f, -15), new Color(190, 150, 100), Vector3.UnitY);
            m.Quad(new Vector3(s * 7.1f * 0.5f, 8.2f, -2), new Vector3(0, 8.8f, -2), new Vector3(0, 8.8f, -15), new Vector3(s * 7.1f * 0.5f, 8.2f, -15), new Color(175, 135, 90), Vector3.UnitY);
        }
        // pendant lamps along the awning valley
        for (float z = -5f; z > -15; z -= 5f) {
            // The cord starts at 8.6, the ribs' ridge height, and ends at 7.2, the top of the lamp
            // box.
            Props.Beam(m, new Vector3(0, 8.6f, z), new Vector3(0, 7.2f, z), 0.04f, metal);
            m.Box(new Vector3(-0.25f, 6.6f, z - 0.25f), new Vector3(0.25f, 7.2f, z + 0.25f), new Color(250, 210, 120));
        }
    });

    // ---- Al Fahidi fort: crenellated walls, a round tower, a watchtower, a studded gate ------
    static List<VertexPositionColorNormal> DubaiFort => _dubaiFort ??= Make(m => {
        var wall = new Color(218, 196, 158);
        var cool = Color.Lerp(wall, Color.Black, 0.12f);
        var dark = new Color(60, 45, 35);
        // Four walls round a courtyard, crenellated along the top.
        foreach (float z in new[] { 14.6f, -22 })
            m.Box(new Vector3(-21, 0, z), new Vector3(21, 7.5f, z + 1.4f), wall);
        foreach (float x in new[] { -21f, 19.6f }) m.Box(new Vector3(x, 0, -22), new Vector3(x + 1.4f, 7.5f, 16), wall);
        // The floor slab fills exactly to the inner wall faces (x ±19.6, z -20.6 to 14.6) and
        // spans y 0.3 to 0.5.
        m.Box(new Vector3(-19.6f, 0.3f, -20.6f), new Vector3(19.6f, 0.5f, 14.6f), new Color(225, 205, 165));
        // Merlons sit on the wall centrelines, 14.6 + 0.7 and -22 + 0.7, so each is centred on the
        // 1.4-thick wall.
        for (float x = -20.4f; x < 20.5f; x += 2.2f)
            foreach (float zz in new[] { 15.3f, -21.3f }) {
                m.Box(new Vector3(x, 7.5f, zz - 0.6f), new Vector3(x + 1.1f, 8.6f, zz + 0.6f), wall);
                m.Cone(new Vector3(x + 0.55f, 8.6f, zz), 0.6f, 0.6f, 6, wall, 0);
            }
        // ±20.3 are the centres of the side walls.
        for (float z = -21.4f; z < 15.5f; z += 2.2f)
            foreach (float x in new[] { -20.3f, 20.3f }) m.Box(new Vector3(x - 0.6f, 7.5f, z), new Vector3(x + 0.6f, 8.6f, z + 1.1f), wall);
        // Main gateway with a merlon parapet over its door.
        m.Box(new Vector3(-3.4f, 0, 16), new Vector3(3.4f, 9.6f, 17.2f), wall);
        for (int i = 0; i < 3; i++) m.Box(new Vector3(-3.4f + i * 2.5f, 9.6f, 16), new Vector3(-2.2f + i * 2.5f, 10.8f, 17.2f), wall);
        // 17.25 is just in front of the gateway face at 17.2, and the studs then stand 0.1 proud
        // of the door.
        m.Quad(new Vector3(-2.2f, 0.3f, 17.25f), new Vector3(2.2f, 0.3f, 17.25f), new Vector3(2.2f, 5.6f, 17.25f), new Vector3(-2.2f, 5.6f, 17.25f), DubaiTeak, Vector3.UnitZ);
        for (float y = 1f; y < 5.5f; y += 0.9f)
            for (float x = -1.9f; x < 2f; x += 0.75f)
                m.Box(new Vector3(x - 0.07f, y - 0.07f, 17.25f), new Vector3(x + 0.07f, y + 0.07f, 17.35f), DubaiGold);
        // A bar down the middle of the door and slits along the front wall.
        Props.Beam(m, new Vector3(0, 0.3f, 17.3f), new Vector3(0, 5.6f, 17.3f), 0.1f, dark);
        // Slits go every 4.5 from -18 to 18. The |x| > 4 test drops only x = 0, keeping them off
        // the gateway, which spans ±3.4.
        for (float x = -18f; x < 19; x += 4.5f)
            if (MathF.Abs(x) > 4) m.Quad(new Vector3(x - 0.2f, 4, 16.05f), new Vector3(x + 0.2f, 4, 16.05f), new Vector3(x + 0.2f, 6, 16.05f), new Vector3(x - 0.2f, 6, 16.05f), dark, Vector3.UnitZ);
        // A round tower with a crenellated top and the flag.
        var tower = new Vector3(20, 0, 15);
        Props.Cylinder(m, tower, 5, 15, cool, topRadius: 4.3f);
        // The ring is placed at y 15 and the merlons and flag at 15.6, 0.6 higher, so each piece
        // stacks on the one below.
        Props.Cylinder(m, tower + new Vector3(0, 15, 0), 4.5f, 0.6f, wall);
        for (int i = 0; i < 10; i++) {
            float a = i * MathHelper.TwoPi / 10;
            Vector3 b = tower + new Vector3(MathF.Cos(a) * 4f, 15.6f, MathF.Sin(a) * 4f);
            m.Box(b - new Vector3(0.5f, 0, 0.5f), b + new Vector3(0.5f, 1.2f, 0.5f), wall);
        }
        foreach (float y in new[] { 6f, 11f })
            m.Quad(tower + new Vector3(-0.3f, y, 4.8f), tower + new Vector3(0.3f, y, 4.8f), tower + new Vector3(0.3f, y + 1.6f, 4.75f), tower + new Vector3(-0.3f, y + 1.6f, 4.75f), dark, Vector3.UnitZ);
        CityParts.FlagPole(m, tower + new Vector3(0, 15.6f, 0), 0, FlagKind.Emirates);
        // A watchtower with a stepped parapet in the far corner.
        var tw = new Vector3(-18, 0, -19);
        m.Box(tw - new Vector3(4, 0, 4), tw + new Vector3(4, 13, 4), cool);
        // i = -3.6, -1.2, 1.2 and 3.6 give four merlons each on the +z and +x faces only.
        for (float i = -3.6f; i < 3.7f; i += 2.4f) {
            m.Box(tw + new Vector3(i, 13, 3.2f), tw + new Vector3(i + 1.2f, 14.2f, 4), wall);
            m.Box(tw + new Vector3(3.2f, 13, i), tw + new Vector3(4, 14.2f, i + 1.2f), wall);
        }
        m.Quad(tw + new Vector3(-0.8f, 9, 4.05f), tw + new Vector3(0.8f, 9, 4.05f), tw + new Vector3(0.8f, 11, 4.05f), tw + new Vector3(-0.8f, 11, 4.05f), dark, Vector3.UnitZ);
        // Quarters: a tall house with a dark-screened upper window, and a verandah beside it.
        m.Box(new Vector3(4, 0, -20.6f), new Vector3(9, 11, -16), wall);
        m.Box(new Vector3(4.6f, 7.5f, -16.05f), new Vector3(8.4f, 10.5f, -15.95f), dark);
        m.Box(new Vector3(-12, 3.4f, -20.6f), new Vector3(2, 3.7f, -15), new Color(170, 135, 90)); // verandah floor
        // Two planks in front of the gate with a rail above each.
        foreach (float bx in new[] { -5.5f, 5.5f }) {
            m.Box(new Vector3(bx - 0.5f, 0.3f, 19f), new Vector3(bx + 0.5f, 0.9f, 20.6f), DubaiTeak);
            Props.Beam(m, new Vector3(bx, 1.05f, 18.6f), new Vector3(bx, 1.35f, 22f), 0.42f, new Color(45, 45, 48));
        }
        // An abra moored beside the fort.
        DubaiHull(m, new Vector3(35, 3, 10), 16, 4.6f, 1.4f, DubaiTeak, new Color(170, 125, 80), dhow: false);
        m.Box(new Vector3(29, 0, 8), new Vector3(41, 1.6f, 12), new Color(150, 145, 135)); // a skipper's platform to moor by
        Props.Beam(m, new Vector3(36, 4.5f, 10), new Vector3(37, 14, 10), 0.25f, DubaiTeak);
    });
}
