using System.Text.Json;
using System.Text.Json.Serialization;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>One tournament ride and how it ended.</summary>
public sealed record TournamentRide(string File, int Round, bool Won, string Result, DateTime Ended);
