namespace PelveRen.Arcade.Games.OpenRoad;

using PelveRen.Arcade.Games.SkyRings;

using Microsoft.Xna.Framework;

/// <summary>
/// Mesh is a delegate, so its vertex list is produced only when it is invoked.
/// </summary>
public sealed record Sight( float At, float U, Func<List<VertexPositionColorNormal>> Mesh,
	float Turn = 0f, float Room = 20f, bool Afloat = false, SpinnerKind? Spin = null, Vector3 Hub = default,
	float SpinSize = 1f );
