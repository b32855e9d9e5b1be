namespace PelveRen.Arcade.Badges;

/// <summary>What one finished ride reports to the badge rules.</summary>
/// <param name="Position">Place at the finish.</param>
public sealed record OpenRoadFacts(double Km, double Climbed, double Seconds, int Position, int Riders,
    bool Finished, bool Daily, bool Live, bool BeatGhost);
