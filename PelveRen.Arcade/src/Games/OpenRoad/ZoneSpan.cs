/*
 * A stretch of route from Start to End; Length is their difference, negative if End precedes
 * Start.
 */
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public sealed record ZoneSpan(Zone Kind, float Start, float End, string Name, int LakeSide, float WaterLevel = 0,
    Scene? Look = null, float Across = 0)
{
    public float Length => End - Start;
}
