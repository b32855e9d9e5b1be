/*
 * Builds the landmark meshes for the OpenRoad circuits. Each property creates its vertex list once
 * through Make and stores it in a backing field with ??=, so later reads return the same list.
 * Each lambda is handed a mesh builder m and composes the landmark from Box, Quad, Block and Blob
 * primitives plus helpers on Props, CityParts and other classes. Coordinates are local to the
 * landmark: the metro entrance and steps are a few units across, while the Rio hills span
 * hundreds. The favela draws from a fixed-seed Random, so its layout is the same on every build.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    private static List<VertexPositionColorNormal> ParisMetro => _parisMetro ??= Make(m =>
    {
        var ironGreen = new Color(50, 92, 70);
        var brass = new Color(200, 170, 90);
        m.Box(new Vector3(-2.6f, 0, -1.1f), new Vector3(2.6f, 0.34f, 1.1f), new Color(110, 108, 104));   // platform
        m.Box(new Vector3(-2.4f, 0.34f, -0.9f), new Vector3(2.4f, 0.36f, 0.9f), new Color(28, 28, 32));   // tunnel rail
        // Five slats 0.1 wide at 0.5 spacing. Their 0.355 to 0.365 band straddles the rail top at
        // 0.36, so they show through it.
        for (var i = 0; i < 5; i++) m.Box(new Vector3(-2.4f + i * 0.5f, 0.355f, -0.9f), new Vector3(-2.3f + i * 0.5f, 0.365f, 0.9f), new Color(60, 58, 56)); // sleepers

        // Delicate lattice canopy over the platform.
        foreach (var z in new[] { -1.05f, 1.05f })
        {
            Props.Beam(m, new Vector3(-2.6f, 1.25f, z), new Vector3(2.6f, 1.25f, z), 0.07f, ironGreen);
            Props.Beam(m, new Vector3(-2.6f, 0.5f, z), new Vector3(2.6f, 0.5f, z), 0.05f, ironGreen);
            // Posts fall at -2.4, -1.6, … 2.4, seven per side. The 2.5 limit rather than 2.4 keeps
            // the last post even if float accumulation lands it slightly above 2.4.
            for (float x = -2.4f; x <= 2.5f; x += 0.8f)
            {
                Props.Beam(m, new Vector3(x, 0.34f, z), new Vector3(x, 1.25f, z), 0.06f, ironGreen);
                m.Box(new Vector3(x + 0.25f, 0.70f, z - 0.03f), new Vector3(x + 0.55f, 1.05f, z + 0.03f), brass); // tiles
            }
        }
        // Closes the canopy at the x = -2.6 end; the arches stand at the other end, x = 2.6.
        Props.Beam(m, new Vector3(-2.6f, 1.25f, -1.05f), new Vector3(-2.6f, 1.25f, 1.05f), 0.07f, ironGreen);

        // Two guide arches with the torch swoop signature.
        foreach (var z in new[] { -1.05f, 1.05f })
        {
            var foot = new Vector3(2.6f, 0.34f, z);
            // Scaling z pulls each arch inward. With z = 1.05 the crest sits at z 0.9975 and the
            // torch at z 0.63, which gives the swoop toward the centre.
            var crest = new Vector3(2.6f, 2.6f, z * 0.95f);
            var torch = new Vector3(2.5f, 3.3f, z * 0.6f);
            Props.Beam(m, foot, crest, 0.11f, ironGreen);
            Props.Beam(m, crest, torch, 0.10f, ironGreen);
            // The flame sits 0.15 below the torch point and is nudged 0.05 toward the centre line.
            // The last argument is 1 for the +z arch and 2 for the -z arch.
            m.Blob(torch + new Vector3(0, -0.15f, -MathF.Sign(z) * 0.05f), new Vector3(0.16f, 0.26f, 0.16f), new Color(245, 120, 40), z > 0 ? 1 : 2);
        }

        // Hanging lantern cage (suspended glass) between the arches.
        m.Box(new Vector3(2.55f, 2.35f, -0.85f), new Vector3(2.65f, 2.7f, 0.85f), ironGreen);
        // The glass panel extends past the frame on the outer x side (2.68 against 2.65), so it
        // shows in front of it.
        m.Box(new Vector3(2.62f, 2.4f, -0.8f), new Vector3(2.68f, 2.65f, 0.8f), new Color(232, 200, 110));
        // Bars start at -0.7 in 0.13 steps while below 0.7. That gives 11 bars, 0.07 wide, on the
        // outer face at x 2.68 to 2.7.
        for (var v = -0.7f; v < 0.7f; v += 0.13f) m.Box(new Vector3(2.68f, 2.46f, v), new Vector3(2.7f, 2.59f, v + 0.07f), ironGreen);
    });

    private static List<VertexPositionColorNormal> SugarLoaf => _sugarLoaf ??= Make(m =>
    {
        // Pão de Açúcar.
        var basePt = new Vector3(0, -12, -120);
        // The base sits at y -12, so the foot of the rock is buried below ground level.
        CityParts.Dome(m, basePt, 110, 300, Granite, 16, 7);
        m.Blob(basePt + new Vector3(0, 30, 0), new Vector3(125, 45, 120), Forest, 4);
        // Morro da Urca and a green shoulder in the foreground.
        var urcaBase = new Vector3(230, -12, -10);
        CityParts.Dome(m, urcaBase, 110, 190, Color.Lerp(Granite, Forest, 0.5f), 14, 5);
        m.Blob(urcaBase + new Vector3(0, 40, 0), new Vector3(118, 60, 115), Forest, 5);
        // Cable car between – towers and a bright cabin on dark cables.
        var t1 = urcaBase + new Vector3(0, 186, 0);
        var t2 = basePt + new Vector3(0, 296, 0);
        // Two parallel cables 4 units apart along z.
        foreach (var off in new[] { -2f, 2f })
            Props.Beam(m, t1 + new Vector3(0, 0, off), t2 + new Vector3(0, 0, off), 0.4f, new Color(60, 60, 60));
        // The cabin hangs 40% of the way from Urca and 6 below the cables. With t1 (230,174,-10)
        // and t2 (0,284,-120) the lerp gives (138,218,-54), and the cabin centre is (138,212,-54).
        var cab = Vector3.Lerp(t1, t2, 0.4f) - new Vector3(0, 6, 0);
        m.Box(cab - new Vector3(3f, 2.5f, 2.5f), cab + new Vector3(3f, 2.5f, 2.5f), new Color(230, 230, 225)); // cabin
        // The window band is 0.05 wider than the cabin in x and z, so it shows through the cabin
        // walls between y cab-0.5 and cab+1.6.
        m.Box(cab - new Vector3(3.05f, 0.5f, 2.55f), cab + new Vector3(3.05f, 1.6f, 2.55f), new Color(70, 90, 110)); // windows
        // Pylon pillbox tops.
        m.Box(t2 - new Vector3(8f, 0, 6), t2 + new Vector3(8f, 6, 6), new Color(220, 220, 215));
        m.Box(t1 - new Vector3(8f, 0, 6), t1 + new Vector3(8f, 6, 6), new Color(220, 220, 215));
    });

    private static List<VertexPositionColorNormal> Corcovado => _corcovado ??= Make(m =>
    {
        var stone = new Color(232, 230, 222);
        var basePt = new Vector3(0, -30, -160);
        CityParts.Dome(m, basePt, 200, 330, Forest, 16, 6);
        m.Blob(basePt + new Vector3(30, 120, 30), new Vector3(150, 140, 150), Color.Lerp(Forest, Color.Black, 0.1f), 6);
        // Plinth, cross base, statue.
        Props.Cylinder(m, basePt + new Vector3(0, 300, 0), 26, 32, Granite, 10, 12f);
        var plinth = basePt + new Vector3(0, 330, 0);
        // A 10 by 10 by 10 pedestal on top of the cylinder, which starts 300 up the hill.
        m.Box(plinth + new Vector3(-5, 0, -5), plinth + new Vector3(5, 10, 5), stone);
        // The first four corners form the bottom ring and the next four the top ring, in matching
        // order. The robe tapers from 9 by 6 at y 10 to 6.8 by 4.8 at y 52.
        m.Block(new[]
        {
            plinth + new Vector3(-4.5f, 10, -3f), plinth + new Vector3(4.5f, 10, -3f), plinth + new Vector3(4.5f, 10, 3f), plinth + new Vector3(-4.5f, 10, 3f),
            plinth + new Vector3(-3.4f, 52, -2.4f), plinth + new Vector3(3.4f, 52, -2.4f), plinth + new Vector3(3.4f, 52, 2.4f), plinth + new Vector3(-3.4f, 52, 2.4f),
        }, stone);
        // The arms are a 52-wide bar spanning y 46 to 52, level with the top of the tapered body.
        m.Box(plinth + new Vector3(-26, 46, -2), plinth + new Vector3(26, 52, 2), stone);
        m.Blob(plinth + new Vector3(0, 57, 0), new Vector3(3f, 4f, 3f), stone, 3);
    });

    private static List<VertexPositionColorNormal> SelaronSteps => _selaron ??= Make(m =>
    {
        // Escadaria Selarón: steep steps climbing away from the viewer.
        var tiles = new[]
        {
            new Color(210, 40, 40), new Color(250, 205, 40), new Color(40, 150, 80),
            new Color(40, 90, 190), new Color(235, 235, 230),
        };
        // Each step i lies 0.45 further back and 0.28 higher, and runs solid down to the ground.
        // For i = 2 the box spans z -1.35 to -0.9 with its top at 0.84. Treads cycle through the
        // first four colours. The plinths below are ten boxes per side, 1.8 deep, rising 1.12
        // each.
        for (var i = 0; i < 40; i++)
        {
            // The riser of step i spans h to h+0.28. Step i-1 ends at exactly h, so the riser
            // covers the exposed front face. The 0.01 offset keeps it from z-fighting with the box
            // face.
            float depth = -i * 0.45f, h = i * 0.28f;
            m.Box(new Vector3(-3f, 0, depth - 0.45f), new Vector3(3f, h + 0.28f, depth),
                  tiles[i % 4]);
            // Risers face the viewer.
            m.Quad(new Vector3(-3f, h, depth + 0.01f), new Vector3(3f, h, depth + 0.01f),
                   new Vector3(3f, h + 0.28f, depth + 0.01f), new Vector3(-3f, h + 0.28f, depth + 0.01f),
                   tiles[(i * 3 + 1) % tiles.Length], Vector3.UnitZ);
        }
        // Plinths either side.
        foreach (var side in new[] { -3.5f, 3.5f })
            for (var i = 0; i < 10; i++)
                m.Box(new Vector3(side - 0.5f, 0, -i * 1.8f - 1.8f), new Vector3(side + 0.5f, 3 + i * 1.12f + 1.5f, -i * 1.8f),
                      tiles[(i + (side > 0 ? 2 : 0)) % tiles.Length]);
    });

    private static List<VertexPositionColorNormal> ArcosDaLapa => _arcos ??= Make(m =>
    {
        // Arcos da Lapa: white arches carrying a tram.
        var stucco = new Color(246, 244, 236);
        var shadow = new Color(80, 85, 80);
        // The tram deck is 120 long, 1.6 thick at y 17, and spans z -4 to 0 like every other part
        // of the aqueduct.
        m.Box(new Vector3(-60, 17, -4), new Vector3(60, 17 + 1.6f, 0), stucco);
        // There are 16 piers at 8-unit spacing. Because 8 is exact in float, the pier at 60 is
        // included.
        for (float b = -60; b <= 60; b += 8f)
        {
            // Each pier is stepped: 2.8 wide up to y 9, then 2.2 wide up to the deck.
            m.Box(new Vector3(b - 1.4f, 0, -4), new Vector3(b + 1.4f, 9, 0), stucco);
            m.Box(new Vector3(b - 1.1f, 9, -4), new Vector3(b + 1.1f, 17, 0), stucco);
        }
        // The strict < 60 limit gives the 15 bays between neighbouring piers.
        for (float b = -60; b < 60; b += 8f)
        {
            // Six wedges cover each half circle in PI/6 steps, centred at b+4, midway between
            // piers. For the lower arch, s = 0 gives x0 = b+1.4, exactly the lower pier's face.
            // Each wedge fills from the curve up to y 9.
            for (var s = 0; s < 6; s++)
            {
                var a0 = s * MathF.PI / 6; var a1 = (s + 1) * MathF.PI / 6;
                var x0 = b + 4 - MathF.Cos(a0) * 2.6f; var x1 = b + 4 - MathF.Cos(a1) * 2.6f;
                m.Block(new[]
                {
                    new Vector3(x0, 6.4f + MathF.Sin(a0) * 2.6f, -4), new Vector3(x1, 6.4f + MathF.Sin(a1) * 2.6f, -4),
                    new Vector3(x1, 6.4f + MathF.Sin(a1) * 2.6f, 0), new Vector3(x0, 6.4f + MathF.Sin(a0) * 2.6f, 0),
                    new Vector3(x0, 9, -4), new Vector3(x1, 9, -4), new Vector3(x1, 9, 0), new Vector3(x0, 9, 0),
                }, stucco);
                // Radius 2.9 puts the springing at b+1.1, the upper pier's face. The centre at
                // 14.1 puts the crown at 17, where the deck begins.
                var xa = b + 4 - MathF.Cos(a0) * 2.9f; var xb = b + 4 - MathF.Cos(a1) * 2.9f;
                m.Block(new[]
                {
                    new Vector3(xa, 14.1f + MathF.Sin(a0) * 2.9f, -4), new Vector3(xb, 14.1f + MathF.Sin(a1) * 2.9f, -4),
                    new Vector3(xb, 14.1f + MathF.Sin(a1) * 2.9f, 0), new Vector3(xa, 14.1f + MathF.Sin(a0) * 2.9f, 0),
                    new Vector3(xa, 17, -4), new Vector3(xb, 17, -4), new Vector3(xb, 17, 0), new Vector3(xa, 17, 0),
                }, stucco);
            }
            // Shaded back wall inside each lower arch.
            m.Quad(new Vector3(b + 1.5f, 0, -3.9f), new Vector3(b + 6.5f, 0, -3.9f),
                   new Vector3(b + 6.5f, 6.4f, -3.9f), new Vector3(b + 1.5f, 6.4f, -3.9f), shadow, -Vector3.UnitZ);
        }
        // The tram is scaled by 0.8, turned 90° about Y, and placed at y 18.6, the deck top, at z
        // -2, the deck's mid-depth.
        Props.Append(m, CityParts.VehicleMesh(Vehicle.Tram, 1), Matrix.CreateScale(0.8f) *
                     Matrix.CreateRotationY(MathF.PI / 2) * Matrix.CreateTranslation(10, 18.6f, -2));
    });

    private static List<VertexPositionColorNormal> Favela => _favela ??= Make(m =>
    {
        // Favela overlook: a hillside of dense little houses in mixed
        // colours, some with blue water tanks on the roof.
        var rng = new Random(11);
        var bricks = new[]
        {
            new Color(190, 100, 60), new Color(200, 110, 70), new Color(170, 90, 60),
            new Color(240, 200, 60), new Color(80, 150, 200), new Color(230, 120, 140),
            new Color(120, 190, 120), new Color(245, 240, 230),
        };
        // The slope itself, climbing away down the road.
        m.Block(new[]
        {
            new Vector3(-75, 0, 0), new Vector3(75, 0, 0), new Vector3(75, 0, -140), new Vector3(-75, 0, -140),
            new Vector3(-75, 0.5f, 0), new Vector3(75, 0.5f, 0), new Vector3(75, 70, -140), new Vector3(-75, 70, -140),
        }, new Color(120, 110, 80));
        // Rows step back 7 to 9 units from z -4 until they pass -136, inside the 140-deep slope.
        for (float d = -4; d > -136; d -= 7f + (float)rng.NextDouble() * 2f)
        {
            for (float x = -70; x < 68; x += 5f + (float)rng.NextDouble() * 3f)
            {
                // This follows the slope's top surface, which rises 70 over 140 of depth. For d =
                // -70, floorY is 35.
                var floorY = (-d / 140f) * 70f;
                var w = 4f + (float)rng.NextDouble() * 2.5f;
                var depth = 5f + (float)rng.NextDouble() * 2f;
                // Height is 3, 5.8 or 8.6, since Next(3) returns 0, 1 or 2.
                var h = 3f + rng.Next(3) * 2.8f;
                var wall = bricks[rng.Next(bricks.Length)];
                // The box starts 3 below floorY, so its base sinks into the sloped ground. A water
                // tank is added to about 40% of roofs.
                m.Box(new Vector3(x, floorY - 3, d - depth), new Vector3(x + w, floorY + h, d), wall);
                // Door: a dark panel on the road-facing wall.
                m.Quad(new Vector3(x + w * 0.3f, floorY + h * 0.4f, d + 0.02f), new Vector3(x + w * 0.6f, floorY + h * 0.4f, d + 0.02f),
                       new Vector3(x + w * 0.6f, floorY + h * 0.75f, d + 0.02f), new Vector3(x + w * 0.3f, floorY + h * 0.75f, d + 0.02f),
                       new Color(50, 50, 55), Vector3.UnitZ);
                // Rooftop water tank.
                if (rng.NextDouble() < 0.4)
                    Props.Cylinder(m, new Vector3(x + w / 2, floorY + h, d - depth / 2), 0.7f, 1.1f, new Color(40, 90, 170), 6, -1);
            }
        }
    });

    /// <summary>
    /// Forwards to ParisLandmarks.Fan with the Brazil flag kind.
    /// </summary>
    private static void RioFigure(MeshBuilder m, Vector3 foot, float yaw, Random rng, Color? wearing = null)
        => ParisLandmarks.Fan(m, foot, yaw, rng, FlagKind.Brazil, wearing);

    private static List<VertexPositionColorNormal> RioCalcadao => _rioCalcadao ??= Make(m =>
    {
        // Copacabana: the black-and-white wavy mosaic of the promenade.
        var tile = new Color(38, 36, 36);
        var pave = new Color(236, 232, 222);
        // The paving strip is 160 long and 4.8 wide, with its top at y 1.85.
        m.Box(new Vector3(-80, 1.5f, -2.4f), new Vector3(80, 1.85f, 2.4f), pave);
        // The wave repeats every 3.2 units along x and swings 0.45 either side of each band's
        // centre line.
        const float Wave = 3.2f, Amp = 0.45f;
        foreach (var col in new[] { -1.6f, 0f, 1.6f })
            for (float x = -80f; x < 80f - .01f; x += .5f)
            {
                // The y0 and y1 values are z offsets. At x = 0.8 the sine is 1, so band col sits
                // at col+0.45. Each band is 0.64 wide and lies at 1.86, just above the paving. The
                // .01 margin stops float drift from adding a segment past x 80.
                var y0 = col + Amp * MathF.Sin(x / Wave * MathF.Tau);
                var y1 = col + Amp * MathF.Sin((x + .5f) / Wave * MathF.Tau);
                m.Quad(new Vector3(x, 1.86f, y0 - .32f), new Vector3(x + .5f, 1.86f, y1 - .32f),
                       new Vector3(x + .5f, 1.86f, y1 + .32f), new Vector3(x, 1.86f, y0 + .32f), tile, Vector3.UnitY);
            }
    });

    private static List<VertexPositionColorNormal> RioPosto => _rioPosto ??= Make(m =>
    {
        // Lifeguard post: a white tower with a blue band, a windowed cabin
        // on top and the Brazilian flag flying.
        m.Box(new Vector3(-3.5f, 0, -3f), new Vector3(3.5f, 3.7f, 3f), RioWhite);
        // The blue band covers the top metre of the base and sits 0.05 proud of it.
        m.Box(new Vector3(-3.55f, 2.7f, -3.05f), new Vector3(3.55f, 3.7f, 3.05f), RioBlue);
        // The door quad is at 3.06, in front of both the wall at 3 and the band at 3.05.
        m.Quad(new Vector3(-1, .5f, 3.06f), new Vector3(1, .5f, 3.06f), new Vector3(1, 2.5f, 3.06f),
               new Vector3(-1, 2.5f, 3.06f), new Color(60, 70, 80), Vector3.UnitZ);
        // The column starts at 3.7; 3.7 plus the 3.4 given here makes 7.1, where the cabin box
        // begins.
        Props.Cylinder(m, new Vector3(0, 3.7f, 0), 1.2f, 3.4f, RioWhite, 10, -1);
        m.Box(new Vector3(-2.6f, 7.1f, -2.6f), new Vector3(2.6f, 9.5f, 2.6f), RioWhite);
        foreach (var side in new[] { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
        {
            // Swapping x and z turns each face direction into its horizontal sideways axis: UnitZ
            // gives UnitX, and UnitX gives UnitZ. Each window spans ±2.2 along that axis.
            var n = new Vector3(side.Z, 0, side.X);
            // The 2.62 offset places the window 0.02 outside the cabin faces at 2.6, between y 7.8
            // and 9.0.
            var c = side * 2.62f + new Vector3(0, 7.8f, 0);
            m.Quad(c - n * 2.2f, c + n * 2.2f, c + n * 2.2f + new Vector3(0, 1.2f, 0),
                   c - n * 2.2f + new Vector3(0, 1.2f, 0), new Color(70, 110, 140), side);
        }
        m.Box(new Vector3(-3f, 9.5f, -3f), new Vector3(3f, 9.9f, 3f), RioBlue);
        m.Box(new Vector3(-3.3f, 4.5f, 3f), new Vector3(3.3f, 5.9f, 3.3f), RioWhite);
        // The text is centred at y 5.2 within the 4.5 to 5.9 sign board, on its front face at z
        // 3.3.
        DubaiText(m, "POSTO", new Vector3(0, 5.2f, 3.3f), .2f, RioBlue);
        // The flagpole runs from the roof top at 9.9 up to 15.5. Flag hangs from its top, reaching
        // 2.4 along x and 1.7 down.
        Props.Beam(m, new Vector3(2.2f, 9.9f, 0), new Vector3(2.2f, 15.5f, 0), .1f, Color.White);
        CityParts.Flag(m, new Vector3(2.2f, 15.5f, 0), new Vector3(2.4f, 0, 0), new Vector3(0, -1.7f, 0), FlagKind.Brazil, false);
        // Stand by the door and a red cooler beside it.
        foreach (var side in new[] { -0.6f, 0.6f })
            Props.Beam(m, new Vector3(side, .5f, 6), new Vector3(side, 2.9f, 6.4f), .12f, Color.White);
        // The stand's top rests on the two slanted legs drawn just above.
        m.Box(new Vector3(-.8f, 2.9f, 5.8f), new Vector3(.8f, 3.1f, 6.8f), RioYellow);
        m.Box(new Vector3(3, .5f, 4), new Vector3(3.6f, .65f, 6.4f), new Color(230, 60, 40));
    });

    private static List<VertexPositionColorNormal> Maracana => _maracana ??= Make(m =>
    {
        // Maracanã: a stadium bowl with coloured bands running along the seats.
        var wall = new Color(215, 214, 208);
        // The ring is centred on c, and every OvalStation point is measured from it.
        var c = new Vector3(0, 0, -95);
        var ring = new StadiumRing { c = c };
        var flags = new[] { new Color(40, 90, 180), new Color(250, 210, 40), new Color(40, 150, 80), new Color(240, 240, 240) };
        // There are 36 segments, and each one joins station i to station i+1.
        for (var i = 0; i < 36; i++)
        {
            // Summing the two stations and subtracting 2c gives their combined offset from the
            // centre. Zeroing Y leaves a horizontal normal pointing outward for the wall quad.
            var p0 = OvalStation(i, 0, 0, ref ring) + OvalStation(i + 1, 0, 0, ref ring) - c * 2; p0.Y = 0;
            m.Quad(OvalStation(i, 0, 0, ref ring), OvalStation(i + 1, 0, 0, ref ring), OvalStation(i + 1, 30, 0, ref ring), OvalStation(i, 30, 0, ref ring), wall, p0);
            Props.Beam(m, OvalStation(i, 0, 1, ref ring), OvalStation(i, 33, 1, ref ring), 1.2f, Color.Lerp(wall, Color.White, 0.3f)); // pillars
            m.Quad(OvalStation(i, 33, 2, ref ring), OvalStation(i + 1, 33, 2, ref ring), OvalStation(i + 1, 34, -32, ref ring), OvalStation(i, 34, -32, ref ring), new Color(245, 245, 242), Vector3.Up); // roof
            // Each colour covers three neighbouring segments and repeats every 12, so 36 segments
            // run the cycle three times. For i = 7, 7/3 = 2 selects the third colour.
            m.Quad(OvalStation(i, 28, -4, ref ring), OvalStation(i + 1, 28, -4, ref ring), OvalStation(i + 1, 4, -40, ref ring), OvalStation(i, 4, -40, ref ring), flags[i / 3 % flags.Length], Vector3.Up); // seat band
        }
        // The pitch is 110 by 80, centred on c, and sits a little above ground level.
        m.Box(c + new Vector3(-55, .3f, -40), c + new Vector3(55, .5f, 40), new Color(60, 150, 60)); // field
    });
}
