/*
 * Draws a velodrome race scene with the XNA-style graphics API. Follow, Intro and Orbit each place
 * the camera by writing shared fields (_camera, _look, _up, _fov, _time), and Draw turns those
 * fields into view and projection matrices and passes them to DrawScene. DrawScene draws in a
 * fixed order: opaque arena, crowd, ads, big screen, lap board, roller riders, gates, mirrored
 * riders, translucent boards, sprites, riders and then light halos. DrawScreen renders a second TV
 * view into an offscreen target, which the main pass shows on the big screen, and it refreshes the
 * lap-board texture. Rider models are built on background tasks, and at most one is uploaded
 * between resets of the upload flag in Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>
/// Draws the velodrome: the arena, the riders and their reflections in the
/// boards, the trackside TV screen and lap board, and the camera that follows
/// the race.
/// </summary>
public sealed class TrackRenderer : IDisposable
{
    /// <summary>
    /// In degrees. Used by the chase and orbit views, and it is where Intro's field of view ends.
    /// </summary>
    public const float FieldOfView = 60f;

    /// <summary>
    /// Wraps in V so the board texture repeats, and clamps in U. Anisotropic filtering keeps the
    /// boards sharp where they are seen at a slant.
    /// </summary>
    private static readonly SamplerState BoardSampler = new()
    {
        AddressU = TextureAddressMode.Clamp,
        AddressV = TextureAddressMode.Wrap,
        Filter = TextureFilter.Anisotropic,
        MaxAnisotropy = 8,
    };

    private readonly GraphicsDevice _device;
    private readonly TrackArena _arena;
    private readonly BasicEffect _effect;
    private readonly BasicEffect _texEffect;
    private readonly BasicEffect _screenEffect;
    private readonly BasicEffect _spriteEffect;
    private readonly EnvironmentMapEffect _boardEffect;
    private readonly VertexPositionTexture[] _screenFaces;
    private readonly VertexPositionTexture[] _lapFace;
    private readonly RenderTarget2D _screen;
    private readonly RenderTarget2D _lapBoard;
    private readonly UiCanvas _ui;
    private readonly VertexBuffer _gate;
    private readonly VertexBuffer _gateRed;
    private readonly VertexBuffer _gateGreen;
    /// <summary>
    /// Built models, keyed by rider object. Entries are never removed here, and every one is
    /// disposed in Dispose.
    /// </summary>
    private readonly Dictionary<object, RiderModel> _models = new();
    /// <summary>
    /// One model per entry of _arena.Rollers, in the same order. DrawScene relies on the two lists
    /// sharing an index.
    /// </summary>
    private readonly List<RiderModel> _rollerModels = new();
    /// <summary>
    /// Scratch quad vertices, six per quad, which Sprites flushes and clears.
    /// </summary>
    private readonly List<VertexPositionColorTexture> _sprites = new();
    /// <summary>
    /// Background builds still in flight. A rider moves from here to _models once its task
    /// finishes; a failed build is dropped, so the next request starts a new task.
    /// </summary>
    private readonly Dictionary<object, Task<RiderModel.Parts>> _preparing = new();
    /// <summary>
    /// Reused upload array. It grows to twice the needed size when too small and never shrinks.
    /// </summary>
    private VertexPositionColorTexture[] _spriteArray = Array.Empty<VertexPositionColorTexture>();
    /// <summary>
    /// Camera state written by Follow, Intro and Orbit and read by Draw.
    /// </summary>
    private Vector3 _camera = new(0f, 14f, 40f);
    private Vector3 _look = Vector3.Zero;
    private Vector3 _up = Vector3.Up;
    private string _lapBoardText = "";
    /// <summary>
    /// Starts as "-" so it never matches the initial empty text, and the first RedrawLapBoard
    /// renders the board.
    /// </summary>
    private string _lapBoardShown = "-";
    private float _orbit;
    /// <summary>
    /// Seconds accumulated by the camera methods. It drives the crowd bounce and the roller
    /// animation.
    /// </summary>
    private float _time;
    /// <summary>
    /// Counts down by 0.25 on each RedrawLapBoard call rather than per second. From 3 it reaches 0
    /// on the twelfth call, which forces a redraw even when nothing has changed.
    /// </summary>
    private float _lapBoardTimer;
    private bool _lapBoardLine;
    private bool _lapBoardLineShown;
    private TrackCamera _mode;
    /// <summary>
    /// Track coordinates of each roof light's ground point. They are computed on first use and then
    /// reused.
    /// </summary>
    private (float, float)[]? _lightSpots;
    /// <summary>
    /// When set, the next Follow jumps straight to its target lane, up vector and field of view
    /// instead of easing toward them.
    /// </summary>
    private bool _snap;
    /// <summary>
    /// The rider that the Chase and High views follow. BlocksView uses it to fade riders that come
    /// between it and the camera.
    /// </summary>
    private TrackRider? _followed;
    private bool _uploadedThisFrame;
    /// <summary>
    /// The side of the track the Tv camera stands on, +1 or -1. _tvShown lags one step behind so a
    /// flip can be detected.
    /// </summary>
    private int _tvSide = 1;
    private int _tvShown = 1;
    /// <summary>
    /// The lane the camera tracks, eased toward the rider's lane so lane changes do not jerk the
    /// view.
    /// </summary>
    private float _camLane = 0.45f;
    private float _fov = FieldOfView;

    /// <summary>
    /// Chooses whether the gate lights are drawn from the green buffer or the red one.
    /// </summary>
    public bool GatesOpen { get; set; }

    public static Vector3 ScreenCentre => TrackArena.ScreenCentre;

    /// <summary>
    /// One (track position, lane) pair per starting gate to draw.
    /// </summary>
    public List<(float, float)> StartGates { get; } = new();

    /// <summary>
    /// The kit used for any rider whose own Kit is null.
    /// </summary>
    public RiderKit Kit { get; set; } = RiderKit.TrackAero;

    /// <summary>
    /// Scales how high the crowd sections jump. At 0 the crowd keeps only its small sway.
    /// </summary>
    public float Excitement { get; set; } = 0.2f;

    public TrackCamera Camera
    {
        get => _mode;
        // Switching to a different mode makes the next Follow cut to the new shot instead of
        // sweeping to it.
        set
        {
            if (value != _mode)
            {
                _snap = true;
            }

            _mode = value;
        }
    }

    public TrackRenderer(GraphicsDevice device)
    {
        _device = device;
        // This texture is replaced on every DrawScene call by AdBoards.Texture.
        _texEffect = new BasicEffect(device)
        {
            TextureEnabled = true,
            LightingEnabled = true,
            Texture = AdBoards.Refresh(device, "track"),
        };
        // The arena must be fetched before the board effect and the lap-board face, because both
        // read from it.
        _arena = TrackArena.Get(device);
        _effect = new BasicEffect(device) { VertexColorEnabled = true, LightingEnabled = true };
        _screenEffect = new BasicEffect(device) { TextureEnabled = true, LightingEnabled = false };
        _spriteEffect = new BasicEffect(device)
        {
            TextureEnabled = true,
            VertexColorEnabled = true,
            LightingEnabled = false,
        };
        _boardEffect = new EnvironmentMapEffect(device)
        {
            Texture = _arena.BoardTexture,
            EnvironmentMap = _arena.Environment,
            EnvironmentMapAmount = 0.55f,
            FresnelFactor = 2.2f,
            EnvironmentMapSpecular = new Vector3(0.35f, 0.33f, 0.3f),
        };
        _ui = new UiCanvas(device);
        // 480 by 270 is 16:9. The target has a 24-bit depth buffer because a full 3D scene is
        // rendered into it.
        _screen = new RenderTarget2D(device, 480, 270, false, SurfaceFormat.Color, DepthFormat.Depth24);
        // The lap board has only 2D text drawn on it, so it is created without depth.
        _lapBoard = new RenderTarget2D(device, 192, 140);
        _screenFaces = BuildScreenFaces();

        // Splits the four corners into triangles 0-1-2 and 0-2-3. Texture coordinate (0,0) sits on
        // corner 0 and (1,1) on corner 2.
        Vector3[] face = _arena.LapBoardFace;
        _lapFace = new[]
        {
            new VertexPositionTexture(face[0], new Vector2(0f, 0f)),
            new VertexPositionTexture(face[1], new Vector2(1f, 0f)),
            new VertexPositionTexture(face[2], new Vector2(1f, 1f)),
            new VertexPositionTexture(face[0], new Vector2(0f, 0f)),
            new VertexPositionTexture(face[2], new Vector2(1f, 1f)),
            new VertexPositionTexture(face[3], new Vector2(0f, 1f)),
        };

        (_gate, _gateRed, _gateGreen) = BuildGate(device);

        // One bunch-kit model per roller. Its seed comes from the colour's text, so two rollers of
        // the same colour get the same seed.
        foreach ((Matrix _, Color colour, bool _) in _arena.Rollers)
        {
            _rollerModels.Add(new RiderModel(device, colour, false, RiderKit.TrackBunch,
                RiderModel.SeedFor(colour.ToString())));
        }

        // Leaves the number blank, so the first redraw shows only the "LAPS TO GO" caption.
        SetLapBoard(null);
    }

    // The starting gate: a foot plate, a post with an arm that holds the saddle,
    // and a light on top that shows red until the gates open.
    private static (VertexBuffer Frame, VertexBuffer Red, VertexBuffer Green) BuildGate(GraphicsDevice device)
    {
        // Boxes are in gate-local coordinates and are placed at draw time through
        // TrackShape.RiderWorld.
        MeshBuilder frame = new();
        Color metal = new(170, 174, 184);
        Color dark = new(36, 38, 46);
        frame.Box(new Vector3(-0.62f, 0f, 0.25f), new Vector3(-0.2f, 0.06f, 0.95f), dark, null);
        frame.Box(new Vector3(-0.46f, 0.06f, 0.5f), new Vector3(-0.38f, 1f, 0.6f), metal, null);
        frame.Box(new Vector3(-0.4f, 0.36f, 0.52f), new Vector3(-0.06f, 0.42f, 0.58f), metal, null);
        frame.Box(new Vector3(-0.08f, 0.3f, 0.5f), new Vector3(-0.03f, 0.46f, 0.6f), dark, null);
        frame.Box(new Vector3(-0.53f, 1f, 0.47f), new Vector3(-0.31f, 1.2f, 0.63f), dark, null);

        MeshBuilder red = new();
        MeshBuilder green = new();
        // The red and green lamps are the same box in different colours, so only the choice of
        // buffer changes when GatesOpen flips.
        foreach ((MeshBuilder builder, Color colour) in new[] { (red, new Color(255, 50, 40)), (green, new Color(60, 255, 110)) })
        {
            // The lamp spans z 0.465 to 0.475. The housing face is at z 0.47, so the lamp pokes
            // 0.005 out of it instead of being hidden inside.
            builder.Box(new Vector3(-0.49f, 1.05f, 0.465f), new Vector3(-0.35f, 1.16f, 0.475f), colour, null);
        }

        return (frame.Build(device), red.Build(device), green.Build(device));
    }

    // Both faces of the big screen, front and back, each the full picture.
    private static VertexPositionTexture[] BuildScreenFaces()
    {
        Vector3 centre = ScreenCentre;
        // Half sizes 6 by 3.375 give a 12 by 6.75 face, the same 16:9 shape as the 480 by 270
        // target.
        float halfWidth = 6f;
        float halfHeight = 3.375f;
        float depth = 0.42f;
        Vector3[] front =
        {
            new(-halfWidth, halfHeight, depth), new(halfWidth, halfHeight, depth),
            new(halfWidth, -halfHeight, depth), new(-halfWidth, -halfHeight, depth),
        };
        // The back corners run in the opposite X order. Seen from behind, texture coordinate u
        // still runs from the viewer's left to right, so the picture is not mirrored.
        Vector3[] back =
        {
            new(halfWidth, halfHeight, -depth), new(-halfWidth, halfHeight, -depth),
            new(-halfWidth, -halfHeight, -depth), new(halfWidth, -halfHeight, -depth),
        };

        List<VertexPositionTexture> vertices = new();
        foreach (Vector3[] corners in new[] { front, back })
        {
            Vector2[] uv = { new(0f, 0f), new(1f, 0f), new(1f, 1f), new(0f, 1f) };
            // Splits each quad into two triangles, giving 12 vertices in all.
            foreach (int index in new[] { 0, 1, 2, 0, 2, 3 })
            {
                vertices.Add(new VertexPositionTexture(centre + corners[index], uv[index]));
            }
        }

        return vertices.ToArray();
    }

    /// <summary>
    /// Renders the TV picture of the focused rider into the big screen's
    /// target, with the overlay drawn on top, and refreshes the lap board.
    /// </summary>
    public void DrawScreen(IEnumerable<TrackRider> riders, TrackRider? focus, Action<UiCanvas> overlay)
    {
        // Setting a render target also resets the viewport, so both are saved here and restored
        // after the screen is drawn.
        RenderTargetBinding[] targets = _device.GetRenderTargets();
        Viewport viewport = _device.Viewport;
        _device.SetRenderTarget(_screen);
        if (focus != null)
        {
            (Vector3 camera, Vector3 look, float fov) = TvShot(focus);
            Matrix view = Matrix.CreateLookAt(camera, look, Vector3.Up);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fov),
                (float)_screen.Width / _screen.Height, 0.2f, 400f);
            // Riders marked Out are left out of the TV picture. Passing false keeps the big screen
            // from drawing itself and turns off the fading of riders that block the view.
            DrawScene(view, projection, camera, riders.Where(r => !r.Out).ToList(), false);
        }
        else
        {
            // With no focus the screen is a plain dark fill, but the overlay is still drawn over
            // it.
            _device.Clear(new Color(6, 8, 16));
        }

        // The height is scaled to keep 16:9: 480 * 270 / 480 gives 270.
        _ui.Begin(new Rectangle(0, 0, _screen.Width, _screen.Width * 270 / 480));
        overlay(_ui);
        _ui.End();
        _device.SetRenderTargets(targets);
        _device.Viewport = viewport;
        // Runs on every DrawScreen call. RedrawLapBoard decides for itself whether the texture
        // needs rendering again.
        RedrawLapBoard();
    }

    private (Vector3 Camera, Vector3 Look, float Fov) TvShot(TrackRider focus)
    {
        // The point looked at is 0.8 above the rider. The same TrackS at lane 0 gives the line
        // that picks the camera's side.
        Vector3 look = TrackShape.World(focus.TrackS, focus.Lane, 0f) + Vector3.Up * 0.8f;
        Vector3 line = TrackShape.World(focus.TrackS, 0f, 0f);
        // The camera goes on the opposite side from the rider, so the shot looks across the
        // infield. Unlike Follow's Tv mode, the side flips as soon as Z changes sign.
        int side = line.Z > 0f ? -1 : 1;
        Vector3 camera = new(line.X * 0.4f, 9.7f, side * (TrackShape.Radius + 9.6f + 4f));
        // Vertical field of view that spans 11 units at the rider's distance. For a distance of
        // 55, atan(0.1) is about 5.7°, giving about 11.4°.
        float fov = MathHelper.ToDegrees(2f * MathF.Atan(5.5f / Vector3.Distance(camera, look)));
        return (camera, look, fov);
    }

    public void SetLapBoard(int? lapsToGo, bool toALine = false)
    {
        // Negative counts show as 0, and null leaves the number blank.
        _lapBoardText = lapsToGo.HasValue ? Math.Max(0, lapsToGo.Value).ToString() : "";
        _lapBoardLine = toALine;
    }

    private void RedrawLapBoard()
    {
        _lapBoardTimer -= 0.25f;
        // Skips rendering while the text and line flag are unchanged and the timer has not run
        // out.
        if (_lapBoardText == _lapBoardShown && _lapBoardLine == _lapBoardLineShown && _lapBoardTimer > 0f)
        {
            return;
        }

        _lapBoardShown = _lapBoardText;
        _lapBoardLineShown = _lapBoardLine;
        _lapBoardTimer = 3f;

        RenderTargetBinding[] targets = _device.GetRenderTargets();
        Viewport viewport = _device.Viewport;
        _device.SetRenderTarget(_lapBoard);
        _device.Clear(new Color(8, 9, 12));
        // Text is laid out in a 480-wide virtual space. Scale is 192 / 480 = 0.4, so height
        // becomes 140 / 0.4 = 350 virtual units.
        float scale = _lapBoard.Width / 480f;
        _ui.Begin(new Rectangle(0, 0, _lapBoard.Width, (int)(270f * scale)));
        float width = 480f;
        float height = _lapBoard.Height / scale;
        // A count of "1" is drawn in red and changes the caption.
        bool last = _lapBoardText == "1";
        if (_lapBoardText.Length > 0)
        {
            _ui.Text(_lapBoardText, width / 2f, height * 0.02f, height * 0.78f,
                last ? new Color(255, 70, 60) : new Color(255, 236, 200), UiWeight.Bold, UiAlign.Center);
        }

        // Line and last give ELIMINATION. Line alone gives TO THE LINE. Last alone gives LAST LAP.
        // Otherwise the caption is LAPS TO GO.
        string caption = _lapBoardLine
            ? last ? "ELIMINATION" : "TO THE LINE"
            : last ? "LAST LAP" : "LAPS TO GO";
        _ui.Text(caption, width / 2f, height * 0.8f, height * 0.13f, new Color(200, 205, 215),
            UiWeight.SemiBold, UiAlign.Center);
        _ui.End();
        _device.SetRenderTargets(targets);
        _device.Viewport = viewport;
    }

    private static Vector3 TrackAreaPoint(float s, float @out, float height)
    {
        return TrackArena.Beside(s, @out, height);
    }

    public void Follow(TrackRider rider, float dt, bool snap = false)
    {
        // A rider is recorded for view blocking only in the Chase and High modes. Every other mode
        // clears it.
        _followed = _mode == TrackCamera.Chase || _mode == TrackCamera.High ? rider : null;
        // Exponential easing. At dt = 1/60 the factor is 1 − e^(−0.05), about 0.049 of the
        // remaining gap per call. A snap takes the lane directly.
        _camLane = snap || _snap ? rider.Lane : MathHelper.Lerp(_camLane, rider.Lane, 1f - MathF.Exp(-dt * 3f));
        float s = rider.TrackS;
        float lane = _camLane;
        Vector3 at = TrackShape.World(s, lane, 0f);

        Vector3 camera;
        Vector3 look;
        Vector3 up;
        float fov;
        switch (_mode)
        {
            case TrackCamera.Side:
                // The camera sits 1.5 ahead of the rider, 2.8 toward the inside and 1.2 up,
                // looking slightly ahead of the rider.
                camera = TrackAreaPoint(s + 1.5f, -2.8f, 1.2f);
                look = at + Vector3.Up * 0.75f + TrackShape.Forward(s) * 0.6f;
                up = Vector3.Up;
                fov = 42f;
                break;
            case TrackCamera.Tv:
                Vector3 line = TrackShape.World(s, 0f, 0f);
                // The side changes only once the line is more than 8 from Z = 0. Near the middle
                // the camera keeps its side instead of flickering between the two.
                if (MathF.Abs(line.Z) > 8f)
                {
                    _tvSide = line.Z > 0f ? -1 : 1;
                }

                // Unlike TvShot, X stays at 0 and the field of view is tighter: a half-height of
                // 3.4 instead of 5.5.
                camera = new Vector3(0f, 9.7f, _tvSide * (TrackShape.Radius + 9.6f + 4f));
                look = at + Vector3.Up * 0.8f;
                float distance = Vector3.Distance(camera, look);
                fov = MathHelper.ToDegrees(2f * MathF.Atan(3.4f / distance));
                up = Vector3.Up;
                if (_tvSide != _tvShown)
                {
                    _tvShown = _tvSide;
                    // Read by the blend below in this same call, so a change of side cuts rather
                    // than sweeping across the infield.
                    _snap = true;
                }

                break;
            case TrackCamera.Front:
                // The camera is 5.5 ahead and raised along the banked normal, looking back at the
                // rider.
                camera = TrackShape.World(s + 5.5f, lane + 0.25f, 0f) + TrackShape.Normal(s + 5.5f) * 1.2f;
                look = at + TrackShape.Normal(s) * 0.85f;
                // Up is halfway between world up and the track normal, so the horizon leans partly
                // with the banking.
                up = Vector3.Lerp(Vector3.Up, TrackShape.Normal(s), 0.5f);
                fov = 50f;
                break;
            case TrackCamera.High:
                // The camera is 9 behind and 10 up, and it is moved 4 toward the inside because
                // Outward is subtracted.
                camera = TrackShape.World(s - 9f, lane, 0f) + Vector3.Up * 10f - TrackShape.Outward(s - 9f) * 4f;
                look = TrackShape.World(s + 3f, lane, 0f);
                up = Vector3.Up;
                fov = 50f;
                break;
            default:
                // The chase view sits 6.5 behind and 2.3 up and looks 7 ahead. Its up leans 55%
                // toward the banking.
                camera = TrackShape.World(s - 6.5f, lane + 0.3f, 0f) + Vector3.Up * 2.3f;
                look = TrackShape.World(s + 7f, lane, 0f) + Vector3.Up * 0.8f;
                up = Vector3.Lerp(Vector3.Up, TrackShape.Normal(s), 0.55f);
                fov = FieldOfView;
                break;
        }

        // Only the up vector and the field of view are eased. Camera position and look point
        // follow the eased lane directly.
        float blend = snap || _snap ? 1f : 1f - MathF.Exp(-dt * 4f);
        _snap = false;
        _camera = camera;
        _look = look;
        // Normalized because a lerp between two unit vectors is shorter than unit length.
        _up = Vector3.Normalize(Vector3.Lerp(_up, Vector3.Normalize(up), blend));
        _fov = MathHelper.Lerp(_fov, fov, blend);
        _time += dt;
    }

    /// <summary>
    /// The swing round a rider before the start: from beside the bike to
    /// behind it, settling into the chase view.
    /// </summary>
    public void Intro(TrackRider rider, float t, float dt, float span = 0f)
    {
        _followed = null;
        t = Math.Clamp(t, 0f, 1f);
        // Smoothstep, which starts and ends with zero slope.
        float eased = t * t * (3f - 2f * t);
        // The orbit centre starts span / 2 ahead of the rider and reaches the rider when eased =
        // 1.
        float s = rider.TrackS + span / 2f * (1f - eased);
        float lane = rider.Lane;
        Vector3 centre = TrackShape.World(s, lane, 0f) + Vector3.Up * 0.9f;
        // Ends at −π, where cos is −1 and sin is 0. The camera then sits straight behind the rider
        // with no sideways offset.
        float angle = MathHelper.Lerp(span > 0f ? -1.25f : -0.45f, -MathF.PI, eased);
        float radius = MathHelper.Lerp(3.4f + span * 1.1f, 6.6f, eased);
        Vector3 forward = TrackShape.Forward(s);
        Vector3 outward = TrackShape.Outward(s);
        // At t = 1 this is 6.6 behind and 1.4 above the centre, which is itself 0.9 up, so 2.3
        // above the track. That is close to the chase camera, and the look point matches the chase
        // view's.
        _camera = centre + forward * MathF.Cos(angle) * radius + outward * MathF.Sin(angle) * radius * 0.7f
                  + Vector3.Up * MathHelper.Lerp(0f, 1.4f, eased);
        // Eased to the fourth power keeps the view on the rider for most of the swing. At t = 0.5
        // the look point has moved only 0.0625 of the way ahead.
        _look = Vector3.Lerp(centre, TrackShape.World(s + 7f, lane, 0f) + Vector3.Up * 0.8f,
            eased * eased * eased * eased);
        _up = Vector3.Up;
        _fov = MathHelper.Lerp(45f, FieldOfView, eased);
        _time += dt;
    }

    public void Orbit(float dt)
    {
        // At 0.06 rad/s a full circle takes about 105 seconds.
        _orbit += dt * 0.06f;
        _fov = FieldOfView;
        // The camera runs on a 46 by 34 ellipse and looks at a smaller 8 by 6 ellipse at the same
        // angle.
        _camera = new Vector3(MathF.Cos(_orbit) * 46f, 15f, MathF.Sin(_orbit) * 34f);
        _look = new Vector3(MathF.Cos(_orbit) * 8f, 2f, MathF.Sin(_orbit) * 6f);
        _up = Vector3.Up;
        _time += dt;
    }

    /// <summary>
    /// Shared lighting and fog for the basic effects. The board effect sets the same directions and
    /// fog with its own colours further down.
    /// </summary>
    private void Light(IEffectLights lights, IEffectFog fog)
    {
        lights.LightingEnabled = true;
        lights.AmbientLightColor = new Vector3(0.42f, 0.43f, 0.48f);
        lights.DirectionalLight0.Enabled = true;
        lights.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(0.25f, -1f, 0.35f));
        lights.DirectionalLight0.DiffuseColor = new Vector3(0.66f, 0.63f, 0.58f);
        lights.DirectionalLight0.SpecularColor = Vector3.Zero;
        lights.DirectionalLight1.Enabled = true;
        lights.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(-0.4f, -0.5f, -0.5f));
        lights.DirectionalLight1.DiffuseColor = new Vector3(0.22f, 0.24f, 0.3f);
        lights.DirectionalLight1.SpecularColor = Vector3.Zero;
        lights.DirectionalLight2.Enabled = false;
        fog.FogEnabled = true;
        fog.FogColor = new Vector3(0.05f, 0.06f, 0.09f);
        fog.FogStart = 70f;
        // Fog is complete at 260, well inside the 400 far plane.
        fog.FogEnd = 260f;
    }

    /// <summary>
    /// The area is used only for the aspect ratio. Clearing the upload flag here lets one finished
    /// rider model reach the GPU during this call.
    /// </summary>
    public void Draw(Rectangle area, IEnumerable<TrackRider> riders)
    {
        _uploadedThisFrame = false;
        Matrix view = Matrix.CreateLookAt(_camera, _look, _up);
        Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(_fov),
            (float)area.Width / area.Height, 0.2f, 400f);
        DrawScene(view, projection, _camera, riders.ToList(), true);
    }

    private void DrawScene(Matrix view, Matrix projection, Vector3 eye, List<TrackRider> list, bool main)
    {
        _device.Clear(new Color(10, 12, 20));
        _device.BlendState = BlendState.Opaque;
        _device.DepthStencilState = DepthStencilState.Default;
        // Culling is off so both faces of thin geometry show. The reflection matrix reverses
        // triangle winding, and the mirrored riders still draw.
        _device.RasterizerState = RasterizerState.CullNone;
        // This one effect is shared by most draws. Lighting, alpha and emissive colour are toggled
        // on it and put back afterwards.
        BasicEffect effect = _effect;
        effect.View = view;
        effect.Projection = projection;
        effect.World = Matrix.Identity;
        effect.Alpha = 1f;
        effect.DiffuseColor = Vector3.One;
        effect.EmissiveColor = Vector3.Zero;
        effect.SpecularColor = Vector3.Zero;
        Light(effect, effect);
        DrawBuffer(_arena.Lit, Matrix.Identity);

        for (int i = 0; i < _arena.Crowd.Length; i++)
        {
            VertexBuffer? buffer = _arena.Crowd[i];
            if (buffer is not null)
            {
                // Each section has its own rate of 5.5 + 0.7i and its own phase. Clipping at 0
                // means sections only jump upward.
                float raised = MathF.Max(0f, MathF.Sin(_time * (5.5f + i * 0.7f) + i * 1.9f));
                // The lift is a ±0.02 sway plus Excitement × 0.22 × raised². At Excitement 1 the
                // peak is about 0.24.
                float lift = 0.02f * MathF.Sin(_time * 1.3f + i) + Excitement * 0.22f * raised * raised;
                DrawBuffer(buffer, Matrix.CreateTranslation(0f, lift, 0f));
            }
        }

        VertexBuffer? glow = _arena.Glow;
        if (glow is not null)
        {
            effect.LightingEnabled = false;
            DrawBuffer(glow, Matrix.Identity);
            effect.LightingEnabled = true;
        }

        _texEffect.Texture = AdBoards.Texture(_device, "track");
        _texEffect.View = view;
        _texEffect.Projection = projection;
        _texEffect.World = Matrix.Identity;
        Light(_texEffect, _texEffect);
        // Set after Light so the ads are lit more brightly than Light's ambient.
        _texEffect.AmbientLightColor = new Vector3(0.6f);
        _device.SamplerStates[0] = SamplerState.LinearClamp;
        Draw(_texEffect, _arena.Ads);

        _screenEffect.View = view;
        _screenEffect.Projection = projection;
        _screenEffect.World = Matrix.Identity;
        _device.SamplerStates[0] = SamplerState.LinearClamp;

        // The big screen shows the main view only; drawing it inside its own
        // picture would read from the target being written.
        if (main)
        {
            _screenEffect.Texture = _screen;
            DrawUser(_screenEffect, _screenFaces);
        }

        // The lap board is drawn in both passes, because its target is separate from the one being
        // written.
        _screenEffect.Texture = _lapBoard;
        _device.SamplerStates[0] = SamplerState.LinearClamp;
        DrawUser(_screenEffect, _lapFace);

        for (int i = 0; i < _rollerModels.Count; i++)
        {
            Matrix world = _arena.Rollers[i].Item1;
            // Each roller pedals at 1.4 + 0.1i turns per second, offset by i, wrapped into one
            // turn.
            float crank = (_time * (1.4f + 0.1f * i) * MathHelper.TwoPi + i) % MathHelper.TwoPi;
            DrawModel(_rollerModels[i], world, crank, _time * 9f + i);
        }

        foreach ((float s, float lane) in StartGates)
        {
            Matrix world = TrackShape.RiderWorld(s, lane, -1f);
            DrawBuffer(_gate, world);
            // The gate lamps are drawn unlit so they look self-lit.
            effect.LightingEnabled = false;
            DrawBuffer(GatesOpen ? _gateGreen : _gateRed, world);
            effect.LightingEnabled = true;
        }

        // The riders mirrored in the track surface, seen through the
        // translucent boards drawn over them.
        List<TrackRider> live = list.Where(r => !r.IsGhost).ToList();
        foreach (TrackRider rider in live)
        {
            Vector3 point = TrackShape.World(rider.TrackS, rider.Lane, 0f);
            Vector3 normal = TrackShape.Normal(rider.TrackS);
            // A plane through the rider's contact point, with d = −n·p so the point lies on it.
            // Ghosts are neither mirrored nor shadowed.
            DrawRider(rider, Matrix.CreateReflection(new Plane(normal, -Vector3.Dot(normal, point))));
        }

        _boardEffect.View = view;
        _boardEffect.Projection = projection;
        _boardEffect.World = Matrix.Identity;
        // With alpha blending at 0.84, 16% of the mirrored riders drawn earlier shows through the
        // boards.
        _boardEffect.Alpha = 0.84f;
        _boardEffect.AmbientLightColor = new Vector3(0.5f, 0.5f, 0.52f);
        _boardEffect.DirectionalLight0.Enabled = true;
        _boardEffect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(0.25f, -1f, 0.35f));
        _boardEffect.DirectionalLight0.DiffuseColor = new Vector3(0.55f, 0.53f, 0.5f);
        _boardEffect.DirectionalLight1.Enabled = true;
        _boardEffect.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(-0.4f, -0.5f, -0.5f));
        _boardEffect.DirectionalLight1.DiffuseColor = new Vector3(0.2f, 0.21f, 0.25f);
        _boardEffect.DirectionalLight2.Enabled = false;
        _boardEffect.FogEnabled = true;
        _boardEffect.FogColor = new Vector3(0.05f, 0.06f, 0.09f);
        _boardEffect.FogStart = 70f;
        _boardEffect.FogEnd = 260f;
        _device.BlendState = BlendState.AlphaBlend;
        _device.SamplerStates[0] = BoardSampler;
        // Slot 1 is set as well, because this effect samples a second texture.
        _device.SamplerStates[1] = SamplerState.LinearClamp;
        Draw(_boardEffect, _arena.Boards);

        _spriteEffect.View = view;
        _spriteEffect.Projection = projection;
        _spriteEffect.World = Matrix.Identity;
        // Sprites test depth but do not write it, so overlapping glints and shadows do not cut
        // into each other.
        _device.DepthStencilState = DepthStencilState.DepthRead;
        _device.SamplerStates[0] = SamplerState.LinearClamp;
        // Sprites clears the list after every batch. This guards against quads left over from
        // before.
        _sprites.Clear();
        LightReflections(eye);
        Sprites(_arena.Soft, BlendState.Additive);
        foreach (TrackRider rider in live)
        {
            Shadow(rider);
        }

        Sprites(_arena.ShadowSprite, BlendState.AlphaBlend);
        _device.BlendState = BlendState.Opaque;
        _device.DepthStencilState = DepthStencilState.Default;

        // Riders just behind the followed one, between it and the camera, are
        // drawn faded so they do not hide it.
        TrackRider? followed = _followed;
        // Riders that block the view are skipped here and drawn faded below, after the opaque
        // ones.
        foreach (TrackRider rider in list.Where(r => !r.IsGhost && !BlocksView(r)))
        {
            DrawRider(rider);
        }

        _device.BlendState = BlendState.NonPremultiplied;
        foreach (TrackRider rider in list.Where(BlocksView))
        {
            // With a non-premultiplied blend, alpha 0.3 lets the followed rider show through.
            effect.Alpha = 0.3f;
            DrawRider(rider);
        }

        // Ghosts read depth without writing it, so they never hide each other or anything drawn
        // later. The blend state carries over from the faded pass.
        _device.DepthStencilState = DepthStencilState.DepthRead;
        foreach (TrackRider rider in list.Where(r => r.IsGhost))
        {
            effect.Alpha = 0.32f;
            effect.EmissiveColor = new Vector3(0.1f, 0.25f, 0.45f);
            DrawRider(rider);
        }

        // Restored because the effect is shared by the next scene draw.
        effect.Alpha = 1f;
        effect.EmissiveColor = Vector3.Zero;

        _sprites.Clear();
        foreach (Vector3 light in _arena.Lights)
        {
            // Additive halos 5.5 across at each roof light, at 22% of the warm white.
            Billboard(light, 5.5f, new Color(255, 236, 200) * 0.22f, view);
        }

        Sprites(_arena.Soft, BlendState.Additive);
        _device.BlendState = BlendState.Opaque;
        _device.DepthStencilState = DepthStencilState.Default;

        bool BlocksView(TrackRider r)
        {
            // Fading happens only in the main pass, with a followed rider, and never to that rider
            // or to ghosts.
            if (!main || followed == null || r == followed || r.IsGhost)
            {
                return false;
            }

            // C# % keeps the dividend's sign, so the value is wrapped twice into [0, Lap). With
            // Lap 250, followed at 2 and r at 248, the gap is 4, meaning r is 4 behind.
            float gap = ((followed.TrackS - r.TrackS) % TrackShape.Lap + TrackShape.Lap) % TrackShape.Lap;
            return gap > 0f && gap < 7.5f && MathF.Abs(r.Lane - followed.Lane) < 1.6f;
        }
    }

    /// <summary>
    /// The glints of the roof lights on the track surface: each light is
    /// mirrored in the track, and the point where the eye sees it is found by a
    /// few steps of refinement along the surface.
    /// </summary>
    private void LightReflections(Vector3 eye)
    {
        (float eyeS, float eyeOut) = TrackShape.Locate(eye);
        // Computed once from each light's point on the ground.
        _lightSpots ??= _arena.Lights.Select(l => TrackShape.Locate(new Vector3(l.X, 0f, l.Z))).ToArray();

        for (int i = 0; i < _arena.Lights.Count; i++)
        {
            Vector3 light = _arena.Lights[i];
            float s = eyeS;
            float across = Math.Clamp(eyeOut, 0f, TrackShape.Width);
            (float spotS, float spotOut) = _lightSpots[i];
            // When the light's ground point falls between −12 and 13.5 across, the search starts
            // under the light. Otherwise it starts under the eye.
            if (spotOut > -12f && spotOut < 13.5f)
            {
                s = spotS;
                across = Math.Clamp(spotOut, 0f, TrackShape.Width);
            }

            bool found = false;
            Vector3 point = default;
            Vector3 normal = default;
            for (int step = 0; step < 5; step++)
            {
                point = TrackShape.World(s, across, 0f);
                normal = TrackShape.Normal(s);
                // The light mirrored in the local tangent plane, minus the eye. The glint lies
                // where this ray crosses the surface.
                Vector3 ray = light - 2f * Vector3.Dot(light - point, normal) * normal - eye;
                float facing = Vector3.Dot(ray, normal);
                if (MathF.Abs(facing) < 0.0001f)
                {
                    break;
                }

                // The fraction along the ray at which it meets the tangent plane. Only values in
                // (0, 1), between the eye and the mirrored light, are kept.
                float hit = Vector3.Dot(point - eye, normal) / facing;
                if (hit <= 0f || hit >= 1f)
                {
                    break;
                }

                (s, across) = TrackShape.Locate(eye + ray * hit, s);
                // At least three steps must complete, and the point must land within the track
                // width. The flag holds the result of the last completed step.
                found = step >= 2 && across >= 0f && across <= TrackShape.Width;
            }

            if (!found)
            {
                continue;
            }

            // Lifted 0.015 off the surface so the quad is not lost in the track's depth.
            point = TrackShape.World(s, across, 0.015f);
            Vector3 toEye = eye - point;
            float distance = toEye.Length();
            if (distance > 120f)
            {
                continue;
            }

            toEye /= distance;
            float grazing = 1f - MathF.Abs(Vector3.Dot(toEye, normal));
            // Glints grow with the cube of how grazing the view is. The distance fade is 1 up to
            // 36 and 0.5 at 81, and the 120 cut comes before it reaches 0.
            float strength = (0.05f + 0.6f * grazing * grazing * grazing) * Math.Clamp(1.4f - distance / 90f, 0f, 1f);
            if (strength < 0.02f)
            {
                continue;
            }

            // The direction to the eye, flattened onto the surface, so the streak points toward
            // the viewer. When looking straight down it falls back to the track's forward
            // direction.
            Vector3 along = toEye - Vector3.Dot(toEye, normal) * normal;
            if (along.LengthSquared() < 0.0001f)
            {
                along = TrackShape.Forward(s);
            }

            along.Normalize();
            Vector3 side = Vector3.Normalize(Vector3.Cross(normal, along));
            // Streaks run from 1.5 long head-on to 6.5 long at a full graze.
            float length = 1.5f + 5f * grazing;
            Quad(point, along * length, side * 0.7f, new Color(255, 244, 222) * (strength * 0.7f));
        }
    }

    private void Shadow(TrackRider r)
    {
        Vector3 centre = TrackShape.World(r.TrackS, r.Lane, 0.012f);
        // The heading comes from points one unit either side. The shadow lies 0.012 above the
        // track and is 1.15 by 0.5 in half-extents.
        Vector3 along = TrackShape.World(r.TrackS + 1f, r.Lane, 0f) - TrackShape.World(r.TrackS - 1f, r.Lane, 0f);
        along.Normalize();
        Vector3 side = Vector3.Normalize(Vector3.Cross(TrackShape.Normal(r.TrackS), along));
        Quad(centre, along * 1.15f, side * 0.5f, new Color(0, 0, 0) * (r.IsGhost ? 0f : 0.55f));
    }

    private void Billboard(Vector3 centre, float size, Color colour, Matrix view)
    {
        // The rows of the view's rotation part give the camera's right and up in world space, so
        // the quad always faces the camera.
        Vector3 right = new Vector3(view.M11, view.M21, view.M31) * size / 2f;
        Vector3 up = new Vector3(view.M12, view.M22, view.M32) * size / 2f;
        Quad(centre, up, right, colour);
    }

    private void Quad(Vector3 centre, Vector3 along, Vector3 side, Color colour)
    {
        // Corners a to d run around the quad. The triangles are a-b-c and a-c-d, with texture
        // corners (0,0) to (1,1).
        VertexPositionColorTexture a = new(centre - along - side, colour, new Vector2(0f, 0f));
        VertexPositionColorTexture b = new(centre - along + side, colour, new Vector2(1f, 0f));
        VertexPositionColorTexture c = new(centre + along + side, colour, new Vector2(1f, 1f));
        VertexPositionColorTexture d = new(centre + along - side, colour, new Vector2(0f, 1f));
        _sprites.Add(a);
        _sprites.Add(b);
        _sprites.Add(c);
        _sprites.Add(a);
        _sprites.Add(c);
        _sprites.Add(d);
    }

    private void Sprites(Texture2D texture, BlendState blend)
    {
        if (_sprites.Count == 0)
        {
            return;
        }

        _device.BlendState = blend;
        _spriteEffect.Texture = texture;
        // DrawUserPrimitives needs an array, so the list is copied into a reused buffer that only
        // grows.
        if (_spriteArray.Length < _sprites.Count)
        {
            _spriteArray = new VertexPositionColorTexture[_sprites.Count * 2];
        }

        CollectionsMarshal.AsSpan(_sprites).CopyTo(_spriteArray);
        foreach (EffectPass pass in _spriteEffect.CurrentTechnique.Passes)
        {
            pass.Apply();
            // Each triangle uses three vertices, so the list length divided by 3 is the triangle
            // count.
            _device.DrawUserPrimitives(PrimitiveType.TriangleList, _spriteArray, 0, _sprites.Count / 3);
        }

        _sprites.Clear();
    }

    /// <summary>
    /// Starts background builds early. It can also upload one finished model, since it goes through
    /// Model.
    /// </summary>
    public void Prepare(IEnumerable<TrackRider> riders)
    {
        foreach (TrackRider rider in riders)
        {
            Model(rider);
        }
    }

    /// <summary>
    /// The rider's model, built off the render thread; until it is ready the
    /// rider is not drawn, and at most one model is uploaded a frame.
    /// </summary>
    private RiderModel? Model(TrackRider r)
    {
        if (_models.TryGetValue(r, out RiderModel? model))
        {
            return model;
        }

        // Colour, kit and seed are read before the task starts, so the background work does not
        // touch the rider. The player always gets seed 0.
        if (!_preparing.TryGetValue(r, out Task<RiderModel.Parts>? task))
        {
            Color colour = r.Color;
            RiderKit kit = r.Kit ?? Kit;
            int seed = r.IsPlayer ? 0 : RiderModel.SeedFor(r.Name);
            _preparing[r] = Task.Run(() => RiderModel.Prepare(colour, false, kit, seed));
            return null;
        }

        // Waits while the build is running or once this frame's single upload has already been
        // used.
        if (!task.IsCompleted || _uploadedThisFrame)
        {
            return null;
        }

        _preparing.Remove(r);
        // A faulted or cancelled build is dropped. The next call starts a new one.
        if (!task.IsCompletedSuccessfully)
        {
            return null;
        }

        _uploadedThisFrame = true;
        // Creating the model builds GPU resources on the calling thread, which is why only one is
        // done per frame.
        return _models[r] = new RiderModel(_device, task.Result);
    }

    private void DrawRider(TrackRider r, Matrix? mirror = null)
    {
        RiderModel? model = Model(r);
        if (model == null)
        {
            return;
        }

        Matrix world = TrackShape.RiderWorld(r.TrackS, r.Lane, (float)r.Speed);
        if (r.Standing)
        {
            // A standing rider rolls up to ±0.035 radians in time with the crank.
            world = Matrix.CreateRotationZ(MathF.Sin(r.Crank) * 0.035f) * world;
        }

        if (mirror.HasValue)
        {
            // Applied last, so the finished world-space model is mirrored in the track plane.
            world *= mirror.Value;
        }

        // The rolling distance divided by 0.335 gives the wheel's turn in radians.
        DrawModel(model, world, r.Crank, (float)(r.Distance / 0.335f), r.Standing);
    }

    private void DrawModel(RiderModel model, Matrix world, float crank, float wheel, bool standing = false)
    {
        RiderModel.Shine(_effect, new Vector3(0.55f, 0.53f, 0.5f));
        DrawBuffer(standing ? model.StandingBody : model.Body, world);
        (VertexBuffer legs, VertexBuffer? legsGlow) = standing ? model.StandingLegs(crank) : model.Legs(crank);
        DrawBuffer(legs, world);
        // Each wheel spins about its own hub: it is rotated first, then moved to the hub, then
        // placed in the world.
        Matrix spin = Matrix.CreateRotationX(-wheel);
        DrawBuffer(model.Wheel, spin * Matrix.CreateTranslation(RiderModel.FrontHub) * world);
        DrawBuffer(model.RearWheel, spin * Matrix.CreateTranslation(RiderModel.RearHub) * world);

        // Glow parts are drawn unlit after the lit ones, and lighting is turned back on for the
        // next draw.
        RiderModel.Plain(_effect);
        _effect.LightingEnabled = false;
        VertexBuffer? glow = standing ? model.StandingGlow : model.Glow;
        if (glow is not null)
        {
            DrawBuffer(glow, world);
        }

        if (legsGlow is not null)
        {
            DrawBuffer(legsGlow, world);
        }

        _effect.LightingEnabled = true;
    }

    private void DrawBuffer(VertexBuffer buffer, Matrix world)
    {
        _effect.World = world;
        Draw(_effect, buffer);
    }

    private void Draw(Effect effect, VertexBuffer buffer)
    {
        _device.SetVertexBuffer(buffer);
        foreach (EffectPass pass in effect.CurrentTechnique.Passes)
        {
            pass.Apply();
            // The buffer is an unindexed triangle list, three vertices per triangle.
            _device.DrawPrimitives(PrimitiveType.TriangleList, 0, buffer.VertexCount / 3);
        }
    }

    private void DrawUser(Effect effect, VertexPositionTexture[] vertices)
    {
        foreach (EffectPass pass in effect.CurrentTechnique.Passes)
        {
            pass.Apply();
            _device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length / 3);
        }
    }

    /// <summary>
    /// The arena comes from TrackArena.Get and is not disposed here. The static BoardSampler is not
    /// disposed either.
    /// </summary>
    public void Dispose()
    {
        _screen.Dispose();
        _lapBoard.Dispose();
        _gate.Dispose();
        _gateRed.Dispose();
        _gateGreen.Dispose();
        _effect.Dispose();
        _texEffect.Dispose();
        _screenEffect.Dispose();
        _spriteEffect.Dispose();
        _boardEffect.Dispose();
        _ui.Dispose();
        foreach (RiderModel model in _models.Values)
        {
            model.Dispose();
        }

        foreach (RiderModel model in _rollerModels)
        {
            model.Dispose();
        }
    }
}
