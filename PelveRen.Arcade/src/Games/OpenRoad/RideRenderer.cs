using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XColor = Microsoft.Xna.Framework.Color;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// Draws the road ahead of the camera — and no further. The road runs kilometres; the land beside it
/// is generated exactly once as the camera travels, and everything behind is put away.
/// </summary>
public sealed class RideRenderer : IDisposable
{
    /// <summary>
    /// The share of the road's rise the camera's eye and look point follow. The near clip also
    /// grows by this much per metre the camera is pulled back.
    /// </summary>
    private const float PitchFollow = 0.15f;
    /// <summary>The viewing cone, wide enough to read the road while it bends round a hairpin.</summary>
    private const float FieldOfView = 62f;
    /// <summary>
    /// Chunk k covers road distance k × 100 up to (k + 1) × 100.
    /// </summary>
    private const float ChunkLength = LandBuilder.PieceLength;
    /// <summary>
    /// What can be seen along the road, past which fog has already taken it. The range used for fog and
    /// loading is this, scaled by the graphics level's view share.
    /// </summary>
    private const float ViewAhead = 1000f;
    /// <summary>
    /// Also the largest near-clip distance.
    /// </summary>
    private const float ViewBehind = 40f;

    private readonly GraphicsDevice _device;
    private readonly BasicEffect _effect;
    private readonly BasicEffect _cobbleEffect;
    private readonly Texture2D _cobbles;
    private readonly BasicEffect _adEffect;
    // The ground, road and water layers draw with their own effects — otherwise the water would be
    // textured like the tarmac, and a plain pond is its point.
    private readonly BasicEffect _groundEffect;
    private readonly BasicEffect _roadEffect;
    private readonly Texture2D _grain;
    private readonly Texture2D[] _roads;
    // A contact shadow between the rider and the road, set down where the sun would put it.
    private readonly BasicEffect _shadowEffect;
    private Texture2D? _shadow;

    private readonly BasicEffect _waterEffect;
    private readonly Texture2D _ripples;

    // The clouds are their own frame around everything. Built once, then
    // given the world's turn each frame, so they pass overhead rather than standing on a plain.
    private readonly BasicEffect _cloudEffect;
    private readonly VertexBuffer _cloudBand;
    private Texture2D? _clouds;
    private readonly Texture2D _vignette;

    private readonly SpriteBatch _batch;
    private readonly Texture2D _pixel;
    private readonly Texture2D _glow;

    private readonly VertexBuffer _rotor;
    private readonly VertexBuffer _sails;
    private readonly VertexBuffer _bigWheel;
    private readonly VertexBuffer _redSails;
    private readonly VertexBuffer _kick;
    // The world beyond the road's reach, on a frame that moves with the camera so it is always in range
    // and never needs to be. Rebuilt only when the road has run far enough that the frame has moved on.
    private VertexBuffer? _backdrop;
    // The real-ski-area backdrop is built on a worker thread (it samples the whole map) and the result
    // is picked up *here* once done — so the mesh is never built on the thread that is drawing, and the
    // game never hitches while it waits.
    private Task<MeshBuilder>? _nextBackdrop;
    private Texture2D? _gradient;
    private Route _route = null!;
    private LandBuilder _land = null!;
    private float _time;
    private RideStyle _style;
    private Texture2D? _sun;
    private Vector3 _camera;
    private Vector3 _look;
    private float _cameraLane;
    private float _zoomDistance;
    private Vector3 _up = Vector3.Up;
    // For turning world points into screen points — the same matrix the camera draws with, so it
    // cannot disagree.
    private Matrix _viewProjection;
    /// <summary>
    /// The clouds are one frame around the whole world, drawn once. They read as a sky
    /// only while they are genuinely high and far.
    /// </summary>
    private const float CloudRadius = 1700f;
    /// <summary>
    /// How near the camera a stretch this stage's road shares with another has to be for its piece to be
    /// drawn as well.
    /// </summary>
    private const float SharedReach = 750f;
    /// <summary>The radius a chunk is culled by against the view.</summary>
    private const float ChunkReach = 560f;

    // A chunk one frame ahead, built on the thread pool while this one draws. Not cached:
    // it is taken the moment it is done, so there is never more than one to build.
    private Task<LandPiece>? _building;
    /// <summary>
    /// Meaningful only while _building is set.
    /// </summary>
    private int _buildingK;
    private readonly VertexPositionColorTexture[] _riderShadows = new VertexPositionColorTexture[6];
    private readonly Dictionary<int, Chunk> _chunks = [];
    /// <summary>
    /// Riders keep their model for the whole ride. Geometry is baked into GPU buffers, so nothing
    /// needs to be created on the draw path.
    /// </summary>
    private readonly Dictionary<Rider, RiderModel> _models = [];
    /// <summary>Built on the thread pool when the riders are known, so drawing never waits on a rebuild.</summary>
    private readonly Dictionary<Rider, Task<RiderModel.Parts>> _preparing = [];
    /// <summary>
    /// With culling off, the winding of every mesh here is free.
    /// </summary>
    private readonly RasterizerState _raster = new() { CullMode = CullMode.None, MultiSampleAntiAlias = true };
    private GraphicsLevel _builtAt = GraphicsDetail.Current;
    private Vector3 _backdropAt = new(float.NaN);
    private readonly MeshBuilder _backdropBuilder = new();
    private SkyTheme _theme = SkyTheme.All[0];
    private List<(int, Vector2)> _sharedPieces = [];
    private readonly HashSet<int> _places = [];
    private readonly List<int> _extra = [];
    private readonly List<int> _gone = [];
    private readonly List<Chunk> _visible = [];
    private readonly BoundingFrustum _frustum = new(Matrix.Identity);
    // Two pieces of memory, lent between the worker building the next chunk and this thread
    // drawing the current one — so a piece is not abandoned to the garbage collector every time the
    // camera takes a step. See LandPiece.
    private readonly Stack<LandPiece> _spare = new(new[] { new LandPiece(), new LandPiece() });

    /// <summary>
    /// Zoom: how far the camera is pulled back from its chase position (see <see cref="MaxZoom"/>).
    /// </summary>
    public float Zoom { get; set; } = 1f;
    /// <summary>The furthest zoom. Mapped stages open much further out than generated ones.</summary>
    public float MaxZoom => _route?.Real ?? false ? 400 : 40;
    /// <summary>Orbit around the rider. Free — it turns the world already built, it never builds more of it.</summary>
    public float Orbit { get; set; }
    /// <summary>Pitch above horizontal. Negative puts the camera down in the grass, which is the point.</summary>
    public float Tilt { get; set; }
    /// <summary>Angle added to the camera's elevation above the road when it is pulled back.</summary>
    public float Raise { get; set; }
    /// <summary>
    /// Where the camera watches from, moved along and across the road. Altitude is read off the road the
    /// camera is lifted over — which is why moving <i>across</i> is what reveals valleys no amount of
    /// zooming will (see <see cref="Follow"/>).
    /// </summary>
    public float PanAlong { get; set; }
    public float PanAcross { get; set; }
    public float ZoomDistance => _zoomDistance;

    public RideRenderer(GraphicsDevice device)
    {
        _device = device;
        _effect = new BasicEffect(device)
        {
            VertexColorEnabled = true,
            LightingEnabled = true,
            FogEnabled = true,
        };
        _cobbles = Cobbles.Texture(device);
        _cobbleEffect = new BasicEffect(device)
        {
            TextureEnabled = true,
            LightingEnabled = true,
            FogEnabled = true,
            Texture = _cobbles,
        };
        _adEffect = new BasicEffect(device)
        {
            TextureEnabled = true,
            LightingEnabled = true,
            FogEnabled = true,
            Texture = AdBoards.Refresh(device, "road"),
        };
        _grain = Surfaces.Grain(device);
        // One road texture per surface the ride can pass through, so drawing the chunks in order and
        // swapping between them changes nothing about how the road looks — only what it is made of.
        _roads = Enumerable.Range(0, 6).Select(k => Surfaces.Road(device, k)).ToArray();
        _groundEffect = new BasicEffect(device)
        {
            VertexColorEnabled = true,
            TextureEnabled = true,
            LightingEnabled = true,
            FogEnabled = true,
            Texture = _grain,
        };
        _roadEffect = new BasicEffect(device)
        {
            VertexColorEnabled = true,
            TextureEnabled = true,
            LightingEnabled = true,
            FogEnabled = true,
        };
        _shadowEffect = new BasicEffect(device)
        {
            VertexColorEnabled = true,
            TextureEnabled = true,
            FogEnabled = true,
        };
        _ripples = Surfaces.Ripples(device);
        // Lit, and given the sun as a specular source, so the water holds a glint where the road
        // holds cobbles — a surface that catches the light and one that just sits there.
        _waterEffect = new BasicEffect(device)
        {
            VertexColorEnabled = true,
            TextureEnabled = true,
            LightingEnabled = true,
            FogEnabled = true,
            Texture = _ripples,
        };

        _cloudEffect = new BasicEffect(device) { TextureEnabled = true };
        _cloudBand = CloudBand(device);
        _vignette = Surfaces.Vignette(device);

        _batch = new SpriteBatch(device);
        _pixel = new Texture2D(device, 1, 1);
        _pixel.SetData([XColor.White]);
        _glow = RadialTexture(device, 64);

        _rotor = Mesh(device, [.. Props.Rotor]);
        _sails = Mesh(device, [.. Landmarks.Sails]);
        _bigWheel = Mesh(device, [.. Landmarks.BigWheel]);
        _redSails = Mesh(device, ParisLandmarks.RedSails);
        _kick = Mesh(device, ParisLandmarks.Kick);
    }

    private static VertexBuffer Mesh(GraphicsDevice device, List<VertexPositionColorNormal> vertices)
    {
        var builder = new MeshBuilder();
        builder.Vertices.AddRange(vertices);
        return builder.Build(device);
    }

    public void SetRoute(Route route, SkyTheme theme, float? finish, RideStyle style = RideStyle.Nature)
    {
        _route = route;
        _theme = theme;
        _land = new LandBuilder(route, theme, finish ?? -1, style);
        // Which stretches this stage's own road overlaps — once, when it is chosen, so building the
        // land beside it doesn't ask the same question for every vertex of every stretch.
        _sharedPieces = [..Enumerable.Range(0, (int)(route.Length / ChunkLength) + 1)
            .Where(k => route.Shares((k + 0.5f) * ChunkLength))
            .Select(k => (k, route.PlaneAt((k + 0.5f) * ChunkLength)))];
        _style = style;
        _shadow?.Dispose();
        // Neon draws its own cartoon shade, on dark streets where a soft disc read as a shadow band.
        _shadow = style == RideStyle.Neon
            ? null
            : Surfaces.Shadow(_device, theme.Night ? 0.22f : (theme.Haze < 1 ? 0.34f : 0.46f));
        // Made for this stage's sky, which owns them and removes them.
        _clouds?.Dispose();
        // Cover is raised a little and clamped: a theme cloudiness of .5 becomes .7.
        _clouds = style == RideStyle.Neon ? null : Surfaces.Clouds(_device, Math.Clamp(theme.Clouds * 1.2f + 0.1f, 0, 1), route.Seed);
        _sun?.Dispose();
        _sun = style == RideStyle.Neon ? StripedSun(_device) : null;
        // The cache holds geometry laid on this stage's road, under this stage's landscape — it cannot
        // be kept across stages.
        ClearChunks();
        _gradient?.Dispose();
        _gradient = SkyGradient(_device, theme);
        _backdrop?.Dispose();
        // A mapped stage's backdrop is the ski area itself, built from the camera's position as it
        // travels (see Draw). Every other stage gets the synthetic mountain ring, built once here.
        _backdrop = route.Real ? null : BuildBackdrop(theme, route).Build(_device);
        // NaN, so the first Draw on a mapped stage always starts a backdrop build.
        _backdropAt = new Vector3(float.NaN);
        // A build still running for the previous stage writes into the shared builder, so it is
        // waited out before the next one can start.
        try { _nextBackdrop?.Wait(); }
        catch (AggregateException) { }
        _nextBackdrop = null;
    }

    public bool Showcase { get; set; }

    /// <summary>
    /// Where a world point lands on a 480×270 screen, or null when it is behind the camera.
    /// </summary>
    public Vector2? ToScreen(Vector3 world)
    {
        var clip = Vector4.Transform(new Vector4(world, 1), _viewProjection);
        // Points at or behind the eye, or too close to it, have no screen place. The screen is
        // always 480×270, whatever the draw area.
        if (clip.W < .05f) return null;
        return new Vector2((clip.X / clip.W + 1) / 2 * 480, (1 - clip.Y / clip.W) / 2 * 270);
    }

    /// <summary>A rider's place in the world, about chest height.</summary>
    public Vector3 Where(Rider r) => _route.World((float)r.S, r.Lane, .9f);

    /// <summary>Moves the camera after the rider; <paramref name="snap"/> puts it there at once instead of easing.</summary>
    public void Follow(Rider rider, float dt, bool snap = false)
    {
        var s = (float)rider.S;
        // Frame-rate independent easing: at 60 fps each frame covers about 5% of the gap.
        var smooth = snap ? 1f : 1f - MathF.Exp(-dt * 3);
        // Starts the road search 6 m behind the rider, so ProjectOnRoad needs only a few steps
        // after a jump.
        if (snap) _cameraS = Math.Max(0, s - 6);

        // Showcase camera sits at a fixed lane ahead of the rider, looking back at him, so the
        // spectacular prop stays framed.
        if (Showcase)
        {
            _cameraLane = 3.2f;
            var showcaseEye = _route.World(s + 9, 3.2f, 2.4f);
            // Eye at least 1.6 m above ground so the rotor and the rider both sit in view.
            showcaseEye.Y = MathF.Max(showcaseEye.Y, _route.Ground(s + 9, 3.2f) + 1.6f);
            var showcaseLook = _route.World(s - 1.5f, rider.Lane, -0.1f);
            // Never less than half the gap per frame, so the showcase shot keeps up with a fast
            // rider.
            _camera = snap ? showcaseEye : Vector3.Lerp(_camera, showcaseEye, MathF.Max(smooth, 0.5f));
            _look = snap ? showcaseLook : Vector3.Lerp(_look, showcaseLook, MathF.Max(smooth, 0.5f));
            return;
        }

        // Behind the rider, a little above road level.
        _cameraLane = MathHelper.Lerp(_cameraLane, rider.Lane * 0.75f, smooth);
        // The ride's height here. Hoisted rather than inlined so the eye and the look point are both
        // measured from the very same altitude.
        var there = _route.HeightAt(s);
        var eye = _route.World(s - 5.8f, _cameraLane, 0);
        // The eye follows a share of the road's own grade, and never sinks into the ground behind.
        eye.Y = there + 2.5f + (_route.HeightAt(s - 5.8f) - there) * PitchFollow;
        eye.Y = MathF.Max(eye.Y, MathF.Max(_route.Ground(s - 5.8f, _cameraLane), there) + 1.7f);
        var look = _route.World(s + 10, _cameraLane * 0.6f + rider.Lane * 0.4f, 0);
        look.Y = there + 0.95f + (_route.HeightAt(s + 10) - there) * PitchFollow;

        // Detached from the rider: the camera looks at a point on the ROAD itself, along the road,
        // plus the offset in road terms — so "zoom out" backs the eye straight away and the world
        // reads as shrinking.
        var lifted = MathF.Abs(PanAlong) > .01f || MathF.Abs(PanAcross) > .01f;
        var subjectAlong = s + PanAlong;
        var subjectAcross = rider.Lane + PanAcross;
        var aim = _route.World(subjectAlong, subjectAcross, lifted ? 0 : 1);
        // Zoom, raise or pan: the camera backs away from the aim point along the road, at an
        // elevation of its own.
        if ((MathF.Abs(Zoom - 1) > .001f || MathF.Abs(Raise) > .001f) || lifted)
        {
            var offset = eye - _route.World(s, rider.Lane, 1f);
            var distance = offset.Length() * Zoom;
            var flat = new Vector2(offset.X, offset.Z).Length();
            // Zoomed out the camera eases toward a constant angle above flat ground; zoomed in, its
            // own framing stands.
            var elevation = MathF.Atan2(offset.Y, flat);
            // Blends toward a fixed elevation of .7 as zoom runs from 1 to 26, eased at both ends.
            if (Zoom > 1) elevation = MathHelper.Lerp(elevation, .7f, MathHelper.SmoothStep(0, 1, Math.Clamp((Zoom - 1) / 25, 0, 1)));
            // From above, as well as further away. Zero raise keeps the shot exactly as it was.
            elevation = Math.Clamp(elevation + Raise, .05f, MathF.PI / 2 - .01f);
            var back = -_route.Forward(subjectAlong);
            eye = aim + back * MathF.Cos(elevation) * distance + new Vector3(0, MathF.Sin(elevation) * distance, 0);
            // The look point runs a little ahead of the aim — further when pulled right back, but
            // only a fraction of the distance.
            var heightFloor = Zoom > 1 ? MathF.Min(distance * .25f, 400) : 10 * MathF.Max(Zoom, .6f);
            // The look point leads the aim by the floor times cos² of the elevation, so a steep,
            // high camera looks almost straight down at the aim.
            look = aim - back * heightFloor * MathF.Cos(elevation) * MathF.Cos(elevation);
        }
        // Slide the camera around the subject: orbit turns in the horizontal plane, tilt
        // raises/lowers the view. Both are viewing-only — the terrain already built stays as it is.
        if (MathF.Abs(Orbit) > .001f || MathF.Abs(Tilt) > .001f)
        {
            var orbit = Matrix.CreateRotationY(-Orbit);
            var turned = MathF.Abs(MathF.Sin(Orbit));
            // Side-on, at an orbit of ±90°, the eye is pulled out 1.5 times and raised .8 m.
            // Behind or in front it is unchanged.
            var offset = Vector3.Transform(eye - aim, orbit) * (1 + .5f * turned);
            eye = aim + offset + new Vector3(0, MathF.Max(0, Tilt) * 2 + turned * .8f, 0);
            var toLook = Vector3.Transform(look - aim, orbit);
            // tan grows without bound near ±90° of tilt.
            look = aim + toLook + new Vector3(0, MathF.Tan(Tilt) * toLook.Length(), 0);
        }
        // Any moved camera is kept above the ground under it, and clear of any structure there.
        if ((MathF.Abs(Orbit) > .001f || MathF.Abs(Tilt) > .001f || MathF.Abs(Zoom - 1) > .001f || MathF.Abs(Raise) > .001f) || lifted)
        {
            eye.Y = MathF.Max(eye.Y, _route.Ground(ProjectOnRoad(eye), 0) + 1.7f);
            // And clear of the structure, for the same reason as the terrain above. The look point stays
            // where it is, so lifting the eye does not re-frame the view.
            if (_route.LandAt(new Vector2(eye.X, -eye.Z)) is { } deck) eye.Y = MathF.Max(eye.Y, deck + 4);
        }
        var toward = look - eye;
        var flatA = new Vector3(toward.X, 0, toward.Z);
        // The length is floored so that an eye sitting on its look point gives no division by
        // zero.
        var pitch = MathF.Asin(Math.Clamp(-toward.Y / MathF.Max(toward.Length(), 1e-3f), -1, 1));
        // Looking down, the up vector leans forward with the pitch; otherwise it stays straight up.
        var target = flatA.LengthSquared() > 1e-6f && pitch > 0
            ? Vector3.Up * MathF.Cos(pitch) + Vector3.Normalize(flatA) * MathF.Sin(pitch) : Vector3.Up;
        _up = snap ? target : Vector3.Normalize(Vector3.Lerp(_up, target, MathF.Max(smooth, .5f)));
        _zoomDistance = Vector3.Distance(eye, _route.World(s, rider.Lane, 1));
        eye = ClearOfLand(eye, _route.World(s, rider.Lane, 1.2f), s);
        _camera = snap ? eye : Vector3.Lerp(_camera, eye, MathF.Max(smooth, .5f));
        // Clamped again after easing, because the lerp between two clear positions can still pass
        // under a ridge.
        _camera.Y = MathF.Max(_camera.Y, GroundUnder(_camera, s) + 1.2f);
        _look = snap ? look : Vector3.Lerp(_look, look, MathF.Max(smooth, .5f));
    }
    // The camera's significance point — persistent so the next frame continues from the last
    // rather than re-searching the whole road.
    private float _cameraS;

    // The ground under a point, measured near road position `near`.
    private float GroundUnder(Vector3 p, float near)
        => _route.GroundAt(new Vector2(p.X, -p.Z), near);

    /// <summary>
    /// Keeps the eye above the ground, and lifts it until the line from it to the rider clears the
    /// land along the way.
    /// </summary>
    private Vector3 ClearOfLand(Vector3 eye, Vector3 rider, float s)
    {
        eye.Y = MathF.Max(eye.Y, GroundUnder(eye, s) + 1.5f);
        // Samples the line from rider to eye at a fifth, two fifths, three fifths and four fifths
        // of the way. A point at share t moves up by t times any rise of the eye, so lifting the
        // eye by blocked/t clears that point by exactly its 1 m margin. For example, 0.3 m short
        // at t = .2 lifts the eye 1.5 m. Later samples see the lifted eye.
        for (var i = 1; i <= 4; i++)
        {
            var t = i / 5f;
            var point = Vector3.Lerp(rider, eye, t);
            var blocked = GroundUnder(point, s) + 1 - point.Y;
            if (blocked > 0) eye.Y += blocked / t;
        }
        return eye;
    }

    /// <summary>
    /// A mountain silhouette behind the ride, for stages that are not mapped — drawn on a frame that
    /// moves with the camera. Mapped stages (<see cref="Route.Real"/>) get the real terrain from
    /// <see cref="RealBackdrop"/> instead.
    /// </summary>
    private static MeshBuilder BuildBackdrop(SkyTheme theme, Route route)
    {
        var m = new MeshBuilder();
        const float mountainDistance = 1900;
        var scale = route.Circuit?.Backdrop ?? (route.Terrain switch
        {
            TerrainKind.Flat => .35f,
            TerrainKind.Rolling => .6f,
            TerrainKind.Hilly => 1,
            _ => 1.8f,
        });
        // At least 60 before scaling, with an extra rise only where the second noise passes .4.
        float Height(int i) => (60 + 220 * Noise.Fbm(i * .21f, 3.7f, route.Seed) + 160 * MathF.Max(0, Noise.Fbm(i * .07f, 9.1f, route.Seed + 1) - .4f)) * scale;

        var rock = XColor.Lerp(theme.Rock, theme.HighGrass, .35f);
        for (var band = 0; band < 2; band++)
        {
            var radius = mountainDistance * (band == 0 ? 1 : .8f);
            var alpha = band == 0 ? .7f : .55f;
            for (var i = 0; i < 90; i++)
            {
                var t0 = i * MathF.Tau / 90;
                var t1 = (i + 1) * MathF.Tau / 90;
                // The second ring reads noise 1000 steps on, so the two skylines do not line up.
                var h0 = Height(i + band * 1000) * (band == 0 ? 1.15f : .8f);
                var h1 = Height(i + 1 + band * 1000) * (band == 0 ? 1.15f : .8f);
                var base0 = new Vector3(MathF.Cos(t0) * radius, -150, MathF.Sin(t0) * radius);
                var base1 = new Vector3(MathF.Cos(t1) * radius, -150, MathF.Sin(t1) * radius);
                var peak0 = new Vector3(base0.X, h0, base0.Z);
                var peak1 = new Vector3(base1.X, h1, base1.Z);
                // Snow caps the tallest faces where the snow line is low, and every face when it
                // is zero or below.
                var snow = ((h0 + h1) / 2 > 260 * scale && theme.SnowLine < 400) || theme.SnowLine <= 0 ? theme.Snow : rock;
                var face = XColor.Lerp(XColor.Lerp(rock, snow, .5f), theme.Horizon, alpha);
                // The normal points inward, toward the viewer at the centre.
                m.Quad(base0, base1, peak1, peak0, face, -new Vector3(base0.X + base1.X, 0, base0.Z + base1.Z));
            }
        }

        // A stage's own summit, placed deep in the world in the direction it lies.
        //
        // NOT drawn on a real stage: that is the ski area itself — see RealBackdrop.
        if (route.Circuit?.Peak is { } peak)
        {
            var direction = new Vector3(MathF.Sin(peak.heading), 0, -MathF.Cos(peak.heading));
            // The cone's base sits 150 m down at .9 of the ring's distance, slightly inside it.
            var centre = direction * mountainDistance * .9f + new Vector3(0, -150, 0);
            var radius = (peak.height + 150) * 1.9f;
            var body = XColor.Lerp(XColor.Lerp(theme.Rock, new XColor(90, 100, 125), .5f), theme.Horizon, .45f);
            var snow = XColor.Lerp(theme.Snow, theme.Horizon, .2f);
            m.Cone(centre, radius, peak.height + 150, 14, body);
            // A snow cap on the top of the cone, nudged toward the ride.
            const float snowline = .32f;
            // The cap starts just under the cone's top third and is pulled 6 m toward the ride, so
            // it sits in front of the body.
            m.Cone(centre + new Vector3(0, (peak.height + 150) * (1 - snowline) + .5f, 0) - direction * 6,
                radius * snowline + 6, (peak.height + 150) * snowline + 1, 14, snow);
        }

        return m;
    }

    /// <summary>
    /// The mapped terrain around the camera, swept outward slice by slice from the far height map and
    /// drawn as a far silhouette band coloured by height: forest, rock, patchy snow and snow.
    /// <para>
    /// Built on a worker (the draw only picks up the finished mesh), so the game never hitches while
    /// the map is read.
    /// </para>
    /// </summary>
    private static MeshBuilder RealBackdrop(SkyTheme theme, Vector3 eye, float snowFrom, MeshBuilder m)
    {
        m.Vertices.Clear();
        var map = AlpeData.Far;
        var aloft = eye.Y + AlpeData.Base;
        var withX = eye.X;
        var alongMinusZ = -eye.Z;
        var snow = MathF.Min(snowFrom, 2600);

        var forest = XColor.Lerp(theme.Grass, new XColor(40, 70, 45), .55f);
        var rock = XColor.Lerp(theme.Rock, new XColor(120, 118, 115), .4f);
        var patchy = XColor.Lerp(theme.Snow, rock, .3f);
        XColor Ground(float distance)
        {
            // Snow is capped at 2600 here. With the default snow line of 1500 + 1300 that gives
            // forest below 2100, rock to 2600, patchy snow to 2800, and snow above.
            if (distance < MathF.Min(snow, 2100)) return forest;
            return distance < snow ? rock : distance < 2800 ? patchy : theme.Snow;
        }

        // 480 slices round the full circle, each sampled outward from 450 m.
        const int slices = 480, near = 450;
        for (var i = 0; i < slices; i++)
        {
            var t0 = i * MathF.Tau / slices;
            var t1 = (i + 1) * MathF.Tau / slices;
            var mid = (t0 + t1) / 2;
            var d0 = new Vector3(MathF.Sin(t0), 0, -MathF.Cos(t0)) * 1900;
            var d1 = new Vector3(MathF.Sin(t1), 0, -MathF.Cos(t1)) * 1900;
            var along = MathF.Sin(mid);
            var across = MathF.Cos(mid);
            // A point is only seen when the angle up to it from the camera is steeper than the angle to
            // everything in front of it, so each slice is a run of rising angles, cut into bands
            // wherever the colour changes or the distance has grown too far.
            var angle = -.35f;
            var from = angle;
            XColor? run = null;
            float runDist = near;
            void CloseRun(float to)
            {
                if (run is not { } z || to - from < 1e-5f) return;
                // Angles become heights on the same 1900 m ring the slice is laid on, so the
                // silhouette keeps the angles seen from the eye.
                var levelA = MathF.Tan(from) * 1900;
                var levelB = MathF.Tan(to) * 1900;
                // Haze grows with the band's starting distance: a band starting at 12 km is
                // blended .32 of the way to the horizon colour.
                var c = XColor.Lerp(z, theme.Horizon, Math.Clamp(.12f + runDist / 60000, 0, .8f));
                m.Quad(d0 + new Vector3(0, levelA, 0), d1 + new Vector3(0, levelA, 0),
                    d1 + new Vector3(0, levelB, 0), d0 + new Vector3(0, levelB, 0), c, -d0 - d1);
            }
            // The sample distance grows 2% per step from 450 m to 32 km, about 215 samples per
            // slice. Near ground is sampled finely and far ground coarsely.
            for (float n = near; n < 32000; n *= 1.02f)
            {
                var here = map.At(withX + along * n, alongMinusZ + across * n);
                if (here is null) break;
                var gz = here.Value;
                // The angle up to this point, with the earth's curvature taken off.
                var aim = MathF.Atan2(gz - n * (n / 12_740_000 * .87f) - aloft, n);
                // A point at or below the steepest angle seen so far on this slice is hidden
                // behind nearer ground and adds nothing.
                if (aim <= angle) continue;

                var colour = Ground(gz);
                // A new band starts when the colour changes, or when the distance has grown 1.6
                // times since the band began. That keeps each band's haze from being set by a
                // point far nearer than its end.
                if (run is not { } z || colour != z || n > runDist * 1.6f) { CloseRun(angle); run = colour; runDist = n; from = angle; }
                angle = aim;
            }
            CloseRun(angle);
        }
        return m;
    }

    /// <summary>
    /// The world dropped on scene change, so the next stage doesn't carry the previous one's chunks
    /// (and their vertex buffers) around. Riders keep their own.
    /// </summary>
    private void ClearChunks()
    {
        ForgetBuilt();
        foreach (var chunk in _chunks.Values) chunk.Dispose();
        _chunks.Clear();
        // The next stage's road search starts from the road's start.
        _cameraS = 0;
    }

    private sealed record Chunk(
        VertexBuffer Lit,
        VertexBuffer? Ground,
        VertexBuffer? Water,
        VertexBuffer?[] Road,
        VertexBuffer? Shadows,
        VertexBuffer? Glow,
        VertexBuffer? Cobbles,
        VertexBuffer? Ads,
        List<Turbine> Turbines) : IDisposable
    {
        public void Dispose()
        {
            Lit?.Dispose();
            Ground?.Dispose();
            Water?.Dispose();
            foreach (var b in Road) b?.Dispose();
            Shadows?.Dispose();
            Glow?.Dispose();
            Cobbles?.Dispose();
            Ads?.Dispose();
        }
    }

    /// <summary>
    /// Draws the whole frame.
    /// </summary>
    public void Draw(Rectangle area, IReadOnlyList<Rider> riders, float time, Rider? ghost = null)
    {
        // Graphics quality can change after renderers were created. Pooled rooms keep vertex buffers,
        // so chunks must be rebuilt when that level changes.
        if (GraphicsDetail.Current != _builtAt)
        {
            _builtAt = GraphicsDetail.Current;
            // Waits for any running chunk build before the buffers go, so no piece is lost.
            ForgetBuilt();
            foreach (var c in _chunks.Values) c.Dispose();
            _chunks.Clear();
        }
        _time = time;
        // Opens this frame's single rider-model upload.
        _uploadedThisFrame = false;

        var view = Matrix.CreateLookAt(_camera, _look, _up);
        // Near plane, not a fixed .7: it moves out as the camera is pulled back, but never past a share
        // of the eye's height over the ground, so the rider's own body is not clipped when the eye is low.
        var pushBack = MathF.Max(0f, _zoomDistance - 8f);
        var groundGap = _camera.Y - GroundUnder(_camera, _cameraS);
        // At the base chase distance of 8 the near plane stays at .7. At a zoom distance of 108 it
        // would be .7 + 100 × .15 = 15.7, but with the eye 20 m above ground it is held to 20 × .4
        // = 8. It never passes ViewBehind.
        var nearClip = Math.Clamp(MathF.Min(.7f + pushBack * PitchFollow, MathF.Max(.7f, groundGap * .4f)), .7f, ViewBehind);
        // The far plane also moves out with the pullback: 2600 m at the chase distance, 2900 m at
        // 108.
        var projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FieldOfView), (float)area.Width / area.Height, nearClip, 2600 + pushBack * 3);
        _viewProjection = view * projection;

        DrawSky(area, view, projection, time);
        _device.BlendState = BlendState.Opaque;
        _device.RasterizerState = _raster;
        _device.SamplerStates[0] = SamplerState.LinearClamp;

        SetupEffect(view, projection);
        DrawClouds(time);

        // A real stage's backdrop is the mapped terrain around the camera, rebuilt on a worker once the
        // camera has moved far enough from where it was last built.
        if (_route?.Real ?? false)
            if (_nextBackdrop is null && !(Vector3.Distance(_backdropAt, _camera) < MathF.Max(150, _zoomDistance * .15f)))
            {
                _backdropAt = _camera;
                var theme = _theme;
                // The default snow line is 1500 before the offset.
                var snowFrom = (_route.Circuit?.SnowFrom ?? 1500) + AlpeData.Base;
                var eye = _camera;
                // One builder is reused for every build. That holds only because no new build
                // starts until _nextBackdrop has been taken.
                var into = _backdropBuilder;
                // NEVER block in Draw: the sweep over the map takes several frames' worth of time, and
                // doing it here would be a visible stutter.
                _nextBackdrop = Task.Run(() => RealBackdrop(theme, eye, snowFrom, into));
            }
        var next = _nextBackdrop;
        // Only a successful build replaces the backdrop, and it is uploaded here on the drawing
        // thread. A failed one leaves the old mesh. Because _backdropAt has already moved, no
        // retry comes until the camera travels the rebuild distance again.
        if (next is not null && next.IsCompleted) { _nextBackdrop = null; if (next.IsCompletedSuccessfully) { _backdrop?.Dispose(); _backdrop = next.Result.Build(_device); } }
        if (_backdrop is not null)
        {
            // It stands behind everything and moves with the camera, so it is drawn without depth,
            // fog or lighting.
            _device.DepthStencilState = DepthStencilState.None;
            _effect.FogEnabled = false;
            _effect.LightingEnabled = false;
            // The synthetic ring is dropped 60 m under the eye; the mapped one sits at the eye's
            // height.
            Draw(_backdrop, Matrix.CreateTranslation(_camera.X, _route.Real ? _camera.Y : _camera.Y - 60, _camera.Z));
            _effect.FogEnabled = true;
            _effect.LightingEnabled = true;
        }
        _device.DepthStencilState = DepthStencilState.Default;

        // Land is loaded up to the leader as well as around the camera.
        var leader = riders.Count > 0 ? (float)riders.Max(r => r.S) : 0;
        DrawLand(_camera, leader);
        DrawShadows(riders);

        // Riders between the camera and the player, near the camera's lane, are drawn see-through
        // afterwards so they don't hide the player.
        var player = riders.FirstOrDefault(r => r.IsPlayer);
        bool EdgeLit(Rider r)
            => player is not null && !r.IsPlayer && r.S < player.S && r.S > _cameraS - 1
               && MathF.Abs(r.Lane - _cameraLane) < 1.3f;

        foreach (var r in riders)
        {
            if (EdgeLit(r)) continue;
            DrawRider(r);
        }
        // Riders near the camera's lane are drawn last, at 30% alpha, over a scene already in
        // depth.
        _device.BlendState = BlendState.NonPremultiplied;
        foreach (var r in riders.Where(EdgeLit))
        {
            _effect.Alpha = .3f;
            DrawRider(r);
        }
        // A ghost more than 2 m behind the camera's road point is not drawn.
        if (ghost is not null && ghost.S > _cameraS - 2)
        {
            // The ghost is drawn faint and tinted, without writing depth.
            _device.DepthStencilState = DepthStencilState.DepthRead;
            _effect.Alpha = .3f;
            _effect.EmissiveColor = new Vector3(.1f, .25f, .45f);
            DrawRider(ghost);
            _effect.EmissiveColor = Vector3.Zero;
            _device.DepthStencilState = DepthStencilState.Default;
        }
        _effect.Alpha = 1;
        _device.BlendState = BlendState.Opaque;

        if (GraphicsDetail.Current > 0)
        {
            _batch.Begin(samplerState: SamplerState.LinearClamp,
                blendState: Surfaces.Multiply,
                depthStencilState: DepthStencilState.None,
                rasterizerState: RasterizerState.CullNone);
            _batch.Draw(_vignette, area, XColor.White);
            _batch.End();
        }
    }

    private void DrawSky(Rectangle area, Matrix view, Matrix projection, float time)
    {
        _batch.Begin(samplerState: SamplerState.LinearClamp, blendState: BlendState.Opaque);
        _batch.Draw(_gradient!, area, XColor.White);
        _batch.End();

        _batch.Begin(samplerState: SamplerState.LinearClamp, blendState: BlendState.Additive);
        if (_theme.Night)
        {
            // A fixed seed gives the same stars every frame; only their brightness moves with
            // time.
            var rng = new Random(11);
            for (var i = 0; i < 160; i++)
            {
                var x = (float)rng.NextDouble() * area.Width;
                var y = (float)rng.NextDouble() * area.Height * .45f;
                var phase = .5f + .5f * MathF.Sin(time * (1 + i % 5) + i);
                var size = Math.Max(1, area.Height / 400 + (i % 7 == 0 ? 1 : 0));
                _batch.Draw(_pixel, new Rectangle((int)x, (int)y, size, size), XColor.White * (.35f + .5f * phase));
            }
        }

        // The sun is placed ViewAhead along its direction from the eye, so it moves with the
        // camera like something infinitely far.
        var sun = Vector4.Transform(new Vector4(_camera + _theme.SunDirection * ViewAhead, 1), view * projection);
        if (sun.W > 0)
        {
            var p = new Vector2((sun.X / sun.W + 1) / 2 * area.Width, (1 - sun.Y / sun.W) / 2 * area.Height);
            if (_sun is not null)
            {
                // A striped disc of its own for the neon stage, with a radial glow behind it.
                var haloSize = area.Height * 1.2f;
                var size = area.Height * .42f;
                _batch.Draw(_glow, new Rectangle((int)(p.X - haloSize / 2), (int)(p.Y - haloSize / 2), (int)haloSize, (int)haloSize), Styles.NeonPink * .5f);
                // Back onto alpha blending so the disc's hard alpha edge isn't blended additively (which leaves a dark ring).
                _batch.End();
                _batch.Begin(samplerState: SamplerState.LinearClamp, blendState: BlendState.AlphaBlend);
                // Set low, so the horizon cuts through the disc rather than the sun sitting above it.
                _batch.Draw(_sun, new Rectangle((int)(p.X - size / 2), (int)(p.Y - size * .62f), (int)size, (int)size), XColor.White);
            }
            else
            {
                var glow = area.Height * (_theme.Night ? .35f : .9f);
                var core = area.Height * (_theme.Night ? .05f : .07f);
                _batch.Draw(_glow, new Rectangle((int)(p.X - glow / 2), (int)(p.Y - glow / 2), (int)glow, (int)glow), _theme.SunColor * .55f);
                _batch.Draw(_glow, new Rectangle((int)(p.X - core), (int)(p.Y - core), (int)(core * 2), (int)(core * 2)), XColor.White);
            }
        }
        _batch.End();
    }

    private static VertexBuffer CloudBand(GraphicsDevice device)
    {
        // A ring of cloud standing from just above the horizon up into the sky, around the camera.
        Vector3 At(float a, float y) => new(MathF.Cos(a) * CloudRadius, y, MathF.Sin(a) * CloudRadius);
        const int n = 48;
        var verts = new List<VertexPositionTexture>(n * 6);
        for (var i = 0; i < n; i++)
        {
            var a0 = i * MathF.Tau / n;
            var a1 = (i + 1) * MathF.Tau / n;
            // U runs 0 to 2 round the ring, so the texture repeats twice. That needs the wrap
            // sampler set in DrawClouds.
            var u0 = 2f * i / n;
            var u1 = 2f * (i + 1) / n;
            var p00 = new VertexPositionTexture(At(a0, 25), new Vector2(u0, 1));
            var p10 = new VertexPositionTexture(At(a1, 25), new Vector2(u1, 1));
            var p01 = new VertexPositionTexture(At(a0, 700), new Vector2(u0, 0));
            var p11 = new VertexPositionTexture(At(a1, 700), new Vector2(u1, 0));
            // Back-facing from inside, which is the side being seen.
            verts.AddRange([p00, p10, p11, p00, p11, p01]);
        }
        return VertexUpload.Of(device, VertexPositionTexture.VertexDeclaration, verts);
    }

    private void DrawClouds(float time)
    {
        if (_clouds is null || GraphicsDetail.Current <= 0) return;
        _device.BlendState = BlendState.NonPremultiplied;
        _device.DepthStencilState = DepthStencilState.None;
        _device.SamplerStates[0] = SamplerState.LinearWrap;
        // Darker and bluer at night, sunlit by day, and a touch of the horizon's haze either way.
        var cloudLit = _theme.Night ? new Vector3(.32f, .34f, .45f)
            : Vector3.Lerp(Vector3.One, _theme.SunColor.ToVector3(), .35f) * .98f;
        _cloudEffect.DiffuseColor = Vector3.Lerp(cloudLit, _theme.Horizon.ToVector3(), .15f);
        _cloudEffect.Alpha = _theme.Haze < 1 ? .75f : .9f;
        // .004 rad/s, one full turn in roughly 26 minutes. The translation keeps the ring centred
        // on the eye.
        _cloudEffect.World = Matrix.CreateRotationY(time * 0.004f) * Matrix.CreateTranslation(_camera);
        _cloudEffect.Texture = _clouds;
        _device.SetVertexBuffer(_cloudBand);
        foreach (var pass in _cloudEffect.CurrentTechnique.Passes)
        {
            pass.Apply();
            _device.DrawPrimitives(PrimitiveType.TriangleList, 0, _cloudBand.VertexCount / 3);
        }
        _device.BlendState = BlendState.Opaque;
        _device.SamplerStates[0] = SamplerState.LinearClamp;
    }

    private static Texture2D SkyGradient(GraphicsDevice device, SkyTheme theme)
    {
        var data = new XColor[256];
        // The top half runs from the sky's top colour down into the horizon colour; the lower half is
        // the horizon colour throughout.
        for (var i = 0; i < 256; i++)
        {
            var t = i / 255f;
            data[i] = t < .5f ? XColor.Lerp(theme.SkyTop, theme.Horizon, MathF.Pow(t / .5f, 1.6f)) : theme.Horizon;
        }
        var sky = new Texture2D(device, 1, 256);
        sky.SetData(data);
        return sky;
    }

    /// <summary>
    /// The sun in a cartoon sky: a disc running from yellow at the top to pink at the bottom,
    /// cut by stripes in its lower half that widen toward the bottom.
    /// </summary>
    private static Texture2D StripedSun(GraphicsDevice device)
    {
        var size = 256;
        var data = new XColor[size * size];
        for (int py = 0; py < size; py++)
        {
            // v = 0 at the top, v = 1 at the bottom.
            var v = py / 255f;
            var sun = XColor.Lerp(new XColor(255, 230, 90), new XColor(255, 40, 160), MathF.Pow(v, .9f));
            // Stripe cuts start at the middle and widen toward the bottom, so the sun reads as sinking
            // behind the horizon.
            var thickness = .15f + (v - .5f) * .9f;
            // Twenty stripe periods over the height. The cut share grows from .15 at the middle to
            // .6 at the bottom.
            var cut = v > .5f && ((v - .5f) * 20f) % 1f < thickness;
            for (int px = 0; px < size; px++)
            {
                // Pixel centres, so the disc is symmetric left to right.
                var u = (px + .5f) / size * 2 - 1;
                var w = v * 2 - 1;
                var inside = u * u + w * w <= 1;
                data[py * size + px] = (inside && !cut) ? sun : XColor.Transparent;
            }
        }
        var tex = new Texture2D(device, size, size);
        tex.SetData(data);
        return tex;
    }

    /// <summary>A flat white disc fading to nothing at the rim, tinted at draw time.</summary>
    private static Texture2D RadialTexture(GraphicsDevice device, int size)
    {
        var data = new XColor[size * size];
        for (var y = 0; y < size; y++)
            for (var x = 0; x < size; x++)
            {
                var u = (x + .5f) / size * 2 - 1;
                var v = (y + .5f) / size * 2 - 1;
                var f = MathF.Pow(Math.Clamp(1 - MathF.Sqrt(u * u + v * v), 0, 1), 2.2f);
                data[y * size + x] = XColor.White * f;
            }
        var tex = new Texture2D(device, size, size);
        tex.SetData(data);
        return tex;
    }

    private void SetupEffect(Matrix view, Matrix projection)
    {
        void Setup(BasicEffect e)
        {
        e.View = view;
        e.Projection = projection;
        e.World = Matrix.Identity;
        e.DiffuseColor = Vector3.One;
        e.EmissiveColor = Vector3.Zero;
        e.Alpha = 1;
        e.SpecularColor = Vector3.Zero;
        e.AmbientLightColor = _theme.Ambient.ToVector3();
        e.DirectionalLight0.Enabled = true;
        e.DirectionalLight0.Direction = -_theme.SunDirection;
        e.DirectionalLight0.DiffuseColor = _theme.Light.ToVector3() * .75f;
        e.DirectionalLight0.SpecularColor = Vector3.Zero;
        // A dim second light in the horizon colour, shining up from below, lifts the undersides the
        // sun never reaches.
        e.DirectionalLight1.Enabled = true;
        e.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(_theme.SunDirection.X, -.7f, _theme.SunDirection.Z));
        e.DirectionalLight1.DiffuseColor = _theme.Horizon.ToVector3() * .18f;
        e.DirectionalLight1.SpecularColor = Vector3.Zero;
        e.DirectionalLight2.Enabled = false;
        e.FogColor = _theme.Horizon.ToVector3();
        var neon = _style == RideStyle.Neon;
        e.FogStart = neon ? 160 : (_theme.Night ? 70 : 220 * _theme.Haze);
        e.FogEnd = neon ? 1200 : (_theme.Night ? 520 : 1050 * _theme.Haze);
        // The fog never ends beyond the range the land is drawn to, so the edge of the world fades
        // into the sky instead of stopping.
        var drawRange = ViewAhead * GraphicsDetail.ViewShare * .9f;
        e.FogEnd = MathF.Min(e.FogEnd, drawRange);
        e.FogStart = MathF.Min(e.FogStart, drawRange * .35f);
        // Push the fog band out by the extra distance the camera is pulled back beyond its base
        // standing distance, so the scene stays sharp across the whole zoom instead of dissolving.
        // Zero (no change) when zoomed in.
        var pullback = MathF.Max(0, _zoomDistance - 8); // 8 = base chase distance
        e.FogStart += pullback;
        e.FogEnd += pullback * 1.2f;

        }
        Setup(_effect);
        Setup(_cobbleEffect);
        Setup(_adEffect);
        Setup(_roadEffect);
        // Grain only where there is a GPU to read it; with the grain on, the diffuse is raised to make
        // up for the texture's darkening.
        Setup(_groundEffect);
        // Grain only above the lowest level and never in neon.
        _groundEffect.TextureEnabled = (GraphicsDetail.Current > 0) && _style != RideStyle.Neon;
        if (_groundEffect.TextureEnabled) _groundEffect.DiffuseColor = new Vector3(1f / Surfaces.GrainMean);
        Setup(_waterEffect);
        // Textured when the GPU can take it; otherwise the vertex colour carries the tone alone.
        // Per-pixel lighting and a specular glint only at high detail.
        var highDetail = GraphicsDetail.Current == GraphicsLevel.High;
        _waterEffect.TextureEnabled = GraphicsDetail.Current > 0;
        _waterEffect.DiffuseColor = GraphicsDetail.Current > 0 ? new Vector3(1f / Surfaces.RippleMean) : Vector3.One;
        _waterEffect.PreferPerPixelLighting = highDetail;
        _waterEffect.SpecularColor = highDetail ? new Vector3(.5f) : Vector3.Zero;
        _waterEffect.SpecularPower = 14f;
        _waterEffect.DirectionalLight0.SpecularColor = _theme.SunColor.ToVector3() * (_theme.Night ? .3f : .8f);
        _cloudEffect.View = view;
        _cloudEffect.Projection = projection;
        // A shadow wants no light or fog of its own: it is *multiplied* in over the scene, and a
        // fog-washed one would lighten the very road it is supposed to darken.
        // A small depth bias pulls the decal toward the camera, winning the coplanarity fight against
        // the road under it.
        Setup(_shadowEffect);
        _shadowEffect.LightingEnabled = false;
        _shadowEffect.FogColor = Vector3.One;
        // Raising M33 offsets the decal's depth by a small fixed amount so it wins against the
        // road it lies on.
        var shadowed = projection; shadowed.M33 += 2e-5f;
        _shadowEffect.Projection = shadowed;
        _shadowEffect.Texture = _shadow;
    }

    private void Draw(VertexBuffer buffer, Matrix world)
    {
        _effect.World = world;
        _device.SetVertexBuffer(buffer);
        foreach (var pass in _effect.CurrentTechnique.Passes)
        {
            pass.Apply();
            _device.DrawPrimitives(PrimitiveType.TriangleList, 0, buffer.VertexCount / 3);
        }
    }

    private void DrawLand(Vector3 camera, float leader)
    {
        var at = ProjectOnRoad(camera);
        // When the camera is pulled far back, the land beyond generation range would otherwise be
        // cut off by the fixed window. Extend the backward span toward the zoom distance, capped,
        // so the scenery keeps filling the screen at every zoom. Nothing changes when zoomed in.
        var pullback = MathF.Min(_zoomDistance, 600f);
        // With no orbit and a zoom distance of 100, land is kept 40 + 130 = 170 m behind the
        // camera. An orbit of π adds 360 m for the view back along the road.
        var reach = ViewBehind + 360 * MathF.Abs(MathF.Sin(Orbit / 2)) + pullback * 1.3f;
        var first = (int)MathF.Floor((at - reach) / ChunkLength);
        // Ahead: to the view range past the camera or the leader, whichever is further on.
        var last = (int)MathF.Floor((MathF.Max(at, leader) + ViewAhead * GraphicsDetail.ViewShare + pullback) / ChunkLength);

        // In the road's own ground plane, so nearness is a question of position, not height.
        var ground = new Vector2(camera.X, -camera.Z);
        var extra = _extra;
        extra.Clear();
        // On a lap, chunks a whole lap apart are the same place; each place is drawn once.
        var lapChunks = _route.LapLength > 0 ? Math.Max(1, (int)MathF.Round(_route.LapLength / ChunkLength)) : 0;
        var places = _places;
        places.Clear();
        if (lapChunks > 0)
        {
            // Double modulo keeps negative chunk indices in range: with 30 chunks a lap, k = -1 is
            // place 29.
            for (var k = first; k <= last; k++) places.Add((k % lapChunks + lapChunks) % lapChunks);
        }
        // Stretches of this road that pass near the camera from elsewhere on the route are drawn too.
        foreach (var (k, plane) in _sharedPieces)
        {
            if (k >= first && k <= last) continue;
            if (Vector2.Distance(plane, ground) >= SharedReach) continue;
            // Indices from _sharedPieces start at 0, so a single modulo is enough here. A place
            // already covered by the main span is not drawn twice.
            if (lapChunks > 0 && !places.Add(k % lapChunks)) continue;
            extra.Add(k);
        }

        var gone = _gone;
        gone.Clear();
        foreach (var k in _chunks.Keys)
            if (k < first - 1 || k > last + 2) if (!extra.Contains(k)) gone.Add(k);
        foreach (var k in gone) { _chunks[k].Dispose(); _chunks.Remove(k); }

        // The build that was running over the last frame may have finished by now — take it into
        // the cache.
        if (_building is { IsCompleted: true }) TakeBuilt();

        // Drawn under depth testing with depth written as we go — so nearer geometry simply wins its
        // pixels; no need for near-to-far sorting.
        var visible = _visible;
        visible.Clear();
        // A frame with no chunk of a kind pays neither the swap nor the declaration bind.
        var anyCobbles = false; var anyAds = false;
        // Only the first chunk is built in the frame that needs it; any other missing one is handed to
        // the worker, one at a time.
        var firstAhead = Math.Max(0, last - first + 1);
        _frustum.Matrix = _viewProjection;
        for (var j = 0; j < firstAhead + extra.Count; j++)
        {
            var k = j < firstAhead ? first + j : extra[j - firstAhead];
            if (!_chunks.TryGetValue(k, out var chunk))
            {
                // Only chunk "first" may be built in this frame. Any other missing chunk is queued
                // for the worker if it is idle, and skipped this frame if it is not.
                if (k != first) { if (_building is not null) continue; BuildLater(k); continue; }
                // Peek, not Pop: the piece is filled, uploaded and left on the stack, because
                // Upload copies everything it needs into GPU buffers.
                _chunks[k] = chunk = Upload(_land.Build(k, _spare.Peek()));
            }
            // A 560 m sphere round the road's centre at the chunk's middle stands in for the whole
            // chunk and everything beside it.
            if (!_frustum.Intersects(new BoundingSphere(_route.World((k + .5f) * ChunkLength, 0, 0), ChunkReach))) continue;
            visible.Add(chunk);
            anyCobbles |= chunk.Cobbles is not null;
            anyAds |= chunk.Ads is not null;
            if (chunk.Lit is { } lit) Draw(lit, Matrix.Identity);
            foreach (var t in chunk.Turbines)
            {
                if (t.Kind == SpinnerKind.Kick)
                {
                    // The kick sways back and forth on its own phase.
                    var sway = -(.15f + 1.3f * .5f * (.5f + .5f * MathF.Sin(_time * 4.2f + t.Phase)));
                    Draw(_kick, Matrix.CreateRotationX(sway) * Matrix.CreateScale(t.Size)
                        * Matrix.CreateRotationY(t.Yaw) * Matrix.CreateTranslation(t.Hub));
                }
                else
                {
                    var (mesh, speed) = t.Kind switch
                    {
                        SpinnerKind.Sails => (_sails, .6f),
                        SpinnerKind.RedSails => (_redSails, .5f),
                        SpinnerKind.BigWheel => (_bigWheel, .07f),
                        _ => (_rotor, 1.1f),
                    };
                    // Spin in radians per second from the ride's time: sails .6, big wheel .07.
                    Draw(mesh, Matrix.CreateRotationZ(_time * speed + t.Phase) * Matrix.CreateScale(t.Size)
                        * Matrix.CreateRotationY(t.Yaw) * Matrix.CreateTranslation(t.Hub));
                }
            }
        }

        // The ground, water and road textures repeat, so their UVs wrap the texture rather than clamp
        // to its edge.
        _device.SamplerStates[0] = SamplerState.AnisotropicWrap;
        // Ground, then water, then road, each over every visible chunk, so each effect is set up
        // once per frame rather than once per chunk.
        foreach (var c in visible) if (c.Ground is { } groundMesh) Draw(_groundEffect, groundMesh);
        foreach (var c in visible) if (c.Water is { } water) Draw(_waterEffect, water);
        // Surface by surface, so the swap is per material and not per chunk — the road mesh of a chunk
        // that has none of a surface is simply skipped.
        for (var s = 0; s < _roads.Length; s++)
        {
            _roadEffect.Texture = _roads[s];
            foreach (var c in visible) if (c.Road[s] is { } road) Draw(_roadEffect, road);
        }
        _device.SamplerStates[0] = SamplerState.LinearClamp;
        if (anyCobbles)
        {
            // Cobbles repeat across the road, so they wrap.
            _device.SamplerStates[0] = SamplerState.AnisotropicWrap;
            foreach (var c in visible)
                if (c.Cobbles is { } cobbles)
                {
                    _device.SetVertexBuffer(cobbles);
                    foreach (var pass in _cobbleEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        _device.DrawPrimitives(PrimitiveType.TriangleList, 0, cobbles.VertexCount / 3);
                    }
                }
            _device.SamplerStates[0] = SamplerState.LinearClamp;
        }
        if (anyAds)
        {
            // Boards are anisotropic so they stay readable at a grazing angle.
            _adEffect.Texture = AdBoards.Texture(_device, "road");
            _device.SamplerStates[0] = SamplerState.AnisotropicClamp;
            foreach (var c in visible)
                if (c.Ads is { } ads)
                {
                    _device.SetVertexBuffer(ads);
                    foreach (var pass in _adEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        _device.DrawPrimitives(PrimitiveType.TriangleList, 0, ads.VertexCount / 3);
                    }
                }
            _device.SamplerStates[0] = SamplerState.LinearClamp;
        }
        // Lamps glow unlit — lighting on the shared effect is toggled around the glow draw only.
        _effect.LightingEnabled = false;
        foreach (var c in visible) if (c.Glow is { } glow) Draw(glow, Matrix.Identity);
        _effect.LightingEnabled = true;
        // The decals go last, so they multiply over ground, road and water already in depth.
        // DepthRead keeps them from hiding anything drawn after.
        if (_shadow is not null)
        {
            _device.BlendState = Surfaces.Multiply;
            _device.DepthStencilState = DepthStencilState.DepthRead;
            _device.SamplerStates[0] = SamplerState.LinearClamp;
            foreach (var c in visible) if (c.Shadows is { } shadows) Draw(_shadowEffect, shadows);
            _device.BlendState = BlendState.Opaque;
            _device.DepthStencilState = DepthStencilState.Default;
        }

    }

    /// <summary>Draws with the given effect, as it is already set up.</summary>
    private void Draw(BasicEffect effect, VertexBuffer buffer)
    {
        _device.SetVertexBuffer(buffer);
        foreach (var pass in effect.CurrentTechnique.Passes)
        {
            pass.Apply();
            _device.DrawPrimitives(PrimitiveType.TriangleList, 0, buffer.VertexCount / 3);
        }
    }

    /// <summary>
    /// Puts a chunk in the world that is about to be drawn, if it isn't there already — for a screen to
    /// call with roughly where it is going to draw, so the geometry is ready *before* the camera
    /// arrives at it.
    /// </summary>
    public void Warm(float s)
    {
        // The chunk just behind the point is built at once, clamped to the first chunk.
        var k = (int)MathF.Floor((s - ViewBehind) / ChunkLength);
        if (k < 0) k = 0;
        if (!_chunks.ContainsKey(k)) _chunks[k] = Upload(_land.Build(k, _spare.Peek()));
        // The one after it, too — on the worker, so it is ready rather than built in the frame that
        // draws it.
        if (_building is null && !_chunks.ContainsKey(k + 1)) BuildLater(k + 1);
    }

    /// <summary>
    /// Puts the world down when the ride's own picture stops being drawn.
    /// </summary>
    public void Sleep() => ClearChunks();

    // One chunk built ahead at a time, on the thread pool, while the current one draws: the frame that
    // asks for it is handed a mesh that is already done rather than one that still has to be made.

    private void BuildLater(int k)
    {
        var land = _land;
        // From here the piece belongs to the worker until TakeBuilt or ForgetBuilt pushes it back.
        var piece = _spare.Pop();
        _buildingK = k;
        // The route's builder is captured, so the build keeps the land it started with.
        _building = Task.Run(() => land.Build(k, piece));
    }

    private void TakeBuilt()
    {
        var task = _building;
        if (task is null) return;
        _building = null;
        var piece = task.GetAwaiter().GetResult();
        // The chunk may have been built synchronously while the worker ran. The worker's copy is
        // then dropped, but its piece still goes back to the spares.
        if (!_chunks.ContainsKey(_buildingK)) _chunks[_buildingK] = Upload(piece);
        _spare.Push(piece);
    }

    private void ForgetBuilt()
    {
        var task = _building;
        if (task is null) return;
        _building = null;
        // Waits out the running build so that its piece is not handed out again while the worker
        // is still writing into it.
        try { task.Wait(); }
        // A failed build leaves nothing to draw; a fresh piece takes its place among the spares.
        catch (AggregateException) { }
        // A fresh piece stands in for a failed one, so the stack is back to two.
        _spare.Push(task.IsCompletedSuccessfully ? task.Result : new LandPiece());
    }

    private Chunk Upload(LandPiece piece) => new(
        piece.Lit.Build(_device),
        Build(piece.Ground),
        Build(piece.Water),
        [.. piece.Road.Select(Build)],
        Build(piece.Shadows),
        piece.Glow.Build(_device),
        Build(piece.Cobbles),
        Build(piece.Ads),
        [.. piece.Turbines]);

    /// <summary>Null for a layer with nothing in it, so the chunk draws no buffer for it at all.</summary>
    private VertexBuffer? Build(List<VertexPositionNormalTexture> vertices)
        => VertexUpload.Of(_device, VertexPositionNormalTexture.VertexDeclaration, vertices);

    private VertexBuffer? Build(List<VertexPositionColorNormalTexture> vertices)
        => VertexUpload.Of(_device, VertexPositionColorNormalTexture.VertexDeclaration, vertices);

    private VertexBuffer? Build(List<VertexPositionColorTexture> vertices)
        => VertexUpload.Of(_device, VertexPositionColorTexture.VertexDeclaration, vertices);

    // The camera's significance point is whatever point on the road is closest to it — it moves
    // with the camera's own position rather than the rider's S along the path.
    // The search always continues from the point it last chose, rather than re-deriving it from
    // scratch every frame.
    private float ProjectOnRoad(Vector3 p)
    {
        // Each pass slides the road point by the camera's distance along the road's forward, at
        // most 50 m a step, and stops within half a metre. From the last point, a camera 120 m
        // further on settles in three steps (50, 50, 20). Forty steps cap one call at 2 km of
        // travel.
        for (var i = 0; i < 40; i++)
        {
            var forward = _route.Forward(_cameraS);
            var plane = _route.World(_cameraS, 0, 0);
            var d = Vector3.Dot(p - plane, forward);
            if (MathF.Abs(d) < 0.5f) break;
            _cameraS += Math.Clamp(d, -50f, 50f);
        }
        return _cameraS;
    }

    private Matrix RiderWorld(Rider r)
    {
        var s = (float)r.S;
        var heading = _route.HeadingAt(s);
        // Grade is in percent (see Standing), and dividing by 100 gives rise per metre: 8 becomes
        // atan(.08), about 4.6°.
        var pitch = MathF.Atan(_route.GradeAt(s) / 100f);
        // Turned a little toward the lane the rider is heading for, so the drift reads as steering.
        var roll = Math.Clamp((r.LaneTarget - r.Lane) * .12f, -.15f, .15f);
        return Matrix.CreateRotationX(pitch) * Matrix.CreateRotationY(-heading - roll) *
               Matrix.CreateTranslation(_route.World(s, r.Lane, 0.02f));
    }

    /// <summary>Whether a moving rider is out of the saddle: on a steep grade now and then, or when pushing hard.</summary>
    private bool Standing(Rider r)
    {
        if (r.Speed < .5) return false;
        var grade = _route.GradeAt((float)r.S);
        // Steeper than 6 percent, standing more often the steeper it gets — or well over the target
        // power anywhere.
        var kicking = MathF.Sin(_time * .35f + (r.Name.GetHashCode() & 255) * .1f);
        // A sine never exceeds 1, so at 6% the threshold of 1.1 is never met. Standing starts just
        // under 7%; at 10% the threshold is .5, which the sine passes a third of the time.
        return (grade > 6 && kicking > 1.1f - (grade - 6) * .15f) || r.Watts > (r.Robot?.TargetWatts ?? 250) * 2.0;
    }

    /// <summary>Begins building a model on the thread pool for each rider that will hold one while this runs. Call when the riders are fixed.</summary>
    public void Prepare(IEnumerable<Rider> riders)
    {
        foreach (var r in riders) Model(r);
    }

    private RiderModel? Model(Rider r)
    {
        if (_models.TryGetValue(r, out var ready)) return ready;
        if (!_preparing.TryGetValue(r, out var task))
        {
            var neon = r.IsRobot && _style == RideStyle.Neon;
            // The player's figure is always the same; everyone else's is varied by name.
            var seed = r.IsPlayer ? 0 : RiderModel.SeedFor(r.Name);
            var colour = r.Color;
            _preparing[r] = Task.Run(() => RiderModel.Prepare(colour, neon, RiderKit.Road, seed));
            return null;
        }
        // At most one rider model reaches the GPU per frame. The flag is reset at the top of Draw.
        if (!task.IsCompleted || _uploadedThisFrame) return null;
        _preparing.Remove(r);
        // A failed build has handed its buffers to no one — the rider stays without a model.
        if (!task.IsCompletedSuccessfully) return null;
        _uploadedThisFrame = true;
        return _models[r] = new RiderModel(_device, task.Result);
    }

    private bool _uploadedThisFrame;

    private void DrawRider(Rider r)
    {
        var model = Model(r);
        if (model is null) return;
        var world = RiderWorld(r);
        var standing = Standing(r);
        if (standing)
        {
            // A small side-to-side rock with the pedalling, read off the same pedal phase the crank turns by.
            world = Matrix.CreateRotationZ(MathF.Sin(r.Crank) * .05f) * world;
        }

        // At night the riders are lifted with an emissive glow rather than near-white ambient.
        if (_theme.Night) _effect.EmissiveColor = new Vector3(.25f);
        RiderModel.Shine(_effect, _theme.Light.ToVector3() * 0.6f);
        Draw(standing ? model.StandingBody : model.Body, world);
        var (left, right) = standing ? model.StandingLegs(r.Crank) : model.Legs(r.Crank);
        Draw(left, world);
        // The wheel rolls with distance travelled, one radian per .335 m.
        var roll = Matrix.CreateRotationX(-(float)(r.S / RiderModel.WheelRadius));
        Draw(model.Wheel, roll * Matrix.CreateTranslation(RiderModel.FrontHub) * world);
        Draw(model.Wheel, roll * Matrix.CreateTranslation(RiderModel.RearHub) * world);
        _effect.EmissiveColor = Vector3.Zero;
        RiderModel.Plain(_effect);
        _effect.LightingEnabled = false;
        if ((standing ? model.StandingGlow : model.Glow) is { } glow) Draw(glow, world);
        if (right is not null) Draw(right, world);
        _effect.LightingEnabled = true;
    }

    /// <summary>
    /// One soft, flat shadow under each rider, before the riders are drawn so they land on top of
    /// it rather than being darkened by it. A `Multiply` decal, so the road and the grass read through
    /// it; the patch is longest along the bike's own length and stretches the way the sun throws it.
    /// </summary>
    private void DrawShadows(IReadOnlyList<Rider> riders)
    {
        if (_shadow is null) return;
        _device.BlendState = Surfaces.Multiply;
        _device.DepthStencilState = DepthStencilState.DepthRead;
        _device.SamplerStates[0] = SamplerState.LinearClamp;
        var sun = _theme.SunDirection;
        // Which way, and how far, the sun throws a shadow on flat ground.
        var lateral = new Vector2(sun.X, sun.Z);
        // Horizontal over vertical sun, with the vertical floored at .3 and the result capped at
        // 2.5. A sun of (.5, .4, .3) throws about 1.46.
        var fall = MathF.Min(lateral.Length() / MathF.Max(.3f, sun.Y), 2.5f);
        var falling = lateral.LengthSquared() > 1e-6f ? -Vector2.Normalize(lateral) : Vector2.Zero;
        foreach (var r in riders)
        {
            var s = (float)r.S;
            var along = _route.Forward(s);
            var across = _route.Right(s);
            // The fall direction split onto the road's along and across axes, so the patch can be
            // offset and stretched in road terms.
            var f = falling.X * along.X + falling.Y * along.Z;
            var g = falling.X * across.X + falling.Y * across.Z;
            // Shifted a little from under the rider the way the shadow falls.
            var aroundS = s + f * fall * .35f;
            var aroundLane = r.Lane + g * fall * .35f;
            VertexPositionColorTexture V(float u, float v, float tu, float tv) => new(
                _route.World(aroundS + u, aroundLane + v, .03f), XColor.White, new Vector2(tu, tv));
            // Longer along the bike and along the line the shadow falls down.
            var halfAlong = .95f + MathF.Abs(f) * fall * .3f;
            // Base patch 1.9 by .84 m, growing on the axis the shadow falls along.
            var halfAcross = .42f + MathF.Abs(g) * fall * .3f;
            var d = V(-halfAlong, -halfAcross, 0, 0);
            var e = V(halfAlong, -halfAcross, 1, 0);
            var c = V(halfAlong, halfAcross, 1, 1);
            var a = V(-halfAlong, halfAcross, 0, 1);
            _riderShadows[0] = d; _riderShadows[1] = e; _riderShadows[2] = c;
            _riderShadows[3] = d; _riderShadows[4] = c; _riderShadows[5] = a;
            foreach (var pass in _shadowEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _device.DrawUserPrimitives(PrimitiveType.TriangleList, _riderShadows, 0, 2);
            }
        }
        _device.BlendState = BlendState.Opaque;
        _device.DepthStencilState = DepthStencilState.Default;
    }

    public void Dispose()
    {
        ClearChunks();
        foreach (var model in _models.Values) model.Dispose();
        _models.Clear();
        _backdrop?.Dispose();
        _rotor.Dispose();
        _sails.Dispose();
        _bigWheel.Dispose();
        _redSails.Dispose();
        _kick.Dispose();
        _gradient?.Dispose();
        _sun?.Dispose();
        _pixel.Dispose();
        _glow.Dispose();
        _ripples.Dispose();
        _vignette.Dispose();
        _grain.Dispose();
        _cobbles.Dispose();
        foreach (var r in _roads) r.Dispose();
        _batch.Dispose();
        _effect.Dispose();
        _cobbleEffect.Dispose();
        _adEffect.Dispose();
        _groundEffect.Dispose();
        _waterEffect.Dispose();
        _cloudEffect.Dispose();
        _cloudBand.Dispose();
        _clouds?.Dispose();
        _roadEffect.Dispose();
        _shadowEffect.Dispose();
        _shadow?.Dispose();
        _cobbles.Dispose();
        _raster.Dispose();
    }
}
