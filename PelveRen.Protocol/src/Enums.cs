/*
 * Button flags combine by bitwise OR, so one value can hold several pressed buttons, while the
 * message kinds form a plain category that isn't a flag set.
 */
using System;

namespace PelveRen.Protocol;

/// <summary>16-bit button bitmap.</summary>
[Flags]
public enum RideButtons : uint
{
    None = 0,
    Left = 1u << 0,
    Up = 1u << 1,
    Right = 1u << 2,
    Down = 1u << 3,
    A = 1u << 4,
    B = 1u << 5,
    Y = 1u << 6,
    Z = 1u << 7,
    /// <summary>
    /// Bits 8 to 11 form the left group and bits 12 to 15 repeat the same four controls on the
    /// right.
    /// </summary>
    ShiftUpLeft = 1u << 8,
    ShiftDownLeft = 1u << 9,
    PowerUpLeft = 1u << 10,
    OnOffLeft = 1u << 11,
    ShiftUpRight = 1u << 12,
    ShiftDownRight = 1u << 13,
    PowerUpRight = 1u << 14,
    OnOffRight = 1u << 15,
}

public enum RideMessageKind
{
    RideOnAck,
    KeyPad,
    Battery,
    Idle,
    Other,
}
