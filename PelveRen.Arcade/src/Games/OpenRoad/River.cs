using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>A stretch of water crossed by a bridge.</summary>
/// <param name="S">The centreline station at the centre of the water.</param>
/// <param name="WaterLevel">How far below track height the water sits.</param>
/// <param name="HalfWidth">Half the width of the water.</param>
/// <param name="BankWidth">How much further the banks go on each side: where the bridge's
/// abutments sit, and where the ground returns to its natural level.</param>
/// <param name="Kind">What kind of structure crosses it.</param>
/// <param name="Wet">Whether water is actually drawn. A wooden bridge over a dry wash is
/// the same shape as one over a deep river, so the ground and the abutments read the same
/// either way. What differs is the water.</param>
/// <param name="Name">The crossing's name. Empty by default.</param>
public sealed record River(float S, float WaterLevel, float HalfWidth = 9, float BankWidth = 16,
    BridgeKind Kind = BridgeKind.Girder, bool Wet = true, string Name = "")
{
    /// <summary>How far the water and its banks reach on each side of <see cref="S"/>.</summary>
    public float Reach => HalfWidth + BankWidth;

    /// <summary>How high a suspension bridge's main cable hangs above the deck at station
    /// <paramref name="s"/>: up from the anchorages to the tower tops, then down in a parabola
    /// to 1 m above the deck at mid-span. The towers stand where LandBuilder builds them.</summary>
    public float CableHeight(float s)
    {
        float half = HalfWidth * 0.62f, top = Math.Clamp(HalfWidth * 0.32f, 35f, 95f);
        float d = MathF.Abs(s - S);
        if (d <= half) return 1f + (top - 1f) * (d / half) * (d / half);
        return top * Math.Clamp((Reach - d) / (Reach - half), 0f, 1f);
    }
}

/// <summary>A stretch where the line curves to one side, from the air.</summary>
/// <param name="Group">Order in the path string, so "the second corner" means one thing to
/// the view and the map alike.</param>
public sealed record Bend(float Start, float Length, float Angle, float Radius, int Group = -1)
{
    /// <summary>
    /// Station where the corner finishes. HeadingAt clamps its fraction, so it reads 0 before Start
    /// and the full Angle from here on. For example, LengthFor(2, 40) gives 120, so a bend starting
    /// at 300 ends at 420. At 360, halfway along, SmoothStep returns 0.5 and the heading change is
    /// half of Angle.
    /// </summary>
    public float End => Start + Length;
    /// <summary>A turn sharper than 2.5 radians either way.</summary>
    public bool Hairpin => MathF.Abs(Angle) > 2.5f;

    /// <summary>How long a corner must run to stay inside its contract for a given turn,
    /// used when one is placed at a station the author chose rather than one the path
    /// works out backwards from.</summary>
    public static float LengthFor(float angle, float radius) => 1.5f * MathF.Abs(angle) * radius;

    /// <summary>The heading change built up by station <paramref name="s"/>. Eased at
    /// both ends so it stays continuous where the corner begins and ends.</summary>
    public float HeadingAt(float s) =>
        Angle * MathHelper.SmoothStep(0, 1, Math.Clamp((s - Start) / Length, 0, 1));
}
