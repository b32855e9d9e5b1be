using System.Text;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Buttons = Microsoft.Xna.Framework.Input.Buttons;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// Each frame: Update, then the game's step, then EndFirstStep. Several actions share keys (Left
/// steers, moves and lowers demo power), so each screen reads only the actions it means.
/// </summary>
public sealed class InputState
{
    /// <summary>What each action is bound to. One place, so a key change does not mean
    /// fishing through the game.</summary>
    private static readonly Dictionary<InputAction, (Keys[] Keys, PadButton[] Pad, Buttons[] GamePad)> Bindings = new()
    {
        [InputAction.Up] = ([Keys.Up, Keys.W], [PadButton.DPadUp], [Buttons.DPadUp, Buttons.LeftThumbstickUp]),
        [InputAction.Down] = ([Keys.Down, Keys.S], [PadButton.DPadDown], [Buttons.DPadDown, Buttons.LeftThumbstickDown]),
        [InputAction.Left] = ([Keys.Left], [PadButton.GearDown, PadButton.BigFootLeft], [Buttons.DPadLeft, Buttons.LeftThumbstickLeft]),
        [InputAction.Right] = ([Keys.Right], [PadButton.GearUp], [Buttons.DPadRight, Buttons.LeftThumbstickRight]),
        [InputAction.Confirm] = ([Keys.Enter, Keys.Space], [PadButton.BigLeft], [Buttons.A]),
        [InputAction.Back] = ([Keys.Escape, Keys.Back], [PadButton.BigRight], [Buttons.B, Buttons.Back]),

        [InputAction.SteerLeft] = ([Keys.Left], [PadButton.GearDown, PadButton.BigFootLeft, PadButton.KickstandDown, PadButton.PaddleLeft],
            [Buttons.DPadLeft, Buttons.LeftThumbstickLeft]),
        [InputAction.SteerRight] = ([Keys.Right], [PadButton.GearUp, PadButton.BigLeft, PadButton.PaddleRight, PadButton.KickstandUp],
            [Buttons.DPadRight, Buttons.LeftThumbstickRight]),
        [InputAction.ShiftUp] = ([Keys.PageUp, Keys.E, Keys.OemPlus, Keys.Add], [PadButton.KickstandDown, PadButton.PaddleRight], [Buttons.RightShoulder]),
        [InputAction.ShiftDown] = ([Keys.PageDown, Keys.Q, Keys.OemMinus, Keys.Subtract], [PadButton.PaddleLeft, PadButton.KickstandUp], [Buttons.LeftShoulder]),
        [InputAction.GearUpAlt] = ([Keys.PageUp, Keys.E, Keys.OemPlus, Keys.Add], [PadButton.DPadUp], [Buttons.RightShoulder]),
        [InputAction.GearDownAlt] = ([Keys.PageDown, Keys.Q, Keys.OemMinus, Keys.Subtract], [PadButton.DPadDown], [Buttons.LeftShoulder]),
        [InputAction.ToggleAutoSteer] = ([Keys.Tab], [PadButton.BigFootRight], [Buttons.Y]),
        [InputAction.Pause] = ([Keys.Escape, Keys.P], [PadButton.Pause, PadButton.Recalibrate], [Buttons.Start, Buttons.Back]),
        [InputAction.DemoPowerUp] = ([Keys.Up], [], []),
        [InputAction.DemoPowerDown] = ([Keys.Down], [], []),
        [InputAction.DemoPowerUpAlt] = ([Keys.Right], [], []),
        [InputAction.DemoPowerDownAlt] = ([Keys.Left], [], []),
        [InputAction.Fullscreen] = ([Keys.F11], [], []),
        [InputAction.Camera] = ([Keys.C], [PadButton.XButton, PadButton.YButton], [Buttons.X]),
        [InputAction.Commentary] = ([Keys.M], [], []),
        [InputAction.ResetView] = ([Keys.V, Keys.Home], [], [Buttons.RightStick]),
        [InputAction.ZoomIn] = ([Keys.Z], [], [Buttons.RightTrigger]),
        [InputAction.Helicopter] = ([Keys.H], [], [Buttons.LeftStick]),
        [InputAction.ZoomOut] = ([Keys.X], [], [Buttons.LeftTrigger]),
        [InputAction.Jump] = ([Keys.Space, Keys.Enter], [PadButton.BigLeft, PadButton.BigRight, PadButton.BigFootLeft, PadButton.BigFootRight, PadButton.GearDown, PadButton.GearUp, PadButton.DPadUp, PadButton.DPadDown, PadButton.XButton, PadButton.YButton],
            [Buttons.A, Buttons.B, Buttons.X, Buttons.Y])
    };
    /// <summary>Buttons the hub reports as down; the pressed set holds those that went down
    /// this frame and is cleared each frame.</summary>
    private readonly HashSet<PadButton> _padHeld = new();
    private readonly HashSet<PadButton> _padPressed = new();

    // How long a key has been held, for: press once to act, hold to keep moving.
    // The bike never repeats a button - it streams state - so a held gear shift has to
    // repeat here or holding the button would shift once and stop.
    private readonly Dictionary<InputAction, float> _heldTime = new();
    private readonly HashSet<InputAction> _repeatFired = new();
    /// <summary>
    /// With RepeatInterval this gives the first repeat at 0.42s, then about 14 per second.
    /// </summary>
    private const float RepeatDelay = 0.35f;
    private const float RepeatInterval = 0.07f;

    /// <summary>Where the game's 480x270 is drawn in the window; the arcade is centred
    /// in the window inside black bars.</summary>
    private Rectangle _viewport = new(0, 0, ArcadeContext.Width, ArcadeContext.Height);

    public IReadOnlyCollection<PadButton> PadPressedNow => _padPressed;

    public void SetViewport(Rectangle viewport) => _viewport = viewport;

    /// <summary>
    /// Text collected from the window's text input since the last frame.
    /// </summary>
    public string Typed { get; private set; } = "";

    private readonly StringBuilder _typedPending = new();

    public void AddTyped(char c)
    {
        lock (_typedPending) _typedPending.Append(c);
    }

    private IBikeHub? _hub;

    /// <summary>Added to each touch position before it is mapped into the game's 480x270.</summary>
    private Point _touchOffset;
    public void SetTouchOffset(Point offset) => _touchOffset = offset;

    /// <summary>Back is tapped on screen, which arrives as a click rather than a key.</summary>
    private bool _backTapped;
    public void TapBack() => _backTapped = true;

    public void Update(IBikeHub hub, float dt, bool windowActive)
    {
        _hub = hub;
        _previousKeys = _keys;
        // An inactive window reads as every key and button up. A key still held on return then
        // shows as a fresh press.
        _keys = windowActive ? Keyboard.GetState() : default;
        _previousMouse = _mouse;
        _mouse = windowActive ? Mouse.GetState() : default;
        _previousGamePad = _gamePad;
        // The pad is read even without focus, unlike keyboard and mouse.
        _gamePad = GamePad.GetState(PlayerIndex.One);
        // Clearing happens here, so TapBack only counts when it is called after Update in the same
        // frame.
        _backTapped = false;

        UpdateTouch();

        // Text belongs to the side that has the window; a hidden one takes none.
        lock (_typedPending)
        {
            // AddTyped can run alongside this, hence the lock. Text typed while the window is
            // inactive is dropped rather than held for later.
            Typed = windowActive ? _typedPending.ToString() : "";
            _typedPending.Clear();
        }

        _padPressed.Clear();
        PadEvent ev;
        // Events are applied in arrival order. A press and release in the same frame leaves the
        // button out of the held set but still in the pressed set, so Pressed is true while Held
        // is false.
        while (hub.TryReadPadEvent(out ev))
        {
            if (ev.Pressed) { _padHeld.Add(ev.Button); _padPressed.Add(ev.Button); }
            else _padHeld.Remove(ev.Button);
        }
        // A repeat reads true only on the frame its tick changed.
        _repeatFired.Clear();
        foreach (var action in Bindings.Keys)
        {
            // Letting go resets the count, so the next hold waits the full delay again.
            if (!Held(action)) { _heldTime.Remove(action); continue; }
            var before = _heldTime.GetValueOrDefault(action);
            var after = before + dt;
            _heldTime[action] = after;
            // A repeat fires on the frame the held time crosses into the next interval.
            int Tick(float t) => (int)((t - RepeatDelay) / RepeatInterval);
            // Worked example: a held key fires no repeat on the frame it crosses 0.35s. The first
            // repeat fires when the held time crosses 0.42s, then one every 0.07s. Clamping
            // `before` to RepeatDelay matters because the cast rounds toward zero. Without it,
            // 0.20s to 0.36s would compare tick -2 with tick 0 and fire early. A long frame fires
            // only one repeat, however many intervals it spans.
            if (after > RepeatDelay && Tick(after) != Tick(Math.Max(RepeatDelay, before)))
                _repeatFired.Add(action);
        }
    }

    /// <summary>
    /// The game calls this after its step for the frame, because screens read NOW and
    /// the step consumes it; anything still pending at that moment would otherwise be
    /// read again the next frame, after it had already been seen.
    /// </summary>
    public void EndFirstStep()
    {
        // Copying current into previous makes every edge check (Pressed, KeyPressed, MouseClicked,
        // PointerPressed) read false until the next Update. Held and the held-state checks still
        // read true.
        _backTapped = false;
        _previousKeys = _keys;
        _previousMouse = _mouse;
        _previousGamePad = _gamePad;
        _previousTouch = _touch;
        _padPressed.Clear();
        _repeatFired.Clear();
        Typed = "";
    }

    /// <summary>True while anything bound to the action is down; callers that mean
    /// "hold to act" ask here.</summary>
    public bool Held(InputAction action)
    {
        var b = Bindings[action];
        foreach (var k in b.Keys)
            if (_keys.IsKeyDown(k)) return true;
        foreach (var p in b.Pad)
            if (_padHeld.Contains(p) && !PaddlesSteer(action, p)) return true;
        foreach (var p in b.GamePad)
            if (_gamePad.IsButtonDown(p)) return true;
        return false;
    }

    public bool Pressed(InputAction action)
    {
        // A screen tap counts as Back only, never as Pause.
        if (action == InputAction.Back && _backTapped) return true;
        var b = Bindings[action];
        foreach (var k in b.Keys)
            if (_keys.IsKeyDown(k) && !_previousKeys.IsKeyDown(k)) return true;
        foreach (var p in b.Pad)
            if (_padPressed.Contains(p) && !PaddlesSteer(action, p)) return true;
        foreach (var p in b.GamePad)
            if (_gamePad.IsButtonDown(p) && !_previousGamePad.IsButtonDown(p)) return true;
        return false;
    }

    private bool PaddlesSteer(InputAction action, PadButton p)
    {
        if (action is not (InputAction.SteerLeft or InputAction.SteerRight)) return false;
        if (p is not (PadButton.PaddleLeft or PadButton.PaddleRight
                   or PadButton.KickstandUp or PadButton.KickstandDown)) return false;
        // Before the first Update there is no hub, so paddles count as steer buttons.
        return _hub?.ControllerSteersWithPaddles ?? false;
    }

    public bool PausePressed => Pressed(InputAction.Pause) || ScreenControls.PauseTapped(this);

    /// <summary>Demo mode's power step: +1 up, -1 down, 0 neither; leftRight reads the
    /// right/left pair instead of up/down.</summary>
    public int DemoPowerStep(bool leftRight = false) =>
        (PressedOrRepeat(leftRight ? InputAction.DemoPowerUpAlt : InputAction.DemoPowerUp) ? 1 : 0) -
        (PressedOrRepeat(leftRight ? InputAction.DemoPowerDownAlt : InputAction.DemoPowerDown) ? 1 : 0);

    public bool PressedOrRepeat(InputAction action) => Pressed(action) || _repeatFired.Contains(action);

    /// <summary>
    /// With no hub the whole difference is null and reads as 0; positive leans right.
    /// </summary>
    public float PaddleSteer => _hub?.PaddleRight - _hub?.PaddleLeft ?? 0;

    public bool KeyDown(Keys key) => _keys.IsKeyDown(key);
    public bool KeyPressed(Keys key) => _keys.IsKeyDown(key) && !_previousKeys.IsKeyDown(key);

    /// <summary>Virtual 480x270 space, so screens never think about the window size.</summary>
    public Vector2 MousePosition
    {
        get
        {
            // A zero-width viewport would divide by zero. Example: a viewport at (240,0) sized
            // 960x540 maps mouse X 720 to (720-240)*480/960 = 240.
            if (_viewport.Width == 0) return Vector2.Zero;
            return new Vector2(
                (_mouse.X - _viewport.X) * 480f / _viewport.Width,
                (_mouse.Y - _viewport.Y) * 270f / _viewport.Height);
        }
    }
    public bool MouseMoved => _mouse.X != _previousMouse.X || _mouse.Y != _previousMouse.Y;
    public bool MouseHeld => _mouse.LeftButton == ButtonState.Pressed;
    public bool MouseClicked => _mouse.LeftButton == ButtonState.Pressed && _previousMouse.LeftButton == ButtonState.Released;
    public bool MouseRightHeld => _mouse.RightButton == ButtonState.Pressed || _mouse.MiddleButton == ButtonState.Pressed;
    /// <summary>
    /// Only scaled, not offset, because a difference of two positions cancels the viewport origin.
    /// </summary>
    public Vector2 MouseDelta => _viewport.Width == 0 ? Vector2.Zero : new Vector2(
        (_mouse.X - _previousMouse.X) * 480f / _viewport.Width,
        (_mouse.Y - _previousMouse.Y) * 270f / _viewport.Height);

    /// <summary>Wheel notches since last frame, positive up.</summary>
    public float Wheel => (_mouse.ScrollWheelValue - _previousMouse.ScrollWheelValue) / 120f;

    /// <summary>The first contact, in virtual space; null while no finger is down.</summary>
    private Vector2? _touch;
    private Vector2? _previousTouch;
    private float _spread, _previousSpread;
    private Vector2 _middle, _previousMiddle;

    /// <summary>
    /// How far the middle of two fingers moved since last frame: <see cref="Pointer"/>
    /// is only ever the first contact, so gestures that want both fingers ask here.
    /// </summary>
    public Vector2 TwoFingerMove => _spread > 0 && _previousSpread > 0
        ? _middle - _previousMiddle : Vector2.Zero;

    /// <summary>Whether two fingers are down right now.</summary>
    public bool TwoFingers => _spread > 0;

    /// <summary>
    /// Ratio of how far apart the two contacts are now against last frame;
    /// greater than one is fingers moving apart, and it is one unless two fingers
    /// were down in both frames.
    /// </summary>
    public float Pinch => _spread > 0 && _previousSpread > 0 ? _spread / _previousSpread : 1f;

    private void UpdateTouch()
    {
        _previousTouch = _touch;
        _previousSpread = _spread;
        _previousMiddle = _middle;
        _touch = null;
        _spread = 0;
        // If reading the panel throws, the frame is treated as having no finger down.
        try
        {
            Vector2? second = null;
            // Only the first two live contacts in panel order are used. Released contacts and any
            // third finger are ignored.
            foreach (var a in TouchPanel.GetState())
                if (a.State is TouchLocationState.Pressed or TouchLocationState.Moved)
                {
                    var at = ToVirtual(a.Position.X + _touchOffset.X, a.Position.Y + _touchOffset.Y);
                    if (_touch is null) _touch = at;
                    else { second = at; break; }
                }
            if (_touch is Vector2 b && second is Vector2 c)
            {
                // The floor of 1 keeps two coinciding fingers counted as two, and keeps Pinch from
                // dividing by zero.
                _spread = Math.Max(1, Vector2.Distance(b, c));
                _middle = (b + c) / 2;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Maps a window position into the virtual 480x270 space.
    /// </summary>
    private Vector2 ToVirtual(float x, float y) => _viewport.Width == 0
        ? Vector2.Zero
        : new Vector2((x - _viewport.X) * ArcadeContext.Width / _viewport.Width,
                      (y - _viewport.Y) * ArcadeContext.Height / _viewport.Height);

    #region Pointer - one cursor for a mouse and a finger

    public bool PointerDown => _touch is not null || MouseHeld;
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this is a new touch or a mouse click.
    /// </summary>
    public bool PointerPressed => _touch is not null && _previousTouch is null || MouseClicked;
    /// <summary>
    /// A finger wins over the mouse while one is down.
    /// </summary>
    public Vector2 Pointer => _touch ?? MousePosition;
    public bool PointerActive => _touch is not null || MouseMoved || MouseHeld;

    #endregion

    private KeyboardState _keys;
    private KeyboardState _previousKeys;
    private MouseState _mouse;
    private MouseState _previousMouse;
    private GamePadState _gamePad;
    private GamePadState _previousGamePad;

    public bool GamePadConnected => _gamePad.IsConnected;
    public bool GamePadDown(Buttons button) => _gamePad.IsConnected && _gamePad.IsButtonDown(button);

    /// <summary>The left stick; zero while no pad is connected.</summary>
    public Vector2 Stick => _gamePad.IsConnected ? _gamePad.ThumbSticks.Left : Vector2.Zero;

    /// <summary>The right stick; zero while no pad is connected.</summary>
    public Vector2 RightStick => _gamePad.IsConnected ? _gamePad.ThumbSticks.Right : Vector2.Zero;

    public bool GamePadPressed(Buttons button)
        => _gamePad.IsConnected && _gamePad.IsButtonDown(button) && !_previousGamePad.IsButtonDown(button);
}
