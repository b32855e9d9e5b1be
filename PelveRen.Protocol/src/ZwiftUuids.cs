namespace PelveRen.Protocol;

/// <summary>
/// The hardware contract of Zwift Ride, Zwift Play and Zwift Click. Unlike FTMS
/// gear it is not a public standard: the services, sync channels, device types
/// and manufacturer id below describe how these controllers are addressed.
/// </summary>
public static class ZwiftUuids
{
    public static readonly Guid RideService = Ble.Uuid16(0xFC82);
    public static readonly Guid LegacyService = new("00000001-19ca-4651-86e5-fa29dcdd09d1");
    public static readonly Guid Async = new("00000002-19ca-4651-86e5-fa29dcdd09d1");
    public static readonly Guid SyncRx = new("00000003-19ca-4651-86e5-fa29dcdd09d1");
    public static readonly Guid SyncTx = new("00000004-19ca-4651-86e5-fa29dcdd09d1");

    /// <summary>Zwift's Bluetooth SIG manufacturer id (0x094A).</summary>
    public const ushort ManufacturerId = 0x094A;

    public const byte RideLeft = 8;
    public const byte RideRight = 7;
    public const byte PlayRight = 2;
    public const byte PlayLeft = 3;
    public const byte PlayFw2 = 14;
    public const byte Click = 9;

    public static string DeviceTypeName(byte type) => type switch
    {
        RideLeft => "Zwift Ride (venstre)",
        RideRight => "Zwift Ride (højre)",
        PlayRight => "Zwift Play (højre)",
        PlayLeft => "Zwift Play (venstre)",
        PlayFw2 => "Zwift Play (fw2)",
        Click => "Zwift Click",
        0x0A => "Zwift Click v2 (højre)",
        0x0B => "Zwift Click v2 (venstre)",
        _ => $"Zwift-enhed type 0x{type:x2}"
    };

    /// <summary>
    /// Keep this in step with DeviceTypeName: 10 and 11 are the Click v2 sides that it names as
    /// 0x0A and 0x0B.
    /// </summary>
    public static bool IsKnown(byte type) => type is RideLeft or RideRight or PlayRight or PlayLeft or PlayFw2 or Click or 10 or 11;

    /// <summary>Play controllers have the elliptical-arm layout: A/B and Y/Z
    /// face buttons instead of Up/Down/Left/Right.</summary>
    public static bool IsPlay(byte? type) => type is PlayRight or PlayLeft or PlayFw2;

    /// <summary>Half devices are the per-side Zwift Play controllers (type 2/3).</summary>
    public static bool IsHalf(byte? type) => type is PlayRight or PlayLeft;
}

/// <summary>One analog slider — LocationId 1=left,2=right, Value signed -128..127.</summary>
public readonly record struct AnalogPaddle(int Location, int Value);

public sealed record RideMessage(
    RideMessageKind Kind,
    byte OpCode,
    RideButtons Pressed = RideButtons.None,
    uint UnknownPressedBits = 0,
    IReadOnlyList<AnalogPaddle>? Analog = null,
    int? BatteryPercent = null);

/// <summary>
/// The sync channel (00000003) that keypad reports and commands use. Everything
/// here is protobuf (Zwift's .proto).
/// </summary>
public static class ZwiftRideProtocol
{
    /// <summary>HandleRideKeyPadStatus — Zwift Ride.</summary>
    public const byte KeyPadOp = 35;

    /// <summary>HandlePlayKeyPadStatus — Zwift Play.</summary>
    public const byte PlayKeyPadOp = 7;

    /// <summary>HandleClickKeyPadStatus — Zwift Click (type 9), Click v2
    /// (type 10/11).</summary>
    public const byte ClickKeyPadOp = 55;

    public const byte BatteryOp = 25;
    public const byte IdleOp = 21;

    /// <summary>The handshake that starts the sync channel; a report starting
    /// with it is the device's acknowledgement.</summary>
    public static readonly byte[] RideOn = "RideOn"u8.ToArray();

    /// <summary>
    /// Only the low 16 pressed bits map to RideButtons; higher pressed bits go to
    /// UnknownPressedBits.
    /// </summary>
    private const uint KnownButtonMask = 0xFFFF;

    public static RideMessage Parse(ReadOnlySpan<byte> data)
    {
        // This check runs before the op byte is read, so an acknowledgement is never dispatched by
        // its first byte. An empty span never starts with RideOn.
        if (data.StartsWith(RideOn))
        {
            return new RideMessage(RideMessageKind.RideOnAck, 0);
        }

        if (data.IsEmpty)
        {
            return new RideMessage(RideMessageKind.Other, 0);
        }

        var op = data[0];
        var body = data[1..];
        switch (op)
        {
            case KeyPadOp:
                return ParseKeyPad(body);
            case PlayKeyPadOp:
                return ParsePlayKeyPad(body);
            case ClickKeyPadOp:
                return ParseClickKeyPad(body);
            case BatteryOp:
                // The first varint in field 1 is taken as the percent, with no range check.
                // Without it the message is still Battery, with a null percent.
                foreach (var field in Protobuf.Parse(body))
                {
                    if (field.Number == 1 && field.WireType == 0)
                    {
                        return new RideMessage(RideMessageKind.Battery, op, BatteryPercent: (int)field.Varint);
                    }
                }

                return new RideMessage(RideMessageKind.Battery, op);
            case IdleOp:
                return new RideMessage(RideMessageKind.Idle, op);
            default:
                return new RideMessage(RideMessageKind.Other, op);
        }
    }

    /// <summary>Field 1 of HandleRideKeyPadStatus is the buttons, sent
    /// inverted (a cleared bit is a pressed button); embedded messages carry
    /// the paddles.</summary>
    private static RideMessage ParseKeyPad(ReadOnlySpan<byte> body)
    {
        // Keys start as all ones, so a report without field 1 means nothing is pressed. Example:
        // keys 0xFFFFFFFE inverts to 0x1, the lowest button bit.
        uint keys = uint.MaxValue;
        var analog = new List<AnalogPaddle>();
        foreach (var field in Protobuf.Parse(body))
        {
            if (field.Number == 1 && field.WireType == 0)
            {
                // The cast keeps only the low 32 bits of the varint.
                keys = (uint)field.Varint;
            }
            else if (field.WireType == 2 && field.Bytes is { } embedded)
            {
                // Any length-delimited field is read as analog data, whatever its number.
                CollectAnalog(embedded, analog);
            }
        }

        var pressed = ~keys;
        return new RideMessage(RideMessageKind.KeyPad, KeyPadOp,
            (RideButtons)(pressed & KnownButtonMask), pressed & 0xFFFF_0000u, analog);
    }

    /// <summary>HandlePlayKeyPadStatus: field 1 tells the side (0 = right);
    /// fields 2–7 are the buttons of that side, 0 meaning pressed.</summary>
    private static RideMessage ParsePlayKeyPad(ReadOnlySpan<byte> body)
    {
        var values = new Dictionary<int, ulong>();
        foreach (var field in Protobuf.Parse(body))
        {
            if (field.WireType == 0)
            {
                // A repeated field number overwrites the earlier one, so the last value wins.
                values[field.Number] = field.Varint;
            }
        }

        // A missing field reads as 0, which counts as pressed. An empty body therefore decodes as
        // the right side with all six buttons down.
        static bool Pressed(Dictionary<int, ulong> values, int field) => values.GetValueOrDefault(field) == 0;

        var right = Pressed(values, 1);
        var pressed = RideButtons.None;
        void Add(int field, RideButtons button)
        {
            if (Pressed(values, field))
            {
                pressed |= button;
            }
        }

        if (right)
        {
            Add(2, RideButtons.Y);
            Add(3, RideButtons.Z);
            Add(4, RideButtons.A);
            Add(5, RideButtons.B);
            Add(6, RideButtons.ShiftUpRight);
            Add(7, RideButtons.OnOffRight);
        }
        else
        {
            Add(2, RideButtons.Up);
            Add(3, RideButtons.Left);
            Add(4, RideButtons.Right);
            Add(5, RideButtons.Down);
            Add(6, RideButtons.ShiftDownLeft);
            Add(7, RideButtons.OnOffLeft);
        }

        // Field 8: analog1, sint32 zigzag.
        var analog = values.TryGetValue(8, out var a) ? Protobuf.ZigZag(a) : 0;

        // Exactly one paddle is always reported, and its value is 0 when field 8 is absent.
        return new RideMessage(
            RideMessageKind.KeyPad,
            PlayKeyPadOp,
            pressed,
            0,
            [new AnalogPaddle(right ? 1 : 0, analog)]);
    }

    /// <summary>Zwift Click / Click v2: field 1 is the shift-up button, field 2
    /// the shift-down button, 0 meaning pressed.</summary>
    private static RideMessage ParseClickKeyPad(ReadOnlySpan<byte> body)
    {
        var values = new Dictionary<int, ulong>();
        foreach (var field in Protobuf.Parse(body))
        {
            if (field.WireType == 0)
            {
                values[field.Number] = field.Varint;
            }
        }

        var pressed = RideButtons.None;
        // Absent fields read as 0 and so count as pressed.
        if (values.GetValueOrDefault(1) == 0)
        {
            pressed |= RideButtons.ShiftUpRight;
        }

        if (values.GetValueOrDefault(2) == 0)
        {
            pressed |= RideButtons.ShiftDownLeft;
        }

        return new RideMessage(RideMessageKind.KeyPad, ClickKeyPadOp, pressed);
    }

    /// <summary>On Zwift Play a ShiftUpLeft press is taken as ShiftDownLeft;
    /// all other buttons pass through unchanged.</summary>
    public static RideButtons PlayShifting(RideButtons pressed)
        => pressed.HasFlag(RideButtons.ShiftUpLeft)
            ? (pressed & ~RideButtons.ShiftUpLeft) | RideButtons.ShiftDownLeft
            : pressed;

    /// <summary>The analog message is either fields 1/2 directly or a
    /// repeated embedded message of AnalogPaddles, one per slider.</summary>
    private static void CollectAnalog(byte[] message, List<AnalogPaddle> into)
    {
        var fields = Protobuf.Parse(message);
        // Any length-delimited field marks a wrapper. Each embedded message is decoded on its own,
        // and the wrapper's varint fields are ignored. Every level is strictly shorter than its
        // parent, so the recursion ends.
        if (fields.Any(f => f.WireType == 2))
        {
            foreach (var f in fields)
            {
                if (f.WireType == 2 && f.Bytes is { } embedded)
                {
                    CollectAnalog(embedded, into);
                }
            }

            return;
        }

        // A missing location or value stays 0. One paddle is added per flat message.
        var location = 0;
        var value = 0;
        foreach (var f in fields)
        {
            if (f.Number == 1 && f.WireType == 0)
            {
                location = (int)f.Varint;
            }
            else if (f.Number == 2 && f.WireType == 0)
            {
                // Zigzag-decoded: 1 gives -1, 2 gives 1, 255 gives -128.
                value = Protobuf.ZigZag(f.Varint);
            }
        }

        into.Add(new AnalogPaddle(location, value));
    }
}

/// <summary>One decoded protobuf field.</summary>
public readonly record struct ProtoField(int Number, int WireType, ulong Varint, byte[]? Bytes);
