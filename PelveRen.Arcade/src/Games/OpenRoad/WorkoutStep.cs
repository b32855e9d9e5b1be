namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// A workout step: it lasts Seconds seconds, and the grade moves from From to To over those seconds.
/// </summary>
public sealed record WorkoutStep(int Seconds, float From, float To, string Kind)
{
    /// <summary>grade at time t seconds into this step</summary>
    public float At(float t) => From + (To - From) * Math.Clamp(t / Math.Max(1, Seconds), 0, 1);
}
