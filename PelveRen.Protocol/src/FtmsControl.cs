namespace PelveRen.Protocol;

/// <summary>Fitness Machine Control Point (2AD9) — the standard control path
/// every FTMS bike, treadmill and rower speaks.</summary>
public static class FtmsControl
{
    public const byte RequestControlOp = 0x00;
    public const byte ResetOp = 0x01;
    public const byte SetTargetResistanceOp = 0x04;
    public const byte SetTargetPowerOp = 0x05;
    public const byte StartOrResumeOp = 0x07;
    public const byte SetSimulationOp = 0x11;
    public const byte ResponseOp = 0x80;

    public static byte[] RequestControl() => [RequestControlOp];

    public static byte[] Reset() => [ResetOp];

    public static byte[] StartOrResume() => [StartOrResumeOp];

    /// <summary>Target resistance in tenths of the machine's resistance unit
    /// (see the Fitness Machine Feature characteristic's resistance range).</summary>
    public static byte[] SetTargetResistanceSInt16(short tenths)
        => [SetTargetResistanceOp, unchecked((byte)tenths), unchecked((byte)(tenths >> 8))];

    public static byte[] SetTargetResistanceUInt8(byte tenths)
        => [SetTargetResistanceOp, tenths];

    /// <summary>
    /// Signed 16-bit watts, little-endian: 250 W is sent as 0xFA 0x00.
    /// </summary>
    public static byte[] SetTargetPower(short watts)
        => [SetTargetPowerOp, unchecked((byte)watts), unchecked((byte)(watts >> 8))];

    /// <summary>Indoor Bike Simulation (FTMS spec): wind in mm/s with a
    /// 0.001 m/s resolution, grade modelled to 0.01%, Crr to 0.0001 and Cw
    /// to 0.01 kg/m.</summary>
    public static byte[] SetSimulation(
        double gradePercent, double windMs = 0, double crr = 0.004, double cwKgPerM = 0.51)
    {
        // Wind is scaled to 0.001 m/s and cast unchecked, so speeds beyond about ±32.767 m/s wrap
        // rather than clamp. Example: 2.5 m/s gives 2500, sent low byte first as 0xC4 0x09.
        var wind = unchecked((short)System.Math.Round(windMs * 1000));
        // Grade goes in 0.01% steps: -2% gives -200, which is sent in two's complement as 0x38
        // 0xFF.
        var grade = unchecked((short)System.Math.Round(gradePercent * 100));
        // Crr and Cw are single unsigned bytes. The default Crr 0.004 gives 40 and Cw 0.51 gives
        // 51; values above 0.0255 or 2.55 wrap.
        var crrByte = unchecked((byte)System.Math.Round(crr * 10000));
        var cwByte = unchecked((byte)System.Math.Round(cwKgPerM * 100));
        return
        [
            SetSimulationOp,
            unchecked((byte)wind), unchecked((byte)(wind >> 8)),
            unchecked((byte)grade), unchecked((byte)(grade >> 8)),
            crrByte,
            cwByte,
        ];
    }

    /// <summary>A Control Point Response Code (op 0x80). Null if the bytes are
    /// not a response.</summary>
    public static ControlPointResponse? ParseResponse(ReadOnlySpan<byte> data)
    {
        // Needs the response op plus two more bytes, and anything past byte 2 is ignored. The
        // result cast does not check for a defined enum member.
        if (data.Length < 3 || data[0] != ResponseOp)
        {
            return null;
        }

        return new ControlPointResponse(data[1], (ControlPointResult)data[2]);
    }
}

/// <summary>Fitness Machine Feature (2ACC): what the machine can do.</summary>
public readonly record struct FtmsFeatures(uint Machine, uint TargetSettings)
{
    /// <summary>
    /// Index i names bit i in both tables, so entries must stay in bit order. Set bits past the end
    /// are listed as "bitN".
    /// </summary>
    private static readonly string[] MachineBits =
    [
        "Average Speed", "Cadence", "Total Distance", "Inclination", "Elevation Gain", "Pace",
        "Step Count", "Resistance Level", "Stride Count", "Expended Energy", "Heart Rate",
        "Metabolic Equivalent", "Elapsed Time", "Remaining Time", "Power Measurement",
        "Force on Belt and Power Output", "User Data Retention",
    ];

    private static readonly string[] TargetBits =
    [
        "Speed", "Inclination", "Resistance", "Power", "Heart Rate", "Expended Energy",
        "Step Number", "Stride Number", "Distance", "Training Time", "Time in 2 HR Zones",
        "Time in 3 HR Zones", "Time in 5 HR Zones", "Indoor Bike Simulation",
        "Wheel Circumference", "Spin Down", "Cadence",
    ];

    public bool SupportsResistance => (TargetSettings & (1u << 2)) != 0;
    public bool SupportsPower => (TargetSettings & (1u << 3)) != 0;
    public bool SupportsSimulation => (TargetSettings & (1u << 13)) != 0;

    public IEnumerable<string> MachineNames => Names(Machine, MachineBits);
    public IEnumerable<string> TargetNames => Names(TargetSettings, TargetBits);

    public static FtmsFeatures? Parse(ReadOnlySpan<byte> data)
    {
        var r = new ByteReader(data);
        // Two 32-bit words need 8 bytes, and shorter data gives null. Arguments run left to right,
        // so the first word becomes Machine.
        return r.Has(8) ? new FtmsFeatures(r.U32(), r.U32()) : null;
    }

    private static IEnumerable<string> Names(uint bits, string[] names)
    {
        for (var i = 0; i < 32; i++)
        {
            if ((bits & (1u << i)) != 0)
            {
                yield return i < names.Length ? names[i] : $"bit{i}";
            }
        }
    }
}
