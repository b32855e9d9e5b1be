using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>Qui fait quoi le tour, en Velodrome.</summary>
public sealed record LiveTeams(Guid Me, IReadOnlyList<TrackMatchPlayer> Players)
{
	/// <summary>
	/// Even slots make team 0 and odd slots team 1.
	/// </summary>
	public static int TeamOf(TrackMatchPlayer p) => p.Slot % 2;
	public int MyTeam => TeamOf(Players.First(p => p.PlayerId == Me));
	public IReadOnlyList<TrackMatchPlayer> Team(int team) =>
		Players.Where(p => TeamOf(p) == team).OrderBy(p => p.Slot).ToList();
	/// <summary>Tête de l'équipe : le plus petit slot.</summary>
	public Guid Captain(int team) => Team(team)[0].PlayerId;
	/// <summary>
	/// Throws if Me is not among Players or if the team is empty.
	/// </summary>
	public bool IsCaptain => Captain(MyTeam) == Me;
	/// <summary>« Bot » de l'équipe : un id réservé, déterministe à partir du capitaine.</summary>
	public Guid BotId(int team, int index)
	{
		byte[] b = Captain(team).ToByteArray();
		// Byte 14 always changes too, so a bot id never equals its captain's. Using index + 1
		// means index 0 still changes byte 15. Every client derives the same id.
		b[15] ^= (byte)(index + 1);
		b[14] ^= 0xA5;
		return new Guid(b);
	}
}

/// <summary>« Où j'en suis » en TTT.</summary>
/// <param name="Gap">Écart au leader, pour l'affichage.</param>
/// <param name="Watts">Watts du coureur.</param>
/// <param name="Extends">Extensions déjà jouées.</param>
public sealed record TeamMessage(
	Guid Id, int Team, double Time, double Distance, double Speed, bool Dropped, int Pulls, TeamState State,
	double Gap = 0,
	double Watts = 0,
	int Extends = 0);

/// <summary>État d'équipe : la marche.</summary>
public sealed record TeamState(
	double Front, double Speed, double TurnFrom,
	IReadOnlyList<Guid> Order, double Extra, double? Finish);
