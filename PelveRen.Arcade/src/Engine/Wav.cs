/*
 * Walks the RIFF chunks of a WAV file, keeping the "fmt " fields and decoding at the first "data"
 * chunk: mono PCM16 is returned as a copy of the chunk bytes, mono IMA ADPCM (format 17) goes
 * through ImaAdpcm, and anything else gives null.
 */
using System;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// Minimal WAV reader for the sound files. PCM16 and IMA ADPCM are
/// decoded to PCM16; anything else is skipped.
/// </summary>
public static class Wav
{
    /// <summary>Decodes a WAV file to (mono PCM16 samples, sample rate), or null when unsupported.</summary>
    public static (byte[] Pcm, int Rate)? Decode(byte[] file)
    {
        // Only the first byte and byte 8 are checked, not the full "RIFF" and "WAVE" tags.
        if (file.Length < 44 || file[0] != 'R' || file[8] != 'W')
            return null;
        // These defaults stand until a "fmt " chunk is read, so a "data" chunk that comes first
        // sees format 0 and returns null; offset 12 skips the RIFF header.
        int format = 0, channels = 1, rate = 22050, blockAlign = 0, bits = 16, extra = 0, offset = 12;
        while (offset + 8 <= file.Length)
        {
            string id = System.Text.Encoding.ASCII.GetString(file, offset, 4);
            int size = BitConverter.ToInt32(file, offset + 4), start = offset + 8;
            // A negative or overlong size is cut to the rest of the file, so a truncated data
            // chunk still decodes what is there.
            if (size < 0 || start + size > file.Length)
                size = file.Length - start;
            if (id == "fmt ")
            {
                format = BitConverter.ToUInt16(file, start);
                channels = BitConverter.ToUInt16(file, start + 2);
                rate = BitConverter.ToInt32(file, start + 4);
                blockAlign = BitConverter.ToUInt16(file, start + 12);
                bits = BitConverter.ToUInt16(file, start + 14);
                // For ADPCM this extension field holds samples per block; without it extra stays 0
                // and ImaAdpcm derives the count.
                if (size >= 22)
                    extra = BitConverter.ToUInt16(file, start + 18);
            }
            else if (id == "data")
            {
                if (channels != 1)
                    return null;
                if (format == 1 && bits == 16)
                    return (file[start..(start + size)], rate);
                if (format == 17)
                    return (ImaAdpcm(file, start, size, blockAlign, extra), rate);
                return null;
            }
            // Chunks are padded to an even length, so an odd size skips one more byte.
            offset = start + size + (size & 1);
        }
        return null;
    }

    /// <summary>
    /// IMA ADPCM: each block starts with the true sample and predictor index, then
    /// every byte carries two 4-bit steps. The 89-entry step table and the index
    /// adjustment per value are the fixed tables defined by the IMA specification.
    /// </summary>
    private static byte[] ImaAdpcm(byte[] file, int start, int length, int blockAlign, int samplesPerBlock)
    {
        if (blockAlign <= 4)
            return [];
        if (samplesPerBlock <= 0)
            samplesPerBlock = (blockAlign - 4) * 2 + 1;
        // Rounds up so a short final block still has room in the buffer.
        int blocks = (length + blockAlign - 1) / blockAlign;
        var pcm = new byte[blocks * samplesPerBlock * 2];
        int written = 0;
        void Add(short sample) { pcm[written++] = (byte)sample; pcm[written++] = (byte)(sample >> 8); }
        // A trailing piece shorter than the 4-byte block header is dropped.
        for (int block = start; block + 4 <= start + length; block += blockAlign)
        {
            int end = Math.Min(block + blockAlign, start + length);
            int sample = BitConverter.ToInt16(file, block);
            // Byte 2 is the step-table index, clamped to the table's 89 entries.
            int index = Math.Clamp((int)file[block + 2], 0, 88);
            Add((short)sample);
            int count = 1, at = block + 4;
            while (at < end && count < samplesPerBlock)
            {
                for (int nibble = 0; nibble < 2 && count < samplesPerBlock; count++, nibble++)
                {
                    // The low nibble is decoded before the high one.
                    int code = nibble == 0 ? file[at] & 0x0F : file[at] >> 4;
                    int step = Steps[index];
                    // With step 16 and code 5 (bits 4 and 1), diff = 2 + 4 + 16 = 22.
                    int diff = step >> 3;
                    if ((code & 1) != 0) diff += step >> 2;
                    if ((code & 2) != 0) diff += step >> 1;
                    if ((code & 4) != 0) diff += step;
                    sample = Math.Clamp((code & 8) != 0 ? sample - diff : sample + diff, short.MinValue, short.MaxValue);
                    index = Math.Clamp(index + IndexMoves[code & 7], 0, 88);
                    Add((short)sample);
                }
                at++;
            }
        }
        // The buffer is trimmed when short blocks gave fewer samples than sized for.
        return written == pcm.Length ? pcm : pcm[..written];
    }

    static readonly int[] IndexMoves = [-1, -1, -1, -1, 2, 4, 6, 8];

    static readonly int[] Steps =
    [
        7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66, 73, 80,
        88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449, 494, 544,
        598, 658, 724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066, 2272, 2499, 2749,
        3024, 3327, 3660, 4026, 4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635,
        13899, 15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767,
    ];
}
