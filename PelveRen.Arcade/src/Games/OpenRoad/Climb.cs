namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>A stretch of road that rises (or falls), applied to the track bed alone
/// rather than to the sea floor below.</summary>
/// <param name="Start">Where the rise begins.</param>
/// <param name="Length">How long the rise runs.</param>
/// <param name="Gain">Net rise over (positive) or fall across (negative) the stretch.</param>
public sealed record Climb(float Start, float Length, float Gain)
{
    public float End => Start + Length;
    /// <summary>Where the climb stands on the road, in metres: its foot.</summary>
    public float AtM => Start;
    /// <summary>
    /// Grade in percent, negative when the road falls. For example, a Gain of 6 over a Length of
    /// 200 gives 3.
    /// </summary>
    public float AverageGrade => Gain / Length * 100f;
}
