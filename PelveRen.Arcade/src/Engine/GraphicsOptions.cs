namespace PelveRen.Arcade.Engine;

/// <summary>The chosen graphics level.</summary>
public enum GraphicsLevel
{
    /// <summary>
    /// Values rise with quality; Lowest is the only negative one.
    /// </summary>
    Lowest = -1,
    Low = 0,
    Medium = 1,
    High = 2,
}

/// <summary>How the power target is chosen.</summary>
public enum SteeringMode
{
    Auto,
    Assist,
    Manual,
}
