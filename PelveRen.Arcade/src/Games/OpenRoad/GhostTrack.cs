/*
 * Stores a ride as the cumulative distance at each whole second. It can answer distance at a time,
 * time at a distance, and speed by interpolating between those samples. For storage, each sample
 * becomes a delta in tenths of a metre, written as two little-endian bytes. The text is the
 * result, a semicolon, and Base64; Parse rebuilds the samples by summing the deltas.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>A finished ride as the distance covered at each whole second, serialized as
/// 16-bit steps of 10 cm to keep submissions small.</summary>
public sealed class GhostTrack
{
    private readonly List<float> _metres = new();

    public IReadOnlyList<float> Metres => _metres;
    /// <summary>The ride's finishing time in seconds.</summary>
    public double Result { get; set; }

    /// <summary>
    /// Fills every slot up to floor(time) with the current distance. For example, with 3 samples
    /// and time 5.2, indexes 3 to 5 all get this value. Negative distances are stored as 0.
    /// </summary>
    public void Record(double time, double metres)
    {
        while (_metres.Count <= time) _metres.Add((float)Math.Max(0, metres));
    }

    public double At(double time)
    {
        if (_metres.Count == 0) return 0;
        if (time <= 0) return _metres[0];
        int second = (int)time;
        if (second >= _metres.Count - 1) return _metres[^1];
        // Linear interpolation between neighbouring seconds. For example, with 10 m at second 2
        // and 16 m at second 3, time 2.5 gives 13.
        return _metres[second] + (_metres[second + 1] - _metres[second]) * (time - second);
    }

    /// <summary>When the ghost reached this distance, or null outside the recorded ride.</summary>
    public double? TimeAt(double metres)
    {
        if (_metres.Count == 0 || metres < _metres[0] || metres > _metres[^1]) return null;
        // Binary search for the first sample that is at least the requested distance.
        int low = 0, high = _metres.Count - 1;
        while (low < high)
        {
            int middle = (low + high) / 2;
            if (_metres[middle] >= metres) high = middle;
            else low = middle + 1;
        }
        if (low == 0) return 0;
        double before = _metres[low - 1], after = _metres[low];
        // For samples [0, 5, 12] and 8 m, low is 2, which gives 1 + 3/7 ≈ 1.43 s. On a flat pair,
        // the result is low itself.
        return low - 1 + (after > before ? (metres - before) / (after - before) : 1);
    }

    /// <summary>
    /// A centred one-second difference, in metres per second.
    /// </summary>
    public double SpeedAt(double time) => At(time + 0.5) - At(time - 0.5);

    public string Serialize()
    {
        var bytes = new byte[_metres.Count * 2];
        int previous = 0;
        for (int i = 0; i < _metres.Count; i++)
        {
            // The delta is taken from the running encoded total, so rounding does not build up.
            // Values are clamped, so a falling distance encodes as 0 and a single step can be at
            // most 6553.5 m.
            int value = Math.Clamp((int)Math.Round(_metres[i] * 10) - previous, 0, 65535);
            previous += value;
            bytes[i * 2] = (byte)value;
            bytes[i * 2 + 1] = (byte)(value >> 8);
        }
        return Result.ToString("0.###", CultureInfo.InvariantCulture) + ";" + Convert.ToBase64String(bytes);
    }

    public static GhostTrack? Parse(string text)
    {
        int split = text.IndexOf(';');
        if (split < 0 || !double.TryParse(text[..split], NumberStyles.Float, CultureInfo.InvariantCulture, out double result)) return null;
        byte[] bytes;
        try { bytes = Convert.FromBase64String(text[(split + 1)..]); }
        catch (FormatException) { return null; }
        var track = new GhostTrack { Result = result };
        int metres = 0;
        // A trailing odd byte is ignored. The integer sum is divided by 10 to give metres again.
        for (int i = 0; i + 1 < bytes.Length; i += 2) { metres += bytes[i] | (bytes[i + 1] << 8); track._metres.Add(metres / 10f); }
        return track;
    }
}
