namespace PelveRen.Arcade.Online;

/// <summary>
/// Server's current next-window Track row: start time, event, distance,
/// title, how many riders have joined, and whether this player joined.
/// </summary>
public sealed record TrackSlot(
    DateTimeOffset StartAt,
    int Event,
    int Km,
    string Title,
    int Riders,
    bool Joined,
    DateTimeOffset ServerNow);
