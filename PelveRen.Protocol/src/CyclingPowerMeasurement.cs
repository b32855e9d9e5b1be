using System;

namespace PelveRen.Protocol;

/// <summary>
/// One notification from Cycling Power Measurement (<c>0x2A63</c>), just what the game needs out
/// of it: power, and crank revolutions plus the event time they were sampled at, which is all
/// a cadence calculation needs, without also computing it. The pedal balance, accumulated
/// torque and wheel revolution fields are skipped byte-for-byte; later fields are ignored.
/// </summary>
public sealed record CyclingPowerMeasurement(int PowerW, ushort? CrankRevolutions, ushort? CrankEventTime)
{
    /// <summary>Just the power, same as <see cref="Parse"/> for callers that don't care about cadence.</summary>
    public static int? ParsePower(ReadOnlySpan<byte> data) => Parse(data)?.PowerW;

    /// <summary>
    /// Returns null only when flags and power are missing; power is signed, so negative watts pass
    /// through.
    /// </summary>
    public static CyclingPowerMeasurement? Parse(ReadOnlySpan<byte> data)
    {
        var r = new ByteReader(data);
        if (!r.Has(4)) return null;

        var flags = r.U16();
        var powerW = r.S16();

        ushort? crankRevolutions = null, crankEventTime = null;

        // If a skipped block is cut short, the crank fields after it cannot be located, so power
        // is returned alone.
        if ((flags & 0x0001) != 0) { if (!r.Has(1)) return new(powerW, null, null); r.Skip(1); }   // pedal balance %
        if ((flags & 0x0004) != 0) { if (!r.Has(2)) return new(powerW, null, null); r.Skip(2); }   // accumulated torque
        if ((flags & 0x0010) != 0) { if (!r.Has(6)) return new(powerW, null, null); r.Skip(6); }   // wheel rev. data

        // Crank data follows the skipped blocks, so those skips must stay before this and in bit
        // order.
        if ((flags & 0x0020) != 0 && r.Has(4))                                                      // crank rev. data
        {
            crankRevolutions = r.U16();
            // Both values are UINT16 counters that wrap to zero; an event-time step of 1024 is one
            // second.
            crankEventTime = r.U16();                                                             // ~1/1024 s
        }

        return new(powerW, crankRevolutions, crankEventTime);
    }
}
