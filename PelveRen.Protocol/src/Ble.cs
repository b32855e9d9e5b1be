using System;
using System.Linq;

namespace PelveRen.Protocol;

/// <summary>
/// Hex copies the span to an array first because LINQ cannot enumerate a span.
/// </summary>
public static class Ble
{
    /// <summary>Expand a 16-bit SIG UUID to its 128-bit Bluetooth base form.</summary>
    public static Guid Uuid16(ushort id)
        => new($"0000{id:x4}-0000-1000-8000-00805f9b34fb");

    /// <summary>Lowercase hex bytes separated by spaces.</summary>
    public static string Hex(ReadOnlySpan<byte> data)
        => string.Join(' ', data.ToArray().Select(b => b.ToString("x2")));
}
