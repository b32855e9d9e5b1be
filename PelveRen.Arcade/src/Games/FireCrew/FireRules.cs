namespace PelveRen.Arcade.Games.FireCrew;

public static class FireRules
{
    public const float Gravity = 300f;
    /// <summary>Where the hose nozzle sits.</summary>
    public const float NozzleX = 108f;
    public const float NozzleY = 200f;

    public const int Ground = 236;
    public const int Cols = 5;
    /// <summary>Water speed for a given fraction of FTP; zero below a quarter.</summary>
    public static float WaterSpeed(double ftpFraction)
    {
        if (ftpFraction < 0.25) return 0;
        // 0.25 gives 150 and 1.0 gives 340. The rise continues past full FTP up to the 470 cap,
        // reached near 1.51.
        return (float)Math.Min(470, 150 + (190 * (ftpFraction - 0.25) / 0.75));
    }
    public const int CellW = 46;
    public const int CellH = 36;
    public const int BuildingLeft = 238;
    public const float ParticlesPerSecond = 60f;

    public const float WaterPerDrop = 0.03f;

    /// <summary>
    /// Integer halving: levels 0–1 give 3 floors, 2–3 give 4, capped at 6 from level 6.
    /// </summary>
    public static int Floors(int level) => Math.Min(3 + level / 2, 6);
}
