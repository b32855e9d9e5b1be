using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>The structure a bridge is drawn as.</summary>
public enum BridgeKind
{
    Girder,
    Arch,
    Viaduct,
    CableStayed,
    Suspension,
    StoneSuspension,
    Bascule,
    SteelArch,
    None,
}
