using System.Globalization;
using System.Text.RegularExpressions;

namespace PelveRen.Core;

public static class ZwiftFirmware
{
    /// True when the firmware version is 1.3.0 or later.
    public static bool LockedFirmware(string? firmware)
    {
        Version? v = Version(firmware);
        return v is not null && v >= new Version(1, 3, 0);
    }

    /// Pulls the first numeric version out of a firmware string like "1.3.0".
    public static Version? Version(string? firmware)
    {
        // Null becomes empty. Missing minor or patch parts read as 0, so "v1.3" gives 1.3.0.
        Match digits = Regex.Match(firmware ?? "", @"(\d+)(?:\.(\d+))?(?:\.(\d+))?");

        int Part(int i) =>
            digits.Groups[i].Success ? int.Parse(digits.Groups[i].Value, CultureInfo.InvariantCulture) : 0;

        // All three parts are always set, because a two-part Version 1.3 compares below 1.3.0.
        return digits.Success ? new Version(Part(1), Part(2), Part(3)) : null;
    }
}

public enum PadButton
{
    Left,
    Right,
    Up,
    Down,
    A,
    B,
    Z,
    Y,
    ShiftUpLeft,
    ShiftDownLeft,
    ShiftUpRight,
    ShiftDownRight,
    PowerUpLeft,
    PowerUpRight,
    MenuLeft,
    MenuRight,

    // The same sixteen buttons under the names BikeHub's ButtonMap gives them (a game pad's) and
    // under the names the arcade binds them by (InputState, DevicesScreen).
    DPadLeft = Left, GearDown = Left,
    DPadRight = Right, GearUp = Right,
    DPadUp = Up,
    DPadDown = Down,
    X = A, BigLeft = A,
    Circle = B, BigRight = B,
    L2 = Z, BigFootLeft = Z,
    Triangle = Y, BigFootRight = Y,
    Options = ShiftUpLeft, KickstandDown = ShiftUpLeft, LeftShiftUp = ShiftUpLeft,
    L1 = ShiftDownLeft, PaddleLeft = ShiftDownLeft, LeftShiftDown = ShiftDownLeft,
    R1 = ShiftUpRight, PaddleRight = ShiftUpRight, RightShiftUp = ShiftUpRight,
    R2 = ShiftDownRight, KickstandUp = ShiftDownRight, RightShiftDown = ShiftDownRight,
    L3 = PowerUpLeft, XButton = PowerUpLeft,
    R3 = PowerUpRight, YButton = PowerUpRight,
    Power = MenuLeft, Pause = MenuLeft, LeftA = MenuLeft,
    Share = MenuRight, Recalibrate = MenuRight, RightA = MenuRight,
}
