using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.SkyRings;

/// <summary>Where a ring stands now.</summary>
public enum RingState
{
    Ahead,
    Next,
    Hit,
    Missed,
}
