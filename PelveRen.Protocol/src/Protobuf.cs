/*
 * Parse walks a protobuf wire-format buffer, splitting each key varint into field number and wire
 * type and decoding varint, fixed64, length-delimited and fixed32 payloads into ProtoField records
 * in buffer order. On a truncated payload or an unhandled wire type it stops and returns the
 * fields read so far. ZigZag turns a zigzag-encoded varint back into a signed int.
 */
namespace PelveRen.Protocol;

/// <summary>
/// Just enough protobuf wire-format reading for Zwift Ride keypad reports.
/// Unknown and malformed fields are skipped, never fatal.
/// </summary>
public static class Protobuf
{
    public static List<ProtoField> Parse(ReadOnlySpan<byte> data)
    {
        var fields = new List<ProtoField>();
        var pos = 0;
        while (pos < data.Length)
        {
            if (!TryVarint(data, ref pos, out var key))
            {
                break;
            }

            // The low three bits of the key are the wire type and the rest is the field number, so
            // key 0x08 is field 1, wire type 0.
            var number = (int)(key >> 3);
            var wireType = (int)(key & 7);
            switch (wireType)
            {
                case 0:
                    if (!TryVarint(data, ref pos, out var value))
                    {
                        return fields;
                    }

                    fields.Add(new ProtoField(number, wireType, value, null));
                    break;
                case 1:
                    if (pos + 8 > data.Length)
                    {
                        return fields;
                    }

                    fields.Add(new ProtoField(number, wireType, BitConverter.ToUInt64(data.Slice(pos, 8)), null));
                    pos += 8;
                    break;
                case 2:
                    // The length is checked as a ulong against the remaining bytes before the int
                    // cast, so an oversized length returns early instead of slicing past the end.
                    if (!TryVarint(data, ref pos, out var length) || length > (ulong)(data.Length - pos))
                    {
                        return fields;
                    }

                    // For length-delimited fields Varint holds the length and Bytes a copy of the
                    // payload.
                    fields.Add(new ProtoField(number, wireType, length, data.Slice(pos, (int)length).ToArray()));
                    pos += (int)length;
                    break;
                case 5:
                    if (pos + 4 > data.Length)
                    {
                        return fields;
                    }

                    fields.Add(new ProtoField(number, wireType, BitConverter.ToUInt32(data.Slice(pos, 4)), null));
                    pos += 4;
                    break;
                default:
                    return fields;
            }
        }

        return fields;
    }

    /// <summary>
    /// Zigzag maps 0,1,2,3,4 to 0,-1,1,-2,2; for v=3, (3&gt;&gt;1)=1 XOR -1 gives -2.
    /// </summary>
    public static int ZigZag(ulong v) => (int)(v >> 1) ^ -(int)(v & 1);

    private static bool TryVarint(ReadOnlySpan<byte> data, ref int pos, out ulong value)
    {
        value = 0;
        // Each byte adds its low seven bits, least significant group first, while bit 0x80 means
        // more follow; bytes 0xAC 0x02 give 44 + 2·128 = 300. After ten bytes or at the buffer end
        // it returns false, with pos already advanced.
        for (var shift = 0; shift < 64 && pos < data.Length; shift += 7)
        {
            var b = data[pos++];
            value |= (ulong)(b & 0x7F) << shift;
            if ((b & 0x80) == 0)
            {
                return true;
            }
        }

        return false;
    }
}
