using System;

namespace PelveRen.Protocol;

/// <summary>
/// Parses the Heart Rate Measurement characteristic (<c>0x2A37</c>).
/// </summary>
public static class HeartRateData
{
    /// <summary>Parse the Heart Rate Measurement characteristic; BPM, or null for a nonsense reading.</summary>
    public static int? Parse(ReadOnlySpan<byte> value)
    {
        if (value.Length < 2) return null;
        // Flag bit 0 selects a UINT16 rate; otherwise the rate is the single byte after the flags.
        var is16Bit = (value[0] & 0x01) != 0;
        if (is16Bit && value.Length < 3) return null;
        var bpm = is16Bit
            ? System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(value[1..])
            : (int)value[1];
        // Zero and anything 255 or above return null, so every 16-bit reading above 254 is
        // dropped.
        return bpm is > 0 and < 255 ? bpm : null;
    }
}
