namespace PelveRen.Arcade.Engine;

/// <summary>
/// Twenty-one virtual shift positions: the default in the middle, ten harder above it and ten easier
/// below it. Shifting goes one notch at a time with a short tone: the same workout but easier or
/// harder, without touching resistance. Each harder position adds a third of a percent of grade; each
/// easier one also keeps a smaller share of the climb.
/// </summary>
public sealed class VirtualGears
{
    /// <summary>The number of shift positions.</summary>
    public const int Count = 21;

    /// <summary>
    /// The middle of 1 to 21, with ten positions either side.
    /// </summary>
    public const int Default = 11;
    /// <summary>
    /// At position 1 the share is 1 − 10 × 0.07 = 0.3.
    /// </summary>
    private const double HillShareStep = 0.07;

    /// <summary>
    /// Position 21 adds 10/3, about 3.33 percent.
    /// </summary>
    public const double GradeStep = 1d / 3d;

    /// <summary>The lowest grade an easier position scales a grade down to.</summary>
    public const double LightestGrade = -4;

    public int Gear { get; private set; } = Default;

    /// <summary>
    /// Out-of-range positions are clamped rather than rejected.
    /// </summary>
    public VirtualGears(int gear = Default) => Gear = Math.Clamp(gear, 1, Count);

    /// <summary>How far this position shifts a grade.</summary>
    public double GradeOffset => (Gear - Default) * GradeStep;

    /// <summary>The share of a grade this position keeps: all of it from the default up, and 7% less
    /// for each position below the default.</summary>
    public double HillShare => Gear >= Default ? 1 : 1 - (Default - Gear) * HillShareStep;

    /// <summary>
    /// Easier positions take the lower of a plain shift and a scaled shift floored at
    /// LightestGrade. At position 1, a grade of 8 gives min(4.67, 2.4 − 3.33) = −0.93; a grade of
    /// −2 gives min(−5.33, −3.93) = −5.33, so descents can still pass −4.
    /// </summary>
    public double Apply(double grade) => Gear >= Default
        ? grade + GradeOffset
        : Math.Min(grade + GradeOffset, Math.Max(LightestGrade, grade * HillShare + GradeOffset));

    public void Update(ArcadeContext ctx, bool shiftersSteer = false)
    {
        // a controller that steers with its paddles always shifts with the regular pair
        if (ctx.Hub.ControllerSteersWithPaddles) shiftersSteer = false;
        var gearUp = shiftersSteer ? InputAction.GearUpAlt : InputAction.ShiftUp;
        var gearDown = shiftersSteer ? InputAction.GearDownAlt : InputAction.ShiftDown;
        if (ctx.Input.Pressed(gearUp)) Shift(ctx, 1);
        if (ctx.Input.Pressed(gearDown)) Shift(ctx, -1);
    }

    public void Shift(ArcadeContext ctx, int direction)
    {
        var next = Math.Clamp(Gear + direction, 1, Count);
        // No tone at either end.
        if (next == Gear) return;
        Gear = next;
        ctx.Sfx.Play("shift", 1f);
    }
}
