using PelveRen.Core;

namespace PelveRen.Arcade.Online;

/// <summary>
/// What can be claimed in the world standings.
/// </summary>
public static class OnlineRules {
    /// <summary>
    /// A demo trainer's power drifts the moment the pedals stop, so no
    /// standing is kept for a whole round that had more than this in it - a
    /// record made because a trainer was demoing could never be beaten by a
    /// rider who did the work.
    /// </summary>
    public const double MaxDemoSeconds = 3;

    public const double MinRideSeconds = 60;

    /// <summary>
    /// Whether the riders pedalled at all and the round's demo time stays
    /// within <see cref="MaxDemoSeconds"/>.
    /// </summary>
    public static bool RealWatts(IReadOnlyList<PowerTracker> riders)
        => riders.Sum(p => p.Elapsed) > 0 && riders.Sum(p => p.DemoSeconds) <= MaxDemoSeconds;
}
