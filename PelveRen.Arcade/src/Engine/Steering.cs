namespace PelveRen.Arcade.Engine;

/// <summary>Stored settings for the steering switch.</summary>
public static class Steering
{
    /// <summary>The chosen mode, stored as its number.</summary>
    public const string Key = "ride.steering";
    public const string Hint = "AUTO: JUST RIDE, THE SHIFTERS CHANGE GEAR. " +
        "AUTO + STEER: STEER TO TAKE OVER. MANUAL: YOU STEER";

    /// <summary>The steered mode that clicking the strip restores from AUTO.</summary>
    private const string OffKey = "ride.steeringOff";

    public static SteeringMode Load(Engine.SettingsStore s)
    {
        // The fallback -1 is out of range, so a missing or unreadable value takes the path below.
        int stored = s.GetInt(Key, -1);
        if (stored is >= 0 and <= (int)SteeringMode.Manual) return (SteeringMode)stored;
        // With no valid stored mode, the "ride.autoLine" flag decides, defaulting to AUTO.
        return s.GetBool("ride.autoLine", true) ? SteeringMode.Auto : SteeringMode.Manual;
    }

    public static void Save(Engine.SettingsStore s, SteeringMode mode)
    {
        s.Set(Key, (int)mode);
        s.Save();
    }

    /// <param name="direction">+1 right: AUTO, AUTO + STEER, MANUAL, wrapping.</param>
    public static SteeringMode Next(SteeringMode mode, int direction)
        => (SteeringMode)(((int)mode + direction + Names.Length) % Names.Length);

    /// <summary>Click the strip: from AUTO back to the steered mode last used, and from
    /// either steered mode to AUTO, remembering which one it was.</summary>
    /// <returns>The mode now in force.</returns>
    public static SteeringMode Toggle(Engine.SettingsStore s, SteeringMode mode)
    {
        // From AUTO, restores the remembered steered mode, clamped to the modes after AUTO and
        // defaulting to the first of them.
        var now = mode == SteeringMode.Auto
            ? (SteeringMode)Math.Clamp(s.GetInt(OffKey, (int)SteeringMode.Auto + 1), (int)SteeringMode.Auto + 1, (int)SteeringMode.Manual)
            : SteeringMode.Auto;
        // Remembered only when leaving a steered mode.
        if (mode != SteeringMode.Auto) s.Set(OffKey, (int)mode);
        // Written through to the file at once.
        Save(s, now);
        return now;
    }

    /// <summary>
    /// Next wraps by the length of this array, so its order must match the SteeringMode values.
    /// With -1, AUTO goes to (0 − 1 + 3) % 3 = 2, MANUAL.
    /// </summary>
    public static readonly string[] Names = ["AUTO", "AUTO + STEER", "MANUAL"];
}
