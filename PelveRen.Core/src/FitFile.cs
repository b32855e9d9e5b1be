/*
 * Serialises recorded ride laps into a binary FIT activity and parses such files back into laps.
 * Write emits a definition message for each local message number and then the data rows that use
 * it: file_id, then per lap a start event, one record per sample, an end event and a lap summary,
 * and finally session and activity totals. All message bytes go to a memory stream through Writer
 * and Fields; the 14-byte header and both CRCs are added once the body length is known. Read walks
 * the same layout, keeps the latest definition for each local number, collects record and lap
 * messages, and then splits the records back into laps.
 */
namespace PelveRen.Core;

/// <summary>Writes and reads Activity-type FIT files for recorded rides (laps + records every second, with a power column).</summary>
public static class FitFile
{
    /// <summary>FIT timestamps count seconds since 1989-12-31 UTC, not the Unix epoch.</summary>
    public static readonly DateTime Epoch = new(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Seconds are truncated toward zero, and instants before the epoch clamp to 0; for example,
    /// 1990-01-01 00:00 UTC gives 86400.
    /// </summary>
    public static uint Timestamp(DateTime utc) => (uint)Math.Max(0, (utc - Epoch).TotalSeconds);

    // Base-type codes — the ones we use: enum, uint8, uint16, uint32, uint32z.
    const byte Enum = 0x00, UInt8 = 0x02, UInt16 = 0x84, UInt32 = 0x86, UInt32Z = 0x8C;
    // Global message numbers.
    const ushort FileId = 0, Session = 18, Lap = 19, Record = 20, Event = 21, Activity = 34;

    /// <summary>
    /// The whole ride becomes a single lap that starts at the ride's start.
    /// </summary>
    public static byte[] Write(RideRecorder ride) => Write([new FitLap(ride.Start, ride.Samples)]);

    /// <summary>Writes the laps as one activity: start/stop events and a lap message per lap, record timestamps
    /// counted from each lap's start, distance cumulative across laps.</summary>
    public static byte[] Write(IReadOnlyList<FitLap> laps)
    {
        // At least one lap is needed because the header timestamps read the first and last laps.
        if (laps.Count == 0) throw new ArgumentException("No laps", nameof(laps));
        using MemoryStream body = new();
        Writer w = new(body);
        List<RideSample> all = [.. laps.SelectMany(l => l.Samples)];
        // The activity ends at the last lap's start plus one second per sample. Laps starting at
        // 1000 and 1700, the second with 600 samples, give last = 2300.
        uint first = Timestamp(laps[0].Start), last = Timestamp(laps[^1].Start) + (uint)laps[^1].Samples.Count;
        int seconds = all.Count;
        // Per-lap distances restart at zero, so the total adds each lap's final distance rather
        // than reading the last sample overall.
        double distance = 0; foreach (FitLap l in laps) distance += l.Samples.Count > 0 ? l.Samples[^1].Distance : 0;
        double climbed = 0;
        // Climb is summed within each lap, so the altitude step from one lap's end to the next
        // lap's start is not counted.
        foreach (FitLap l in laps) climbed += Climbed(l.Samples);

        // file_id — type = activity (4); serial 1; created = ride begin
        w.Define(0, FileId, (0, 1, Enum), (1, 2, UInt16), (2, 2, UInt16), (3, 4, UInt32Z), (4, 4, UInt32));
        // Values are written in the same order and sizes as the definition above; a mismatch would
        // shift every later field for any reader.
        w.Data(0, b => { b.U8(4); b.U16(255); b.U16(1); b.U32(1); b.U32(first); });

        // event, record and lap layouts; one lap per split
        w.Define(1, Event, (253, 4, UInt32), (0, 1, Enum), (1, 1, Enum));
        // Local numbers 1 to 3 are defined once before the loop and reused by every lap's data
        // rows.
        w.Define(2, Record, (253, 4, UInt32), (2, 2, UInt16), (3, 1, UInt8), (4, 1, UInt8), (5, 4, UInt32),
                 (6, 2, UInt16), (7, 2, UInt16));
        w.Define(3, Lap, (253, 4, UInt32), (254, 2, UInt16), (0, 1, Enum), (1, 1, Enum), (2, 4, UInt32),
                 (7, 4, UInt32), (8, 4, UInt32), (9, 4, UInt32), (15, 1, UInt8), (16, 1, UInt8), (19, 2, UInt16),
                 (20, 2, UInt16), (25, 1, Enum));

        // Total distance reached before the current lap, so record distances in the file keep
        // rising across laps.
        double offset = 0;
        for (int index = 0; index < laps.Count; index++)
        {
            FitLap lap = laps[index];
            var samples = lap.Samples;
            uint start = Timestamp(lap.Start), end = start + (uint)samples.Count;
            // Each lap is framed by an event at its start timestamp and another at its end.
            w.Data(1, b => { b.U32(start); b.U8(0); b.U8(0); });
            // A record's timestamp is the lap start plus the sample's second offset.
            foreach (RideSample s in samples) { w.Data(2, b => { b.U32(start + (uint)s.Second);
                // Altitude is stored as (m + 500) × 5, so 100 m becomes 3000. The result is capped
                // at 65534 because 65535 is the invalid marker.
                b.U16((ushort)Math.Clamp(Math.Round((s.Altitude + 500) * 5f), 0, 65534));
                // A missing heart rate or cadence is written as 0xFF; Read turns 255 back into
                // null.
                b.U8((byte)(s.HeartRate is { } hr ? Math.Clamp(hr, 1, 254) : 0xFF));
                b.U8((byte)(s.Cadence is { } cad ? Math.Clamp(Math.Round((double)cad), 0, 254) : 0xFF));
                // distance runs on across laps (1/100 m); speed (1/1000 m/s); power (W)
                b.U32((uint)Math.Clamp(Math.Round((offset + s.Distance) * 100.0), 0, 4294967294.0));
                b.U16((ushort)Math.Clamp(Math.Round(s.Speed * 1000f), 0, 65534));
                b.U16((ushort)Math.Clamp(Math.Round((double)s.Watts), 0, 65534)); }); }
            w.Data(1, b => { b.U32(end); b.U8(0); b.U8(4); });
            // A lap with no samples contributes zero distance and leaves the offset unchanged.
            double lapDistance = samples.Count > 0 ? samples[^1].Distance : 0;
            var (hrAvg, hrMax) = Heart(samples); var (avgPower, maxPower) = Power(samples);
            // The lap is stamped at its end, indexed by its position, and records its start time
            // in field 2, which Read uses to bound the lap.
            w.Data(3, b => { b.U32(end); b.U16((ushort)index); b.U8(9); b.U8(1); b.U32(start);
                // Elapsed and timer time are both one second per sample, in milliseconds.
                b.U32((uint)samples.Count * 1000); b.U32((uint)samples.Count * 1000); // elapsed + timer
                b.U32((uint)Math.Round(lapDistance * 100));
                b.U8(hrAvg); b.U8(hrMax); b.U16(avgPower); b.U16(maxPower);
                b.U8(2); });
            offset += lapDistance;
        }
        // Session heart and power figures are recomputed over every sample, not averaged from the
        // lap values.
        var (allHrAvg, allHrMax) = Heart(all); var (allAvg, allMax) = Power(all);
        var cads = all.Where(s => s.Cadence is not null).Select(s => s.Cadence!.Value).ToList();
        // Only samples with a cadence count; if none have one, the invalid marker 0xFF is written.
        byte cadAvg = cads.Count > 0 ? (byte)Math.Clamp(Math.Round(cads.Average()), 0, 254) : (byte)0xFF;
        // session
        w.Define(4, Session, (253, 4, UInt32), (254, 2, UInt16), (0, 1, Enum), (1, 1, Enum), (2, 4, UInt32),
                 (5, 1, Enum), (6, 1, Enum), (7, 4, UInt32), (8, 4, UInt32), (9, 4, UInt32), (16, 1, UInt8), (17, 1, UInt8),
                 (18, 1, UInt8), (20, 2, UInt16), (21, 2, UInt16), (22, 2, UInt16), (25, 2, UInt16), (26, 2, UInt16));
        // Session elapsed time is (last − first) × 1000 ms and includes any gaps between laps.
        // Timer time counts only samples.
        w.Data(4, b => { b.U32(last); b.U16(0); b.U8(8); b.U8(1); b.U32(first); b.U8(2); b.U8(58);
            b.U32((last - first) * 1000); b.U32((uint)seconds * 1000); b.U32((uint)Math.Round(distance * 100));
            b.U8(allHrAvg); b.U8(allHrMax); b.U8(cadAvg);
            b.U16(allAvg); b.U16(allMax);
            b.U16((ushort)Math.Clamp(Math.Round(climbed), 0, 65534));
            b.U16(0); b.U16((ushort)laps.Count); }); // first lap index, lap count
        // activity — type manual (0), 1 session
        w.Define(5, Activity, (253, 4, UInt32), (0, 4, UInt32), (1, 2, UInt16), (2, 1, Enum), (3, 1, Enum), (4, 1, Enum)); // timer time, num sessions, type, event, event type
        // The activity row repeats the end timestamp and the sample-based timer time and declares
        // one session.
        w.Data(5, b => { b.U32(last); b.U32((uint)seconds * 1000); b.U16(1); b.U8(0); b.U8(26); b.U8(1); });

        // header
        byte[] data = body.ToArray();
        // The file is a 14-byte header, then the body, then a 2-byte CRC.
        byte[] file = new byte[14 + data.Length + 2];
        file[0] = 14; file[1] = 0x20;                                   // header size, protocol version 2.0
        System.Buffers.Binary.BinaryPrimitives.WriteUInt16LittleEndian(file.AsSpan(2), 2132); // profile version 21.32
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(file.AsSpan(4), (uint)data.Length);
        ".FIT"u8.CopyTo(file.AsSpan(8));
        // The header CRC covers the first 12 header bytes. The trailing CRC covers the full
        // header, including its own CRC, plus the body.
        System.Buffers.Binary.BinaryPrimitives.WriteUInt16LittleEndian(file.AsSpan(12), Crc(file.AsSpan(0, 12)));
        data.CopyTo(file, 14);
        System.Buffers.Binary.BinaryPrimitives.WriteUInt16LittleEndian(file.AsSpan(14 + data.Length), Crc(file.AsSpan(0, 14 + data.Length)));
        return file;
    }

    static double Climbed(IReadOnlyList<RideSample> samples)
    {
        double climbed = 0;
        // Only rises count: altitudes 100, 102, 101, 104 give 2 + 3 = 5.
        for (int i = 1; i < samples.Count; i++) climbed += Math.Max(0, samples[i].Altitude - samples[i - 1].Altitude);
        return climbed;
    }

    static (byte avg, byte max) Heart(IReadOnlyList<RideSample> samples)
    {
        var heart = samples.Where(s => s.HeartRate is not null).Select(s => s.HeartRate!.Value).ToList();
        // Only samples with a heart rate count; with none, both values are 0xFF. Values are
        // clamped to 1–254 so they never equal the invalid marker.
        return heart.Count == 0 ? ((byte)0xFF, (byte)0xFF) : ((byte)Math.Clamp(Math.Round(heart.Average()), 1, 254), (byte)Math.Clamp(heart.Max(), 1, 254));
    }

    /// <summary>
    /// The power average includes every sample, zeros included, and an empty list gives 0 for both
    /// values.
    /// </summary>
    static (ushort avg, ushort max) Power(IReadOnlyList<RideSample> samples) => samples.Count == 0 ? ((ushort)0, (ushort)0)
        : ((ushort)Math.Round(samples.Average(s => s.Watts)), (ushort)Math.Round(samples.Max(s => s.Watts)));

    /// <summary>Laps from a .fit file written by <see cref="Write(IReadOnlyList{FitLap})"/>, each with its records;
    /// null if it isn't one. Record seconds are counted from each lap's start again.</summary>
    public static IReadOnlyList<FitLap>? Read(byte[] file)
    {
        try
        {
            int offset, dataEnd;
            // The header length comes from byte 0 and must be at least 12, and the ".FIT" tag must
            // sit at bytes 8–11. Neither CRC is checked.
            if (file.Length < 16 || file[0] < 12 || !file.AsSpan(8, 4).SequenceEqual(".FIT"u8)) return null;
            // dataEnd is the header length plus the body size stored at bytes 4–7.
            offset = file[0]; dataEnd = offset + (int)System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(4));
            if (dataEnd > file.Length) return null;
            Dictionary<int, (ushort global, (byte field, byte size)[] fields)> defs = [];
            List<(uint start, RideSample s)> samples = [];   // FIT record timestamp (file-clock seconds), sample
            List<(uint begin, uint end)> laps = [];          // lap begin/end, file-clock seconds
            while (offset < dataEnd)
            {
                byte header = file[offset];
                // Bit 7 marks a compressed-timestamp header, which Write never emits, so such
                // files are rejected.
                if ((header & 0x80) != 0) return null; // compressed-timestamp messages are not used; bail on what we didn't write
                int local = header & 0x0F;
                if ((header & 0x40) != 0)
                {
                    // Byte offset+1 is skipped. Byte offset+2 gives the byte order, and only
                    // little-endian (0) is accepted because every field read below is
                    // little-endian.
                    if (file[offset + 2] != 0) return null; // big-endian definition
                    ushort global = System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(offset + 3));
                    int count = file[offset + 5];
                    (byte field, byte size)[] fields = new (byte field, byte size)[count];
                    // Each field takes three bytes, but only the number and size are kept. The
                    // base-type byte is ignored, so values are interpreted by size alone.
                    for (int k = 0; k < count; k++) fields[k] = (file[offset + 6 + k * 3], file[offset + 7 + k * 3]);
                    // A later definition with the same local number replaces the earlier one.
                    defs[local] = (global, fields);
                    offset += 6 + count * 3;
                }
                else
                {
                    // A data row whose local number was never defined throws KeyNotFoundException,
                    // which the catch turns into null.
                    var (global, fields) = defs[local];
                    offset++;
                    FieldValues values = new() { Values = [] };
                    foreach (var (field, size) in fields)
                    {
                        values.Values[field] = size switch
                        {
                            1 => file[offset],
                            2 => System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(offset)),
                            4 => System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(offset)),
                            _ => 0 // string/array fields are not used
                        };
                        // Every field advances the offset by its declared size, even when its
                        // value was not decoded, so the next field stays aligned.
                        offset += size;
                    }
                    if (global == Record && values.Values.TryGetValue(253, out uint ts)) // record
                    {
                        uint heart = Get(3, 255, ref values), cadence = Get(4, 255, ref values);
                        // The scales mirror Write: speed is divided by 1000, distance by 100, and
                        // altitude is (v / 5) − 500. An altitude fallback of 2500 decodes to 0 m.
                        samples.Add((ts, new RideSample(0, (float)Get(7, 0, ref values), cadence == 255 ? null : cadence,
                            heart == 255 ? null : (int)heart,
                            Get(6, 0, ref values) / 1000f, Get(5, 0, ref values) / 100.0, Get(2, 2500, ref values) / 5f - 500))); // 0.2 m resolution, -500 m base
                    }
                    else if (global == Lap && values.Values.TryGetValue(2, out uint begin) && values.Values.TryGetValue(253, out uint lapEnd)) // lap
                        laps.Add((begin, lapEnd));
                }
            }
            // The fallback lap begins one second before the first record because lap membership
            // below is tested with a strict greater-than.
            if (laps.Count == 0 && samples.Count > 0) laps.Add((samples[0].start - 1, samples[^1].start)); // a file with no laps: one lap over everything
            List<FitLap> result = [];
            foreach (var (begin, end) in laps)
            {
                // A lap holds records with timestamps after its begin time and up to and including
                // its end time. Laps with no such records are dropped.
                List<(uint start, RideSample s)> inLap = [.. samples.Where(r => r.start > begin && r.start <= end)];
                if (inLap.Count == 0) continue;
                // distances in the file run on across laps, so every lap after the first subtracts the distance reached before it
                double lapOffset = result.Count == 0 ? 0 : samples.Where(r => r.start <= begin).Select(r => r.s.Distance).DefaultIfEmpty(0).Max();
                // Record seconds are rebased to the lap's begin timestamp.
                result.Add(new FitLap(Epoch.AddSeconds(begin),
                    [.. inLap.Select(r => r.s with { Second = (int)(r.start - begin), Distance = Math.Max(0, r.s.Distance - lapOffset) })]));
            }
            // A file with no usable records yields null rather than an empty list.
            return result.Count > 0 ? result : null;
        }
        catch (Exception e) when (e is ArgumentException or IndexOutOfRangeException or KeyNotFoundException) { return null; }
    }

    /// <summary>
    /// Returns the fallback when the row's definition lacked the field.
    /// </summary>
    static uint Get(byte field, uint fallback, ref FieldValues values) => values.Values.TryGetValue(field, out uint v) ? v : fallback;
    struct FieldValues { public Dictionary<byte, uint> Values; }

    /// <summary>The FIT file CRC (16-bit, nibble-at-a-time over the bytes before the checksum).</summary>
    public static ushort Crc(ReadOnlySpan<byte> data)
    {
        ushort crc = 0;
        foreach (byte b in data)
        {
            ushort tmp = CrcTable[crc & 0xF];
            // Each byte is folded in two steps, low nibble first and then high nibble, each
            // shifting the CRC right four bits and mixing in two table entries.
            crc = (ushort)((crc >> 4 & 0x0FFF) ^ tmp ^ CrcTable[b & 0xF]);
            tmp = CrcTable[crc & 0xF];
            crc = (ushort)((crc >> 4 & 0x0FFF) ^ tmp ^ CrcTable[b >> 4 & 0xF]);
        }
        return crc;
    }
    static readonly ushort[] CrcTable = [0, 52225, 55297, 5120, 61441, 15360, 10240, 58369,
        40961, 27648, 30720, 46081, 20480, 39937, 34817, 17408];

    /// <summary>Writes FIT definition messages and the data rows that follow them.</summary>
    sealed class Writer(Stream s)
    {
        public void Define(byte local, ushort global, params (byte field, byte size, byte type)[] fields)
        {
            // Bit 6 set marks a definition message; the low bits carry the local number that later
            // data rows refer to.
            s.WriteByte((byte)(0x40 | local));
            s.WriteByte(0); s.WriteByte(0);          // reserved, little-endian
            s.WriteByte((byte)global); s.WriteByte((byte)(global >> 8));
            s.WriteByte((byte)fields.Length);
            foreach ((byte field, byte size, byte type) in fields) { s.WriteByte(field); s.WriteByte(size); s.WriteByte(type); }
        }
        /// <summary>
        /// A data row starts with just the local number, so its fields must follow in the order and
        /// sizes of that local number's latest definition.
        /// </summary>
        public void Data(byte local, Action<Fields> fill) { s.WriteByte(local); fill(new Fields(s)); }
    }

    /// <summary>Little-endian field writer.</summary>
    readonly struct Fields(Stream s)
    {
        public void U8(byte v) => s.WriteByte(v);
        public void U16(ushort v) { s.WriteByte((byte)v); s.WriteByte((byte)(v >> 8)); }
        /// <summary>
        /// A 32-bit value is written as its low 16 bits and then its high 16 bits, which gives
        /// little-endian byte order.
        /// </summary>
        public void U32(uint v) { U16((ushort)v); U16((ushort)(v >> 16)); }
    }
}

/// <summary>One lap of a FIT activity: when it began, and its records, one a second.</summary>
public sealed record FitLap(DateTime Start, IReadOnlyList<RideSample> Samples);
