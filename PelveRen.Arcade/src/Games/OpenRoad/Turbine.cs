using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// A spinner — a wind turbine, or a helicopter's rotor. Its Kind selects which (see SpinnerKind).
/// </summary>
public readonly record struct Turbine(Vector3 Hub, float Yaw, float Size, float Phase, SpinnerKind Kind = SpinnerKind.Rotor);
