/*
 * Decorates route pieces with roadside scenery for a mountain climb, and builds the parts of a
 * suspension bridge that fall inside a given stretch. Alpe fills one piece that starts at route
 * distance s0. It places crowds, barriers, camper vans, numbered hairpin boards, a church with
 * flags at one hairpin, and resort chalets and a snow church in the zone of that name. Small
 * meshes come from HairpinSign, Camper, ResortChalet and SnowChurch, and the camper and church
 * meshes are kept in static caches after their first build. Alpe and Suspension place an object
 * only when its route distance lies inside the current piece's range, so neighbouring pieces do
 * not draw the same object twice. The shared state they read is _route, the detail level and
 * Night.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.OpenRoad;

public sealed partial class LandBuilder
{
    /// <summary>
    /// Each call to Alpe covers route distances from s0 up to, but not including, s0 + PieceLength.
    /// </summary>
    public const float PieceLength = 100f, RowStep = 5f, StartArch = 8f;
    private MeshBuilder glowMesh = null!;
    private List<Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture> cobbleMesh = null!;
    private LandPiece building = null!;
    private List<VertexPositionColorTexture> shadows = null!;

    private Route _route;
    private SkyTheme _theme;
    private float _finish;
    private RideStyle _style;
    private GraphicsLevel? _detailLevel;
    private readonly LandPiece _piece;
    private const float FarTree = 24f, BarriersBefore = 24f, BarriersAfter = 72f;
    /// <summary>
    /// FinishBefore sets how far before the Alpe d'Huez finish the snow church stands.
    /// </summary>
    private const float FinishBefore = 160f, FinishAfter = 24f, BoardLength = 6f;
    private const float ArchAt = 1100f, MoulinAt = 2240f, BasilicaAt = 3290f, IronTowerAt = 4480f;

    private void Alpe(LandPiece piece, Random rng, float s0, ZoneSpan zone)
    {
        // R returns a uniform float from a up to b, drawn from the piece's rng.
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        // intoLap is s0 measured from the start of the lap and lapStart is the route distance
        // where that lap starts, so lapStart plus a lap distance gives a route distance in this
        // ride.
        float intoLap = _route.LapAt(s0).Item2, lapStart = s0 - intoLap;
        // climbShare is 0 before the climb, 1 at its top, and for example 0.5 halfway up, which
        // gives a base crowd density of 2.4 - 0.6 = 1.8.
        var climbShare = Math.Clamp((intoLap - Circuits.AlpeClimbFrom) / Circuits.AlpeClimb, 0f, 1f);
        // Low graphics or below uses crowd detail 1 and higher levels use 2. Pieces at the finish
        // or on the final stretch add one more.
        var lod = _detail <= GraphicsLevel.Low ? 1 : 2;
        var hairpins = Circuits.AlpeHairpins;
        var last = hairpins.Length - 1;
        (var finishWorld, var finishSide) = Circuits.AlpeHairpin(last - 6);
        // intoLap + 50 is the middle of this 100 m piece; crowds thin within 300 m of the finish
        // hairpin.
        var hereFinish = MathF.Abs(intoLap + 50f - finishWorld) < 300f;
        // hereStretch is true in the last 1000 m of the climb.
        var hereStretch = intoLap > Circuits.AlpeClimbFrom + Circuits.AlpeClimb - 1000f;

        // Crowds begin on the piece that reaches the climb start, because any piece starting less
        // than one PieceLength before it passes the test.
        if (intoLap > Circuits.AlpeClimbFrom - PieceLength)
            foreach (var side in new[] { -1, 1 })
            {
                // Density is 0.6 at the finish and 0.8 on the final stretch. Elsewhere it falls
                // from 2.4 to 1.2 as the climb goes on.
                var dens = hereFinish ? 0.6f : hereStretch ? 0.8f : 2.4f - 1.2f * climbShare;
                Crowd(piece, rng, s0, side, 5.2f, (hereFinish || hereStretch) ? lod + 1 : lod, dens, hereFinish ? FlagKind.Netherlands : default,
                    hereFinish ? Orange : null);
            }
        if (hereStretch) Barriers(piece, s0);
        // At most one camper appears per piece, only on the climb and off the final stretch, with
        // a chance of 30% at low detail or 60% otherwise.
        if (intoLap > Circuits.AlpeClimbFrom && !hereStretch && rng.NextDouble() < (_detail <= GraphicsLevel.Low ? 0.30 : 0.60))
        {
            var u = s0 + R(10f, 90f);
            // The van stands 9 to 12 m out on a randomly chosen side, and it is dropped if that
            // spot is not free within 7 m.
            var v = (rng.Next(2) == 0 ? -1 : 1) * R(9f, 12f);
            if (_route.Free(u, v, 7f))
                Put(piece.Lit, Camper(rng.Next(4)), u, v,
                    Facing(_route.Forward(u)) + (rng.Next(2) == 0 ? 0f : MathF.PI), 1f);
        }
        // Each hairpin board stands 15 m before its hairpin, 5.4 m out on the side opposite to
        // side. Boards count down, so hairpin 0 shows hairpins.Length and the last one shows 1.
        for (var i = 0; i < hairpins.Length; i++)
        {
            (var world, var side) = Circuits.AlpeHairpin(i);
            var u = lapStart + world - 15f;
            // Only boards whose route distance falls inside this piece are built here.
            if (u < s0 || u >= s0 + PieceLength) continue;
            var v = -side * 5.4f;
            if (!_route.Free(u, v, 2f)) continue;
            var sign = new MeshBuilder();
            HairpinSign(sign, hairpins.Length - i);
            Props.Append(piece.Lit, sign.Vertices,
                At(u, v, TowardsRoad(u, -side) + 0.3f * side, 0f));
        }
        // The church and the flags are placed only on the piece that contains the finish hairpin.
        if (finishWorld + lapStart >= s0 && finishWorld + lapStart < s0 + PieceLength)
        {
            // The church stands 25 m past the hairpin and 26 m out on the side opposite
            // finishSide. It gets a shadow only when Stand reports that it was placed.
            var u = lapStart + finishWorld + 25f;
            var v = -finishSide * 26;
            var church = new MeshBuilder();
            church.Vertices.AddRange(Landmarks.Church);
            if (Stand(piece, church, null, u, v, TowardsRoad(u, -finishSide), 8f, 0.4f))
                Shadow(u, v, 8f, 18f);
            // Four flag poles are tried within 60 m of the hairpin and 7 to 11 m out, and any pole
            // whose spot is not free is skipped.
            for (var f = 0; f < 4; f++)
            {
                var u2 = lapStart + finishWorld + R(-60f, 60f);
                var v2 = -finishSide * R(7f, 11f);
                if (_route.Free(u2, v2, 9f))
                    CityParts.FlagPole(piece.Lit, _route.World(u2, v2, 0f),
                        Facing(_route.Forward(u2)) - MathF.PI / 2f, FlagKind.Netherlands);
            }
        }
        if (zone.Name == "ALPE D'HUEZ")
        {
            foreach (var side2 in new[] { -1, 1 })
            {
                var u = s0 + R(0f, 8f);
                // Chalets line both sides every 26 to 34 m, the first one within 8 m of s0. One
                // may start just before the piece end and reach past it.
                while (u < s0 + PieceLength)
                {
                    var m = new MeshBuilder();
                    var glow = new MeshBuilder();
                    ResortChalet(m, glow, R(18f, 26f), rng);
                    if (Stand(piece, m, glow, u, side2 * R(14f, 18f), TowardsRoad(u, side2), 6f, 0.6f))
                        Shadow(u, side2 * 22, 13f, 20f);
                    u += R(26f, 34f);
                }
            }
            {
                // The snow church stands FinishBefore (160 m) ahead of the zone finish, 40 m out
                // on the negative side.
                var finish = lapStart + Circuits.AlpeDHuez.Finish - FinishBefore;
                if (finish >= s0 && finish < s0 + PieceLength)
                {
                    var m = new MeshBuilder();
                    m.Vertices.AddRange(SnowChurch);
                    if (Stand(piece, m, null, finish, -40f, TowardsRoad(finish, -1), 12f, 0.4f))
                        Shadow(finish, -46f, 12f, 20f);
                }
            }
        }
    }

    // a numbered hairpin board on a post
    private static void HairpinSign(MeshBuilder m, int number)
    {
        // The board is a white frame with a blue face set just in front of it. It stands on a 2.2
        // m post, and the digits sit slightly in front of the face.
        Microsoft.Xna.Framework.Color
            paper = new(245, 245, 245), dark = new(20, 85, 200);
        Props.Beam(m, Vector3.Zero, new(0f, 2.2f, 0f), 0.1f, new Microsoft.Xna.Framework.Color(150, 150, 155));
        m.Box(new(-0.75f, 1.6f, 0.06f), new(0.75f, 2.7f, 0.1f), paper);
        m.Box(new(-0.68f, 1.67f, 0.1f), new(0.68f, 2.63f, 0.13f), dark);
        // digits, seven segment style
        var text = number.ToString();
        var w = 0.36f;
        var gap = 0.12f;
        // start centres the number. For two digits the width is 2·0.36 + 0.12 = 0.84, so start is
        // -0.42.
        var start = -(text.Length * w + (text.Length - 1) * gap) / 2f;
        for (var i = 0; i < text.Length; i++)
        {
            // Subtracting '0' turns the character into its digit value.
            Digit(m, text[i] - '0', new(start, 1.8f, 0.135f), w, 0.7f, paper);
            start += w + gap;
        }
    }

    /// <summary>
    /// Draws one seven-segment digit with its lower-left corner at at. Bit k of the mask turns on
    /// segment k, in the order given in the comment below.
    /// </summary>
    private static void Digit(MeshBuilder m, int digit, Vector3 at, float w, float h, Microsoft.Xna.Framework.Color color)
    {
        // segments: top, top right, bottom right, bottom, bottom left, top left, middle
        int[] on = [0b0111111, 0b0000110, 0b1011011, 0b1001111, 0b1100110, 0b1101101, 0b1111101, 0b0000111, 0b1111111, 0b1101111];
        // The clamp keeps any non-digit value inside the table, so a '-' (value -3) is drawn as 0.
        var mask = on[Math.Clamp(digit, 0, 9)];
        void Seg(int bit, float x0, float y0, float x1, float y1)
        {
            // Segments whose bit is clear are not drawn.
            if ((mask >> bit & 1) == 0) return;
            m.Quad(at + new Vector3(x0, y0, 0), at + new Vector3(x1, y0, 0), at + new Vector3(x1, y1, 0),
                at + new Vector3(x0, y1, 0), color, Vector3.UnitZ);
        }
        // Segment thickness is 22% of the width, about 0.08 for w = 0.36.
        var t = w * 0.22f;
        Seg(0, 0, h - t, w, h);        // top
        Seg(1, w - t, h / 2, w, h);    // top right
        Seg(2, w - t, 0, w, h / 2);    // bottom right
        Seg(3, 0, 0, w, t);            // bottom
        Seg(4, 0, 0, t, h / 2);        // bottom left
        Seg(5, 0, h / 2, t, h);        // top left
        Seg(6, 0, h / 2 - t / 2, w, h / 2 + t / 2);  // middle
    }

    // a camper van in one of four paints, with an awning and two chairs
    private static List<VertexPositionColorNormal> Camper(int paint) => _campers[paint] ??= Build(m =>
    {
        Microsoft.Xna.Framework.Color[] bodies =
            [new(40, 90, 170), new(200, 50, 40), new(60, 140, 80), new(240, 140, 30)];
        var cream = new Microsoft.Xna.Framework.Color(242, 242, 238);
        // These are the four wheels, two at the rear and two under the cab.
        foreach (var x in new[] { -1.05f, 1.05f })
            foreach (var z in new[] { -2.0f, 2.1f })
                m.Box(new(x - .12f, 0, z - .35f), new(x + .12f, .7f, z + .35f), new(30, 30, 32));
        // the box on wheels
        m.Box(new(-1.15f, .4f, -3.2f), new(1.15f, 3.0f, 2.2f), cream);
        // the cab
        m.Block([new(-1.1f, .4f, 2.2f), new(1.1f, .4f, 2.2f), new(1.1f, .4f, 3.3f),
                 new(-1.1f, .4f, 3.3f), new(-1.1f, 2.2f, 2.2f), new(1.1f, 2.2f, 2.2f),
                 new(1.1f, 1.4f, 3.2f), new(-1.1f, 1.4f, 3.2f)], cream);
        m.Box(new(-1.12f, 1.45f, 2.3f), new(1.12f, 2.05f, 2.9f), new(60, 75, 90)); // windscreen
        // the stripe, a side window and the awning
        m.Box(new(-1.17f, 1.0f, -3.2f), new(1.17f, 1.25f, 2.2f), bodies[paint]);
        m.Box(new(-1.17f, 1.6f, -2.6f), new(1.17f, 2.3f, -1.2f), new(60, 75, 90));
        // The awning runs 2.6 m up from the van side out to x = 3.2, and the legs at x = 3.15 hold
        // up its outer edge.
        m.Box(new(1.15f, 2.6f, -2.8f), new(3.2f, 2.65f, .8f), bodies[paint]);
        // two awning legs and two chairs
        foreach (var z in new[] { -2.7f, .7f })
            Props.Beam(m, new(3.15f, 0f, z), new(3.15f, 2.6f, z), .05f, new(180, 180, 180));
        foreach (var z in new[] { -1.6f, -.4f })
            m.Box(new(2f, 0, z - .25f), new(2.5f, .85f, z + .25f), new(40, 100, 160));
    });

    // a resort block with timber balconies, some windows lit at night
    private void ResortChalet(MeshBuilder m, MeshBuilder glow, float w, Random rng)
    {
        // The wall colour is a coin toss, and floors is 4 to 6 because Next excludes its upper
        // bound.
        var wall = rng.NextDouble() < .5 ? new Microsoft.Xna.Framework.Color(235, 228, 210) : new Microsoft.Xna.Framework.Color(210, 190, 160);
        var timber = new Microsoft.Xna.Framework.Color(120, 80, 50);
        var floors = rng.Next(4, 7);
        // For example, 5 floors give a block top at 2 + 5·2.9 = 16.5 m. The block spans z -14 to
        // 0, and the balconies hang off its +z face.
        var top = 2f + floors * 2.9f;
        m.Box(new(-w / 2, 0, -14f), new(w / 2, top, 0f), wall);
        for (var f = 0; f < floors; f++)
        {
            var y = 2f + f * 2.9f;
            // At night half the floors get a warm window in the glow mesh, and the rest get dark
            // glass in m. In daytime the && skips the rng draw, so the rng sequence after this
            // point differs between day and night.
            bool windowLit = Night && rng.NextDouble() < .5;
            (windowLit ? glow : m).Quad(new(-w / 2 + .6f, y + .3f, .04f), new(w / 2 - .6f, y + .3f, .04f),
                new(w / 2 - .6f, y + 2.3f, .04f), new(-w / 2 + .6f, y + 2.3f, .04f),
                windowLit ? new(255, 214, 150) : new(62, 78, 96), Vector3.UnitZ);
            // These boxes are the balcony floor slab and its front rail.
            m.Box(new(-w / 2, y - .1f, 0f), new(w / 2, y + .1f, 1.4f), timber);
            m.Box(new(-w / 2, y + .1f, 1.3f), new(w / 2, y + 1f, 1.4f), timber);
        }
        // The roof covers the block and the balcony depth, from z -14 to 1.4.
        CityParts.Roof(m, -w / 2, w / 2, -14f, 1.4f, top, 5f, 1.2f, new(85, 70, 60), 0f);
    }

    private static List<VertexPositionColorNormal>? _snowChurch;
    private static List<VertexPositionColorNormal>? _camel;

    /// <summary>A church with a cross, near the finish of the climb.</summary>
    private static List<VertexPositionColorNormal> SnowChurch => _snowChurch ??= Build(m =>
    {
        var grey = new Microsoft.Xna.Framework.Color(110, 115, 120);
        var white = new Microsoft.Xna.Framework.Color(225, 220, 210);
        m.Block([new(-11, 0, -24), new(11, 0, -24), new(11, 0, 0), new(-11, 0, 0),
                 new(-.4f, 18, -21), new(.4f, 18, -21), new(.4f, 18, -3), new(-.4f, 18, -3)], grey);
        m.Block([new(-9, 0, 0), new(9, 0, 0), new(9, 0, .3f), new(-9, 0, .3f),
                 new(-.3f, 16, -2.8f), new(.3f, 16, -2.8f), new(.3f, 16, -2.5f),
                 new(-.3f, 16, -2.5f)], white);
        // the cross stands taller than the gable, so it shows against the sky
        Props.Beam(m, new(0, 18, -12), new(0, 23, -12), .4f, new(200, 200, 200));
        // The crossbar sits at 21.6 m, near the top of the 18 to 23 m upright.
        Props.Beam(m, new(-1.4f, 21.6f, -12), new(1.4f, 21.6f, -12), .4f, new(200, 200, 200));
    });

    #region Ride

    // a point on the deck, u metres out to the side, up above it
    private Vector3 OverRoad(float s, float u, float up)
    {
        // Y is replaced with the deck height at s, so up is measured from the road surface.
        var p = _route.World(s, u, 0f);
        p.Y = _route.HeightAt(s) + up;
        return p;
    }

    // a curved line, a chain of little beams
    private void Curve(MeshBuilder m, float a, float b, float u, Func<float, float> height,
        float from, float to, float thick, Microsoft.Xna.Framework.Color color, float step = 6f)
    {
        // The -0.01 stops a float sliver from adding an extra near-zero segment, and the last
        // segment is cut short at b.
        for (var s = a; s < b - 0.01f; s += step)
        {
            var s2 = MathF.Min(b, s + step);
            // Each segment belongs to the piece that holds its midpoint, so a curve split across
            // pieces is drawn once.
            if ((s + s2) / 2 < from || (s + s2) / 2 >= to) continue;
            Props.Beam(m, OverRoad(s, u, height(s)), OverRoad(s2, u, height(s2)), thick, color);
        }
    }

    // one span, the towers, the cables, the hangers
    private void Suspension(LandPiece piece, River river, float from, float to, float depth, float floor)
    {
        var m = piece.Lit;
        bool stone = river.Kind == BridgeKind.StoneSuspension;
        Microsoft.Xna.Framework.Color steel = stone ? new(196, 180, 150) : new(222, 224, 228)
            , cable = stone ? new(150, 145, 135) : new(235, 236, 240);
        // The towers stand at ±62% of the half width around the river centre. Their height is 32%
        // of the half width, clamped to 35 to 95. For example, a half width of 200 gives towers at
        // ±124 and a height of 64.
        var half = river.HalfWidth * 0.62f;
        var towers = new[] { river.S - half, river.S + half };
        var height = Math.Clamp(river.HalfWidth * 0.32f, 35f, 95f);
        var anchorA = river.S - river.Reach;
        var anchorB = river.S + river.Reach;
        foreach (var s in towers)
        {
            if (s < from || s >= to) continue;
            var right = _route.Right(s);
            var forward = _route.Forward(s);
            var footing = _route.World(s, 0f, 0f);
            // The footing stands on the floor level. The deck height is read separately because
            // the legs span both.
            footing.Y = floor;
            var deck = _route.HeightAt(s);
            if (stone)
            {
                // two legs joined by a crossbeam with small gables on it
                foreach (var leg in new[] { -1f, 1f })
                {
                    // Each leg is 8.5 m off centre and tapers from 9×10 m at the floor to 8×9 m at
                    // the tower top.
                    var x = footing + right * leg * 8.5f;
                    m.Block([
                        x - right * 4.5f - forward * 5f, x + right * 4.5f - forward * 5f,
                        x + right * 4.5f + forward * 5f, x - right * 4.5f + forward * 5f,
                        x - right * 4f - forward * 4.5f + new Vector3(0, deck + height - floor, 0),
                        x + right * 4f - forward * 4.5f + new Vector3(0, deck + height - floor, 0),
                        x + right * 4f + forward * 4.5f + new Vector3(0, deck + height - floor, 0),
                        x - right * 4f + forward * 4.5f + new Vector3(0, deck + height - floor, 0)], steel);
                }
                // The crossbeam starts at 62% of the tower height above the deck and is 38% tall,
                // so it reaches the tower top.
                var arch = footing + new Vector3(0, deck + height * 0.62f - floor, 0);
                m.Block([
                    arch - right * 12.5f - forward * 4.6f, arch + right * 12.5f - forward * 4.6f,
                    arch + right * 12.5f + forward * 4.6f, arch - right * 12.5f + forward * 4.6f,
                    arch - right * 12.5f - forward * 4.6f + new Vector3(0, height * 0.38f, 0),
                    arch + right * 12.5f - forward * 4.6f + new Vector3(0, height * 0.38f, 0),
                    arch + right * 12.5f + forward * 4.6f + new Vector3(0, height * 0.38f, 0),
                    arch - right * 12.5f + forward * 4.6f + new Vector3(0, height * 0.38f, 0)], steel);
                foreach (var z in new[] { -1f, 1f })
                foreach (var ok in new[] { -1f, 1f })
                {
                    // Four small gables sit on the front and back faces of the crossbeam, facing
                    // along the route.
                    var at = arch + forward * z * 4.65f + right * ok * 2.1f;
                    m.Triangle(at - right * 2.1f, at + right * 2.1f, at + new Vector3(0, 5, 0),
                        new(60, 55, 50), forward * z);
                }
                // a cap on top of the tower and a beam across it
                m.Box(new Vector3(-0.5f, 0, -0.5f) + footing + new Vector3(0, deck + height - floor - .5f, 0),
                    new Vector3(0.5f, 0, 0.5f) + footing + new Vector3(0, deck + height - floor + 1.2f, 0),
                    steel);
                Props.Beam(m, footing + new Vector3(0, deck + height - floor + .4f, 0) - right * 13.5f,
                    footing + new Vector3(0, deck + height - floor + .4f, 0) + right * 13.5f, 1.6f,
                    Microsoft.Xna.Framework.Color.Lerp(steel, Microsoft.Xna.Framework.Color.Black, .1f));
            }
            else
            {
                // two legs, three cross struts and, at night, a red light on top
                foreach (var leg in new[] { -1f, 1f })
                    Props.Beam(m, footing + right * leg * 7f, OverRoad(s, leg * 6.2f, height), 2.6f, steel);
                // The struts sit just below the deck, at mid height and 1 m below the top.
                foreach (var level in new[] { -depth - 1.2f, height * 0.5f, height - 1f })
                    Props.Beam(m, OverRoad(s, -7f, level), OverRoad(s, 7f, level), 1.8f, steel);
                if (Night)
                    piece.Glow.Box(OverRoad(s, 0, height + 1f) - new Vector3(0.6f, 0, 0.6f),
                        OverRoad(s, 0, height + 2.2f) + new Vector3(0.6f, 0, 0.6f),
                        new(255, 60, 50));
            }
            Shadow(s, 0, 10f, height);
        }
        // one cable from anchorage to anchorage on each side
        var sag = stone ? 7.5f : 6.2f;
        foreach (var side in new[] { -1f, 1f })
        {
            float v = side * sag;
            // Each side's cable follows river.CableHeight above the deck, 7.5 m out for stone
            // bridges or 6.2 m otherwise.
            Curve(m, anchorA, anchorB, v, s => river.CableHeight(s), from, to, stone ? .7f : .9f, cable, 5f);
            // hangers down to the deck every 8 metres
            for (var s = MathF.Ceiling(anchorA / 8) * 8; s < anchorB; s += 8)
            {
                // Hangers sit on multiples of 8 m. They are skipped within 3 m of a tower, and
                // also where the cable is 1.5 m or less above the deck.
                if (s < from || s >= to || MathF.Abs(s - towers[0]) <= 3 || MathF.Abs(s - towers[1]) <= 3) continue;
                if (river.CableHeight(s) > 1.5f)
                    Props.Beam(m, OverRoad(s, v, 0), OverRoad(s, v, river.CableHeight(s)), 0.08f, cable);
            }
            // the stone bridge also has stay wires fanning out from each tower
            if (stone)
                foreach (var tower in towers)
                    for (var dist = 12f; dist < half * .6f; dist += 12f)
                        foreach (var side2 in new[] { -1f, 1f })
                        {
                            // Stays run every 12 m out to 60% of half, from 92% of the tower
                            // height down to 0.3 m above the deck. A stay is built only when its
                            // deck end lies in range.
                            var far = tower + side2 * dist;
                            if (far < from || far >= to) continue;
                            Props.Beam(m, OverRoad(tower, v, height * .92f), OverRoad(far, v, .3f), .07f,
                                cable);
                        }
        }
        // piers under the deck every 40 metres, away from the towers
        for (var s = anchorA + 20; s < anchorB - 10; s += 40)
        {
            // Piers are 40 m apart starting 20 m after the first anchorage, and none is placed
            // from 20 m before the first tower to 20 m past the second.
            if (s < from || s >= to || (s > towers[0] - 20 && s < towers[1] + 20)) continue;
            Props.Beam(m, _route.World(s, 0, 0) with { Y = floor }, OverRoad(s, 0, -depth),
                3f, new(170, 168, 162));
        }
    }
    #endregion
}
