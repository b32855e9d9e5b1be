/*
 * Builds two Tokyo scenery meshes as vertex lists: a bridge crossing a moat to a walled palace
 * plaza, and a brick station with pavilions and domed rotundas. Each property returns its cached
 * field and only calls Make on the first read, when the field is still null; after that the stored
 * list is returned without rebuilding. Make's lambda adds geometry to the builder m using m's own
 * shapes (Box, Block, Quad, Cone) and the shared Props, CityParts and Tokyo helpers. Heights are
 * on y, and the scenery extends from the promenade toward negative z.
 */
namespace PelveRen.Arcade.Games.OpenRoad;

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SR = SkyRings;

/// <summary>
/// Tokyo scenery meshes, built from the asset-free shared toolkit (Props, CityParts).
/// </summary>
public static partial class Circuits
{
    // ----- Tokyo Nijubashi: bridge + palace plaza + riverside promenade.

    static List<VertexPositionColorNormal> TokyoNijubashi => _tokyoNijubashi
        ??= Make(m =>
        {
            Color stone = new(186, 182, 172), deep = new(142, 140, 132), wall = new(246, 245, 240);
            Color water = new(58, 98, 104), lamp = new(45, 48, 50);

            // The moat outside the promenade.
            m.Box(new Vector3(-62, -0.6f, -46), new Vector3(62, 0.25f, -12), water);
            // Promenade kerb at grade (z -12..-11).
            m.Box(new Vector3(-62, 0, -12), new Vector3(62, 0.7f, -11), stone);
            // The bridge: a solid deck from z -12 to -44 at road height 5.6, built in thin slices whose
            // underside lifts into the two arches (the moat shows under them).
            const float archW = 8.5f;
            // Arch centres along z; each spans archW/2 = 4.25 either side (-17.25..-25.75 and
            // -30.25..-38.75), so the two never overlap and the first match in SoffitHeight is the
            // only one.
            float[] arches = { -21.5f, -34.5f };
            // Gives the deck's underside height at z: an elliptical curve peaking at 3.8 over an
            // arch centre and 0 elsewhere. For example, z = -19.375 gives d = 0.5 and a height of
            // 3.8 * sqrt(0.75), about 3.29.
            float SoffitHeight(float z)
            {
                foreach (float ax in arches)
                {
                    float d = MathF.Abs(z - ax) / (archW / 2f);
                    if (d < 1f)
                    {
                        return 3.8f * MathF.Sqrt(1f - d * d);
                    }
                }

                return 0f;
            }
            // The 32-unit deck does not divide into 0.75 steps, so the last slice starts at -43.5
            // and would end at -44.25 without the clamp on z2.
            for (float z = -12f; z > -44f; z -= 0.75f)
            {
                float z2 = MathF.Max(-44f, z - 0.75f);
                // The first four corners follow the soffit at both ends of the slice and the last
                // four are the flat top at 5.6. Each slice is therefore a wedge, and together the
                // slices trace the arch curve.
                m.Block([new(-10.5f, SoffitHeight(z), z), new(-1.5f, SoffitHeight(z), z), new(-1.5f, SoffitHeight(z2), z2), new(-10.5f, SoffitHeight(z2), z2),
                    new(-10.5f, 5.6f, z), new(-1.5f, 5.6f, z), new(-1.5f, 5.6f, z2), new(-10.5f, 5.6f, z2)],
                    stone);
            }
            // Approach ramp from the promenade (z -4) up to the deck (z -12).
            m.Block([new(-10.5f, 0, -12), new(-1.5f, 0, -12), new(-1.5f, 0, -4), new(-10.5f, 0, -4),
                new(-10.5f, 5.6f, -12), new(-1.5f, 5.6f, -12), new(-1.5f, 0.1f, -4), new(-10.5f, 0.1f, -4)],
                stone);
            // Parapet lines sit 0.2 inside the deck edges at x -10.5 and -1.5.
            foreach (float side in new[] { -10.3f, -1.7f })
            {
                // Handrail runs 1 unit above the deck along the full bridge length.
                Props.Beam(m, new Vector3(side, 6.6f, -12), new Vector3(side, 6.6f, -44), 0.3f, stone);
                // Posts every 2.2 units: the last one lands at -42.8, and the next step (-45) ends
                // the loop.
                for (float z = -12; z >= -44; z -= 2.2f)
                {
                    Props.Beam(m, new Vector3(side, 5.6f, z), new Vector3(side, 6.6f, z), 0.35f, stone);
                }
                // Japanese domed lamppost pairs over the road at intervals.
                foreach (float z in new[] { -14f, -28f, -42f })
                {
                    // Lamp pole rises 4 units from the deck top.
                    Props.Beam(m, new Vector3(side, 5.6f, z), new Vector3(side, 9.6f, z), 0.22f, lamp);
                    // Crossarm at y 9 carries the two side lanterns 0.7 either side of the pole.
                    Props.Beam(m, new Vector3(side, 9f, z - 0.7f), new Vector3(side, 9f, z + 0.7f), 0.1f, lamp);
                    foreach (float dz in new[] { -0.7f, 0f, 0.7f })
                    {
                        // The middle lantern sits on the pole top (9.6); the side ones sit on the
                        // crossarm (9.0).
                        float y = 5.6f + (dz == 0 ? 4.0f : 3.4f);
                        m.Box(new Vector3(side - 0.22f, y, z + dz - 0.22f),
                            new Vector3(side + 0.22f, y + 0.55f, z + dz + 0.22f), new Color(250, 240, 200));
                        // Caps the 0.55-tall lantern box at its top, rotated a quarter turn
                        // relative to the box.
                        m.Cone(new Vector3(side, y + 0.55f, z + dz), 0.3f, 0.3f, 4, lamp, MathF.PI / 4f);
                    }
                }
            }

            // Palace-side plaza off the bridge end (z -70..-44), with a white wall and tiled coping.
            m.Block(
            [
                new(-62, -1, -44), new(62, -1, -44), new(62, -1, -70), new(-62, -1, -70),
                new(-62, 12, -47.5f), new(62, 12, -47.5f), new(62, 12, -70), new(-62, 12, -70)
            ], deep);
            // White wall stands on the plaza block's top edge at y 12, so it rises above the moat.
            m.Box(new Vector3(-62, 12, -48.2f), new Vector3(62, 13.8f, -47.4f), wall);
            // Coping overhangs the wall by 0.2 to 0.3 on each side.
            m.Box(new Vector3(-62.2f, 13.8f, -48.5f), new Vector3(62.2f, 14.3f, -47.1f), JapanTiles);
            // Watchtower guarding the bridge end.
            m.Box(new Vector3(-9.4f, 0, -48), new Vector3(-2.6f, 11, -43.8f), deep);
            // Door panel is 0.05 in front of the tower face at z -43.75, so it draws over the face
            // rather than inside it.
            m.Quad(new Vector3(-8.4f, 5.6f, -43.75f), new Vector3(-3.6f, 5.6f, -43.75f),
                new Vector3(-3.6f, 10, -43.75f), new Vector3(-8.4f, 10, -43.75f),
                new Color(70, 52, 40), Vector3.UnitZ);
            CityParts.Roof(m, -10.2f, -1.8f, -48, -43.4f, 11f, 1.4f, 0.8f, JapanTiles, 0.3f);
            // Belt of pines along the palace wall, leaving the watchtower and the pagoda clear.
            for (float sx = -56f; sx < 60; sx += 10f)
            {
                // Skips any tree within 8 of x -6, the watchtower at -9.4..-2.6, and any tree from
                // 16 to 40, the pagoda at 20..36. Of -56, -46, … 54 this drops -6, 24 and 34.
                if (MathF.Abs(sx - -6f) > 8.0f && (sx < 16 || sx > 40))
                {
                    // Each position gets a distinct final argument (sx + 200).
                    TokyoPineTree(m, new Vector3(sx, 12, -54), 1.3f, (int)sx + 200);
                }
            }
            // Two-tier pagoda on the plaza court.
            m.Box(new Vector3(20, 12, -60), new Vector3(36, 18, -50), wall);
            // A dark base course covers the lowest 1.4 of the pagoda's lower storey.
            m.Box(new Vector3(20, 12, -60), new Vector3(36, 13.4f, -50), new Color(70, 70, 72));
            CityParts.Roof(m, 20, 36, -60, -50, 18f, 2.2f, 1.6f, JapanTiles, 0.5f);
            m.Box(new Vector3(23, 19, -58), new Vector3(33, 23, -52), wall);
            CityParts.Roof(m, 23, 33, -58, -52, 23f, 3f, 1.4f, JapanTiles, 0.6f);
            // Windows sit 0.05 in front of the pagoda face at z -50.
            foreach (float vx in new[] { 22.5f, 26.5f, 30.5f, 34.5f })
            {
                m.Quad(new Vector3(vx - 0.6f, 15, -49.95f), new Vector3(vx + 0.6f, 15, -49.95f),
                    new Vector3(vx + 0.6f, 16.4f, -49.95f), new Vector3(vx - 0.6f, 16.4f, -49.95f),
                    new Color(50, 50, 52), Vector3.UnitZ);
            }

            // Low hall at the east end of the plaza court.
            m.Box(new Vector3(36, 12, -58), new Vector3(58, 16, -52), wall);
            CityParts.Roof(m, 36, 58, -58, -52, 16f, 1.8f, 1.2f, JapanTiles);

            // Pines lining the riverside promenade.
            foreach ((float bx, float bz) in new (float, float)[] { (-52, -4), (-40, -7), (-8, -5), (6, -8),
                                                (19, -3), (33, -7), (47, -4), (58, -8) })
            {
                // Offset 300 keeps these arguments from matching any in the wall row (144..254).
                TokyoPineTree(m, new Vector3(bx, 0, bz), 1.2f, (int)bx + 300);
            }
        });
    /// <summary>
    /// Built lazily and cached in the same way as TokyoNijubashi.
    /// </summary>
    static List<VertexPositionColorNormal> TokyoStation => _tokyoStation
        ??= Make(m =>
        {
            Color brick = new(170, 76, 56), stone = new(234, 228, 216), dark = new(60, 62, 68);
            Color trim = new(55, 66, 80), green = new(110, 150, 130);
            // The headhouse: the long brick office range with stone cornice courses, window rows and a
            // pitched roof; four pavilions along it, the central entrance block with its arch, and the
            // two domed rotundas.
            m.Box(new Vector3(-75, 0, -22), new Vector3(75, 17, 0), brick);
            // Each cornice course is 0.15 proud of the brick on every side and 0.8 tall.
            foreach (float band in new[] { 0f, 5.6f, 11.2f, 16.2f })
            {
                m.Box(new Vector3(-75.15f, band, -22.15f), new Vector3(75.15f, band + 0.8f, 0.15f), stone);
            }
            TokyoWindowRows(m, -75, 75, 0.15f, 3.6f, 1.6f, 3.2f, stone, trim, [1.6f, 7.2f, 12.4f]);
            // Roof covers the whole range from z -22 to 0 at the 17-unit eaves.
            CityParts.Roof(m, -75, 75, -22, 0, 17f, 4.5f, 0.6f, dark);
            // Pavilions stand taller (20) than the range and project to z 2.5, forward of its
            // front face at 0.
            foreach (float bx in new[] { -73f, -32f, 32f, 73f })
            {
                m.Box(new Vector3(bx - 5f, 0, -23), new Vector3(bx + 5f, 20, 2.5f), brick);
                m.Box(new Vector3(bx - 5.15f, 18.6f, -23.15f), new Vector3(bx + 5.15f, 19.4f, 2.65f), stone);
                TokyoWindowRows(m, bx - 5, bx + 5, 2.5f, 3.4f, 1.4f, 3f, stone, trim, [7.2f, 12.4f]);
                // Only the front of each pavilion, from z -8 to 2.9, gets its own roof; behind it
                // lies the range roof.
                CityParts.Roof(m, bx - 5.4f, bx + 5.4f, -8f, 2.9f, 20f, 6f, 0.4f, dark);
            }
            // Central entrance block is wider, deeper and reaches z 4, further forward than the
            // pavilions.
            m.Box(new Vector3(-13, 0, -24), new Vector3(13, 19, 4), brick);
            foreach (float band in new[] { 5.6f, 11.2f, 18.2f })
            {
                m.Box(new Vector3(-13.15f, band, -24.15f), new Vector3(13.15f, band + 0.8f, 4.15f), stone);
            }
            TokyoWindowRows(m, -13, 13, 4f, 3.25f, 1.6f, 3.2f, stone, trim, [7.2f, 12.4f]);
            CityParts.ArchOpening(m, -3, 3, 0.2f, 3.2f, 4.05f, new Color(40, 40, 44), pointed: false);
            CityParts.Roof(m, -13.4f, 13.4f, -24.4f, 4.4f, 19f, 9f, 0.6f, dark);
            // Rotundas centre on x ±55, z -6, each a 22-unit square block, 21 tall.
            foreach (float rx in new[] { -55f, 55f })
            {
                Vector3 c = new(rx, 0, -6);
                m.Box(c + new Vector3(-11, 0, -11), c + new Vector3(11, 21, 11), brick);
                foreach (float band in new[] { 5.6f, 11.2f, 20.2f })
                {
                    m.Box(c + new Vector3(-11.15f, band, -11.15f), c + new Vector3(11.15f, band + 0.8f, 11.15f), stone);
                }
                TokyoWindowRows(m, rx - 11, rx + 11, 5f, 3.6f, 1.6f, 3.2f, stone, trim, [7.2f, 12.4f]);
                CityParts.ArchOpening(m, rx - 4.5f, rx + 4.5f, 0.2f, 5.2f, 5.06f, new Color(40, 40, 44), pointed: false);
                Props.Cylinder(m, c + new Vector3(0, 21, 0), 12.4f, 2.4f, stone, 8);
                CityParts.Dome(m, c + new Vector3(0, 23.4f, 0), 12f, 13f, dark, 8, 4);
                // Eight stone blocks ring the dome at radius 9.6. The half step puts them at
                // 22.5°, 67.5° and so on, off the axes.
                for (int i = 0; i < 8; i++)
                {
                    float a = (i + 0.5f) * MathHelper.TwoPi / 8f;
                    Vector3 u = new(MathF.Cos(a), 0, MathF.Sin(a));
                    m.Box(c + u * 9.6f + new Vector3(-0.8f, 26, -0.8f), c + u * 9.6f + new Vector3(0.8f, 28.4f, 0.8f), stone);
                }
                // Lantern drum above the main dome, topped by a small green cupola and a finial
                // beam reaching y 44.
                Props.Cylinder(m, c + new Vector3(0, 36, 0), 2.2f, 2.6f, stone, 8);
                CityParts.Dome(m, c + new Vector3(0, 38.6f, 0), 2.5f, 2.2f, green, 8, 3);
                Props.Beam(m, c + new Vector3(0, 40.5f, 0), c + new Vector3(0, 44, 0), 0.25f, dark);
            }
        });
}
