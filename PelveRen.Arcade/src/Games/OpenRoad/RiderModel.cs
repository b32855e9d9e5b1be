/*
 * Builds a low-poly cyclist and bike as coloured triangle meshes with normals, then uploads them
 * into vertex buffers. Prepare fills a Parts object without a graphics device. It takes colours
 * from a Look and positions from a Pose, and builds a lit body mesh, an emissive glow mesh, a
 * front wheel chosen by kit, an optional rear disc, and one leg mesh pair per crank step. Every
 * kit but Derny also gets a standing set. The Parts constructor uploads each mesh. At draw time
 * Legs and StandingLegs map a crank angle to one of the precomputed frames, and Shine and Plain
 * set up a BasicEffect's lighting. Dispose releases the buffers, skipping the rear wheel when it
 * is the front wheel's buffer.
 */
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkyMesh = PelveRen.Arcade.Games.SkyRings.MeshBuilder;

namespace PelveRen.Arcade.Games.OpenRoad;

// ---------------------------------------------------------------- rider -----
// Low-poly cyclist, built once at startup: body, bike and wheels are single
// meshes, and the pedal stroke is a ring of precomputed leg poses picked by
// the crank angle.

public sealed class RiderModel : IDisposable
{
    /// <summary>
    /// Number of precomputed leg poses per crank turn, so 24 means one frame every 15 degrees; both
    /// BuildAllLegs and the crank-to-frame lookups divide the turn by it.
    /// </summary>
    public const int LegFrames = 24;
    /// <summary>
    /// The hubs sit at this height. It also sets the tyre and rim radii in all three wheel
    /// builders.
    /// </summary>
    public const float WheelRadius = 0.335f;
    /// <summary>
    /// Pedal distance from the bottom bracket in BuildLegs; BuildTriSpoke reuses it as the radius
    /// of its white marks.
    /// </summary>
    private const float CrankLength = 0.17f;
    /// <summary>
    /// Thigh and shin lengths for the two-bone knee solve in BuildLegs; their sum of 0.9 is just
    /// above the 0.89 reach clamp, so the leg never locks straight.
    /// </summary>
    private const float Thigh = 0.45f;
    private const float Shin = 0.45f;

    /// <summary>
    /// Lit bike, skin and kit geometry for the seated pose.
    /// </summary>
    private readonly VertexBuffer _body;
    /// <summary>
    /// Front wheel, built at the origin with its axle along X.
    /// </summary>
    private readonly VertexBuffer _wheel;
    /// <summary>
    /// Either its own disc buffer or the very same object as _wheel; Dispose relies on that
    /// reference check.
    /// </summary>
    private readonly VertexBuffer _rearWheel;
    /// <summary>
    /// Emissive pieces, drawn separately from _body.
    /// </summary>
    private readonly VertexBuffer _glow;
    /// <summary>
    /// One (Legs, Foot) pair per frame, index 0 being crank angle 0.
    /// </summary>
    private readonly (VertexBuffer Legs, VertexBuffer Foot)[] _legs;
    // The same rider pieces with the upper body raised out of the saddle, shown
    // in the sprint: made for every kit but the Derny pacer's.
    private readonly (VertexBuffer Body, VertexBuffer Glow, (VertexBuffer Legs, VertexBuffer Foot)[] Legs)? _standing;

    // Every mesh the rider is built from, before anything touches the graphics
    // card.
    public sealed class Parts
    {
        /// <summary>
        /// Lit geometry of the bike and seated rider.
        /// </summary>
        public required SkyMesh Body;
        /// <summary>
        /// Emissive geometry; stays empty for a human rider unless something emissive is added to
        /// it.
        /// </summary>
        public required SkyMesh Glow;
        /// <summary>
        /// Front wheel; also used as the rear wheel when RearWheel is null.
        /// </summary>
        public required SkyMesh Wheel;
        /// <summary>
        /// Null for Road and Derny kits, which then share the front wheel buffer.
        /// </summary>
        public SkyMesh? RearWheel;
        /// <summary>
        /// LegFrames entries, one per crank step.
        /// </summary>
        public required (SkyMesh Legs, SkyMesh Foot)[] Legs;
        /// <summary>
        /// Null for the Derny kit; otherwise the out-of-saddle body, glow and leg frames.
        /// </summary>
        public (SkyMesh Body, SkyMesh Glow, (SkyMesh Legs, SkyMesh Foot)[] Legs)? Standing;
    }
    /// <summary>
    /// Builds every mesh on the CPU only; a seed of 0 gives the plain default look (trim and helmet
    /// lightened from the jersey, first skin tone, design 0), any other seed picks pattern, colours
    /// and shoes from its bits.
    /// </summary>
    public static Parts Prepare(Color jersey, bool robot, RiderKit kit = RiderKit.Road, int seed = 0)
    {
        // The Look holds all derived colours; the Pose holds hip, shoulder, hand and head
        // positions for the seated kit.
        var look = new Look(jersey, robot, kit, seed);
        var pose = Pose.For(kit);
        var (body, glow) = BuildBody(look, pose);
        // Track kits get a disc rear wheel, and their front wheel is a tri-spoke (TrackAero) or a
        // deep rim (TrackBunch); Road and Derny leave RearWheel null so the constructor reuses the
        // front wheel.
        var parts = new Parts
        {
            Body = body,
            Glow = glow,
            Wheel = kit switch
            {
                RiderKit.TrackAero => BuildTriSpoke(look),
                RiderKit.TrackBunch => BuildWheel(look, deep: true),
                _ => BuildWheel(look),
            },
            RearWheel = kit is RiderKit.Road or RiderKit.Derny ? null : BuildDisc(look),
            Legs = BuildAllLegs(look, pose),
        };
        // The Derny pacer has no standing set, so _standing stays null and the Standing accessors
        // fall back to the seated buffers.
        if (kit != RiderKit.Derny)
        {
            // The standing pose keeps the kit's bars, so the bike geometry matches the seated mesh
            // and only the rider moves.
            var standing = Pose.Standing(kit);
            var (upright, uprightGlow) = BuildBody(look, standing);
            parts.Standing = (upright, uprightGlow, BuildAllLegs(look, standing));
        }
        return parts;
    }

    /// <summary>
    /// Builds and uploads in one go; use Prepare plus the other constructor to do the mesh work
    /// before a device is available.
    /// </summary>
    public RiderModel(GraphicsDevice device, Color jersey, bool robot, RiderKit kit = RiderKit.Road, int seed = 0)
        : this(device, Prepare(jersey, robot, kit, seed)) { }

    /// <summary>
    /// Uploads every mesh of a prepared Parts; the Parts object is only read here.
    /// </summary>
    public RiderModel(GraphicsDevice device, Parts parts)
    {
        _body = parts.Body.Build(device);
        _glow = parts.Glow.Build(device);
        _wheel = parts.Wheel.Build(device);
        // Sharing the front buffer avoids uploading an identical wheel twice.
        _rearWheel = parts.RearWheel?.Build(device) ?? _wheel;
        _legs = Upload(device, parts.Legs);
        // Deconstructs the nullable tuple only when a standing set exists.
        if (parts.Standing is var (body, glow, legs))
            _standing = (body.Build(device), glow.Build(device), Upload(device, legs));
    }

    // Uploads each precomputed leg pose of the stroke.
    private static (VertexBuffer Legs, VertexBuffer Foot)[] Upload(GraphicsDevice device,
        (SkyMesh Legs, SkyMesh Foot)[] legs)
    {
        // Frames keep their order, so frame i of the result is crank angle i × 2π / LegFrames.
        var built = new (VertexBuffer Legs, VertexBuffer Foot)[legs.Length];
        for (var frame = 0; frame < legs.Length; frame++)
            built[frame] = (legs[frame].Legs.Build(device), legs[frame].Foot.Build(device));
        return built;
    }

    private static (SkyMesh Legs, SkyMesh Foot)[] BuildAllLegs(Look look, Pose pose)
    {
        // Frame angles step evenly from 0 up to just under 2π, e.g. frame 6 is π/2.
        var all = new (SkyMesh, SkyMesh)[LegFrames];
        for (var frame = 0; frame < LegFrames; frame++)
            all[frame] = BuildLegs(frame * MathHelper.TwoPi / LegFrames, look, pose);
        return all;
    }

    // A stable seed from a name (FNV-1a), never zero.
    public static int SeedFor(string name)
    {
        // FNV-1a 32-bit offset basis and prime; the uint multiply wraps modulo 2^32 in C#'s
        // default unchecked context.
        var hash = 2166136261u;
        foreach (var ch in name)
            hash = (hash ^ ch) * 16777619u;
        // Setting the low bit makes the result odd and so never zero, which matters because Look
        // treats seed 0 as the default look; the cast may give a negative int, and Look masks the
        // sign off before every modulo.
        return (int)hash | 1;
    }

    /// <summary>
    /// Falls back to the seated body when there is no standing set (Derny).
    /// </summary>
    public VertexBuffer StandingBody => _standing?.Body ?? _body;
    /// <summary>
    /// Same fallback for the glow mesh.
    /// </summary>
    public VertexBuffer StandingGlow => _standing is { } s ? s.Glow : _glow;
    /// <summary>
    /// Same frame lookup as Legs, but into the standing frames, or the seated ones when there are
    /// none.
    /// </summary>
    public (VertexBuffer Legs, VertexBuffer Foot) StandingLegs(float crank)
        => _standing is { } s ? s.Legs[(int)(crank / MathHelper.TwoPi * LegFrames + LegFrames) % LegFrames] : Legs(crank);

    // Lit materials get per-pixel lighting and a specular highlight only above
    // the lowest graphics detail; a surface's emissive glow is unaffected.
    public static void Shine(BasicEffect e, Vector3 light)
    {
        // Any detail level above 0 counts as above the lowest.
        var detail = GraphicsDetail.Current > 0;
        e.PreferPerPixelLighting = detail;
        // A zero specular colour on both material and light switches the highlight off at the
        // lowest detail.
        e.SpecularColor = detail ? new Vector3(0.28f) : Vector3.Zero;
        // Set on every call, though it has no visible effect while the specular colours are zero.
        e.SpecularPower = 18;
        e.DirectionalLight0.SpecularColor = detail ? light : Vector3.Zero;
    }

    // Matt surfaces - tyres, metal, the chain - get no specular highlight at all.
    public static void Plain(BasicEffect e)
    {
        // Clears what Shine may have set on the same effect, so effects can be shared between
        // shiny and matt draws.
        e.PreferPerPixelLighting = false;
        e.SpecularColor = Vector3.Zero;
        e.DirectionalLight0.SpecularColor = Vector3.Zero;
    }

    public VertexBuffer Body => _body;
    public VertexBuffer Glow => _glow;
    public VertexBuffer Wheel => _wheel;
    public VertexBuffer RearWheel => _rearWheel;
    /// <summary>
    /// Maps an angle in radians to a frame: crank / 2π × 24, plus 24, truncated, modulo 24. For
    /// example, crank = π/2 gives 6 + 24 = 30, which is frame 6; crank = −π/2 gives −6 + 24 = 18.
    /// Adding LegFrames keeps negative angles down to −2π in range.
    /// </summary>
    public (VertexBuffer Legs, VertexBuffer Foot) Legs(float crank) => _legs[(int)(crank / MathHelper.TwoPi * LegFrames + LegFrames) % LegFrames];

    /// <summary>
    /// Negative Z is the front of the bike. The hubs sit at wheel-radius height with a wheelbase of
    /// 1.02.
    /// </summary>
    public static readonly Vector3 FrontHub = new(0f, WheelRadius, -0.52f), RearHub = new(0f, WheelRadius, 0.5f);
    /// <summary>
    /// Crank centre; BuildLegs places the pedals and chainring about this point.
    /// </summary>
    private static readonly Vector3 BottomBracket = new(0f, 0.29f, 0.02f);

    /// <summary>
    /// Every shape here appends three vertices per triangle, so the meshes are plain triangle lists
    /// without indices.
    /// </summary>
    private static void Vertex(SkyMesh m, Vector3 p, Vector3 n, Color c) => m.Vertices.Add(new VertexPositionColorNormal(p, c, n));

    /// <summary>
    /// Returns two unit vectors perpendicular to along and to each other. X is the helper axis
    /// unless along is within about 25 degrees of X, where the cross product would degenerate, and
    /// then Z is used. For along = UnitY this gives up = −Z and side = +X.
    /// </summary>
    private static (Vector3 Side, Vector3 Up) Basis(Vector3 along)
    {
        var side = MathF.Abs(along.X) > 0.9f ? Vector3.UnitZ : Vector3.UnitX;
        var up = Vector3.Normalize(Vector3.Cross(along, side));
        side = Vector3.Normalize(Vector3.Cross(up, along));
        return (side, up);
    }

    // A tube is the right shape for almost everything on a bike or a rider.
    private static void Tube(SkyMesh m, Vector3 a, Vector3 b, float ra, float rb, Color color,
        int sides = 8, float wide = 1f)
    {
        // Builds a possibly tapered tube from a to b, with radius ra at a and rb at b.
        var along = Vector3.Normalize(b - a);
        var (side, up) = Basis(along);
        // wide stretches the cross-section along the side axis only, giving an ellipse; e.g. wide
        // 0.4 makes a frame tube 40% as wide as it is deep.
        Vector3 Ring(Vector3 centre, float r, float angle)
            => centre + side * MathF.Cos(angle) * r * wide + up * MathF.Sin(angle) * r;
        // Dividing by wide tilts the normal the way an ellipse's surface normal tilts, so
        // flattened tubes shade correctly.
        Vector3 Normal(float angle) => Vector3.Normalize(side * MathF.Cos(angle) / wide + up * MathF.Sin(angle));
        for (var i = 0; i < sides; i++)
        {
            // Each step covers one facet, for example 45 degrees when sides is 8.
            var a0 = i * MathF.Tau / sides;
            var a1 = (i + 1) * MathF.Tau / sides;
            var a0c = Ring(a, ra, a0); var a1c = Ring(a, ra, a1);
            var b0c = Ring(b, rb, a0); var b1c = Ring(b, rb, a1);
            var n0 = Normal(a0); var n1 = Normal(a1);
            // Two triangles for the side wall, each vertex taking its own facet-edge normal so the
            // tube shades smoothly around.
            Vertex(m, a0c, n0, color); Vertex(m, a1c, n1, color); Vertex(m, b1c, n1, color);
            Vertex(m, a0c, n0, color); Vertex(m, b1c, n1, color); Vertex(m, b0c, n0, color);
            // End caps are fans to the axis points a and b, with flat normals pointing out of each
            // end.
            Vertex(m, a, -along, color); Vertex(m, a1c, -along, color); Vertex(m, a0c, -along, color);
            Vertex(m, b, along, color); Vertex(m, b0c, along, color); Vertex(m, b1c, along, color);
        }
    }

    /// <summary>
    /// An ellipsoid whose per-axis radii scale a unit sphere; with the defaults it is 6 × 10 quads,
    /// 360 vertices.
    /// </summary>
    private static void Ball(SkyMesh m, Vector3 centre, Vector3 radii, Color color, int rings = 6, int sides = 10)
    {
        Vector3 Point(int r, int s, out Vector3 n)
        {
            // Latitude runs from the south pole (r = 0) to the north pole (r = rings).
            var phi = MathF.PI * r / rings - MathF.PI / 2;   // -90..90 deg
            var theta = MathF.Tau * s / sides;
            var unit = new Vector3(MathF.Cos(phi) * MathF.Cos(theta), MathF.Sin(phi),
                                   MathF.Cos(phi) * MathF.Sin(theta));
            // Dividing the unit direction by the radii gives the ellipsoid's surface normal
            // direction, so squashed balls such as the saddle still light correctly.
            n = Vector3.Normalize(unit / radii);
            return centre + unit * radii;
        }
        for (var r = 0; r < rings; r++)
            for (var s = 0; s < sides; s++)
            {
                // p11 and p10 are named against their indices but used consistently: p11 is (r+1,
                // s) and p10 is (r+1, s+1).
                var p00 = Point(r, s, out var n00); var p01 = Point(r, s + 1, out var n01);
                var p11 = Point(r + 1, s, out var n11); var p10 = Point(r + 1, s + 1, out var n10);
                Vertex(m, p00, n00, color); Vertex(m, p11, n11, color); Vertex(m, p10, n10, color);
                Vertex(m, p00, n00, color); Vertex(m, p10, n10, color); Vertex(m, p01, n01, color);
            }
    }

    /// <summary>
    /// A ring centred at the origin in the YZ plane, around the X axis, which is how every wheel
    /// part lies.
    /// </summary>
    private static void Torus(SkyMesh m, float major, float minor, Color color,
        int segments = 32, int sides = 6, float flatten = 1f)
    {
        Vector3 Point(int i, int j, out Vector3 n)
        {
            var a = i * MathF.Tau / segments;       // around the wheel axle (x)
            var b = j * MathF.Tau / sides;          // around the tube
            var radial = new Vector3(0f, MathF.Sin(a), MathF.Cos(a));
            n = Vector3.Normalize(radial * MathF.Cos(b) + Vector3.UnitX * MathF.Sin(b));
            // flatten scales only the tube's X extent, turning the round section into a thin or
            // wide band; the normal still follows the round tube.
            return radial * (major + minor * MathF.Cos(b)) + Vector3.UnitX * (minor * flatten * MathF.Sin(b));
        }
        for (var i = 0; i < segments; i++)
            for (var j = 0; j < sides; j++)
            {
                var a = Point(i, j, out var na); var b = Point(i + 1, j, out var nb);
                var c = Point(i + 1, j + 1, out var nc); var d = Point(i, j + 1, out var nd);
                Vertex(m, a, na, color); Vertex(m, b, nb, color); Vertex(m, c, nc, color);
                Vertex(m, a, na, color); Vertex(m, c, nc, color); Vertex(m, d, nd, color);
            }
    }

    /// <summary>
    /// A short, closed cylinder along X, centred on centre, with thickness split evenly either
    /// side.
    /// </summary>
    private static void Disc(SkyMesh m, Vector3 centre, float radius, float thickness, Color color, int sides = 18)
        => Tube(m, centre - Vector3.UnitX * thickness / 2, centre + Vector3.UnitX * thickness / 2, radius, radius, color, sides);

    /// <summary>
    /// Returns the lit mesh and the emissive mesh for one pose. P is a point on an arc of radius
    /// 0.375 about the rear hub, with angle measured in the YZ plane from +Z (rearward) toward +Y.
    /// </summary>
    private static (SkyMesh Body, SkyMesh Glow) BuildBody(Look k, Pose pose)
    {
        // A point on an arc over the rear wheel.
        Vector3 P(float angle) => RearHub + new Vector3(0f, MathF.Sin(angle), MathF.Cos(angle)) * 0.375f;

        var m = new SkyMesh();              // bike + skin + jersey - lit
        var g = new SkyMesh();              // the robot's eye - emissive
        // Only the hip, shoulders and bars come from the pose; the frame points below are the same
        // for every kit.
        var hip = pose.Hip; var shoulders = pose.Shoulders;
        var bars = pose.Bars;
        var seatTop = new Vector3(0f, 0.83f, 0.17f);
        var headTop = new Vector3(0f, 0.8f, -0.37f);
        var headBottom = new Vector3(0f, 0.63f, -0.41f);
        // Track frames have deep, flattened tubes and a stripe on the down tube.
        if (k.Track)
        {
            // wide under 0.5 gives the narrow, deep track tubes; the road branch uses round tubes
            // of about half the radius.
            Tube(m, BottomBracket, seatTop, 0.030f, 0.028f, k.Frame, 8, 0.4f);
            Tube(m, seatTop, headTop, 0.026f, 0.028f, k.Frame, 8, 0.45f);
            Tube(m, BottomBracket, headBottom, 0.038f, 0.032f, k.Frame, 8, 0.4f);
            Tube(m, headBottom - new Vector3(0, 0.03f, 0.01f), headTop + new Vector3(0, 0.03f, 0.005f),
                 0.030f, 0.030f, k.Accent, 8, 0.55f);
            // Its radii are about 0.0005 larger than the down tube's over the same span, so the
            // stripe sits just on its surface.
            Tube(m, Vector3.Lerp(BottomBracket, headBottom, 0.3f), Vector3.Lerp(BottomBracket, headBottom, 0.7f),
                 0.0385f, 0.0365f, k.Accent, 8, 0.41f);     // down tube stripe
        }
        else
        {
            Tube(m, BottomBracket, seatTop, 0.017f, 0.016f, k.Frame);
            Tube(m, seatTop, headTop, 0.016f, 0.017f, k.Frame);
            Tube(m, BottomBracket, headBottom, 0.024f, 0.021f, k.Frame);
            Tube(m, headBottom - new Vector3(0, 0.03f, 0.01f), headTop + new Vector3(0, 0.03f, 0.005f),
                 0.021f, 0.021f, k.Accent);
        }
        // Mirrors each pair of stays and fork blades across the bike's centre plane.
        foreach (var side in new[] { -1f, 1f })
        {
            // Chain stay, seat stay and fork blade on each side.
            Tube(m, BottomBracket + new Vector3(side * 0.03f, 0, 0), RearHub + new Vector3(side * 0.05f, 0, 0),
                 0.010f, 0.008f, k.Frame, 6, k.Track ? 0.6f : 1f);
            Tube(m, seatTop + new Vector3(side * 0.015f, -0.04f, 0.01f), RearHub + new Vector3(side * 0.05f, 0, 0),
                 0.009f, 0.007f, k.Frame, 6);
            Tube(m, headBottom + new Vector3(side * 0.03f, 0, 0), FrontHub + new Vector3(side * 0.05f, 0.01f, 0.03f), k.Track ? 0.020f : 0.013f, 0.009f, k.Frame, 6,
                 k.Track ? 0.5f : 1f);
        }
        // Seat post and saddle, stem.
        var saddle = seatTop + new Vector3(0, 0.07f, 0.01f);
        // The saddle is 0.07 above the seat-tube top, and the saddle ball is centred slightly
        // higher and further back.
        Tube(m, seatTop, saddle, 0.012f, 0.012f, k.Black, 6, k.Track ? 0.6f : 1f);
        Ball(m, saddle + new Vector3(0, 0.015f, 0.02f), new(0.06f, 0.02f, 0.13f), k.Black, 6);
        // The stem ends 0.02 behind the bars.
        Tube(m, headTop, bars + new Vector3(0, 0, 0.02f), 0.015f, 0.014f, k.Black, 6);
        if (k.Kit == RiderKit.TrackAero)
        {
            // Time-trial bars: a base bar, elbow pads and extensions out to the
            // hands; every other kit gets drop bars.
            Tube(m, bars + new Vector3(-0.2f, 0, -0.01f), bars + new Vector3(0.2f, 0, -0.01f), 0.022f, 0.022f, k.Carbon, 6);
            foreach (var side in new[] { -1f, 1f })
            {
                // An elbow pad sits 0.045 below each elbow given by the pose, so the forearms rest
                // on it.
                var bracket = pose.Elbow(side) + new Vector3(0, -0.045f, 0);
                Tube(m, bars + new Vector3(side * 0.1f, 0, 0), bracket + new Vector3(0, -0.01f, 0), 0.012f, 0.012f, k.Black, 6);
                Ball(m, bracket, new(0.045f, 0.014f, 0.07f), k.Black, 3, 8);
                var hand = pose.Hand(side);
                // The extension runs from the pad forward and up to the hand, then curls up in
                // front of it.
                Tube(m, bracket + new Vector3(-side * 0.03f, 0.005f, -0.05f), hand + new Vector3(0, -0.035f, 0.03f), 0.011f, 0.011f, k.Black, 6);
                Tube(m, hand + new Vector3(0, -0.035f, 0.03f), hand + new Vector3(0, 0.02f, -0.02f), 0.011f, 0.011f, k.Black, 6);
            }
        }
        else
        {
            Tube(m, bars + new Vector3(-0.21f, 0, 0), bars + new Vector3(0.21f, 0, 0), 0.013f, 0.013f, k.Black, 6);
            foreach (var side in new[] { -0.20f, 0.20f })
            {
                // Each drop is four tubes through five points: forward, down, back, and ending
                // below the tip.
                var tip = bars + new Vector3(side, 0, 0);
                var curve = new[] { tip,
                    tip + new Vector3(0, 0.005f, -0.07f), tip + new Vector3(0, -0.05f, -0.11f),
                    tip + new Vector3(0, -0.12f, -0.08f), tip + new Vector3(0, -0.13f, -0.01f) };
                for (var i = 0; i < curve.Length - 1; i++)
                    Tube(m, curve[i], curve[i + 1], 0.013f, 0.013f, k.Black, 6);
                // Brake hoods sit at the front of the tops on road and Derny bikes only.
                if (!k.Track)
                    Ball(m, tip + new Vector3(0, 0.025f, -0.075f), new(0.02f, 0.03f, 0.035f), k.Black, 4, 6);
            }
        }
        // Chainring and rear sprocket.
        Disc(m, BottomBracket + new Vector3(0.07f, 0, 0), k.Track ? 0.12f : 0.10f, 0.008f,
             k.Track ? new Color(150, 152, 160) : new Color(70, 72, 80));
        // The rear sprocket is smaller and thinner on track bikes (0.035 versus 0.05).
        Disc(m, RearHub + new Vector3(0.06f, 0, 0), k.Track ? 0.035f : 0.05f, k.Track ? 0.006f : 0.020f, new Color(150, 152, 160), 12);
        // Chain
        var chainR = k.Track ? 0.12f : 0.1f;
        // chainR equals the chainring radius, and the rear offsets equal the sprocket radius, so
        // the two runs meet the top and bottom of each ring.
        Tube(m, BottomBracket + new Vector3(0.072f, chainR, 0), RearHub + new Vector3(0.062f,
             k.Track ? 0.035f : 0.05f, 0), 0.004f, 0.004f, new Color(60, 60, 64), 4);
        Tube(m, BottomBracket + new Vector3(0.072f, -chainR, 0), RearHub + new Vector3(0.062f,
             -(k.Track ? 0.035f : 0.05f), 0), 0.004f, 0.004f, new Color(60, 60, 64), 4);
        // These extras exist only on the Road kit; a robot's bottle is metal.
        if (k.Kit == RiderKit.Road)
        {
            // Mudguard ends above the wheels; a bottle on the down tube.
            Ball(m, FrontHub + new Vector3(0, 0.365f, 0.04f), new(0.03f, 0.022f, 0.02f), k.Black, 3, 6);
            Ball(m, RearHub + new Vector3(0, 0.365f, -0.05f), new(0.03f, 0.022f, 0.02f), k.Black, 3, 6);
            var bottle = Vector3.Lerp(BottomBracket, headBottom, 0.35f) + new Vector3(0f, 0.045f, 0f);
            var downTube = Vector3.Normalize(headBottom - BottomBracket);
            Tube(m, bottle, bottle + downTube * 0.19f, 0.034f, 0.032f, k.Robot ? k.Metal : Color.White, 8);
            Tube(m, bottle + downTube * 0.19f, bottle + downTube * 0.22f, 0.015f, 0.012f, k.Jersey, 6);
        }
        if (k.Kit == RiderKit.Derny)
        {
            // The pacer's engine in the frame, with its cooling fins.
            var engine = new Color(175, 178, 186);
            // The engine sits 45% of the way up the down tube.
            var engineAt = Vector3.Lerp(BottomBracket, headBottom, 0.45f) + new Vector3(0f, -0.02f, 0f);
            Ball(m, engineAt, new(0.08f, 0.11f, 0.13f), engine, 5);
            // Four fins stacked from 0.04 below the engine centre to 0.05 above it, 0.03 apart.
            for (var i = 0; i < 4; i++)
                Disc(m, engineAt + new Vector3(0f, 0.03f * i - 0.04f, -0.02f), 0.1f, 0.012f,
                     new Color(120, 122, 130), 12);
            // Petrol tank
            Ball(m, Vector3.Lerp(seatTop, headTop, 0.55f) + new Vector3(0, 0.05f, 0),
                 new(0.08f, 0.06f, 0.16f), k.Jersey, 5);
            // The exhaust runs from the engine to 0.25 behind the rear hub.
            Tube(m, engineAt + new Vector3(0.06f, -0.04f, 0.06f), RearHub + new Vector3(0.10f, 0.03f, 0.25f),
                 0.018f, 0.022f, new Color(70, 72, 78), 6);
            // An arc over the rear wheel, in six straight pieces.
            for (var i = 0; i < 6; i++)
            {
                // Six 0.28 rad pieces span angles 0.2 to 1.88, from behind the rear wheel to just
                // past its top.
                var at = 0.2f + i * 0.28f;
                var to = at + 0.28f;
                Tube(m, P(at), P(to), 0.035f, 0.035f, k.Black, 6, 1.4f);
            }
        }

        // Design picks one pattern: 0 a trim mid band, 1 a trim upper chest, 2 a front stripe, 3
        // two hoops plus the trim band, 4 dark side panels. Robots ignore it.
        var twoToneChest = !k.Robot && k.Design == 1;  // upper chest in the second colour
        var barred = !k.Robot && k.Design == 3;        // hoops round the torso

        // Torso in three bands, abdomen up to the chest; the pattern decides
        // their colours.
        Tube(m, hip + new Vector3(0f, -0.02f, 0.03f), Vector3.Lerp(hip, shoulders, 0.45f),
            0.120f, 0.135f, k.Jersey, 12, 1.15f);
        // The hoops cover 12–20% and 30–38% of the way from hip to shoulders.
        if (barred)
            foreach (var v in new[] { 0.12f, 0.30f })
                Tube(m, Vector3.Lerp(hip, shoulders, v), Vector3.Lerp(hip, shoulders, v + 0.08f),
                     0.1285f, 0.1325f, k.Trim, 12, 1.16f);
        // The mid band spans 44–55%, overlapping its neighbours by 1% so no gap shows; it is metal
        // on robots, trim for designs 0 and 3, otherwise jersey.
        Tube(m, Vector3.Lerp(hip, shoulders, 0.44f), Vector3.Lerp(hip, shoulders, 0.55f), 0.137f, 0.142f,
             k.Robot ? k.Metal : (k.Design == 0 || barred) ? k.Trim : k.Jersey, 12, 1.15f);
        Tube(m, Vector3.Lerp(hip, shoulders, 0.54f), shoulders + new Vector3(0, 0.02f, -0.01f), 0.142f, 0.110f,
             twoToneChest ? k.Trim : k.Jersey, 12, 1.25f);
        if (!k.Robot && k.Design == 4)      // dark side panels
            foreach (var side in new[] { -1f, 1f })
                Tube(m, hip + new Vector3(side * 0.10f, 0.01f, 0.03f), shoulders + new Vector3(side * 0.115f, -0.03f, 0), 0.040f, 0.035f, k.Dark, 8);
        // A ball in the shorts colour rounds off the seat area.
        Ball(m, hip + new Vector3(0, -0.01f, 0.03f), new(0.14f, 0.1f, 0.12f), k.Shorts, 5);
        // Collar
        var forward = Vector3.Normalize(Vector3.Cross(shoulders - hip, Vector3.UnitX));
        // The collar runs 45% of the way up the neck offset.
        Tube(m, shoulders + new Vector3(0, 0.005f, -0.015f), shoulders + pose.Neck * 0.45f + new Vector3(0, 0.005f, -0.015f), 0.068f, 0.06f, k.Robot ? k.Metal : k.Trim, 10);
        // The stripe follows the chest surface, 0.105 out at the hip end and 0.085 at the shoulder
        // end, where the torso is narrower.
        if (!k.Robot && k.Design == 2)      // a stripe down the front
            Tube(m, Vector3.Lerp(hip, shoulders, 0.05f) + forward * 0.105f,
                    Vector3.Lerp(hip, shoulders, 0.95f) + forward * 0.085f, 0.04f, 0.04f, k.Trim, 6, 0.45f);

        // Road kit: three darker patches low on the front.
        if (!k.Robot && k.Kit == RiderKit.Road)
            foreach (var at in new[] { -0.075f, 0f, 0.075f })
                Ball(m, Vector3.Lerp(hip, shoulders, 0.13f) + forward * 0.118f + new Vector3(at, 0, 0),
                    new(0.036f, 0.016f, 0.05f), Color.Lerp(k.Jersey, Color.Black, 0.2f), 3, 6);

        // Robot: glowing slot and chest light; rider: a white badge on the chest.
        if (k.Robot)
        {
            // The robot's visor and chest light go into the glow mesh g, which is kept apart from
            // the lit mesh.
            var eye = Vector3.Lerp(hip, shoulders, 0.7f) + forward * 0.135f;
            Ball(g, eye, new(0.05f, 0.012f, 0.03f), k.Glow, 3, 8);   // visor - the eye of the machine
            Ball(g, Vector3.Lerp(hip, shoulders, 0.3f) + forward * 0.125f, new(0.025f, 0.010f, 0.025f),
                 k.Jersey, 3, 6);
        }
        else
        {
            // A flattened white ball 30% up the torso, just proud of the jersey.
            var belt = Vector3.Lerp(hip, shoulders, 0.30f) + forward * 0.13f;
            Ball(m, belt, new(0.07f, 0.008f, 0.06f), Color.White, 2, 4);
        }

        // Arms and hands
        foreach (var side in new[] { -1f, 1f })
        {
            // Shoulders sit 0.18 either side of the centre line; elbow and hand positions come
            // from the pose's side functions.
            var s = shoulders + new Vector3(side * 0.18f, 0, 0);
            var elbow = pose.Elbow(side);
            var hand = pose.Hand(side);
            Ball(m, s, new(0.065f), k.Jersey, 5);
            Tube(m, s, Vector3.Lerp(s, elbow, 0.55f), 0.055f, 0.050f, k.Robot ? k.Metal : k.Jersey, 10);
            // A sleeve band in the second colour, except on the track kits.
            if (!k.Robot && !k.Track)
                Tube(m, Vector3.Lerp(s, elbow, 0.47f), Vector3.Lerp(s, elbow, 0.56f), 0.053f, 0.051f, k.Trim, 10);
            Tube(m, Vector3.Lerp(s, elbow, 0.5f), elbow, 0.045f, 0.040f,
                 k.Robot ? k.Metal : k.Track ? k.Jersey : k.Skin, 10);
            Tube(m, elbow, hand, 0.038f, 0.030f, k.Track && !k.Robot ? k.Jersey : k.Skin, 10);
            // A robot's elbow joints glow, so they go into the emissive mesh.
            Ball(k.Robot ? g : m, elbow, new(0.04f), k.Robot ? k.Glow : k.Track ? k.Jersey : k.Skin, 4, 8);
            Ball(m, hand, new(0.035f, 0.03f, 0.045f), k.Black, 4, 8);
        }

        // Neck and head: a robot head, an aero helmet, a bunch rider's cap and
        // glasses, or a road helmet.
        var neckTop = shoulders + pose.Neck;
        // Neck and Head are offsets from the shoulders, so each pose places the head independently
        // of its torso angle.
        var headAt = shoulders + pose.Head;
        Tube(m, shoulders, neckTop, 0.05f, 0.045f, k.Robot ? k.Metal : k.Skin, 6);
        if (k.Robot)
        {
            var metal = new Color(190, 196, 208);
            // The robot head has a dome, a glowing visor, an antenna with a glowing tip, and two
            // side pods in the jersey colour.
            Ball(m, headAt, new(0.11f, 0.105f, 0.12f), metal, 4, 6);
            Ball(g, headAt + new Vector3(0, 0.01f, -0.10f), new(0.09f, 0.025f, 0.035f), k.Glow, 3, 8);
            Tube(m, headAt + new Vector3(0, 0.09f, 0.05f), headAt + new Vector3(0, 0.24f, 0.1f), 0.007f, 0.005f, metal, 4);
            Ball(g, headAt + new Vector3(0, 0.25f, 0.105f), new(0.022f), k.Jersey, 3, 6);
            Ball(m, headAt + new Vector3(0.11f, 0, 0), new(0.02f, 0.04f, 0.04f), k.Jersey, 3, 6);
            Ball(m, headAt + new Vector3(-0.11f, 0, 0), new(0.02f, 0.04f, 0.04f), k.Jersey, 3, 6);
        }
        else if (k.Kit == RiderKit.TrackAero)
        {
            Ball(m, headAt, new(0.085f, 0.10f, 0.10f), k.Skin, 6);             // face + hair
            var cap = headAt + new Vector3(0, 0.035f, 0.03f);
            // The shell is centred 0.035 up and 0.03 back from the head centre, and the tail
            // extends a further 0.14 back.
            Ball(m, cap, new(0.105f, 0.09f, 0.15f), k.Jersey, 6, 12);             // aero helmet shell
            Ball(m, cap + new Vector3(0f, -0.005f, 0.14f), new(0.07f, 0.06f, 0.12f), k.Jersey, 5, 10);   // tail
            Ball(m, cap + new Vector3(0, 0.03f, 0.04f), new(0.04f, 0.065f, 0.16f), k.Trim, 4, 8);  // stripe to the rear
            Ball(m, headAt + new Vector3(0, 0.005f, -0.09f), new(0.1f, 0.04f, 0.04f), new(30, 40, 60), 3, 10); // visor
        }
        else
        {
            Ball(m, headAt, new(0.085f, 0.10f, 0.10f), k.Skin, 6);             // face + hair
            var cap = headAt + new Vector3(0, 0.045f, 0.025f);
            if (k.Track)
            {
                // Bunch track: a cap in the jersey colour, a band of trim, thin glasses
                Ball(m, cap, new(0.108f, 0.09f, 0.14f), k.Jersey, 6, 12); // head top, colour of the jersey
                Ball(m, cap + new Vector3(0, 0.02f, 0.02f), new(0.11f, 0.03f, 0.142f), k.Trim, 3, 12); // stripe across head top, colour of the trim
                Ball(m, headAt + new Vector3(0, 0.005f, -0.088f), new(0.095f, 0.032f, 0.032f), new(30, 40, 60), 3, 10); // sunglasses
            }
            else
            {
                // Road: a vented helmet and sunglasses
                Ball(m, cap, new(0.105f, 0.085f, 0.145f), k.HelmetColor, 6, 12);
                // Three dark vent strips run front to back across the top of the helmet, 0.045
                // apart.
                foreach (var r in new[] { -0.045f, 0f, 0.045f })
                    Tube(m, cap + new Vector3(r, 0.083f, -0.07f), cap + new Vector3(r, 0.080f, 0.080f), 0.012f, 0.012f, k.Dark, 4);
                // A jersey-coloured band, just larger than the helmet shell, wraps its middle.
                Ball(m, cap + new Vector3(0, 0.02f, 0.02f), new(0.107f, 0.03f, 0.147f), k.Jersey, 3, 12);
                Ball(m, headAt + new Vector3(0, 0.01f, -0.085f), new(0.088f, 0.024f, 0.03f), new(20, 22, 30), 3, 10);
            }
        }

        return (m, g);
    }

    /// <summary>
    /// With deep set there are 18 spokes reaching only to 0.10 inside the tyre, leaving room for
    /// the carbon section; otherwise 12 spokes reach to 0.06 inside.
    /// </summary>
    private static SkyMesh BuildWheel(Look k, bool deep = false)      // hub at the centre
    {
        var m = new SkyMesh();
        Torus(m, WheelRadius - 0.012f, 0.014f, k.Black, 32, 6);          // tyre
        // The rim: a deep carbon section with a coloured band on the bunch
        // bike, a shallow rim elsewhere.
        if (deep)
        {
            // flatten 0.35 makes the carbon section a deep, narrow band in the wheel plane; the
            // accent band is wider and sits inside it.
            Torus(m, WheelRadius - 0.06f, 0.040f, k.Carbon, 32, 4, 0.35f);
            Torus(m, WheelRadius - 0.07f, 0.020f, k.Accent, 32, 4, 0.75f);
        }
        else
        {
            Torus(m, WheelRadius - 0.05f, 0.03f, k.Robot ? k.Jersey : k.Carbon, 32, 4, 0.4f);  // rim
            // A light band between rim and tyre, and two white marks on each face.
            Torus(m, 0.307f, 0.011f, new Color(190, 192, 200), 32, 4, 0.8f);
            foreach (var face in new[] { -1f, 1f })
                for (var i = 0; i < 2; i++)
                {
                    // Angles π/2 and 3π/2 put one mark at the top and one at the bottom of each
                    // face.
                    var angle = i * MathF.PI + MathF.PI / 2;
                    // The component-wise multiply places the marks at radius 0.285 and leaves the
                    // face offset ±0.0125 on X.
                    var pos = new Vector3(face * 0.0125f, MathF.Sin(angle), MathF.Cos(angle)) * new Vector3(1f, 0.285f, 0.285f);
                    Ball(m, pos, new(0.003f, 0.012f, 0.06f), Color.White, 2, 6);
                }
        }
        // Spokes, alternating between the two hub flanges.
        var spokes = deep ? 18 : 12;
        for (var i = 0; i < spokes; i++)
        {
            var angle = i * MathF.Tau / spokes;
            var rim = new Vector3(0f, MathF.Sin(angle), MathF.Cos(angle)) * (WheelRadius - (deep ? 0.10f : 0.06f));
            // Even spokes go to one hub flange and odd spokes to the other, 0.035 each side of
            // centre.
            var side = i % 2 == 0 ? 0.035f : -0.035f;               // crossing pattern
            Tube(m, new Vector3(side, 0, 0), rim, 0.003f, 0.003f, new Color(200, 200, 205), 3);
        }
        // The hub is 0.1 wide, wider than the spoke flanges, so it covers the spoke ends.
        Tube(m, new Vector3(-0.05f, 0, 0), new Vector3(0.05f, 0, 0), 0.022f, 0.022f, new Color(160, 160, 168), 8); // hub
        return m;
    }

    // The rear wheel of the track kits: a solid disc with a coloured ring and
    // white marks on each face.
    private static SkyMesh BuildDisc(Look k)
    {
        // Shares the tyre and origin conventions of BuildWheel.
        var m = new SkyMesh();
        Torus(m, WheelRadius - 0.012f, 0.014f, k.Black, 32, 6);          // tyre
        Disc(m, Vector3.Zero, WheelRadius - 0.014f, 0.034f, k.Carbon, 32);   // the disc
        // flatten 1.6 gives the ring a half-width of 0.0224 on X, more than the disc's
        // half-thickness of 0.017, so it shows on both faces.
        Torus(m, WheelRadius * 0.62f, 0.014f, k.Accent, 32, 4, 1.6f);
        foreach (var side in new[] { -1f, 1f })
        {
            // The marks sit at ±0.018 on X, just outside the disc faces, above and below the hub.
            Ball(m, new(side * 0.018f, 0.2f, 0f), new(0.004f, 0.026f, 0.07f), Color.White, 2, 6);
            Ball(m, new(side * 0.018f, -0.2f, 0f), new(0.004f, 0.026f, 0.07f), Color.White, 2, 6);
        }
        Tube(m, new Vector3(-0.055f, 0, 0), new Vector3(0.055f, 0, 0), 0.025f, 0.025f, new Color(160, 160, 168), 8);
        return m;
    }

    // Three flat carbon spokes on a deep rim, each with a white mark.
    private static SkyMesh BuildTriSpoke(Look k)
    {
        var m = new SkyMesh();
        Torus(m, WheelRadius - 0.012f, 0.014f, k.Black, 32, 6);          // tyre
        Torus(m, 0.28f, 0.038f, k.Carbon, 32, 4, 0.35f);  // the aero rim
        for (var i = 0; i < 3; i++)
        {
            // Three spokes 120 degrees apart, turned by 0.3 rad so none is vertical at rest.
            var angle = i * MathF.Tau / 3 + 0.3f;
            var rim = new Vector3(0f, MathF.Sin(angle), MathF.Cos(angle));
            // Each spoke runs from radius 0.02 to 0.255, inside the rim at 0.28; wide 0.3 makes it
            // flat.
            Tube(m, rim * 0.02f, rim * 0.255f, 0.034f, 0.028f, k.Carbon, 6, 0.3f);
            // Marks go on the +X face only, at radius 0.17.
            Ball(m, rim * CrankLength + Vector3.UnitX * 0.011f, new(0.004f, 0.012f, 0.03f), Color.White, 2, 4);
        }
        Tube(m, new Vector3(-0.05f, 0, 0), new Vector3(0.05f, 0, 0), 0.030f, 0.030f, k.Carbon, 8);
        return m;
    }

    // ------------------------------------------- legs (pedalling loop) -------
    private static (SkyMesh Legs, SkyMesh Foot) BuildLegs(float crank, Look k, Pose pose)
    {
        var legs = new SkyMesh();
        var foot = new SkyMesh();           // the robot's glowing knees
        var steel = new Color(60, 62, 70);
        foreach (var s in new[] { -1, 1 })
        {
            // The +1 side's crank runs half a turn behind the −1 side's.
            var r = crank + (s > 0 ? MathF.PI : 0f);
            // At crank 0 the −1 pedal is straight below the bracket and the +1 pedal straight
            // above it; at π/2 the −1 pedal is 0.17 behind it.
            var pedal = BottomBracket + new Vector3(s * 0.095f,
                -MathF.Cos(r) * CrankLength, MathF.Sin(r) * CrankLength);
            Tube(legs, BottomBracket + new Vector3(s * 0.08f, 0, 0), pedal, 0.013f, 0.011f, steel, 6);
            // The two corners span 0.08 in X, shifted 0.04 toward the centre line, 0.016 in Y and
            // 0.09 in Z.
            legs.Box(pedal + new Vector3(-0.04f * s - 0.04f, -0.008f, -0.045f),
                pedal + new Vector3(-0.04f * s + 0.04f, 0.008f, 0.045f), k.Black);
            // Two-bone leg: the ankle follows the pedal, and the knee sits where
            // thigh and shin meet, in front of the line from hip to ankle.
            var hip = pose.Hip + new Vector3(s * 0.085f, 0, 0);
            // The ankle sits 0.06 above the pedal and slightly behind it.
            var ankle = pedal + new Vector3(-s * 0.010f, 0.06f, 0.030f);
            var direct = ankle - hip;
            // Clamped below 0.9 (thigh plus shin) so the knee stays bent, and above 0.2 so the
            // division below stays well away from zero.
            var reach = Math.Clamp(direct.Length(), 0.2f, 0.89f);
            var toward = Vector3.Normalize(direct);
            // Law of cosines: the distance along hip→ankle to the point beneath the knee. With
            // equal bones this is reach/2; for reach 0.8, along = 0.4 and out_ = √(0.2025 − 0.16)
            // ≈ 0.206.
            var along = (Thigh * Thigh - Shin * Shin + reach * reach) / (2 * reach);
            // Max guards the square root against a tiny negative from rounding.
            var out_ = MathF.Sqrt(MathF.Max(0f, Thigh * Thigh - along * along));
            var front = Vector3.Normalize(Vector3.Cross(Vector3.UnitX, toward));
            // Flipping to a non-positive Z makes the knee bend toward the front of the bike.
            if (front.Z > 0) front = -front;
            var knee = hip + toward * along + front * out_;
            // The shorts cover 70% of the thigh and the skin starts at 68%, so the overlap hides
            // the seam.
            Tube(legs, hip, Vector3.Lerp(hip, knee, 0.7f), 0.078f, 0.062f, k.Robot ? k.Metal : k.Shorts, 10);   // thigh
            if (!k.Robot && k.Kit == RiderKit.Road)   // kit stripe on the thigh
                Tube(legs, Vector3.Lerp(hip, knee, 0.62f), Vector3.Lerp(hip, knee, 0.7f), 0.0655f, 0.0625f, k.Jersey, 10);
            Tube(legs, Vector3.Lerp(hip, knee, 0.68f), knee, 0.062f, 0.052f, k.Robot ? k.Metal : k.Skin, 10);
            // A robot's knees go to the Foot mesh with the glow colour.
            Ball(k.Robot ? foot : legs, knee, new(0.055f), k.Robot ? k.Glow : k.Skin, 4, 8);                     // knee
            Tube(legs, knee, Vector3.Lerp(knee, ankle, 0.72f), 0.050f, 0.036f, k.Skin, 10);                     // shin
            // The calf bulges out behind the shin.
            var normal = Vector3.Normalize(Vector3.Cross(Vector3.Normalize(ankle - knee), Vector3.UnitX));
            // This normal faces rearward, unlike the knee's, so the calf is offset behind the
            // shin.
            if (normal.Z < 0) normal = -normal;
            Tube(legs, Vector3.Lerp(knee, ankle, 0.12f) + normal * 0.012f, Vector3.Lerp(knee, ankle, 0.55f) + normal * 0.008f,
                0.05f, 0.04f, k.Robot ? k.Metal : k.Skin, 10);                                                 // calf
            Tube(legs, Vector3.Lerp(knee, ankle, 0.7f), ankle, 0.037f, 0.033f, k.Robot ? k.Jersey : Color.White, 10);   // sock
            // Shoe and sole
            var toeAt = pedal + new Vector3(0, 0.02f, -0.11f);
            // The toe sits 0.11 ahead of the pedal, and the sole runs 0.03 lower under the upper.
            Tube(legs, ankle + new Vector3(0, -0.02f, 0.03f), toeAt, 0.045f, 0.035f, k.Shoe, 10, 0.85f);
            Tube(legs, ankle + new Vector3(0, -0.05f, 0.03f), toeAt + new Vector3(0, -0.022f, -0.005f), 0.030f, 0.024f, k.Black, 8, 1.3f);
        }
        return (legs, foot);
    }

    public void Dispose()
    {
        // _glow is disposed like any other buffer, since the constructor always builds one.
        _body.Dispose(); _glow?.Dispose(); _wheel.Dispose();
        // Disposes the rear wheel only when it is a separate buffer from the front.
        if (!ReferenceEquals(_rearWheel, _wheel)) _rearWheel.Dispose();
        // Walks the seated frames and then the standing frames, if any, as one sequence.
        foreach (var (legs, foot) in _legs.Concat(_standing?.Legs ?? []))
        {
            legs.Dispose();
            foot?.Dispose();
        }
        // With no standing set these calls do nothing.
        _standing?.Body.Dispose();
        _standing?.Glow?.Dispose();
    }

    // Where the rider's body sits on the bike; elbows and hands are given by
    // side (-1 or +1).
    private sealed record Pose(Vector3 Hip, Vector3 Shoulders, Vector3 Bars,
        System.Func<float, Vector3> Elbow, System.Func<float, Vector3> Hand,
        Vector3 Head, Vector3 Neck)
    {
        // The seated pose for each kit.
        public static Pose For(RiderKit kit) => kit switch
        {
            // Low and flat over the extensions.
            RiderKit.TrackAero => new(new Vector3(0f, 0.99f, 0.12f), new Vector3(0f, 1.17f, -0.45f), new Vector3(0f, 0.86f, -0.47f),
                side => new Vector3(side * 0.12f, 0.94f, -0.46f), side => new Vector3(side * 0.045f, 0.985f, -0.76f),
                new Vector3(0f, 0.10f, -0.16f), new Vector3(0f, 0.05f, -0.07f)),
            RiderKit.TrackBunch => new(new Vector3(0f, 0.97f, 0.17f), new Vector3(0f, 1.2f, -0.36f), new Vector3(0f, 0.83f, -0.47f),
                side => new Vector3(side * 0.225f, 0.99f, -0.40f), side => new Vector3(side * 0.19f, 0.725f, -0.555f),
                new Vector3(0f, 0.14f, -0.15f), new Vector3(0f, 0.06f, -0.07f)),
            // The pacer sits bolt upright.
            RiderKit.Derny => new(new Vector3(0f, 0.99f, 0.22f), new Vector3(0f, 1.48f, 0.02f), new Vector3(0f, 0.98f, -0.47f),
                side => new Vector3(side * 0.27f, 1.18f, -0.22f), side => new Vector3(side * 0.30f, 1.00f, -0.46f),
                new Vector3(0f, 0.20f, -0.04f), new Vector3(0f, 0.08f, -0.02f)),
            _ => new(new Vector3(0f, 0.97f, 0.19f), new Vector3(0f, 1.3f, -0.27f), new Vector3(0f, 0.84f, -0.47f),
                side => new Vector3(side * 0.21f, 1.11f, -0.42f), side => new Vector3(side * 0.2f, 0.875f, -0.54f),
                new Vector3(0f, 0.17f, -0.14f), new Vector3(0f, 0.07f, -0.06f))
        };

        // The same rider out of the saddle, on the same bars.
        public static Pose Standing(RiderKit kit) => new(new Vector3(0f, 1.04f, 0f),
            new Vector3(0f, 1.36f, -0.40f), For(kit).Bars, side => new Vector3(side * 0.25f, 1.10f, -0.44f),
            side => kit == RiderKit.TrackBunch ? new Vector3(side * 0.19f, 0.725f, -0.555f) : new Vector3(side * 0.19f, 0.87f, -0.52f),
            new Vector3(0f, 0.12f, -0.15f), new Vector3(0f, 0.06f, -0.07f));
    }

    // The colours a rider is built in, chosen from the jersey and the seed.
    private sealed class Look
    {
        public readonly bool Robot;
        public readonly RiderKit Kit;
        public readonly Color Jersey;
        public readonly int Design;         // kit pattern, 0 to 4
        public readonly Color Second;       // the pattern's second colour
        public readonly Color HelmetColor;
        public readonly Color Dark;
        public readonly Color Shorts;
        public readonly Color Skin;
        public readonly Color Metal;
        public readonly Color Glow;
        public readonly Color Frame;
        public readonly Color Carbon;
        public readonly Color Accent;
        public readonly Color Black;
        public readonly Color Shoe;

        /// <summary>
        /// Derives every colour once; BuildBody, the wheel builders and BuildLegs read only these
        /// fields.
        /// </summary>
        public Look(Color jersey, bool robot, RiderKit kit, int seed)
        {
            Robot = robot;
            Kit = kit;
            Jersey = jersey;
            // seed 7 gives 7 % 5 = 2, the front stripe; the mask keeps negative seeds from SeedFor
            // in range.
            Design = seed == 0 ? 0 : (seed & int.MaxValue) % 5;
            // Bits from 3 upward pick among the Seconds entries more than 90 apart (sum of RGB
            // differences) from the jersey. For jersey (210, 30, 40), the red entry is at distance
            // 0 and is skipped, while yellow at 40 + 180 + 0 = 220 is kept.
            Second = seed == 0 ? Color.Lerp(jersey, Color.White, 0.75f) : Seconds.Where(c => ColorDistance(c, jersey) > 90)
                .ElementAt((seed >> 3 & int.MaxValue) % Seconds.Count(c => ColorDistance(c, jersey) > 90));
            // Bits 7–8 choose the helmet: 0 the jersey colour, 1 near-black, 2 or 3 white.
            HelmetColor = seed == 0 ? Color.Lerp(jersey, Color.White, 0.75f)
                : (seed >> 7 & 3) switch { 0 => jersey, 1 => new Color(30, 30, 34), _ => new Color(245, 245, 245) };
            Dark = Color.Lerp(jersey, Color.Black, 0.55f);
            Shorts = kit == RiderKit.Road ? new(28, 28, 36) : Color.Lerp(jersey, Color.Black, 0.18f);
            // Bits from 11 upward pick one of the five skin tones; robots always get grey.
            Skin = robot ? new(165, 170, 182) : Skins[seed == 0 ? 0 : (seed >> 11 & int.MaxValue) % Skins.Length];
            Metal = new(120, 125, 138);
            Glow = robot ? new(90, 255, 235) : Color.White;
            // Road frames are the jersey lightened 20% toward white; track and Derny frames are
            // near-black.
            Frame = robot ? new(45, 47, 55) : kit == RiderKit.Road ? Color.Lerp(jersey, Color.White, 0.2f) : new(30, 31, 36);
            Carbon = new(26, 27, 31);
            Accent = robot || kit != RiderKit.Road ? jersey : new(30, 30, 36);
            Black = new(24, 24, 28);
            // Bit 14 chooses between off-white and black shoes for human riders.
            Shoe = robot ? new(60, 62, 70)   // matt robot servos
                : ((seed >> 14 & 1) == 0 ? new(245, 245, 248) : new(30, 30, 34)); // off-white or black
        }

        /// <summary>
        /// Both track kits share the deep frame tubes, the larger chainring and the skinsuit
        /// sleeves.
        /// </summary>
        public bool Track => Kit is RiderKit.TrackBunch or RiderKit.TrackAero;
        public Color Trim => Second;
        /// <summary>
        /// Manhattan distance in RGB, from 0 to 765.
        /// </summary>
        private static int ColorDistance(Color a, Color b) => Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B);
        /// <summary>
        /// The skin tone palette, indexed from the seed.
        /// </summary>
        private static readonly Color[] Skins =
        [new(228, 178, 138), new(238, 196, 160), new(205, 150, 110), new(165, 112, 78), new(115, 78, 55)];
        /// <summary>
        /// The candidate second colours, filtered against the jersey.
        /// </summary>
        private static readonly Color[] Seconds =
        [new(245, 245, 245), new(28, 28, 34), new(250, 210, 40), new(30, 70, 160), new(210, 30, 40), new(30, 150, 90)];
    }
}
