using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// One stretch of road. <see cref="Grades"/> are the road's gradient in degrees at each sample,
/// positive climbing. The stretch is sampled evenly across its length; a single entry is a flat stretch.
/// </summary>
public sealed record Stretch(float Length, float[] Grades, string Name,
    Zone Kind, Scene Look, int LakeSide = 0, float Across = 0f);

/// <summary>A bridge or flyover. A crossing has a kind.</summary>
public sealed record Crossing(float At, float HalfWidth, BridgeKind Kind, string Name, float Below = 6f);
