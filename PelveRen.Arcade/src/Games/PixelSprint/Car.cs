using System.Collections.Generic;
using System.Linq;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>
/// One racer's state: where they are on the track, how fast, and the power they're holding.
/// </summary>
public sealed class Car(string name, Color color, bool isPlayer)
{
    public string Name { get; } = name;
    public Color Color { get; } = color;
    public bool IsPlayer { get; } = isPlayer;

    /// <summary>The sprite drawn for this rider; null until the game assigns one.</summary>
    public Texture2D? Sprite { get; set; }

    /// <summary>The opposition profile this car was drawn from, if it's a CPU rider.</summary>
    public OpponentRider? Rider { get; init; }

    /// <summary>World position (centre of the car).</summary>
    public Vector2 Position;
    public float Heading;
    public float Steer;

    /// <summary>Forward speed of the bike.</summary>
    public double BikeSpeed;

    /// <summary>Track sample index; -1 until the car is placed.</summary>
    public int TrackIndex = -1;

    /// <summary>Progress along the current lap, in world units.</summary>
    public float S;

    /// <summary>Sideways offset from the racing line.</summary>
    public float Lateral;

    /// <summary>Completed-lap count; -1 before the car first crosses the line.</summary>
    public int LapCount = -1;
    public double LapStart;

    /// <summary>Time this car crossed the finish line; null until it does.</summary>
    public double? FinishTime;
    public bool Finished => FinishTime.HasValue;

    /// <summary>Power at the last update, for the HUD.</summary>
    public double Watts;

    /// <summary>Whether the car is on the grass.</summary>
    public bool OnGrass;

    /// <summary>Whether the car is drafting another.</summary>
    public bool Drafting;

    /// <summary>Seconds of bump effect remaining.</summary>
    public float BumpCooldown;

    /// <summary>The rider's current lane.</summary>
    public float Lane;

    /// <summary>The lane the rider is travelling to.</summary>
    public float LaneTarget;

    /// <summary>Timer for lane changes.</summary>
    public float LaneTimer;

    /// <summary>The spot this car lines up in.</summary>
    public int PitSpot;

    /// <summary>Not moving, because the race isn't on.</summary>
    public bool Parked;

    /// <summary>The wall time of each completed lap.</summary>
    public List<double> LapTimes { get; } = [];

    /// <summary>The power signal the HUD reads from.</summary>
    public PowerTracker Power { get; } = new();

    /// <summary>Distance from the start, so standings are a comparison rather than facts about the current frame.</summary>
    public double Progress(float lapLength) => LapCount * (double)lapLength + S;

    /// <summary>
    /// This is null rather than zero while no lap is complete, since zero would read as the fastest
    /// possible lap.
    /// </summary>
    public double? BestLap => LapTimes.Count == 0 ? null : LapTimes.Min();
}
