/*
 * Holds the tower game's hazard kinds and the fixed tuning numbers its rules share: trainer power
 * and grade settings, speed ramps, jump and tyre motion, respawn grace, scoring and hazard
 * strength. Every value is a constant, so changing one changes each place that reads it.
 */
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.GearTower;

public enum HazardKind { Cone, Crate, Gap, Spark, Fan, Conveyor, Bottle }

public static class TowerRules
{
    public const double ReferenceWatts = 250;
    public const float PixelsPerMeter = 3f;

    public const double WalkGrade = 2;
    public const double ClimbGrade = 12;
    public const double WalkTrainerGrade = 1;
    public const double TrainerSmoothing = 0.8;
    public const double StandStillFtpFraction = 0.25;

    public const double SpeedUpSeconds = 0.3;
    public const double SlowDownSeconds = 0.1;

    public const float JumpVelocity = 150f;
    public const float Gravity = 420f;
    public const float JumpLeap = 8f;

    public const float TireRadius = 4f;
    public const float TireFallGravity = 320f;
    public const float TireDrift = 14f;
    public const float TireBounce = 14f;

    public const float RespawnInvulnerable = 2.5f;

    public const int StartBonus = 5000;
    public const int BonusStep = 100;
    public const float BonusInterval = 2f;

    public const float ConveyorSpeed = 16f;
    public const float FanPush = 22f;
    /// <summary>
    /// FanOn is 2.5 against a FanCycle of 4.5, so the on span covers only part of each cycle.
    /// </summary>
    public const float FanCycle = 4.5f;
    public const float FanOn = 2.5f;

    // Trainer stand-ins: a conveyor belt is a steep little pitch, a fan's updraft a punchier one.
    public const double ConveyorTrainerGrade = 3;
    public const double FanTrainerGrade = 4;

    public const float BottleHeight = 26f;

    public const int JumpPoints = 100;
    public const int BottlePoints = 200;
    public const int LadderPoints = 50;
}
