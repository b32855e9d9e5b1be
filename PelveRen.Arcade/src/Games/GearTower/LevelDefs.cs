/*
 * Holds the per-level settings for GearTower and the fixed table of ten levels, then maps any
 * 1-based level number to a table entry and a loop count. Each entry starts from the record's
 * defaults and overrides only the init properties it names. Callers pass a level number to
 * ForLevel, which wraps around the table so that every level number past ten reuses an entry.
 */
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.GearTower;

/// <summary>
/// Predefined single levels for GearTower. Each def lists the obstacles added on top
/// of the girders.</summary>
public sealed record LevelDef(string Name, string Tip)
{
    /// <summary>
    /// The default layout has 5 floors 44 px apart. Only HIGH RISE changes this, to 6 floors 40 px
    /// apart.
    /// </summary>
    public int Floors { get; init; } = 5;
    public float Spacing { get; init; } = 44f;
    public float LadderInset { get; init; } = 44f;

    // Rolling tires -- the classic "jump the tire" hazard
    public bool Tires { get; init; }
    /// <summary>
    /// These tire defaults apply only when Tires is set. Entries that enable tires also set their
    /// own speed and interval.
    /// </summary>
    public float TireSpeed { get; init; } = 40f;
    public float TireInterval { get; init; } = 3.6f;
    public bool BouncyTires { get; init; }

    // Standing hazards
    public int Cones { get; init; }
    public int Crates { get; init; }
    public int Gaps { get; init; }
    public float GapWidth { get; init; } = 12f;
    public int Sparks { get; init; }
    public float SparkSpeed { get; init; } = 22f;
    public int Fans { get; init; }
    public int Conveyors { get; init; }
    public bool ConveyorsAllAgainst { get; init; }

    public int Bottles { get; init; }
    public Color Girder { get; init; } = new(210, 40, 90);
    public int Seed { get; init; }
}

public static class LevelDefs
{
    /// <summary>
    /// The order of the entries is the level order, because ForLevel indexes this list directly.
    /// Any property an entry leaves out keeps its default. For example, FIRST CLIMB keeps Floors 5,
    /// Spacing 44 and LadderInset 44.
    /// </summary>
    public static readonly IReadOnlyList<LevelDef> All =
    [
        new("FIRST CLIMB", "JUMP THE TIRES. THE LADDERS ARE THE HARD PART!") {
                Tires = true, TireSpeed = 38, TireInterval = 4.2f, Bottles = 1, Seed = 1 },
        new("CONE ALLEY", "NO TIRES TODAY - HOP THE CONES, GRAB THE BOTTLES") {
                Cones = 2, Bottles = 1, LadderInset = 60, Girder = new(230, 120, 30), Seed = 2 },
        new("BOUNCY TIRES", "THESE TIRES BOUNCE - TIME YOUR JUMP") {
                Tires = true, BouncyTires = true, TireSpeed = 40, TireInterval = 3.6f, Bottles = 1, Girder = new(60, 110, 230), Seed = 3 },
        new("MIND THE GAP", "JUMP THE HOLES - MORE SPEED MEANS A LONGER JUMP") {
                Gaps = 2, GapWidth = 12, Bottles = 1, LadderInset = 50, Girder = new(140, 140, 165), Seed = 4 },
        new("CONVEYOR FACTORY", "BELTS AGAINST YOU ARE HEAVY - PUSH HARDER!") {
                Tires = true, TireSpeed = 44, TireInterval = 3.6f, Conveyors = 1, Cones = 1, Girder = new(220, 175, 40), Seed = 5 },
        new("SPARK PLUGS", "SPARKS PATROL THE GIRDERS - JUMP THEM") {
                Sparks = 2, Cones = 1, Bottles = 1, LadderInset = 54, Girder = new(150, 70, 210), Seed = 6 },
        new("WIND TUNNEL", "FANS BLOW AGAINST YOU - POWER THROUGH THE WIND") {
                Fans = 2, Crates = 1, LadderInset = 44, Girder = new(40, 170, 190), Seed = 7 },
        new("HIGH RISE", "SIX FLOORS AND BOUNCING TIRES") {
                Floors = 6, Spacing = 40, Tires = true, BouncyTires = true, TireSpeed = 46, TireInterval = 3.2f,
                Cones = 1, Girder = new(200, 50, 40), Seed = 8 },
        new("GAP RUN", "WIDE HOLES AND HEADWIND BELTS - KEEP YOUR SPEED UP") {
                Gaps = 2, GapWidth = 14, Conveyors = 1, ConveyorsAllAgainst = true, Bottles = 1,
                LadderInset = 44, Girder = new(60, 170, 80), Seed = 9 },
        new("THE BOSS", "THE ROBOT IS ANGRY. EVERYTHING AT ONCE!") {
                Tires = true, TireSpeed = 52, TireInterval = 2.6f, Crates = 1, Sparks = 1, Fans = 1,
                Bottles = 1, SparkSpeed = 28, Girder = new(230, 190, 60), Seed = 10 },
    ];

    /// <summary>The def for <paramref name="levelNumber"/> (1-based): later loops
    /// reuse the defs round-robin.</summary>
    public static (LevelDef, int Loop) ForLevel(int levelNumber)
    {
        // levelNumber must be 1 or more; at 0, i becomes -1 and the indexer throws. Worked example
        // with 10 entries: level 1 gives index 0, loop 0; level 10 gives index 9, loop 0; level 11
        // gives index 0, loop 1; level 23 gives index 2, loop 2.
        int i = (levelNumber - 1) % All.Count;
        return (All[i], (levelNumber - 1) / All.Count);
    }
}
