using PelveRen.Core;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>Everything needed to start one race (a single race or one GP leg):
/// settings, track, and the opponents' liveries and targets.</summary>
public sealed record OpponentSpec(string Name, Color Color, int TargetWatts);

public sealed class RaceSetup
{
    public required SprintSettings Settings { get; init; }
    public required int TrackIndex { get; init; }
    public required IReadOnlyList<OpponentSpec> Opponents { get; init; }
    /// <summary>Present during a Grand Prix; <c>null</c> for single races.</summary>
    public GrandPrix? GrandPrix { get; init; }

    /// <summary>
    /// Looked up on each access, so TrackIndex must be a valid index into Tracks.All.
    /// </summary>
    public Track Track => Tracks.All[TrackIndex];

    /// <summary>A single race: the given track and freshly generated riders.</summary>
    public static RaceSetup Single(SprintSettings settings, int trackIndex, Random rng) =>
        new()
        {
            Settings = settings,
            TrackIndex = trackIndex,
            Opponents = CreateOpponents(settings, rng)
        };

    /// <summary>
    /// Opponent i takes livery i, so OpponentTargets may yield no more entries than OpponentLivery
    /// holds. It also advances rng.
    /// </summary>
    public static List<OpponentSpec> CreateOpponents(SprintSettings settings, Random rng) =>
        settings.OpponentTargets(rng)
            .Select((w, i) => new OpponentSpec(
                SprintRules.OpponentLivery[i].Name, SprintRules.OpponentLivery[i].Colour, w)).ToList();
}
