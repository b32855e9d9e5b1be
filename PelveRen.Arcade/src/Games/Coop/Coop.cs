/*
 * Stores the tandem co-op setup in a SettingsStore and builds the team of riders who share one
 * bike. CoopSettings.Load reads keys prefixed "coop.", clamps them into range, and uses the
 * profile FTP as the default FTP. Save writes the same keys back and then flushes the store. Team
 * takes the first PlayerCount names, FTPs and colours from the settings and rotates who rides. A
 * lone player is given a shared computer partner instead.
 */
using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Games.Coop;

/// <summary>Tandem setup: how many riders per bike, their FTPs, and how often you trade.</summary>
public sealed class CoopSettings
{
    public const int MaxPlayers = 4;
    public const int MaxNameLength = 10;

    public int PlayerCount = 2;
    public string[] Names = ["PLAYER 1", "PLAYER 2", "PLAYER 3", "PLAYER 4"];
    public int[] Ftps = [200, 200, 200, 200];
    public int Swap = 2;
    public int DemoWatts = 220;

    /// <summary>
    /// Swap is an index into SwapOptions, so 0 gives 0 seconds, which is the per-level option.
    /// </summary>
    public float SwapSeconds => SwapOptions[Swap].Seconds;

    public static readonly (string Label, float Seconds)[] SwapOptions =
    [
        ("EVERY LEVEL", 0),
        ("2 MIN", 120),
        ("3 MIN", 180),
        ("5 MIN", 300),
    ];

    public static readonly Microsoft.Xna.Framework.Color[] Colors =
    [
        new(255, 215, 40),
        new(80, 210, 255),
        new(255, 90, 190),
        new(100, 230, 110),
    ];

    public static CoopSettings Load(SettingsStore s)
    {
        // A rider with no stored coop FTP falls back to the profile FTP rather than to the 200
        // array default.
        int fallbackFtp = Online.PlayerProfile.LoadFtp(s);
        var cs = new CoopSettings
        {
            PlayerCount = Math.Clamp(s.GetInt("coop.players", 2), 1, MaxPlayers),
            Swap = Math.Clamp(s.GetInt("coop.swap", 2), 0, SwapOptions.Length - 1),
            DemoWatts = s.GetInt("coop.demoWatts", 220),
        };

        // All four slots are loaded whatever PlayerCount is, so riders left out of the current
        // count keep their names and FTPs. FTPs are clamped to 50..500, so a stored 600 loads as
        // 500.
        for (int i = 0; i < MaxPlayers; i++)
        {
            cs.Names[i] = s.GetString($"coop.name{i}", cs.Names[i]);
            cs.Ftps[i] = Math.Clamp(s.GetInt($"coop.ftp{i}", fallbackFtp), 50, 500);
        }

        return cs;
    }

    public void Save(SettingsStore s)
    {
        s.Set("coop.players", PlayerCount);
        s.Set("coop.swap", Swap);
        s.Set("coop.demoWatts", DemoWatts);
        for (int i = 0; i < MaxPlayers; i++)
        {
            s.Set($"coop.name{i}", Names[i]);
            s.Set($"coop.ftp{i}", Ftps[i]);
        }

        s.Save();
    }
}

/// <summary>One rider in a tandem: their own FTP and their own power.</summary>
public sealed class CoopPlayer
{
    public CoopPlayer(string name, int ftp, Microsoft.Xna.Framework.Color color)
    {
        Name = name;
        Ftp = ftp;
        Color = color;
        Power = new Core.PowerTracker();
    }

    public string Name { get; }
    public int Ftp { get; }
    public Microsoft.Xna.Framework.Color Color { get; }
    public Core.PowerTracker Power { get; }
}

/// <summary>Riders sharing one bike during a single session, taking turns in order.
/// A lone rider is paired with a computer partner.</summary>
public sealed class Team
{
    public Team(CoopSettings settings)
    {
        Players = Enumerable.Range(0, settings.PlayerCount)
            .Select(i => new CoopPlayer(settings.Names[i], settings.Ftps[i], CoopSettings.Colors[i]))
            .ToList();
    }

    public IReadOnlyList<CoopPlayer> Players { get; }
    public bool ComputerPartner => Players.Count == 1;
    public int RiderIndex { get; private set; }
    /// <summary>
    /// Starts at 1 so player 2 is the first partner. With a single player it is never read, because
    /// Partner returns Computer instead.
    /// </summary>
    public int PartnerIndex { get; private set; } = 1;
    public CoopPlayer Rider => Players[RiderIndex];

    public CoopPlayer Partner => ComputerPartner ? Computer : Players[PartnerIndex];

    private static readonly CoopPlayer Computer = new("CPU", 200, new Microsoft.Xna.Framework.Color(180, 180, 200));

    /// <summary>
    /// With one player this is the current rider again.
    /// </summary>
    public CoopPlayer NextRider => Players[(RiderIndex + 1) % Players.Count];

    public void Swap()
    {
        if (ComputerPartner)
            return;

        // With three riders, rider/partner goes from 0/1 to 1/0, then 2/1, then back to 0/2. Each
        // time, the partner is whoever just got off.
        int previousRider = RiderIndex;
        RiderIndex = (RiderIndex + 1) % Players.Count;
        PartnerIndex = previousRider;
    }

    /// <summary>
    /// Sums human riders only, since Computer is never in Players.
    /// </summary>
    public double TotalKiloJoules => Players.Sum(p => p.Power.KiloJoules);
}
