namespace PelveRen.Arcade.Games.OpenRoad;

using PelveRen.Arcade.Games.SkyRings;

using Microsoft.Xna.Framework;

/// <summary>
/// Mesh is a delegate, so its vertex list is produced only when it is invoked.
/// </summary>
public sealed record Sight( float At, float U, Func<List<VertexPositionColorNormal>> Mesh,
	float Turn = 0f, float Room = 20f, bool Afloat = false, SpinnerKind? Spin = null, Vector3 Hub = default,
	float SpinSize = 1f )
{
	/// <summary>
	/// The named form the city circuits build their sights in: Field is the Mesh, Lateral the U (0, on the road, when left
	/// out), Bearing the Turn, Height the Room, AlongRoad Afloat, and Spinner, SpinnerHub and SpinnerSpeed the Spin, Hub and SpinSize.
	/// </summary>
	public Sight( float Along, Func<List<VertexPositionColorNormal>> Field, float Lateral = 0f, float Bearing = 0f, float Height = 20f,
		bool AlongRoad = false, SpinnerKind? Spinner = null, Vector3 SpinnerHub = default, float SpinnerSpeed = 1f )
		: this( Along, Lateral, Field, Bearing, Height, AlongRoad, Spinner, SpinnerHub, SpinnerSpeed ) { }
}
