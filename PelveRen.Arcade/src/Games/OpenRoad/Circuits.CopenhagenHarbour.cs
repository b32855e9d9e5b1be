/*
 * Builds the vertex lists for a Copenhagen circuit's landmarks and groups of cyclists. Each
 * landmark property is cached: the first read runs Make with a lambda that adds boxes, sloped
 * blocks, cones, cylinders, beams and blobs on a MeshBuilder in local coordinates, and stores the
 * result in a backing field that later reads return. CphRider and CphCargoRider place one rider
 * relative to an anchor point, and CphCyclists combines them into three groups. Curves are drawn
 * as chains of short beams: Bezier and the local Spire and Twist functions give the points,
 * sampled at evenly spaced t.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>Circuit scenery: the Kastellet fortress, the Little Mermaid, the Holmen opera hall, the Black Diamond, Vor Frelsers Kirke, the Stock Exchange, Christiansborg and the city's cyclists.</summary>
public static partial class Circuits
{
    /// <summary>
    /// Only the first read calls Make, because ??= assigns _kastellet only while it is null; every
    /// later read returns that same list.
    /// </summary>
    private static List<VertexPositionColorNormal> Kastellet => _kastellet ??= Make(m =>
    {
        var green = new Color(95, 150, 75);
        // The eight corners give a mound 120 by 60 at ground level that narrows to 110 by 52 at
        // height 6, so its sides slope inward.
        m.Block(
            [new(-60f, 0f, -10f), new(60f, 0f, -10f), new(60f, 0f, -70f), new(-60f, 0f, -70f),
            new(-55f, 6f, -14f), new(55f, 6f, -14f), new(55f, 6f, -66f), new(-55f, 6f, -66f)], green);
        // two barracks
        foreach (var z in new[] { -30f, -50f })
        {
            m.Box(new(-40f, 6f, z - 4f), new(10f, 13f, z + 4f), new Color(185, 60, 45));
            CityParts.Roof(m, -40f, 10f, z - 4f, z + 4f, 13f, 3.5f, .4f, new Color(150, 60, 45));
            // The windows are set at z + 4.05, just in front of the barrack's front face at z + 4,
            // so they do not share a plane with it.
            Windows(m, -39f, 9f, 7.5f, 12f, z + 4.05f, 3f, 3f, 1f, 1.6f, new Color(245, 240, 230));
        }
        // a round tower with a conical cap
        Props.Cylinder(m, new(0f, 6f, -40f), 3f, 7f, new Color(240, 236, 228), 8, 2.2f);
        m.Cone(new(0f, 13f, -40f), 2.6f, 2.6f, 8, new Color(70, 60, 55));
    });

    private static List<VertexPositionColorNormal> LittleMermaid => _mermaid ??= Make(m =>
    {
        var bronze = new Color(70, 110, 95);
        m.Blob(new(0f, -.5f, -1f), new(3f, 2.4f, 2.6f), new Color(120, 115, 110), 7);   // granite
        m.Blob(new(.2f, 1.6f, -1f), new(1.6f, .6f, 1.1f), bronze, 2);                   // tail
        // The torso is a tapered block, 1.0 by 0.6 at height 1.7 narrowing to 0.7 by 0.4 at height
        // 3.1, and it sits on the tail blob.
        m.Block(
            [new(-.5f, 1.7f, -1.3f), new(.5f, 1.7f, -1.3f), new(.5f, 1.7f, -.7f), new(-.5f, 1.7f, -.7f),
            new(-.35f, 3.1f, -1.2f), new(.35f, 3.1f, -1.2f), new(.35f, 3.1f, -.8f), new(-.35f, 3.1f, -.8f)], bronze);
        m.Blob(new(.05f, 3.45f, -.9f), new(.28f, .34f, .3f), bronze, 3);                // head
    });

    private static List<VertexPositionColorNormal> HolmenOpera => _holmen ??= Make(m =>
    {
        var stone = new Color(170, 170, 165);
        m.Box(new(-80f, -8f, -90f), new(80f, 2f, 10f), stone);                       // platform
        m.Box(new(-50f, 2f, -70f), new(50f, 30f, -12f), new Color(205, 195, 175));   // hall body
        // curved glass front
        for (var i = 0; i < 10; i++)
        {
            // The ten strips cover angles from -0.7 to 0.7 in steps of 0.14; for example, strip 0
            // starts at x = sin(-0.7) * 40 ≈ -25.8 and z = -12 + cos(0.7) * 12 ≈ -2.8, while the
            // centre angle 0 gives x 0 and z 0, so the front bulges forward in the middle.
            float j0 = -.7f + i * .14f, j1 = j0 + .14f;
            var a = new Vector3(MathF.Sin(j0) * 40f, 2f, -12f + MathF.Cos(j0) * 12f);
            var b = new Vector3(MathF.Sin(j1) * 40f, 2f, -12f + MathF.Cos(j1) * 12f);
            // Each strip is 26 high, from y 2 to 28, and every strip is given the fixed normal
            // UnitZ whatever its angle on the curve.
            m.Quad(a, b, b + new Vector3(0f, 26f, 0f), a + new Vector3(0f, 26f, 0f), new Color(120, 150, 170), Vector3.UnitZ);
        }
        // the flat roof canopy and the stage tower
        m.Box(new(-60f, 30f, -75f), new(60f, 33f, 8f), new Color(225, 225, 222));
        m.Box(new(-20f, 33f, -60f), new(20f, 42f, -20f), new Color(150, 145, 140));
    });

    private static List<VertexPositionColorNormal> BlackDiamond => _blackDiamond ??= Make(m =>
    {
        // a dark block whose top leans out toward the front
        var slab = new Color(30, 32, 38);
        // The footprint runs from z -24 to -4, while the top runs from z -26 to 2 and is 8 wider,
        // so the top overhangs the front by 6.
        m.Block([new(-30f, 0f, -24f), new(30f, 0f, -24f), new(30f, 0f, -4f), new(-30f, 0f, -4f),
                new(-34f, 24f, -26f), new(34f, 24f, -26f), new(34f, 24f, 2f), new(-34f, 24f, 2f)], slab);
        // The stripe follows the slanted front face, from z -4 at the base to z 2 at the top, but
        // sits 0.1 and 0.05 in front of it so the two surfaces do not coincide.
        m.Quad(new(-4f, 0f, -3.9f), new(4f, 0f, -3.9f), new(4.6f, 24f, 2.05f), new(-4.6f, 24f, 2.05f),
               new Color(150, 170, 190), Vector3.UnitZ);   // the pale stripe
    });

    private static List<VertexPositionColorNormal> VorFrelsers => _vorFrelsers ??= Make(m =>
    {
        // Church of Our Saviour: nave, brick tower, a dark spire with the gilded spiral winding up it, a ball and a pole on top
        m.Box(new(-12f, 0f, -50f), new(12f, 20f, -10f), DanishBrick);
        CityParts.Roof(m, -12f, 12f, -50f, -10f, 20f, 8f, .4f, Copper);
        m.Box(new(-6f, 0f, -10f), new(6f, 50f, 0f), DanishBrick);
        var dome = new Vector3(0f, 50f, -5f);
        Props.Cylinder(m, dome, 5f, 6f, new Color(35, 35, 38), 8, -1f);
        m.Cone(dome + new Vector3(0f, 6f, 0f), 4.6f, 34f, 8, new Color(35, 35, 38));
        // The spiral is 64 beam segments between consecutive samples of Spire, from t = 0 to t =
        // 1.
        for (int i = 0; i < 64; i++)
            Props.Beam(m, Spire(i / 64f), Spire((i + 1) / 64f), .45f, Gilt);
        // The ball at dome + 41 and the pole from 42 to 46 end at the same point as Spire(1), dome
        // + 46.
        m.Blob(dome + new Vector3(0f, 41f, 0f), new(1.3f, 1.3f, 1.3f), Gilt, 4);
        Props.Beam(m, dome + new Vector3(0f, 42f, 0f), dome + new Vector3(0f, 46f, 0f), .25f, Gilt);

        Vector3 Spire(float t)
        {
            // All four control points share the dome's X axis line and Z, so the curve keeps Z
            // fixed and swings only in X: outward near the base, the other way higher up.
            var p = Bezier(dome + new Vector3(0f, -9f, 0f), dome + new Vector3(3.5f, -9f, 0f), dome + new Vector3(-3.5f, 28f, 0f), dome + new Vector3(0f, 46f, 0f), t);
            // Scaling X by 1 - t pulls the curve onto the axis as t approaches 1; at t = 1, X is
            // 0, exactly on the pole.
            p.X *= 1f - t;   // tapers to the cross
            return p;
        }
    });

    /// <summary>The point at t on the cubic Bézier curve from a to d with control points b and c.</summary>
    static Vector3 Bezier(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float t)
    {
        float u = 1f - t;
        // Bernstein weights: at t = 0 this returns a, at t = 1 it returns d, and at t = 0.5 the
        // weights are 0.125, 0.375, 0.375 and 0.125.
        return a * (u * u * u) + b * (3f * u * u * t) + c * (3f * u * t * t) + d * (t * t * t);
    }

    private static List<VertexPositionColorNormal> Borsen => _borsen ??= Make(m =>
    {
        // the Stock Exchange: long brick front with granite pilasters, a row of gables, and four intertwined dragon tails spiralling a tall copper spire
        var granite = new Color(220, 200, 160);
        m.Box(new(-60f, 0f, -18f), new(60f, 11f, 0f), DanishBrick);
        // Pilasters stand every 4 units from x -58 to 58, 30 in all, each a thin granite box 0.2
        // deep on the front face at z 0.
        for (float x = -58f; x < 59f; x += 4f)
            m.Box(new(x - .2f, 0f, 0f), new(x + .2f, 11f, .2f), granite);
        Windows(m, -59f, 59f, 3f, 10f, .05f, 4f, 4f, 1.4f, 2.4f, new(60, 70, 80));
        CityParts.Roof(m, -60f, 60f, -18f, 0f, 11f, 6f, .4f, Copper);
        // Gables stand every 9 units from x -54 to 54, 13 in all, each a brick box topped by a
        // pediment of the same width.
        for (float x = -54f; x < 55f; x += 9f)
        {
            m.Box(new(x - 2.2f, 11f, -1.2f), new(x + 2.2f, 15f, .2f), DanishBrick);
            Pediment(m, x - 2.2f, x + 2.2f, 15f, 2.5f, -1.2f, .2f, granite);
        }

        // the spire: a copper base then four winding columns that interlace as they rise
        var at = new Vector3(0f, 17f, -9f);
        m.Box(at + new Vector3(-3f, -6f, -3f), at + new Vector3(3f, 2f, 3f), Copper);
        for (int strand = 0; strand < 4; strand++)
            for (int i = 0; i < 16; i++)
            {
                float a = i / 16f, c = (i + 1) / 16f;
                // The beam thickness shrinks with height, from 0.85 at the bottom segment to 0.7 *
                // (1 - 15/16) + 0.15 ≈ 0.19 at the last.
                Props.Beam(m, Twist(a, strand), Twist(c, strand), .7f * (1f - a) + .15f, Copper);
            }
        // The gilt pole continues from the point where all four strands meet, at + 18, up to at +
        // 22.
        Props.Beam(m, at + new Vector3(0f, 18f, 0f), at + new Vector3(0f, 22f, 0f), .2f, Gilt);

        Vector3 Twist(float t, int strand)
        {
            // The four strands start a quarter turn apart and each winds half a revolution, π,
            // while rising 18; the radius 3.2 * (1 - t) falls to 0 at t = 1, so all strands
            // converge at the top.
            float angle = strand * MathF.PI / 2f + t * MathF.PI;     // helix winding around the spire
            return new(at.X + MathF.Sin(angle) * 3.2f * (1f - t), at.Y + 18f * t, at.Z + MathF.Cos(angle) * 3.2f * (1f - t));
        }
    });

    private static List<VertexPositionColorNormal> Christiansborg => _christiansborg ??= Make(m =>
    {
        // the Danish parliament: a long neo-classical hall with a portico, and the tall square tower with its green copper roof
        var limestone = new Color(175, 172, 165);
        m.Box(new(-55f, 0f, -60f), new(55f, 26f, 0f), limestone);                    // main block
        Windows(m, -54f, 54f, 4f, 24f, .05f, 3.6f, 6f, 1.5f, 3.2f, new(70, 80, 90));
        CityParts.Columns(m, -14f, 14f, 1.5f, 0f, 18f, 8, .9f, limestone);          // portico
        CityParts.Roof(m, -55f, 55f, -60f, 0f, 26f, 10f, .5f, Copper);
        // the tower behind, square in plan, tall, and roofed in copper
        var tower = new Vector3(0f, 0f, -30f);
        // The tower stacks as follows: the shaft from 0 to 60, the copper band from 60 to 72, the
        // dome base at 72, the steeple cylinder at 78, the cone at 88, and the rings at 92, 97 and
        // 101.
        m.Box(tower + new Vector3(-9f, 0f, -9f), tower + new Vector3(9f, 60f, 9f), limestone);
        m.Box(tower + new Vector3(-8f, 60f, -8f), tower + new Vector3(8f, 72f, 8f), Copper);        // copper band
        CityParts.Dome(m, tower + new Vector3(0f, 72f, 0f), 7.5f, 6f, Copper, 12, 4);
        // the steeple, copper with gilded rings
        Props.Cylinder(m, tower + new Vector3(0f, 78f, 0f), 3f, 10f, Copper, 8, 1.4f);
        m.Cone(tower + new Vector3(0f, 88f, 0f), 1.6f, 14f, 8, Copper);
        foreach (var y in new[] { 92f, 97f, 101f })
            Props.Cylinder(m, tower + new Vector3(0f, y, 0f), 1.3f, 1.2f, Gilt, 8, .8f);
    });

    // a city cyclist on an upright bike, with an optional front basket and helmet
    private static void CphRider(MeshBuilder m, Vector3 at, Color coat, Color frame, Color legs, Color hair, bool basket, bool helmet)
    {
        var tyre = new Color(30, 30, 32);
        var skin = new Color(232, 196, 168);
        const float wheelR = .33f;
        // The loop value is used as the Z offset, so the two wheels sit at z ±0.55 and the bike
        // points along Z, with its front toward +Z.
        foreach (var x in new[] { -.55f, .55f })
            for (int i = 0; i < 8; i++)
            {
                // Each wheel is an octagon of eight beams with radius 0.33, centred at height
                // 0.34, with the step angle 2π / 8.
                float a = i * MathF.PI * 2f / 8f, b = (i + 1) * MathF.PI * 2f / 8f;
                Props.Beam(m, at + new Vector3(0f, .34f + MathF.Sin(a) * wheelR, x + MathF.Cos(a) * wheelR),
                              at + new Vector3(0f, .34f + MathF.Sin(b) * wheelR, x + MathF.Cos(b) * wheelR), .05f, tyre);
            }
        // The frame runs from the rear hub at z -0.55 to the bottom bracket at (0, 0.4, 0); from
        // there it rises to the saddle and to the head at z 0.44, and the fork reaches down to the
        // front hub at z 0.55.
        Props.Beam(m, at + new Vector3(0f, .34f, -.55f), at + new Vector3(0f, .4f, 0f), .05f, frame);
        Props.Beam(m, at + new Vector3(0f, .4f, 0f), at + new Vector3(0f, .98f, -.22f), .06f, frame);
        Props.Beam(m, at + new Vector3(0f, .4f, 0f), at + new Vector3(0f, .92f, .44f), .06f, frame);
        Props.Beam(m, at + new Vector3(0f, .98f, .44f), at + new Vector3(0f, .34f, .55f), .05f, frame);
        Props.Beam(m, at + new Vector3(0f, .98f, .44f), at + new Vector3(0f, 1.12f, .38f), .04f, tyre);
        Props.Beam(m, at + new Vector3(-.28f, 1.12f, .36f), at + new Vector3(.28f, 1.12f, .36f), .04f, tyre);
        m.Box(at + new Vector3(-.1f, .98f, -.32f), at + new Vector3(.1f, 1.04f, -.1f), tyre);
        if (basket) m.Box(at + new Vector3(-.18f, .9f, .52f), at + new Vector3(.18f, 1.15f, .82f), new Color(170, 130, 80));
        foreach (var s in new float[] { -.11f, .11f })
        {
            Props.Beam(m, at + new Vector3(s, 1.04f, -.18f), at + new Vector3(s * 1.1f, .8f, .14f), .13f, legs);
            // The right leg ends higher, at 0.5, than the left, at 0.3, which shows the pedals at
            // different heights.
            Props.Beam(m, at + new Vector3(s * 1.1f, .8f, .14f), at + new Vector3(s * 1.2f, s > 0 ? .5f : .3f, .02f), .11f, legs);
        }
        m.Block([at + new Vector3(-.17f, 1.0f, -.3f), at + new Vector3(.17f, 1.0f, -.3f), at + new Vector3(.17f, 1.0f, -.06f), at + new Vector3(-.17f, 1.0f, -.06f),
                at + new Vector3(-.2f, 1.6f, -.18f), at + new Vector3(.2f, 1.6f, -.18f), at + new Vector3(.2f, 1.6f, .04f), at + new Vector3(-.2f, 1.6f, .04f)], coat);
        foreach (var s in new float[] { -.22f, .22f })
            Props.Beam(m, at + new Vector3(s, 1.55f, -.06f), at + new Vector3(s * 1.2f, 1.13f, .34f), .1f, coat);
        m.Blob(at + new Vector3(0f, 1.76f, -.05f), new(.11f, .13f, .11f), skin, 1);
        // A helmet dome takes the place of the hair box, so a rider has exactly one of the two.
        if (helmet) CityParts.Dome(m, at + new Vector3(0f, 1.78f, -.06f), .14f, .13f, new Color(240, 240, 240), 8, 2);
        else m.Box(at + new Vector3(-.11f, 1.8f, -.17f), at + new Vector3(.11f, 1.9f, .04f), hair);
    }

    private static void CphCargoRider(MeshBuilder m, Vector3 at, Color coat, int paint)
    {
        // The cargo bike's body comes from the vehicle mesh for the given paint, moved to at; the
        // rider is added further back, near z -0.6, with the child and its red box ahead of the
        // rider.
        Props.Append(m, CityParts.VehicleMesh(Vehicle.CargoBike, paint), Matrix.CreateTranslation(at));
        foreach (var s in new float[] { -.11f, .11f })
        {
            Props.Beam(m, at + new Vector3(s, 1.05f, -.62f), at + new Vector3(s * 1.2f, .45f, -.4f), .13f, new Color(40, 50, 80));
        }
        m.Block([at + new Vector3(-.17f, 1.02f, -.72f), at + new Vector3(.17f, 1.02f, -.72f), at + new Vector3(.17f, 1.02f, -.5f), at + new Vector3(-.17f, 1.02f, -.5f),
                at + new Vector3(-.2f, 1.62f, -.6f), at + new Vector3(.2f, 1.62f, -.6f), at + new Vector3(.2f, 1.62f, -.38f), at + new Vector3(-.2f, 1.62f, -.38f)], coat);
        foreach (var s in new float[] { -.22f, .22f })
            Props.Beam(m, at + new Vector3(s, 1.56f, -.45f), at + new Vector3(s * 1.3f, 1.1f, .15f), .1f, coat);
        m.Blob(at + new Vector3(0f, 1.78f, -.48f), new(.11f, .13f, .11f), new Color(232, 196, 168), 2);
        m.Box(at + new Vector3(-.11f, 1.82f, -.6f), at + new Vector3(.11f, 1.92f, -.4f), new Color(150, 110, 60));
        m.Blob(at + new Vector3(0f, 1.15f, .75f), new(.12f, .14f, .12f), new Color(240, 200, 170), 3);   // the child in the box
        m.Box(at + new Vector3(-.14f, .9f, .62f), at + new Vector3(.14f, 1.05f, .88f), new Color(220, 60, 60));
    }

    /// <summary>
    /// Three groups, each spacing its riders along -Z, from 3.4 up to 8.6 apart, with small
    /// sideways offsets so they do not ride in a single line.
    /// </summary>
    private static List<VertexPositionColorNormal>[] CphCyclists => _cphCyclists ??=
    [
        Make(m =>
        {
            CphRider(m, new(.25f, .3f, 0f), new(40, 50, 70), new(30, 30, 34), new(30, 32, 40), new(200, 170, 110), true, false);
            CphRider(m, new(-.35f, .3f, -3.4f), new(200, 60, 50), new(30, 80, 140), new(40, 50, 80), new(60, 40, 30), false, true);
        }),
        Make(m =>
        {
            CphCargoRider(m, new(.1f, .3f, 0f), new(60, 110, 70), 1);
            CphRider(m, new(.3f, .3f, -4.2f), new(230, 225, 215), new(160, 30, 30), new(50, 50, 55), new(220, 190, 130), true, false);
            CphRider(m, new(-.3f, .3f, -8.6f), new(30, 30, 34), new(30, 30, 34), new(70, 80, 110), new(40, 30, 25), false, false);
        }),
        Make(m =>
        {
            CphRider(m, new(0f, .3f, 0f), new(220, 170, 50), new(40, 90, 150), new(40, 40, 50), new(120, 80, 50), false, true);
            // The child seat and the child use absolute coordinates, so they line up behind the
            // saddle only because this group's first rider sits at x 0, z 0.
            m.Box(new(-.18f, 1.05f, -.75f), new(.18f, 1.35f, -.45f), new(40, 40, 40));   // child seat
            m.Blob(new(0f, 1.5f, -.6f), new(.1f, .12f, .1f), new(240, 205, 175), 4);   // the child
            CphRider(m, new(.2f, .3f, -5f), new(110, 140, 170), new(30, 30, 34), new(30, 32, 40), new(220, 200, 150), true, false);
        }),
    ];
}
