/*
 * Immutable positional records for online players, schedule slots, race state and party members;
 * being records, two instances with equal fields compare as equal.
 */
namespace PelveRen.Arcade.Online;

public sealed record LivePlayer(System.Guid PlayerId, string Name, int Level, string? Country = null);

public sealed record LiveSlot(
    System.DateTimeOffset StartAt, int Kind, string Title, int DistanceKm, int Terrain,
    int WorldSpeed, int Riders, bool Joined, System.DateTimeOffset ServerNow);

/// <summary>
/// Equality here compares the Players list by reference, so two states listing identical players in
/// separate lists are unequal.
/// </summary>
public sealed record LiveRaceState(
    long RaceId,
    System.DateTimeOffset StartAt, int Kind, string Title, int Seed, int DistanceKm,
    int Terrain, int WorldSpeed, System.DateTimeOffset ServerNow,
    bool HeatsSet, int? Heat, int Level, int Riders,
    System.Collections.Generic.List<LivePlayer> Players);

/// <summary>
/// Callers that omit Terrains get 4.
/// </summary>
public sealed record PartyMember(
    System.Guid PlayerId, string Name, int Ftp, string? Country = null, int Terrains = 4);
