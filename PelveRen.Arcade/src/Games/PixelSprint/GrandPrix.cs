using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>
/// A Grand Prix: a short series of races over a shuffled sample of tracks,
/// scored ATP-style (points per finishing position), won by the rider with the
/// most points afterward. Opponents are created once for the whole series and
/// race every leg.
/// </summary>
public sealed class GrandPrix
{
    /// <summary>Points for finishing positions 1-6; lower positions score nothing.</summary>
    public static readonly int[] Points = [10, 7, 5, 3, 2, 1];

    double _playerEnergy, _playerTime;

    public IReadOnlyList<int> TrackOrder { get; }
    public IReadOnlyList<OpponentSpec> Opponents { get; }

    /// <summary>Index of the current race (0-based); equals the count of completed races.</summary>
    public int RaceNumber { get; private set; }
    public int RaceCount => TrackOrder.Count;
    public bool IsLastRace => RaceNumber >= RaceCount - 1;

    /// <summary>Player's peak power across the whole GP.</summary>
    public int PlayerMaxWatts { get; private set; }
    /// <summary>
    /// Weighted by time: 200 W for 600 s plus 300 W for 300 s averages 233 W.
    /// </summary>
    public double PlayerAverageWatts => _playerTime > 0 ? _playerEnergy / _playerTime : 0;
    /// <summary>Player's total time across recorded races (seconds).</summary>
    public double PlayerSeconds => _playerTime;
    public double PlayerKiloJoules => _playerEnergy / 1000;

    /// <summary>The player's power history across all recorded races.</summary>
    public List<float> PlayerHistory { get; } = [];

    readonly Dictionary<string, int> _points = [], _wins = [];

    public GrandPrix(SprintSettings settings, Random rng)
    {
        // A random shuffle, then the first Races tracks. If Races exceeds the track count, every
        // track is used once and RaceCount is smaller.
        TrackOrder = Enumerable.Range(0, Tracks.All.Count).OrderBy(_ => rng.Next())
            .Take(settings.Races).ToList();
        // Consumes rng after the shuffle, so the same seed gives the same tracks and opponents
        // only in this order.
        Opponents = RaceSetup.CreateOpponents(settings, rng);
        // "YOU" is the player's key. Every name in a result must be one of these keys, or Record
        // throws.
        foreach (var name in Opponents.Select(o => o.Name).Append(SprintRules.PlayerName))
        {
            _points[name] = 0; _wins[name] = 0;
        }
    }

    public RaceSetup CurrentRace(SprintSettings settings) => new()
    {
        Settings = settings,
        TrackIndex = TrackOrder[RaceNumber],
        Opponents = Opponents,
        GrandPrix = this
    };

    /// <summary>
    /// Positions are 1-based: 3rd scores 5, and 7th or lower scores 0.
    /// </summary>
    public static int PointsFor(int position) => position <= Points.Length ? Points[position - 1] : 0;

    public void Record(RaceResult result)
    {
        foreach (var row in result.Rows)
        {
            _points[row.Name] += PointsFor(row.Position);
            if (row.Position == 1) _wins[row.Name]++;
        }
        var p = result.PlayerPower;
        // Average times elapsed gives joules, so longer races weigh more in the series average.
        _playerEnergy += p.Average * p.Elapsed;
        _playerTime += p.Elapsed;
        PlayerMaxWatts = Math.Max(PlayerMaxWatts, p.Max);
        PlayerHistory.AddRange(p.History);
    }

    /// <summary>
    /// Call this after Record. CurrentRace indexes TrackOrder by RaceNumber, so it throws once
    /// advanced past the last race.
    /// </summary>
    public void Advance() => RaceNumber++;

    /// <summary>Standings: points desc, wins desc, player before equal opponents.</summary>
    public IReadOnlyList<(string Name, Color Color, bool IsYou, int Points, int Wins)> Standings() =>
        Opponents.Select(o => (o.Name, o.Color, false))
            .Append((SprintRules.PlayerName, SprintRules.PlayerColor, true))
            .Select(e => (e.Item1, e.Item2, e.Item3, Points: _points[e.Item1], Wins: _wins[e.Item1]))
            .OrderByDescending(e => e.Points).ThenByDescending(e => e.Wins)
            .ThenBy(e => e.Item3 ? 0 : 1)
            .ToList();
}
