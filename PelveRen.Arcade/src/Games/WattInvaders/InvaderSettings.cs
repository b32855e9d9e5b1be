using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Games.WattInvaders;

/// <summary>The setup screen's answers that are kept between sessions: the rider's FTP, how many ships
/// they start with (<see cref="LivesOptions"/>), whether the game plays itself (AutoPilot) and the watts
/// the demos pedal at. Every read has a fallback, so missing settings simply mean defaults.</summary>
public sealed class InvaderSettings
{
    public int Ftp = 200;

    /// <summary>An index into <see cref="LivesOptions"/>.</summary>
    public int Lives;

    /// <summary>
    /// Throws if Lives is set outside LivesOptions; Load clamps it, but direct assignment does not.
    /// </summary>
    public int StartLives => LivesOptions[Lives];

    /// <summary>The game steers and shoots by itself.</summary>
    public bool AutoPilot;

    /// <summary>The watts the demos pedal at.</summary>
    public int DemoWatts = 220;

    public static readonly int[] LivesOptions = [3, 5, 0];

    public static InvaderSettings Load(SettingsStore s) => new()
    {
        // The profile's FTP, shared with the other games (and kept by the FTP book when it is automatic).
        Ftp = Math.Clamp(Online.PlayerProfile.LoadFtp(s), 80, 500),
        Lives = Math.Clamp(s.GetInt("invaders.lives", 0), 0, LivesOptions.Length - 1),
        AutoPilot = s.GetBool("invaders.autoPilot", false),
        DemoWatts = s.GetInt("invaders.demoWatts", 220),
    };

    /// <summary>The saved best score.</summary>
    public static int HighScore(SettingsStore s) => s.GetInt("invaders.highScore", 0);

    public void Save(SettingsStore s)
    {
        if (!new Online.FtpBook(s).Auto) s.Set(Online.PlayerProfile.FtpKey, Ftp);
        s.Set("invaders.lives", Lives);
        s.Set("invaders.autoPilot", AutoPilot);
        s.Set("invaders.demoWatts", DemoWatts);
        // One Save after all the Set calls persists the four values together.
        s.Save();
    }

    public static void SaveHighScore(SettingsStore s, int score)
    {
        // Overwrites whatever is stored; nothing here checks that the score is higher.
        s.Set("invaders.highScore", score);
        s.Save();
    }
}
