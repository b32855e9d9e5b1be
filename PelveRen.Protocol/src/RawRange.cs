using System;

namespace PelveRen.Protocol;

/// <summary>
/// A raw range read from a trainer's supported range characteristic: minimum and maximum
/// (SINT16) followed by the increment (UINT16).
/// </summary>
public readonly record struct RawRange(int Min, int Max, int Increment)
{
    /// <summary>
    /// All six bytes are needed. Min and Max are signed, so 0xFFFF reads as -1, while Increment
    /// reads it as 65535.
    /// </summary>
    public static RawRange? Parse(ReadOnlySpan<byte> data)
    {
        var r = new ByteReader(data);
        return r.Has(6) ? new RawRange(r.S16(), r.S16(), r.U16()) : null;
    }
}
