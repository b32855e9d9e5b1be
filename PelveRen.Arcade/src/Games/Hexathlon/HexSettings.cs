/*
 * Holds the meet options and moves them to and from a SettingsStore. Load reads each key with a
 * default and clamps FTP to 80–500 W and the rival to 60–250 percent. Save writes the options back
 * and persists the store.
 */
using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>Settings for the six-event meet.</summary>
public sealed class HexSettings
{
    public int Ftp = 200;
    public int RivalPercent = 130;
    public bool Qualifying = true;
    public bool AutoTechnique;
    public int DemoWatts = 300;
    /// <summary>
    /// Rival strength as a multiplier; 130 percent gives 1.3.
    /// </summary>
    public double RivalFraction => RivalPercent / 100.0;

    public static HexSettings Load(SettingsStore s) => new()
    {
        Ftp = Math.Clamp(Online.PlayerProfile.LoadFtp(s), 80, 500),
        RivalPercent = Math.Clamp(s.GetInt("hex.rival", 130), 60, 250),
        Qualifying = s.GetBool("hex.qualifying", true),
        AutoTechnique = s.GetBool("hex.autoTechnique", false),
        DemoWatts = s.GetInt("hex.demoWatts", 300),
    };

    public void Save(SettingsStore s)
    {
        // FTP is stored here only when it is not set automatically.
        if (!new Online.FtpBook(s).Auto)
            s.Set("profile.ftp", Ftp);
        s.Set("hex.rival", RivalPercent);
        s.Set("hex.qualifying", Qualifying);
        s.Set("hex.autoTechnique", AutoTechnique);
        s.Set("hex.demoWatts", DemoWatts);
        s.Save();
    }

    /// <summary>
    /// Returns 0 when no best has been stored.
    /// </summary>
    public static int HighScore(SettingsStore s) => s.GetInt("hex.highScore", 0);

    public static void SaveHighScore(SettingsStore s, int points)
    {
        // Overwrites whatever is stored; comparing against the old best is left to the caller.
        s.Set("hex.highScore", points);
        s.Save();
    }
}
