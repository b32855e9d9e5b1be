using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Badges;

/// <summary>One badge definition.</summary>
/// <param name="Progress">Done and needed, where the badge counts up toward something.</param>
public sealed record Badge(string Id, string Title, string Description, string Icon, BadgeKind Kind,
    Func<BadgeStats, (double Done, double Need)>? Progress = null)
{
    /// <summary>
    /// Values outside the named kinds fall back to purple.
    /// </summary>
    public Color Color => Kind switch
    {
        BadgeKind.Ride => UiColors.Accent,
        BadgeKind.Daily => UiColors.Gold,
        BadgeKind.Live => UiColors.Live,
        BadgeKind.Habit => UiColors.Good,
        _ => new Color(176, 120, 255),
    };
}

/// <summary>Running totals the badges are measured against.</summary>
public sealed class BadgeStats
{
    /// <summary>Distance over open road.</summary>
    public double OpenRoadKm;
    public double KiloJoules;
    public int Dailies, Streak, BestStreak;
    /// <summary>
    /// These stay null until the first ride or daily is recorded.
    /// </summary>
    public DateOnly? LastRideDay, LastDailyDay;
    /// <summary>
    /// Game names are compared ordinally, so case matters.
    /// </summary>
    public HashSet<string> GamesPlayed = new(StringComparer.Ordinal);
}
