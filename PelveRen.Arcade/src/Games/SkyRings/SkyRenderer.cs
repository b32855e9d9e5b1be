/*
 * Renders a 3D flying scene with MonoGame: a sky backdrop drawn through SpriteBatch, then lit and
 * fogged geometry for terrain, rings and the plane, then translucent shadow discs. SetCourse
 * builds the sky gradient and resets terrain for a theme and seed, and SetPlaneColor builds the
 * plane mesh. Follow eases the camera toward the flight each frame, and Draw renders from that
 * camera. SetCourse has to run before Draw so the gradient exists. Terrain is generated lazily in
 * 160-unit chunks from the seed and theme, cached by chunk index, and dropped once it falls behind
 * or the course changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.SkyRings;

public sealed class SkyRenderer : IDisposable
{
    /// <summary>
    /// Degrees; converted to radians when the projection is built.
    /// </summary>
    const float FieldOfView = 55f;
    /// <summary>
    /// Shared x positions for every terrain chunk, so neighbouring chunks sample identical columns
    /// and their edges meet without seams.
    /// </summary>
    static readonly float[] Columns = BuildColumns();
    static float[] BuildColumns()
    {
        var list = new List<float>();
        // The step is 10 while |x| < 240 and 30 beyond, giving a finer grid near the centre line.
        // Tracing: -720, -690 … -240, then -210 (the step at -240 is still 30), then -200 … 240,
        // then 270 … 720, which is 79 columns.
        for (float x = -720f; x <= 720f; x += Math.Abs(x) >= 240f ? 30f : 10f) list.Add(x);
        return [.. list];
    }

    readonly GraphicsDevice _device;
    readonly BasicEffect _effect;
    readonly SpriteBatch _batch;
    readonly Texture2D _pixel, _glow;
    readonly VertexBuffer _torus, _disc, _propeller;
    VertexBuffer? _plane;
    Texture2D? _gradient;
    /// <summary>
    /// Keyed by chunk index k; chunk k covers distances k*160 to k*160+160.
    /// </summary>
    readonly Dictionary<int, VertexBuffer> _chunks = [];
    /// <summary>
    /// Culling is off, so terrain and model triangles show from both sides whatever their winding.
    /// </summary>
    readonly RasterizerState _raster = new() { CullMode = CullMode.None, MultiSampleAntiAlias = true };
    int _seed = 0;
    SkyTheme _theme = SkyTheme.All[0];
    Color _planeColor;
    Vector3 _camera;
    Vector3 _look;

    public SkyRenderer(GraphicsDevice device)
    {
        _device = device;
        _effect = new BasicEffect(device)
        {
            VertexColorEnabled = true,
            LightingEnabled = true,
            FogEnabled = true
        };
        _batch = new SpriteBatch(device);
        _pixel = new Texture2D(device, 1, 1);
        _pixel.SetData([Color.White]);
        _glow = RadialTexture(device, 64);
        _torus = Models.Torus(0.12f, 28, 6).Build(device);
        _disc = Models.Disc(16).Build(device);
        _propeller = Models.Propeller().Build(device);
    }

    public void SetCourse(SkyTheme theme, int seed)
    {
        // The null check makes the first call build the gradient even when theme and seed equal
        // the field defaults.
        if (theme == _theme && seed == _seed && _gradient != null) return;
        _theme = theme;
        _seed = seed;
        // Chunk heights and colours depend on theme and seed, so cached chunks are invalid after
        // either changes.
        ClearChunks();
        _gradient?.Dispose();
        _gradient = SkyGradient(_device, theme);
    }

    public void SetPlaneColor(Color color)
    {
        // The mesh is rebuilt only on the first call or when the colour actually changes.
        if (_plane != null && color == _planeColor) return;
        _planeColor = color;
        _plane?.Dispose();
        _plane = Models.Plane(color).Build(_device);
    }

    public void Follow(Flight f, float roll, float dt, bool snap = false)
    {
        // The target sits 3.3 above the plane and 12.5 behind it. World Z is the negated distance,
        // so +12.5 is behind. Its X follows the plane's X at 0.8 scale.
        var target = new Vector3(f.X * 0.8f, f.Altitude + 3.3f, -f.Distance + 12.5f);
        // Frame-rate independent easing. At dt = 1/60, k = 1 - e^(-0.0667) ≈ 0.065 per frame. snap
        // jumps straight to the target. Z is not eased, so the trailing gap along the track stays
        // fixed.
        float k = snap ? 1f : 1f - MathF.Exp(-dt * 4f);
        _camera = new Vector3(
            MathHelper.Lerp(_camera.X, target.X, k),
            MathHelper.Lerp(_camera.Y, target.Y, k),
            target.Z);
        // Keeps the camera at least 1.5 above the terrain. Landscape.Height takes a positive
        // distance, hence -_camera.Z.
        _camera.Y = MathF.Max(_camera.Y, Landscape.Height(_camera.X, -_camera.Z, _seed) + 1.5f);
        // The camera aims 25 units ahead of the plane and slightly above it.
        _look = new Vector3(f.X * 0.9f, f.Altitude + 1.2f, -f.Distance - 25f);
        // The camera banks with a quarter of the plane's roll, eased with the same k.
        _cameraRoll = MathHelper.Lerp(_cameraRoll, roll * 0.25f, k);
    }
    /// <summary>
    /// Starts at 0 and is only changed by Follow.
    /// </summary>
    float _cameraRoll;

    public void Draw(Rectangle area, Flight flight, float roll, float time, IReadOnlyList<Ring> rings, IReadOnlyList<RingState> states)
    {
        // The up vector is tilted by the camera roll around the view axis: (-sin, cos, 0).
        var view = Matrix.CreateLookAt(_camera, _look, new Vector3(-MathF.Sin(_cameraRoll), MathF.Cos(_cameraRoll), 0f));
        var projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FieldOfView), (float)area.Width / area.Height, 0.5f, 1400f);
        // The sky is drawn first without depth, so all later geometry covers it.
        DrawSky(area, view, projection, time);

        // SpriteBatch leaves its own blend, depth and rasterizer states on the device, so the 3D
        // states are restored here.
        _device.BlendState = BlendState.Opaque;
        _device.DepthStencilState = DepthStencilState.Default;
        _device.RasterizerState = _raster;
        _device.SamplerStates[0] = SamplerState.LinearClamp;
        SetupEffect(view, projection);
        // Opaque passes write depth first. The translucent propeller disc and shadows come after
        // them with DepthRead, so terrain and rings hide them where they are behind.
        DrawLandscape(flight.Distance);
        DrawRings(rings, states, time, flight.Distance);
        DrawPlane(flight, roll, time);
        DrawShadows(flight, rings, states, time);
    }

    void DrawSky(Rectangle area, Matrix view, Matrix projection, float time)
    {
        // The 1×256 gradient texture is stretched over the whole area.
        _batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
        _batch.Draw(_gradient, area, Color.White);
        _batch.End();

        // Additive blending lets stars and glow only brighten the gradient beneath them.
        _batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
        if (_theme.Night)
        {
            // A fixed seed puts the stars in the same places every frame; only brightness varies
            // with time. They fill the upper 45% of the area.
            var rng = new Random(11);
            for (int i = 0; i < 160; i++)
            {
                float x = (float)rng.NextDouble() * area.Width, y = (float)rng.NextDouble() * area.Height * 0.45f;
                // Twinkle runs from 0 to 1, at one of five speeds chosen by i % 5, with phase i.
                float twinkle = 0.5f + 0.5f * MathF.Sin(time * (1 + i % 5) + i);
                // For example, a height of 1080 gives 2-pixel stars, and 3 pixels for every
                // seventh star. Sizes never drop below 1.
                int size = Math.Max(1, area.Height / 400 + (i % 7 == 0 ? 1 : 0));
                _batch.Draw(_pixel, new Rectangle((int)x, (int)y, size, size), Color.White * (0.35f + 0.5f * twinkle));
            }
        }
        // Placing the sun 1000 units from the camera along SunDirection makes it move with the
        // view like a very distant body. It is projected to clip space with the full
        // view-projection.
        var sun = Vector4.Transform(new Vector4(_camera + _theme.SunDirection * 1000f, 1f), view * projection);
        // A positive W means the point lies in front of the camera; behind it, nothing is drawn.
        if (sun.W > 0)
        {
            // Clip coordinates are divided by W and mapped to pixels. Y is flipped because screen
            // rows grow downward.
            var screen = new Vector2((sun.X / sun.W + 1f) / 2f * area.Width, (1f - sun.Y / sun.W) / 2f * area.Height);
            float glowSize = area.Height * (_theme.Night ? 0.35f : 0.9f), sunRadius = area.Height * (_theme.Night ? 0.05f : 0.07f);
            // A wide halo tinted with the sun colour goes down first. Then two white cores, the
            // second at 0.6 radius, so the additive overlap brightens the centre.
            _batch.Draw(_glow, new Rectangle((int)(screen.X - glowSize / 2), (int)(screen.Y - glowSize / 2), (int)glowSize, (int)glowSize), _theme.SunColor * 0.55f);
            _batch.Draw(_glow, new Rectangle((int)(screen.X - sunRadius), (int)(screen.Y - sunRadius), (int)(sunRadius * 2), (int)(sunRadius * 2)), Color.White);
            _batch.Draw(_glow, new Rectangle((int)(screen.X - sunRadius * 0.6f), (int)(screen.Y - sunRadius * 0.6f), (int)(sunRadius * 1.2f), (int)(sunRadius * 1.2f)), Color.White);
        }
        _batch.End();
    }

    static Texture2D SkyGradient(GraphicsDevice device, SkyTheme theme)
    {
        var data = new Color[256];
        for (int i = 0; i < 256; i++)
        {
            float f = i / 255f;
            // The top 44% of rows blend SkyTop into Horizon with exponent 1.6, and the rest is
            // solid Horizon. For example, row 56 gives f ≈ 0.22, so the blend is 0.5^1.6 ≈ 0.33.
            data[i] = f < 0.44f ? Color.Lerp(theme.SkyTop, theme.Horizon, MathF.Pow(f / 0.44f, 1.6f)) : theme.Horizon;
        }
        var texture = new Texture2D(device, 1, 256);
        texture.SetData(data);
        return texture;
    }

    static Texture2D RadialTexture(GraphicsDevice device, int size)
    {
        var data = new Color[size * size];
        for (int y = 0; y < size; y++)
        for (int x = 0; x < size; x++)
        {
            // Pixel centres are mapped to -1..1, so distance 1 is the inscribed circle's edge.
            float dx = (x + 0.5f) / size * 2 - 1, dy = (y + 0.5f) / size * 2 - 1;
            // Intensity falls from 1 at the centre to 0 at the circle's edge, shaped by the 2.2
            // power. Corners stay 0. Multiplying White scales alpha too, which suits additive
            // blending.
            float d = MathF.Pow(Math.Clamp(1 - MathF.Sqrt(dx * dx + dy * dy), 0f, 1f), 2.2f);
            data[y * size + x] = Color.White * d;
        }
        var t = new Texture2D(device, size, size);
        t.SetData(data);
        return t;
    }

    /// <summary>
    /// Every shared effect setting is reset each frame, because the draw helpers change
    /// DiffuseColor, EmissiveColor and Alpha along the way.
    /// </summary>
    void SetupEffect(Matrix view, Matrix projection)
    {
        var effect = _effect;
        effect.View = view;
        effect.Projection = projection;
        effect.World = Matrix.Identity;
        effect.DiffuseColor = Vector3.One;
        effect.EmissiveColor = Vector3.Zero;
        effect.Alpha = 1f;
        effect.SpecularColor = Vector3.Zero;
        effect.AmbientLightColor = _theme.Ambient.ToVector3();

        effect.DirectionalLight0.Enabled = true;
        // A light's Direction is the way the light travels, so it is the negation of SunDirection,
        // which points toward the sun.
        effect.DirectionalLight0.Direction = -_theme.SunDirection;
        effect.DirectionalLight0.DiffuseColor = _theme.Light.ToVector3() * 0.75f;
        effect.DirectionalLight0.SpecularColor = Vector3.Zero;
        effect.DirectionalLight1.Enabled = true;
        // The weak horizon-coloured fill travels downward and toward the sun's side. It therefore
        // lights upward faces turned away from the sun.
        effect.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(_theme.SunDirection.X, -0.7f, _theme.SunDirection.Z));
        effect.DirectionalLight1.DiffuseColor = _theme.Horizon.ToVector3() * 0.18f;
        effect.DirectionalLight1.SpecularColor = Vector3.Zero;
        effect.DirectionalLight2.Enabled = false;

        effect.FogColor = _theme.Horizon.ToVector3();
        // At night fog starts and ends closer, hiding more distant terrain.
        effect.FogStart = _theme.Night ? 90f : 200f;
        effect.FogEnd = _theme.Night ? 560f : 800f;
    }

    void Draw(VertexBuffer buffer, Matrix world)
    {
        _effect.World = world;
        _device.SetVertexBuffer(buffer);
        foreach (var pass in _effect.CurrentTechnique.Passes)
        {
            pass.Apply();
            // Each buffer is treated as a plain triangle list of VertexCount / 3 triangles.
            _device.DrawPrimitives(PrimitiveType.TriangleList, 0, buffer.VertexCount / 3);
        }
    }

    void DrawLandscape(float distance)
    {
        const float chunkLength = 160f;
        // Chunks are kept from 60 units behind to 820 ahead. For example, distance 1000 gives
        // first = floor(940/160) = 5 and last = floor(1820/160) = 11, so chunks 5 to 11.
        int first = (int)MathF.Floor((distance - 60f) / chunkLength);
        int last = (int)MathF.Floor((distance + 820f) / chunkLength);
        // One chunk behind first is kept as slack. ToList copies the keys so the dictionary can be
        // edited inside the loop.
        foreach (var stale in _chunks.Keys.Where(k => k < first - 1).ToList())
        {
            _chunks[stale]?.Dispose();
            _chunks.Remove(stale);
        }
        for (int k = first; k <= last; k++)
        {
            // A chunk mesh is built only the first time its index comes into range.
            if (!_chunks.TryGetValue(k, out var buffer)) _chunks[k] = buffer = BuildChunk(k).Build(_device);
            if (buffer != null) Draw(buffer, Matrix.Identity);
        }
    }

    void DrawRings(IReadOnlyList<Ring> rings, IReadOnlyList<RingState> states, float time, float distance)
    {
        for (int i = rings.Count - 1; i >= 0; i--)
        {
            var ring = rings[i];
            float ahead = ring.Distance - distance;
            // Rings more than 30 behind or 850 ahead are skipped.
            if (ahead < -30f || ahead > 850f) continue;
            var state = states[i];
            // The pulse is shared by all rings and cycles at 7 radians per second.
            float pulse = 0.5f + 0.5f * MathF.Sin(time * 7f);
            var (base_, emissive) = state switch
            {
                RingState.Next => (Vector3.Lerp(new Vector3(1f, 0.75f, 0.1f), new Vector3(1f, 0.95f, 0.55f), pulse), 0.25f + 0.25f * pulse),
                RingState.Hit => (new Vector3(0.35f, 1f, 0.45f), 0.5f),
                RingState.Missed => (new Vector3(0.85f, 0.2f, 0.2f), 0.1f),
                _ => (new Vector3(0.95f, 0.6f, 0.12f), 0.05f)
            };
            // At night the emissive term is raised so rings stay visible in the dark.
            if (_theme.Night) emissive += 0.5f;
            _effect.DiffuseColor = base_;
            _effect.EmissiveColor = base_ * emissive;
            float radius = ring.Radius + 0.6f;
            // A hit ring is scaled up by 1.3 while ahead ≥ 0, easing back to 1.0 at 30 behind. For
            // example, ahead = -15 gives 1 + 0.5*0.3 = 1.15.
            if (state == RingState.Hit) radius *= 1f + Math.Clamp((30f + ahead) / 30f, 0f, 1f) * 0.3f;
            // A ring's x comes from XAt(time), so rings can move sideways.
            Draw(_torus, Matrix.CreateScale(radius, radius, radius * 1.2f)
                         * Matrix.CreateTranslation(ring.XAt(time), ring.Altitude, -ring.Distance));
        }
        // Colours are restored so the plane and shadows start from neutral material values.
        _effect.DiffuseColor = Vector3.One;
        _effect.EmissiveColor = Vector3.Zero;
    }

    /// <summary>
    /// Roll is applied around the forward Z axis. Pitch comes from climb rate against speed, and
    /// yaw from side speed against speed. Then the model is moved to the flight position at Z =
    /// -Distance.
    /// </summary>
    Matrix PlaneWorld(Flight f, float roll) =>
        Matrix.CreateRotationZ(roll)
        * Matrix.CreateRotationX(MathF.Atan2(f.ClimbRate, f.Speed))
        * Matrix.CreateRotationY(-MathF.Atan2(f.SideSpeed, f.Speed))
        * Matrix.CreateTranslation(f.X, f.Altitude, -f.Distance);

    void DrawPlane(Flight flight, float roll, float time)
    {
        // Nothing is drawn until SetPlaneColor has built the mesh.
        if (_plane == null) return;
        var world = PlaneWorld(flight, roll);
        if (_theme.Night) _effect.EmissiveColor = new Vector3(0.25f, 0.25f, 0.25f);
        Draw(_plane, world);
        // The propeller spins at 31 radians per second about its own axis. It is pushed 2.72 along
        // local -Z, the nose, before the plane transform, so it follows the plane's attitude.
        Draw(_propeller, Matrix.CreateRotationZ(time * 31f) * Matrix.CreateTranslation(0f, 0f, -2.72f) * world);
        _effect.EmissiveColor = Vector3.Zero;

        // The disc that lies flat for shadows is turned a quarter turn about X to stand across the
        // nose. It is drawn at 22% alpha without writing depth.
        _device.BlendState = BlendState.AlphaBlend;
        _device.DepthStencilState = DepthStencilState.DepthRead;
        _effect.DiffuseColor = new Vector3(0.6f);
        _effect.Alpha = 0.22f;
        Draw(_disc, Matrix.CreateScale(1.15f) * Matrix.CreateRotationX(MathHelper.PiOver2)
                    * Matrix.CreateTranslation(0f, 0f, -2.74f) * world);
        _effect.Alpha = 1f;
        _effect.DiffuseColor = Vector3.One;
        _device.BlendState = BlendState.Opaque;
        _device.DepthStencilState = DepthStencilState.Default;
    }

    void DrawShadows(Flight flight, IReadOnlyList<Ring> rings, IReadOnlyList<RingState> states, float time)
    {
        _device.BlendState = BlendState.AlphaBlend;
        _device.DepthStencilState = DepthStencilState.DepthRead;
        _effect.DiffuseColor = Vector3.Zero;
        _effect.Alpha = _theme.Night ? 0.2f : 0.32f;
        // The terrain height under the plane anchors its shadow.
        float ground = Landscape.Height(flight.X, flight.Distance, _seed);
        // The shadow fades with height above the ground. It is full strength up to 44 units, 0.8
        // at 66, and never below 0.35, which is reached at about 115.
        float fade = Math.Clamp(1.4f - (flight.Altitude - ground) / 110f, 0.35f, 1f);
        _effect.Alpha *= fade;
        Draw(_disc, Matrix.CreateScale(2.6f, 1f, 2.2f) * Matrix.CreateTranslation(flight.X, ground + 0.4f, -flight.Distance));
        _effect.Alpha = _theme.Night ? 0.12f : 0.2f;
        for (int i = 0; i < rings.Count; i++)
        {
            var ring = rings[i];
            float ahead = ring.Distance - flight.Distance;
            // Only unresolved rings 0 to 500 units ahead cast shadows.
            if (ahead < 0 || ahead > 500f || states[i] == RingState.Hit || states[i] == RingState.Missed) continue;
            float x = ring.XAt(time);
            // Each ring shadow is a flattened ellipse: its radius across, and 0.35 of its radius
            // along the track.
            Draw(_disc, Matrix.CreateScale(ring.Radius, 1f, ring.Radius * 0.35f) *
                        Matrix.CreateTranslation(x, Landscape.Height(x, ring.Distance, _seed) + 0.4f, -ring.Distance));
        }
        _effect.Alpha = 1f;
        _effect.DiffuseColor = Vector3.One;
        _device.BlendState = BlendState.Opaque;
        _device.DepthStencilState = DepthStencilState.Default;
    }

    MeshBuilder BuildChunk(int k)
    {
        var m = new MeshBuilder();
        var theme = _theme;
        float z0 = k * 160f;
        int rows = 16;
        // There are 17 rows of height samples, 10 units apart along the track, by the shared
        // columns. Row 16 of chunk k matches row 0 of chunk k+1.
        var heights = new float[rows + 1, Columns.Length];
        for (int r = 0; r <= rows; r++)
            for (int c = 0; c < Columns.Length; c++)
                heights[r, c] = Landscape.Height(Columns[c], z0 + r * 10f, _seed);

        void Ground(MeshBuilder mesh, Vector3 a, Vector3 b, Vector3 c)
        {
            var normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
            // The normal is flipped upward whatever the winding, so its Y works as a flatness
            // value where 1 means level.
            if (normal.Y < 0) normal = -normal;
            var center = (a + b + c) / 3f;
            // Every ground triangle gets an upward normal, so lighting treats terrain as flat and
            // slope shows only through colour.
            mesh.Triangle(a, b, c, GroundColor(theme, center, normal.Y), Vector3.UnitY);
        }
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < Columns.Length - 1; c++)
            {
                float z = z0 + r * 10f, z2 = z + 10f;
                float x0 = Columns[c], x1 = Columns[c + 1];
                var a = new Vector3(x0, heights[r, c], -z);
                var b = new Vector3(x1, heights[r, c + 1], -z);
                var cc = new Vector3(x0, heights[r + 1, c], -z2);
                var d = new Vector3(x1, heights[r + 1, c + 1], -z2);
                // The diagonal splitting each quad alternates in a checkerboard pattern by the
                // parity of r + c.
                if (((r + c) & 1) == 0) { Ground(m, a, b, d); Ground(m, a, d, cc); }
                else { Ground(m, a, b, cc); Ground(m, b, d, cc); }
            }

        BuildRiver(m, z0);
        // A per-chunk random source built from seed and index makes a rebuilt chunk get the same
        // trees, houses and clouds. The three builders draw from it in order, so changing how many
        // values one consumes shifts the others.
        var rng = new Random(_seed * 7919 + k);
        BuildTrees(m, rng, z0);
        BuildHouses(m, rng, z0);
        BuildClouds(m, rng, z0, k);
        return m;
    }

    Color GroundColor(SkyTheme theme, Vector3 p, float flatness)
    {
        float x = p.X, z = -p.Z, height = p.Y;
        float vary = Noise.Cell((int)(x * 3.1f), (int)(z * 2.7f), _seed);
        Color color;
        // The rules are checked in order: steep faces below 0.72 flatness are rock. Ground above a
        // snow line jittered upward by vary*25 is snow. A low central band (|x| < 80, height < 3)
        // is fields, or sand within 10 of the river. Everything else is grass shading to high
        // grass by height / 90.
        if (flatness < 0.72f)
            color = Color.Lerp(theme.Rock, Color.Black, 0.10f + vary * 0.15f);
        else if (height > theme.SnowLine + vary * 25f)
            color = theme.Snow;
        else if (Math.Abs(x) < 80f && height < 3f)
        {
            // Field patches are cells 44 wide and 64 long, coloured with a seed offset by 17.
            float field = Noise.Cell((int)MathF.Floor((x + 2000f) / 44f), (int)MathF.Floor(z / 64f), _seed + 17);
            // The modulo keeps the index inside Fields even if the product reaches Fields.Length.
            color = Math.Abs(x - Landscape.RiverX(z)) < 10f ? theme.Sand : theme.Fields[(int)(field * theme.Fields.Length) % theme.Fields.Length];
        }
        else color = Color.Lerp(theme.Grass, theme.HighGrass, Math.Clamp(height / 90f, 0f, 1f));
        // Colours are slightly darkened by vary.
        return Color.Lerp(color, Color.Black, vary * 0.09f);
    }

    void BuildRiver(MeshBuilder m, float d0)
    {
        // The river is laid as 20 strips of 8 units along the track that follow RiverX. The -0.1
        // keeps float steps from adding a 21st strip.
        for (float dz = d0; dz < d0 + 160f - 0.1f; dz += 8f)
        {
            float xa = Landscape.RiverX(dz), xb = Landscape.RiverX(dz + 8f);
            void Band(float half, float y, Color color)
            {
                m.Quad(new Vector3(xa - half, y, -dz), new Vector3(xa + half, y, -dz),
                       new Vector3(xb + half, y, -dz - 8f), new Vector3(xb - half, y, -dz - 8f), color, Vector3.UnitY);
            }
            // A 17-wide sand band at 0.18 lies under 11-wide water at 0.30, so the water sits on
            // top.
            Band(8.5f, 0.18f, _theme.Sand);
            Band(5.5f, 0.30f, _theme.Water);
        }
    }

    void BuildTrees(MeshBuilder m, Random rng, float d0)
    {
        for (int i = 0; i < 300; i++)
        {
            // Each chunk makes 300 attempts, with x within ±430 and z inside the chunk.
            float x = (float)(rng.NextDouble() * 2 - 1) * 430f, z = d0 + (float)rng.NextDouble() * 160f;
            float ax = MathF.Abs(x);
            // Trees are kept out of the central 52 units and 13 units either side of the river.
            if (ax < 52f || MathF.Abs(x - Landscape.RiverX(z)) < 13f) continue;
            // Within 120 of the centre, 55% of the remaining trees are rejected to thin them out.
            if (ax < 120f && rng.NextDouble() < 0.55f) continue;
            float ground = Landscape.Height(x, z, _seed);
            // Slope is estimated from height differences 3 units to the side and 3 units ahead.
            float slope = MathF.Abs(Landscape.Height(x + 3f, z, _seed) - ground) + MathF.Abs(Landscape.Height(x, z + 3f, _seed) - ground);
            if (ground > 150f || slope > 3.2f) continue;
            float size = 6f + (float)rng.NextDouble() * 7f;
            var leaf = _theme.Trees[rng.Next(_theme.Trees.Length)];
            var at = new Vector3(x, ground - 0.4f, -z);
            m.Box(at + new Vector3(-0.3f, 0f, -0.3f), at + new Vector3(0.3f, size * 0.3f, 0.3f), new Color(95, 70, 50));
            float squash = (float)rng.NextDouble();
            // For autumn themes the random test is short-circuited, so it draws one fewer random
            // value. Round blobs are used for autumn or 25% of the time; otherwise two stacked
            // cones. The upper cone is snow-tinted when SnowLine ≤ 0.
            if (_theme.Season == "autumn" || rng.NextDouble() < 0.25)
                m.Blob(at + new Vector3(0f, size * 0.62f, 0f), new Vector3(size * 0.33f, size * 0.38f, size * 0.33f), leaf, rng.Next());
            else
            {
                m.Cone(at + new Vector3(0f, size * 0.20f, 0f), size * 0.34f, size * 0.55f, 6, leaf, squash);
                var dusted = _theme.SnowLine <= 0f ? Color.Lerp(leaf, _theme.Snow, 0.55f) : Color.Lerp(leaf, Color.White, 0.08f);
                m.Cone(at + new Vector3(0f, size * 0.50f, 0f), size * 0.25f, size * 0.5f, 6, dusted, squash + 0.5f);
            }
        }
    }

    void BuildHouses(MeshBuilder m, Random rng, float d0)
    {
        for (int i = 0; i < 3; i++)
        {
            // Each chunk makes 3 attempts, placed 58 to 148 units from the centre on a random
            // side.
            float x = (58f + (float)rng.NextDouble() * 90f) * (rng.Next(2) == 0 ? -1 : 1), z = d0 + (float)rng.NextDouble() * 160f;
            float ground = Landscape.Height(x, z, _seed);
            // A house is rejected on a height change over 1.5 across 6 units, or at random 35% of
            // the time. The random test is skipped when the slope test fails.
            if (MathF.Abs(Landscape.Height(x + 6f, z, _seed) - ground) > 1.5f || rng.NextDouble() < 0.35) continue;
            float width = 4f + (float)rng.NextDouble() * 3f, depth = 6f + (float)rng.NextDouble() * 4f, wall = 3.2f;
            var at = new Vector3(x, ground - 0.5f, -z);
            var wallColor = _theme.Night ? new Color(120, 115, 100) : new Color(235, 225, 205);
            m.Box(at + new Vector3(-width / 2, 0f, -depth / 2), at + new Vector3(width / 2, wall + 0.5f, depth / 2), wallColor);
            var roofColor = rng.Next(2) == 0 ? new Color(170, 60, 45) : new Color(90, 80, 85);
            // Ridge height grows with house width, at 0.55 of the width above the eave.
            float eave = wall + 0.5f, ridgeY = eave + width * 0.55f;
            // There are four eave corners with a 0.4 overhang. The last four points repeat the two
            // ridge ends, so the top face narrows to a line and forms a gable roof.
            m.Block(
            [
                at + new Vector3(-width / 2 - 0.4f, eave, -depth / 2 - 0.4f),
                at + new Vector3(width / 2 + 0.4f, eave, -depth / 2 - 0.4f),
                at + new Vector3(width / 2 + 0.4f, eave, depth / 2 + 0.4f),
                at + new Vector3(-width / 2 - 0.4f, eave, depth / 2 + 0.4f),
                at + new Vector3(0f, ridgeY, -depth / 2 - 0.4f),
                at + new Vector3(0f, ridgeY, -depth / 2 - 0.4f),
                at + new Vector3(0f, ridgeY, depth / 2 + 0.4f),
                at + new Vector3(0f, ridgeY, depth / 2 + 0.4f)
            ], roofColor);
            // At night a thin lit window is added on the +X wall.
            if (_theme.Night)
                m.Box(at + new Vector3(width / 2, 1.2f, -0.6f), at + new Vector3(width / 2 + 0.05f, 2.2f, 0.6f), new Color(255, 220, 120));
        }
    }

    void BuildClouds(MeshBuilder m, Random rng, float d0, int k)
    {
        // Each chunk gets 0, 1 or 2 clouds, at heights 150 to 220.
        int clouds = rng.Next(3);
        var color = _theme.Night ? new Color(60, 65, 95) : new Color(250, 250, 255);
        for (int c = 0; c < clouds; c++)
        {
            var center = new Vector3((float)(rng.NextDouble() * 2 - 1) * 380f, 150f + (float)rng.NextDouble() * 70f, -(d0 + (float)rng.NextDouble() * 160f));
            int lumps = 3 + rng.Next(4);
            for (int i = 0; i < lumps; i++)
            {
                // Lumps are spread about 14 units apart along X around the cloud centre, with
                // small random jitter.
                var offset = new Vector3((i - lumps / 2f) * 14f + (float)rng.NextDouble() * 6f, (float)rng.NextDouble() * 5f, (float)(rng.NextDouble() - 0.5) * 14f);
                float radius = 10f + (float)rng.NextDouble() * 8f;
                // The blob seed comes from chunk, cloud and lump index, so each lump's shape
                // repeats when its chunk is rebuilt.
                m.Blob(center + offset, new Vector3(radius, radius * 0.55f, radius * 0.8f), color, k * 100 + c * 10 + i);
            }
        }
    }

    void ClearChunks()
    {
        // Every cached chunk buffer is released before the cache is emptied.
        foreach (var buffer in _chunks.Values) buffer?.Dispose();
        _chunks.Clear();
    }

    /// <summary>
    /// Releases all GPU resources; plane, gradient and chunks may not exist yet.
    /// </summary>
    public void Dispose()
    {
        ClearChunks();
        _plane?.Dispose();
        _torus.Dispose(); _disc.Dispose(); _propeller.Dispose();
        _gradient?.Dispose(); _glow.Dispose(); _pixel.Dispose(); _batch.Dispose(); _effect.Dispose(); _raster.Dispose();
    }
}
