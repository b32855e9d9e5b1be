using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>Which silhouette a windmill has.</summary>
public enum SpinnerKind { Rotor, Sails, BigWheel, RedSails, Kick }
