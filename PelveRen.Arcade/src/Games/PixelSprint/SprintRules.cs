using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>Simulation limits shared by the game and hosted by tests.</summary>
public static class SprintRules
{
    /// <summary>
    /// OpponentLivery holds exactly this many entries, so keep the two in step.
    /// </summary>
    public const int MaxOpponents = 5;

    /// <summary>How many times slower everything moves than its real-world speed.</summary>
    public const float SpeedScale = 3f;

    /// <summary>The sharpest a car can turn mid-corner, radians per second.</summary>
    public const float MaxTurnRate = 3.2f;

    /// <summary>The least a car can turn, radians per second.</summary>
    public const float MinTurnRate = 1.4f;

    /// <summary>The tightest radius a car turns at speed, metres.</summary>
    public const float MinTurnRadius = 9f;

    /// <summary>Every car's collision radius. Separations between cars use centres.</summary>
    public const float CarRadius = 2f;

    /// <summary>How much a player's spoken line leans the car toward where they looked.</summary>
    public const float SteerAssist = 0.45f;

    /// <summary>How much of a wall hit's speed survives.</summary>
    public const double PlayerWallSpeedKept = 0.8;

    /// <summary>Draft window behind a rival: the gap range and the lateral offset allowed.</summary>
    public const float DraftMinGap = 2, DraftMaxGap = 14, DraftMaxLateral = 2.2f;

    /// <summary>Drag reduction in a rival car's draft.</summary>
    public const double DraftCdA = 0.24;

    /// <summary>Rolling resistance on grass.</summary>
    public const double GrassCrr = 0.02;

    /// <summary>The trainer's simulation parameters: rolling resistance on grass,
    /// wind resistance, and wind resistance in a draft.</summary>
    public const double TrainerGrassCrr = 0.012;
    /// <summary>
    /// The draft value is about 70% of the open-air one (0.36 / 0.51).
    /// </summary>
    public const double TrainerWind = 0.51;
    public const double TrainerDraftWind = 0.36;

    /// <summary>How long a trainer effort takes to settle, seconds.</summary>
    public const double TrainerSmoothingSeconds = 4;

    public const float TrainerEffectDelay = 0.8f;

    public const float SmallCarScale = 1.9f;

    public const float PitCruiseSpeed = 16f;
    public const float PitBraking = 14f;
    public const float PitTurnIn = 22f;

    public const string PlayerName = "YOU";

    /// <summary>The other cars, in qualifying order.</summary>
    public static readonly (string Name, Color Colour)[] OpponentLivery =
    [
        ("RED", new Color(230, 50, 50)),
        ("BLUE", new Color(60, 110, 255)),
        ("GREEN", new Color(50, 200, 80)),
        ("PURPLE", new Color(180, 80, 235)),
        ("ORANGE", new Color(255, 140, 30)),
    ];

    public static readonly Color PlayerColor = new(255, 225, 40);
}
