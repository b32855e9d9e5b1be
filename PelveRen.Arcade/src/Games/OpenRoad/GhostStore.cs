using System;
using System.Linq;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// Portable personal bests. Every ride that beats the stored best keeps its ghost, LRU-pruned
/// to <see cref="MaxGhosts"/>, stored through the ordinary <see cref="SettingsStore"/>.
/// </summary>
public sealed class GhostStore
{
    public const int MaxGhosts = 12;

    public static string Key(RideSettings s, int seed) => $"{seed}-{Leaderboards.RideKey(s)}";

    public GhostTrack? Load(RideSettings s, int seed) => Load(Key(s, seed));
    /// <summary>
    /// An empty stored value counts as no ghost.
    /// </summary>
    public GhostTrack? Load(string key) =>
        Settings.GetString("ghost." + key, "") is { Length: > 0 } raw ? GhostTrack.Parse(raw) : null;

    /// <summary>Whether <paramref name="track"/> beats <paramref name="best"/>; a timed ride wants
    /// MORE distance, everything else wants lower elapsed time.</summary>
    public static bool Beats(GhostTrack track, GhostTrack? best, bool timed) =>
        best is null || (timed ? track.Result > best.Result : track.Result < best.Result);

    /// <summary>Offers a finished ride's ghost; returns whether it became the new personal best.</summary>
    public bool Offer(RideSettings s, int seed, GhostTrack track) => Offer(Key(s, seed), track, s.Goal == RideGoal.Time);

    public bool Offer(string key, GhostTrack track, bool timed)
    {
        // A missing best always loses, so a route's first ride is always kept.
        if (!Beats(track, Load(key), timed)) return false;
        // The index lists keys least recently improved first; removing this key and re-adding it
        // at the end makes it newest, so pruning evicts from the front.
        var keys = Settings.GetString(IndexKey, "").Split('|', StringSplitOptions.RemoveEmptyEntries)
            .Where(k => k != key).ToList();
        keys.Add(key);
        // With twelve stored, a thirteenth new key evicts keys[0].
        while (keys.Count > MaxGhosts)
        {
            Settings.Remove("ghost." + keys[0]);
            keys.RemoveAt(0);
        }
        Settings.Set("ghost." + key, track.Serialize());
        Settings.Set(IndexKey, string.Join('|', keys));
        Settings.Save();
        return true;
    }

    private readonly SettingsStore Settings;
    private const string IndexKey = "ghost.index";
    public GhostStore(SettingsStore settings) { Settings = settings; }
}
