/*
 * Reads little-endian integers forward through a span by moving a cursor; callers test Has first,
 * as reads check nothing beyond span indexing.
 */
using System;
using System.Buffers.Binary;

namespace PelveRen.Protocol;

internal ref struct ByteReader
{
    private readonly ReadOnlySpan<byte> _data;
    private int _pos;

    public ByteReader(ReadOnlySpan<byte> data) => _data = data;

    public bool Has(int n) => _pos + n <= _data.Length;
    public byte U8() => _data[_pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(_data[_pos..]); _pos += 2; return v; }
    public short S16() { var v = BinaryPrimitives.ReadInt16LittleEndian(_data[_pos..]); _pos += 2; return v; }
    /// <summary>
    /// Assembles three bytes low first, so bytes 10 27 00 give 0x002710 = 10000.
    /// </summary>
    public int U24() { var v = _data[_pos] | (_data[_pos + 1] << 8) | (_data[_pos + 2] << 16); _pos += 3; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(_data[_pos..]); _pos += 4; return v; }
    public void Skip(int n) => _pos += n;
}
