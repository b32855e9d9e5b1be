namespace PelveRen.Arcade.Games.OpenRoad;

using Microsoft.Xna.Framework;

// The numbers that belong to the round itself.
public static class RideRules
{
    /// <summary>
    /// Load clamps the rival count to this, and RobotLivery has exactly this many entries.
    /// </summary>
    public const int MaxRobots = 8;

    // What the world calls the rider (title, standings, finish), and the gold the rider
    // always wears.
    public const string PlayerName = "YOU";
    public static readonly Color PlayerColor = new(255, 225, 40);

    // The eight rivals (fixed: the picks are random, but who's riding a round is the same names every time).
    public static readonly (string name, Color color)[] RobotLivery =
    [
        ("BOLT", new Color(230, 50, 50)), ("SPROCKET", new Color(60, 110, 255)),
        ("DYNAMO", new Color(50, 200, 80)), ("PISTON", new Color(180, 80, 235)),
        ("TURBO", new Color(255, 140, 30)), ("GIZMO", new Color(40, 200, 210)),
        ("CHROME", new Color(200, 200, 210)), ("RUSTY", new Color(150, 90, 50)),
    ];

    /// <summary>
    /// 16 m/s is about 57.6 km/h. RideSettings.RouteLength sizes a time ride's road with the same
    /// 16.
    /// </summary>
    public const float MaxRouteSpeed = 16f;
    public const float LaneLimit = 2.6f;              // metres either side of the line
    public const float LaneSpeed = 1.4f;              // how quickly someone centres themselves once steered
    public const float DriftSpeed = 0.5f;             // how quickly everyone else drifts back
    public const float ManualSteerSeconds = 2.5f;
    public const float RiderLength = 1.8f, RiderWidth = 0.45f;   // a wheel's footprint, for the pass check
    public const float DraftMinGap = 0.3f, DraftMaxGap = 8.0f;   // the space behind a wheel that still counts as drafting
    public const float DraftMaxLateral = 0.75f;                  // how far off the line one can sit and still get the wind
    public const float BridgeFrom = 5f, BridgeTo = 60f;          // the ramp from "way back" to "close enough to count"
    public const double DraftSaving = 0.30;                       // the share of effort a full draft saves
    public const double EffortSeconds = 3d;
    public const double AttackShare = 1.2, AttackAtLeast = 80;
    public const double SlowWheel = 0.55;       // a dropped rider slows to this fraction of own speed
    public const double StrongerShare = 1.12;
    public const double DraftEase = 0.2;
    public const double BridgePush = 1.15;      // biggest closing boost a long way back

    public const double TrainerWind = 0.51;
    public const double TrainerDraftWind = 0.36;
    // How quickly the trainer's watts are smoothed.
    public const double TrainerSmoothingSeconds = 2;
    // The power the rider coasts on after finishing.
    public const float FinishCoastWatts = 60f;
}
