using System;

namespace PelveRen.Protocol;

/// <summary>
/// One notification from Indoor Bike Data (<c>0x2AD2</c>). No opcode or service
/// header, flags then fields in ascending bit order, lowest bit first. Flag bit 0 set
/// means <b>"More Data"</b>, so here the speed field is ABSENT; the check reads inverted on
/// purpose. Total elapsed time is bit <c>0x0800</c> not <c>0x0400</c>. Speed, cadence, the
/// cumulative distance, resistance level, power, heart rate and elapsed time are kept.
/// </summary>
public sealed record IndoorBikeData
{
    /// <summary>Instantaneous speed; the UINT16 is 0.01 km/h.</summary>
    public double? SpeedKmh { get; init; }

    /// <summary>Instantaneous cadence; the UINT16 is 0.5 rev/min.</summary>
    public double? CadenceRpm { get; init; }

    /// <summary>Total distance in metres (UINT24, bit <c>0x0010</c>).</summary>
    public int? DistanceM { get; init; }

    /// <summary>Resistance level (SINT16).</summary>
    public int? ResistanceLevel { get; init; }

    /// <summary>Instantaneous power in watts (SINT16).</summary>
    public int? PowerW { get; init; }

    /// <summary>Heart rate as reported by the trainer.</summary>
    public int? HeartRateBpm { get; init; }

    /// <summary>Total elapsed session time in seconds.</summary>
    public int? ElapsedS { get; init; }

    /// <summary>
    /// Returns null only when the two flag bytes are missing. Each field is read only when its flag
    /// is set and its bytes are present.
    /// </summary>
    public static IndoorBikeData? Parse(ReadOnlySpan<byte> data)
    {
        var r = new ByteReader(data);
        if (!r.Has(2)) return null;

        // Field offsets depend on every earlier set flag, so the checks below must keep ascending
        // bit order, and every present field must be skipped even if unused.
        var flags = r.U16();
        double? speedKmh = null, cadenceRpm = null;
        int? distanceM = null, resistanceLevel = null, powerW = null, heartRateBpm = null, elapsedS = null;

        // A raw 2550 gives 25.5 km/h.
        if ((flags & 0x0001) == 0 && r.Has(2)) speedKmh = r.U16() / 100.0;   // ~0.01 km/h
        if ((flags & 0x0002) != 0 && r.Has(2)) r.Skip(2);                     // average speed, skipped
        // A raw 181 gives 90.5 rpm.
        if ((flags & 0x0004) != 0 && r.Has(2)) cadenceRpm = r.U16() / 2.0;    // ~0.5 rev/min
        if ((flags & 0x0008) != 0 && r.Has(2)) r.Skip(2);                     // skip: average cadence
        if ((flags & 0x0010) != 0 && r.Has(3)) distanceM = r.U24();
        if ((flags & 0x0020) != 0 && r.Has(2)) resistanceLevel = r.S16();    // signed SINT16
        if ((flags & 0x0040) != 0 && r.Has(2)) powerW = r.S16();
        if ((flags & 0x0080) != 0 && r.Has(2)) r.Skip(2);                     // skip: average power
        if ((flags & 0x0100) != 0 && r.Has(5)) r.Skip(5);                     // skip: expended energy
        // Heart rate here is one unsigned byte, so 0 to 255.
        if ((flags & 0x0200) != 0 && r.Has(1)) heartRateBpm = r.U8();
        if ((flags & 0x0400) != 0 && r.Has(1)) r.Skip(1);                     // skip: metabolic equivalent
        // A UINT16 caps elapsed time at 65535 s, about 18.2 hours.
        if ((flags & 0x0800) != 0 && r.Has(2)) elapsedS = r.U16();

        return new IndoorBikeData
        {
            SpeedKmh = speedKmh, CadenceRpm = cadenceRpm,
            DistanceM = distanceM, ResistanceLevel = resistanceLevel,
            PowerW = powerW, HeartRateBpm = heartRateBpm, ElapsedS = elapsedS,
        };
    }
}
