/*
 * Builds the ground colouring, road surface, water sheets and bridge geometry for a stretch of
 * route. GroundColor picks a terrain colour from route position s, lateral offset u, height and
 * flatness, then layers noise tints over it. Road writes a neon strip, daytime cobbles or textured
 * asphalt into the builder's meshes, along with kerbs or verges. Water and Rivers both feed
 * Waters, which lays water in 200-unit bands into building.Water. Rivers also calls Bridge for
 * each river whose reach overlaps the piece, and Bridge either places piers itself or hands off to
 * a builder for its bridge kind.
 */
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.OpenRoad;

public sealed partial class LandBuilder
{
    /// <summary>
    /// Tests the cases in priority order: neon, wet river bank, steep rock, snow, city paving, then
    /// a switch on zone kind. The colour is finally darkened by the cell noise.
    /// </summary>
    Color GroundColor(ZoneSpan zone, float s, float u, Vector3 p, float flatness)
    {
        // ax and ay place the point on a 2D noise plane, using world X and negated Z.
        var ax = p.X;
        var ay = -p.Z;
        float ground = p.Y;
        var side = MathF.Abs(u);

        // gurgle is one noise value per world cell of roughly 0.77 by 0.91 units. It jitters the
        // snow line, darkens rock and drives the final darkening.
        var gurgle = Noise.Cell((int) (ax * 1.3f), (int) (ay * 1.1f), _route.Seed);

        // self is the road height at s, so ground - self is how far the point rises above the
        // road.
        var self = _route.HeightAt(s);
        // Snowy forces snow. If the circuit sets SnowFrom, the line shifts by (gurgle - 0.5) * 70,
        // so gurgle 0.2 lowers it by 21. Otherwise snow starts above 650 + gurgle * 60. In
        // mountains it also appears when the point is 140 + gurgle * 40 above the road and the
        // theme's snow line is below 200.
        var snowy = Snowy
            || (_route.Circuit?.SnowFrom is { } from
                ? ground > from + (gurgle - 0.5f) * 70f
                : ground > 650f + gurgle * 60f || (zone.Kind == Zone.Mountains && ground - self > 140f + gurgle * 40f && _theme.SnowLine < 200f));

        // Neon skips every terrain rule and only darkens the grass colour.
        if (Neon)
        {
            return Color.Lerp(_theme.Grass, Color.Black, gurgle * 0.25f);
        }

        var river = _route.RiverAt(s);
        // Wet ground is within 1.5 of a wet river's water level and lies outside the 4-unit band
        // on each side of the centre line.
        var wet = river is not null && river.Wet && ground < river.WaterLevel + 1.5f && side > 4f;

        var rawScene = Landscapes.For(_route, zone);

        // The Banked helper sets this flag while the colour expression below is evaluated. Only
        // colours returned through it get the bank and flower tints.
        var banked = false;

        Color Banked(Color c)
        {
            banked = true;
            return c;
        }

        // Picks one value per 60-by-80 cell. Below a per-scene threshold (0.08 downtown, 0
        // industrial, 0.15 otherwise) it gives pale grass. Below 0.6 it gives grey paving, and
        // above that a scene-dependent paving.
        Color Lawn()
        {
            var lawn = Noise.Cell((int) MathF.Floor((u + 2000f) / 60f), (int) MathF.Floor(s / 80f), _route.Seed + 23);
            return lawn < (rawScene == Scene.Downtown ? 0.08f : rawScene == Scene.Industrial ? 0f : 0.15f)
                ? Color.Lerp(_theme.Grass, Color.White, 0.05f)
                : lawn < 0.6f ? new Color(120, 120, 125) : rawScene == Scene.Industrial ? new Color(135, 128, 115) : new(150, 148, 142);
        }

        // cropMix picks a crop colour per 48-by-70 cell. The modulo keeps the index inside Fields,
        // so with 4 fields a cropMix of 0.6 picks index 2. Values above 0.7 darken alternate
        // 5-unit bands along the road. Values between 0.35 and 0.55 darken alternate 4-unit
        // stripes across it.
        Color Field()
        {
            var cropMix = Noise.Cell((int) MathF.Floor((u + 2000f) / 48f), (int) MathF.Floor(s / 70f), _route.Seed + 17);
            var field = _theme.Fields[(int) (cropMix * _theme.Fields.Length) % _theme.Fields.Length];
            return cropMix > 0.7f && ((int) MathF.Floor(s / 5f) & 1) == 0
                ? Color.Lerp(field, Color.Black, 0.12f)
                : cropMix > 0.35f && cropMix < 0.55f && ((int) MathF.Floor((u + 2000f) / 4f) & 1) == 0
                    ? Color.Lerp(field, Color.Black, 0.1f) : field;
        }

        // Wet sand wins first. Rock needs flatness below 0.75 beyond 12 from the centre, and snow
        // applies beyond 9. Non-wild, non-Paris circuits then try CityGround, which may set banked
        // through the ref. Urban scenes use the City arms of the switch. Arm order matters: a City
        // point at side 5 gets pavement before the Lawn arm, which covers up to 230.
        var colour = wet
            ? _theme.Sand
            : flatness < 0.75f && side > 12f
            ? Color.Lerp(_theme.Rock, Color.Black, 0.08f + gurgle * 0.12f)
            : (snowy && side > 9f)
                ? _theme.Snow
                : _route.Circuit is { } city && !city.Wild && !Landscapes.Paris(rawScene)
                    && CityGround(zone, rawScene, s, u, side, ground, ref banked) is { } paved
                        ? paved
                        : (Landscapes.Urban(rawScene) ? Zone.City : zone.Kind) switch
                {
                    Zone.Village when side < 9f => new Color(118, 114, 110),
                    Zone.City when rawScene == Scene.ParisAvenue && side < 22f => side < 13f ? new Color(118, 114, 110) : new(196, 190, 178),
                    Zone.City when side < 9.5f => new Color(165, 160, 150),
                    Zone.Lakeside when zone.Across > 0 && side < 11.5f => new Color(165, 160, 150),
                    Zone.City when side < 230f => Lawn(),
                    Zone.Lakeside or Zone.Coast when zone.LakeSide == MathF.Sign(u) && ground < zone.WaterLevel + 1.8f => _theme.Sand,
                    Zone.Countryside when rawScene == Scene.FlowerFields && flatness > 0.85f && Tulips(s, u) is { } tulips => tulips,
                    Zone.Countryside when rawScene == Scene.Vineyards && side > 10f && side < 80f
                        => Color.Lerp(Color.Lerp(_theme.Sand, new(150, 110, 75), 0.45f), _theme.Grass,
                            ((int) MathF.Floor(s / 25f) & 3) == 0 ? 0.5f : 0.12f),
                    Zone.Forest => Banked(Color.Lerp(_theme.Grass, _theme.Trees[0], 0.35f)),
                    Zone.Mountains => Banked(Color.Lerp(_theme.Grass, _theme.HighGrass, Math.Clamp((ground - self) / 80f, 0, 1))),
                    Zone.Village or Zone.Countryside or Zone.Coast when side > 11f && side < 260f && flatness > 0.9f => Field(),
                    _ => Banked(Color.Lerp(_theme.Grass, _theme.HighGrass, Math.Clamp((ground - self) / 120f, 0, 1))),
                };

        // Low-frequency noise on a 70-unit scale either darkens or sands the colour. A bank of 0
        // darkens by 15%, and a bank of 1 lerps 20% towards sand.
        if (banked)
        {
            var bank = Noise.Value(ax / 70f, ay / 70f, _route.Seed + 5);
            colour = bank < 0.5f
                ? Color.Lerp(colour, Color.Black, (0.5f - bank) * 0.3f)
                : Color.Lerp(colour, _theme.Sand, (bank - 0.5f) * 0.4f);

            // Flowers appear outside forests only, with one colour per 120-unit cell. Colours
            // whose channels are all 200 or higher are skipped. The blend is (patch - 0.68) * 1.5,
            // capped at 0.35, so a patch of 0.8 blends 18%.
            if (_theme.Flowers is { Length: > 0 } bloom && zone.Kind != Zone.Forest)
            {
                var patch = Noise.Value(ax / 45f, ay / 45f, _route.Seed + 9);
                var bloomColor = bloom[(int) (Noise.Cell((int) MathF.Floor(ax / 120f), (int) MathF.Floor(ay / 120f), _route.Seed + 11) * bloom.Length) % bloom.Length];
                if (patch > 0.68f && Math.Min(bloomColor.R, Math.Min(bloomColor.G, bloomColor.B)) < 200)
                {
                    colour = Color.Lerp(colour, bloomColor, MathF.Min(0.35f, (patch - 0.68f) * 1.5f));
                }
            }
        }

        // Applies to every non-neon result, giving up to 8% darkening from the cell noise.
        return Color.Lerp(colour, Color.Black, gurgle * 0.08f);
    }

    /// <summary>
    /// Neon and daytime cobbles return early. Otherwise kerbs or verges are laid first and asphalt
    /// is appended to the list for the chosen surface kind.
    /// </summary>
    void Road(MeshBuilder m, float sa, float sb, ZoneSpan zone)
    {
        // Keyed on the zone start, so every segment of a zone shares the same surface style.
        var layStyle = Noise.Cell((int) zone.Start, 3, _route.Seed);
        var paved = Landscapes.Paved(_route, zone);

        Vector3 normal;
        // across maps the road width onto texture u from 0 to 1. start snaps texture v to a
        // multiple of DashPeriod so dashes continue across segments. With a period of 10 and sa of
        // 37, start is 30 and v at sa is 0.7.
        var across = 1f / (2f * Route.RoadHalfWidth);
        var start = MathF.Floor(sa / Surfaces.DashPeriod) * Surfaces.DashPeriod;

        // The grey shade is 0.6 at night, minus up to 9% noise that varies along the road on a
        // 45-unit scale.
        Color Tone(float place)
        {
            var sc = (Night ? 0.6f : 1f) * (1f - 0.09f * Noise.Value(place / 45f, 3.3f, _route.Seed));
            return new Color(sc, sc, sc);
        }

        // Reads the captured normal, which is assigned below before the first Corner call.
        VertexPositionColorNormalTexture Corner(Vector3 p, float place, float lat)
        {
            return new(p, Tone(place), normal, new Vector2((lat + Route.RoadHalfWidth) * across, (place - start) / Surfaces.DashPeriod));
        }

        // Lays a flat quad into glowMesh, 0.02 above the road, between lateral offsets u0 and u1
        // and route positions ax and to.
        void Glow(float u0, float u1, float ax, float to, Color c)
        {
            var p0 = _route.World(ax, u0, 0.02f);
            var p1 = _route.World(ax, u1, 0.02f);
            var p2 = _route.World(to, u1, 0.02f);
            var p3 = _route.World(to, u0, 0.02f);
            glowMesh.Quad(p0, p1, p2, p3, c, Vector3.UnitY);
        }

        // Neon draws a dark base 8.2 wide, two cyan edge lines, and pink centre dashes 3 long
        // every 6, clipped at sb.
        if (Neon)
        {
            var n0 = _route.World(sa, -4.1f, 0f);
            var n1 = _route.World(sa, 4.1f, 0f);
            var n2 = _route.World(sb, 4.1f, 0f);
            var n3 = _route.World(sb, -4.1f, 0f);
            m.Quad(n0, n1, n2, n3, new Color(18, 12, 30), Vector3.UnitY);
            Glow(-3.4f, -3.1f, sa, sb, Styles.NeonCyan);
            Glow(3.1f, 3.4f, sa, sb, Styles.NeonCyan);
            for (var chequer = MathF.Ceiling(sa / 6f) * 6f; chequer < sb; chequer += 6f)
            {
                Glow(-0.08f, 0.08f, chequer, MathF.Min(chequer + 3f, sb), Styles.NeonPink);
            }
            return;
        }

        // Paved routes get a light kerb raised 0.12, running from 4.1 out to RoadHalfWidth on each
        // side. Otherwise a dusty verge is laid just below zero through GroundQuad.
        if (paved)
        {
            var litter = new Color(150, 145, 135);
            foreach (var side in new[] { -1f, 1f })
            {
                m.Quad(
                    _route.World(sa, side * 4.1f, 0.12f), _route.World(sa, side * Route.RoadHalfWidth, 0.12f),
                    _route.World(sb, side * Route.RoadHalfWidth, 0.12f), _route.World(sb, side * 4.1f, 0.12f),
                    litter, Vector3.UnitY);
            }
        }
        else
        {
            var dust = Color.Lerp(Color.Lerp(_theme.Sand, new(128, 126, 118), 0.45f), _theme.Grass, 0.22f);
            foreach (var side in new[] { -1f, 1f })
            {
                GroundQuad(building,
                    _route.World(sa, side * 4.1f, -0.02f), _route.World(sa, side * Route.RoadHalfWidth, -0.02f),
                    _route.World(sb, side * Route.RoadHalfWidth, -0.02f), _route.World(sb, side * 4.1f, -0.02f), dust);
            }
        }

        // At night this branch falls through to asphalt, so cobbles are only drawn by day.
        if (zone.Kind == Zone.Village || Landscapes.Cobbled(_route, Landscapes.For(_route, zone)))
        {
            if (!Night)
            {
                // Texture coordinates are measured in Cobbles.Tile units from a tile-aligned
                // origin so the pattern continues between segments.
                var from = MathF.Floor(sa / Cobbles.Tile) * Cobbles.Tile;
                VertexPositionNormalTexture Stone(float st, float w)
                {
                    return new(_route.World(st, w, 0), Vector3.Up,
                        new Vector2((w + Route.RoadHalfWidth) / Cobbles.Tile, (st - from) / Cobbles.Tile));
                }

                var c = new[] { Stone(sa, -Route.RoadHalfWidth), Stone(sa, Route.RoadHalfWidth), Stone(sb, Route.RoadHalfWidth), Stone(sb, -Route.RoadHalfWidth) };
                foreach (var i in new[] { 0, 1, 2, 0, 2, 3 })
                {
                    cobbleMesh.Add(c[i]);
                }

                return;
            }
        }

        // Night uses a fixed 0.5 in place of the zone's noise style.
        var surface = Surfaces.RoadKind(Night ? .5f : layStyle, zone.Kind != Zone.Forest);
        var a0 = _route.World(sa, -Route.RoadHalfWidth, 0f);
        var a1 = _route.World(sa, Route.RoadHalfWidth, 0f);
        var b1 = _route.World(sb, Route.RoadHalfWidth, 0f);
        var b0 = _route.World(sb, -Route.RoadHalfWidth, 0f);
        // The cross product of the across-edge and the diagonal gives the face normal. A
        // degenerate quad falls back to UnitY, and the flip keeps the normal pointing upward
        // whatever the winding.
        normal = Vector3.Cross(a1 - a0, b1 - a0);
        normal = normal.LengthSquared() < 1e-10f ? Vector3.UnitY : Vector3.Normalize(normal);
        if (normal.Y < 0f)
        {
            normal = -normal;
        }

        var list = building.Road[surface];
        var c0 = Corner(a0, sa, -Route.RoadHalfWidth);
        var c1 = Corner(a1, sa, Route.RoadHalfWidth);
        var c2 = Corner(b1, sb, Route.RoadHalfWidth);
        var c3 = Corner(b0, sb, -Route.RoadHalfWidth);
        // Two triangles, 0-1-2 and 0-2-3, cover the quad.
        list.AddRange([c0, c1, c2, c0, c2, c3]);
    }

    /// <summary>
    /// Only lakeside and coast zones get water, on the zone.LakeSide side. It starts 11 out when
    /// the zone has an Across width, 58 out on a city beach, and 10 out otherwise. Coast water runs
    /// to 2600 even when Across is set.
    /// </summary>
    void Water(MeshBuilder m, ZoneSpan zone, float sa, float sb)
    {
        if (zone.Kind is not Zone.Lakeside and not Zone.Coast)
        {
            return;
        }

        var side = zone.LakeSide;
        var across = zone.Across > 0;
        var near = across ? 11f : zone.Look == Scene.CityBeach ? 58f : 10f;
        var far = zone.Kind == Zone.Coast ? 2600f : across ? zone.Across : 420f;
        var seaColor = zone.Kind == Zone.Coast ? Color.Lerp(_theme.Water, new(30, 70, 130), 0.25f) : _theme.Water;
        Waters(near, far,
            u => _route.World(sa, side * u, 0f) with { Y = zone.WaterLevel },
            u => _route.World(sb, side * u, 0f) with { Y = zone.WaterLevel }, seaColor);
    }

    /// <summary>
    /// Splits near to far into 200-unit bands and clips the last one, so 10 to 420 gives 10-210,
    /// 210-410 and 410-420. Nothing is emitted when near is not below far. The texture origin snaps
    /// to the RippleTile grid at each band's minimum X and Z, keeping ripples aligned in world
    /// space.
    /// </summary>
    void Waters(float near, float far, Func<float, Vector3> edgeA, Func<float, Vector3> edgeB, Color color)
    {
        var mesh = building.Water;
        for (var u0 = near; u0 < far; u0 += 200f)
        {
            var u1 = MathF.Min(far, u0 + 200f);
            var a0 = edgeA(u0);
            var a1 = edgeA(u1);
            var b1 = edgeB(u1);
            var b0 = edgeB(u0);
            var ox = MathF.Floor(MathF.Min(MathF.Min(a0.X, a1.X), MathF.Min(b1.X, b0.X)) / Surfaces.RippleTile) * Surfaces.RippleTile;
            var oz = MathF.Floor(MathF.Min(MathF.Min(a0.Z, a1.Z), MathF.Min(b1.Z, b0.Z)) / Surfaces.RippleTile) * Surfaces.RippleTile;
            VertexPositionColorNormalTexture V(Vector3 p) => new(p, color, Vector3.Up, new Vector2((p.X - ox) / Surfaces.RippleTile, (p.Z - oz) / Surfaces.RippleTile));

            var a = V(a0);
            var aN = V(a1);
            var bN = V(b1);
            var b = V(b0);
            mesh.AddRange([a, aN, bN, a, bN, b]);
        }
    }

    /// <summary>
    /// Skips rivers whose reach misses this piece. Wet rivers get water 840 wide in 5-unit steps,
    /// clipped to both the river width and the piece. Every overlapping river gets a bridge clipped
    /// to the piece.
    /// </summary>
    private void Rivers(LandPiece piece, float s0)
    {
        var s1 = s0 + PieceLength;
        foreach (var river in _route.Rivers)
        {
            if (river.S + river.Reach < s0 || river.S - river.Reach > s1)
            {
                continue;
            }

            if (river.Wet)
            {
                var from = river.S - river.HalfWidth;
                var to = river.S + river.HalfWidth;
                for (var start = MathF.Max(from, s0); start < MathF.Min(to, s1); start += 5f)
                {
                    var end = MathF.Min(start + 5f, MathF.Min(to, s1));
                    // Waters calls these lambdas at once, so they see this iteration's start and
                    // end.
                    Waters(-420f, 420f,
                        u => _route.World(start, u, 0f) with { Y = river.WaterLevel },
                        u => _route.World(end, u, 0f) with { Y = river.WaterLevel }, _theme.Water);
                }
            }

            Bridge(piece, river, MathF.Max(s0, river.S - river.Reach), MathF.Min(s1, river.S + river.Reach));
        }
    }

    /// <summary>
    /// Lays side walls, railings and underside in 5-unit steps between from and to, then adds piers
    /// or the superstructure for the kind.
    /// </summary>
    private void Bridge(LandPiece piece, River river, float from, float to)
    {
        var lit = piece.Lit;

        var concrete = new Color(178, 175, 168);
        var faced = new Color(170, 150, 125);
        var steel = new Color(205, 207, 212);
        var arch = river.Kind == BridgeKind.Arch;

        var face = arch ? faced : concrete;
        var depth = river.Kind switch { BridgeKind.Girder or BridgeKind.Arch => 1.2f, BridgeKind.Viaduct => 1.8f, _ => 2.6f };
        // floor is the pier footing height: 3 below water for wet rivers and 2.5 below for dry
        // ones.
        var floor = river.WaterLevel - (river.Wet ? 3f : 2.5f);

        // The arch span count is made odd by the | 1 and is at least 1. A HalfWidth of 30 gives
        // 2.14, which rounds to 2 and becomes 3 spans of 20.
        var windows = Math.Max(1, (int) MathF.Round(river.HalfWidth / 14f) | 1);
        var window = 2f * river.HalfWidth / windows;

        // Outside the arch spans, or for other kinds, the underside is the deck bottom or the
        // lower ground 5 to each side, whichever is lower. Inside a span, x is the offset from the
        // span centre and the curve is elliptical. It gives full rise at the centre and about 0.14
        // of the rise at the span edge, so arches stop short of the water.
        float Bottom(float at)
        {
            var road = _route.HeightAt(at);
            var ground = MathF.Min(_route.Ground(at, 5f), _route.Ground(at, -5f));
            if (!arch || MathF.Abs(at - river.S) > river.HalfWidth)
            {
                return MathF.Min(road - depth, ground);
            }

            var x = (at - (river.S - river.HalfWidth)) % window - window / 2;
            var r = window;

            const float soffitDepth = 0.8f;
            var rise = road - depth - soffitDepth - river.WaterLevel;
            return river.WaterLevel + rise * MathF.Sqrt(MathF.Max(0f, 1f - 4f * x * x / (r * r * 1.02f)));
        }

        // Stations outside [from, to) are skipped so that piers are placed only within the range
        // this call covers. A shaft is drawn, plus a block tapering from a footing of width by 1.6
        // to a cap of 3.4 by 1.1, plus a shadow.
        void Pier(float st, float width)
        {
            if (st < from || st >= to)
            {
                return;
            }

            var at = _route.World(st, 0, 0);
            var across = _route.Right(st);
            var along = _route.Forward(st);
            var top = _route.HeightAt(st) - depth;

            Props.Beam(lit, new Vector3(at.X, floor, at.Z), new Vector3(at.X, top, at.Z), 1f, concrete); // the shaft
            lit.Block([
                new Vector3(at.X, floor, at.Z) - across * width - along * 1.6f,
                new Vector3(at.X, floor, at.Z) + across * width - along * 1.6f,
                new Vector3(at.X, floor, at.Z) + across * width + along * 1.6f,
                new Vector3(at.X, floor, at.Z) - across * width + along * 1.6f,
                new Vector3(at.X, top, at.Z) - across * 3.4f - along * 1.1f,
                new Vector3(at.X, top, at.Z) + across * 3.4f - along * 1.1f,
                new Vector3(at.X, top, at.Z) + across * 3.4f + along * 1.1f,
                new Vector3(at.X, top, at.Z) - across * 3.4f + along * 1.1f
            ], concrete);
            Shadow(st, 0, 3f, top - floor);
        }

        // The 0.01 margin avoids a final segment too thin to matter.
        for (var s = from; s < to - .01f; s += 5f)
        {
            var next = MathF.Min(s + 5f, to);
            var y0 = _route.HeightAt(s);
            var y1 = _route.HeightAt(next);
            var b0 = arch ? Bottom(s) : y0 - depth;
            var b1 = arch ? Bottom(next) : y1 - depth;

            foreach (var side in new[] { -1f, 1f })
            {
                // Side faces sit at ±3.95, from 0.05 above the road down to the underside, each
                // facing outward.
                var inner0 = _route.World(s, side * 3.95f, 0);
                var inner1 = _route.World(next, side * 3.95f, 0);
                lit.Quad(new Vector3(inner0.X, y0 + .05f, inner0.Z), new Vector3(inner1.X, y1 + .05f, inner1.Z), new Vector3(inner1.X, b1, inner1.Z), new Vector3(inner0.X, b0, inner0.Z), face, _route.Right(s) * side);

                // Arches get a stone parapet beam. Other kinds get a steel rail at 1.1 with one
                // post at the start of each 5-unit step.
                if (arch)
                {
                    var out0 = _route.World(s, side * 4.05f, 0);
                    var out1 = _route.World(next, side * 4.05f, 0);
                    Props.Beam(lit, new Vector3(out0.X, y0 + .45f, out0.Z), new Vector3(out1.X, y1 + .45f, out1.Z), .9f, Color.Lerp(faced, Color.White, .1f));
                }
                else
                {
                    var cap0 = _route.World(s, side * 4f, 0);
                    var cap1 = _route.World(next, side * 4f, 0);
                    cap0.Y = y0 + 1.1f;
                    cap1.Y = y1 + 1.1f;
                    Props.Beam(lit, cap0, cap1, .12f, steel);
                    Props.Beam(lit, new Vector3(cap0.X, y0, cap0.Z), cap0, .1f, steel); // posts
                }
            }

            // The underside faces down and is 30% darker than the face.
            var soffit0 = _route.World(s, -3.95f, 0);
            var soffit1 = _route.World(s, 3.95f, 0);
            var soffit2 = _route.World(next, 3.95f, 0);
            var soffit3 = _route.World(next, -3.95f, 0);
            lit.Quad(new Vector3(soffit0.X, b0, soffit0.Z), new Vector3(soffit1.X, b0, soffit1.Z), new Vector3(soffit2.X, b1, soffit2.Z), new Vector3(soffit3.X, b1, soffit3.Z), Color.Lerp(face, Color.Black, .3f), -Vector3.UnitY);
        }

        // Girders get two piers 2 beyond the river width. Arches get piers between spans. A
        // viaduct uses spans of about 38 over its full reach, at least 2, so a Reach of 60 gives 3
        // spans with piers at S-20 and S+20. All other kinds are handed to their own builders.
        switch (river.Kind)
        {
            case BridgeKind.Girder:
                foreach (var st in new[] { river.S - river.HalfWidth - 2f, river.S + river.HalfWidth + 2f })
                {
                    Pier(st, 2.5f);
                }

                break;
            case BridgeKind.Arch:
                for (var i = 1; i < windows; ++i)
                {
                    Pier(river.S - river.HalfWidth + i * window, 3.6f);
                }

                break;
            case BridgeKind.Viaduct:
                for (int n = Math.Max(2, (int) MathF.Round(2f * river.Reach / 38f)), i = 1; i < n; ++i)
                {
                    Pier(river.S - river.Reach + i * 2 * river.Reach / n, 3f);
                }

                break;
            case BridgeKind.Suspension or BridgeKind.StoneSuspension:
                Suspension(piece, river, from, to, depth, floor);
                break;
            case BridgeKind.Bascule:
                Bascule(piece, river, from, to, depth, floor);
                break;
            case BridgeKind.SteelArch:
                SteelArch(piece, river, from, to, depth, floor);
                break;
            default:
                CableStayed(piece, river, from, to, depth, floor);
                break;
        }
    }
}
