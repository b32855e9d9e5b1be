namespace PelveRen.Arcade.Games.SkyRings;

/// <summary>The ground the rings course flies over: a flat valley floor round a winding river,
/// rising to hills and, far out, peaks above the themes' snow lines. x is across the valley,
/// distance along it.</summary>
public static class Landscape
{
    /// <summary>Where the river runs across the valley at this distance; it stays on the flat floor.</summary>
    public static float RiverX(float distance) =>
        22f * MathF.Sin(distance / 310f) + 10f * MathF.Sin(distance / 123f + 1f);

    public static float Height(float x, float distance, int seed)
    {
        var side = MathF.Abs(x);
        // 0 on the valley floor (out to 60), 1 from 340 out, eased between.
        var t = Math.Clamp((side - 60f) / 280f, 0f, 1f);
        var rise = t * t * (3 - 2 * t);
        var hills = Noise.Fbm(x / 150f, distance / 150f, seed);
        // Gentle swells on the floor's edges, then hills of 60 to 330.
        var swell = Noise.Value(x / 30f, distance / 30f, seed + 3) * 2.5f * Math.Clamp((side - 45f) / 40f, 0f, 1f);
        return rise * (60f + 270f * hills) + swell;
    }
}
