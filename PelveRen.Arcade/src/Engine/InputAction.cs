namespace PelveRen.Arcade.Engine;

/// <summary>Everything the player can ask of the game, whatever the key or button.</summary>
public enum InputAction
{
    /// <summary>
    /// Menus move focus with these four; BadgesScreen also honours key repeat on them.
    /// </summary>
    Up,
    Down,
    Left,
    Right,
    Confirm,
    Back,
    SteerLeft,
    SteerRight,
    ShiftUp,
    ShiftDown,
    ToggleAutoSteer,
    Pause,
    DemoPowerUp,
    DemoPowerDown,
    DemoPowerUpAlt,
    DemoPowerDownAlt,
    Fullscreen,
    GearUpAlt,
    GearDownAlt,
    Jump,
    Camera,
    Commentary,
    ResetView,
    ZoomIn,
    ZoomOut,
    Helicopter,
}
