using System;

namespace PelveRen.Arcade.Online;

/// <summary>Auswertungsarten der Verein-Statistik.</summary>
public enum TrainingMetric { Kj, Minutes, Streak }

/// <summary>Eine Fahrt im Live-Feed (anonym, Dashboard).</summary>
public sealed record RideRow(
    Guid Id, Guid PlayerId, string Name, string GroupCode,
    string Game, int Seconds, int Kj, int? AvgWatts, DateTimeOffset CreatedAt);

/// <summary>Ein Eintrag der Bestenliste.</summary>
public sealed record LeaderboardRow(
    long Rank, Guid PlayerId, string Name, string GroupCode,
    int Score, bool LowerIsBetter, int? AvgWatts, int? Ftp, int? PctFtp,
    string Team, DateTimeOffset CreatedAt, string Country = null);

/// <summary>Rang und Allzeit-Bestleistung eines Spielers auf einer Bestenliste.
/// Rank ist null, solange der Spieler keinen Eintrag hat.</summary>
public sealed record RankInfo(
    long? Rank, long Total, int? Best, long Entries, long BestEntries);

/// <summary>Eine Zeile der Verein-Statistik (Auswertung im Server).</summary>
public sealed record TrainingRow(
    long Rank, Guid PlayerId, string Name, long Value, string Country = null);
