namespace PelveRen.Arcade.Games.SkyRings;

/// <summary>Repeatable randomness for building scenery: the same cell and seed always give the
/// same number, on every machine, so a course or a road looks the same each time.</summary>
public static class Noise
{
    /// <summary>A number in [0, 1) for a grid cell.</summary>
    public static float Cell(int x, int y, int seed)
    {
        unchecked
        {
            var h = (uint)x * 0x8DA6B343u ^ (uint)y * 0xD8163841u ^ (uint)seed * 0xCB1AB31Fu;
            h ^= h >> 15;
            h *= 0x2C1B3C6Du;
            h ^= h >> 12;
            h *= 0x297A2D39u;
            h ^= h >> 15;
            return (h >> 8) / 16777216f;
        }
    }

    /// <summary>Smooth value noise in [0, 1): the cells' numbers blended across each cell.</summary>
    public static float Value(float x, float y, int seed)
    {
        int ix = (int)MathF.Floor(x), iy = (int)MathF.Floor(y);
        float fx = x - ix, fy = y - iy;
        // Eased, so neighbouring cells meet without a crease.
        fx = fx * fx * (3 - 2 * fx);
        fy = fy * fy * (3 - 2 * fy);
        var top = Lerp(Cell(ix, iy, seed), Cell(ix + 1, iy, seed), fx);
        var bottom = Lerp(Cell(ix, iy + 1, seed), Cell(ix + 1, iy + 1, seed), fx);
        return Lerp(top, bottom, fy);
    }

    /// <summary>Four octaves of <see cref="Value"/>, each twice as fine and half as strong: broad
    /// shapes with detail on them, in [0, 1).</summary>
    public static float Fbm(float x, float y, int seed)
    {
        float sum = 0, weight = 0, amplitude = 1, frequency = 1;
        for (var octave = 0; octave < 4; octave++)
        {
            sum += Value(x * frequency, y * frequency, seed + octave * 101) * amplitude;
            weight += amplitude;
            amplitude *= 0.5f;
            frequency *= 2;
        }
        return sum / weight;
    }

    private static float Lerp(float a, float b, float t) => a + (b - a) * t;
}
