using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Menu;
using PelveRen.Core;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>One rider's line in the race results.</summary>
public sealed record ResultRow(int Position, string Name, Color Color, bool IsPlayer, double? Time, double AverageWatts, int MaxWatts, double? BestLap, double? TargetWatts);
