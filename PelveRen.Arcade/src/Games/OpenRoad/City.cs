/*
 * Holds one city circuit's description as init-only properties: road layout, buildings, trees,
 * lamps, crossings, sights, traffic and sky theme, with defaults for most optional settings.
 */
namespace PelveRen.Arcade.Games.OpenRoad;

using PelveRen.Arcade.Games.SkyRings;

using Microsoft.Xna.Framework;

public sealed class City
{
	/// <summary>
	/// Marked required along with Lap, Stretches and Corners, so an object initializer that omits
	/// any of them does not compile.
	/// </summary>
	public required TerrainKind Terrain { get; init; }

	public required float Lap { get; init; }
	public required Stretch[] Stretches { get; init; }

	public required (float SideHalfMetres, float Length, float TurnDeg)[] Corners { get; init; }

	/// <summary>
	/// Nullable tuple: left null when the circuit sets no peak.
	/// </summary>
	public (float heading, float height)?
		Peak
	{
		get;
		init;
	}
	public Facade Street { get; init; }

	public Facade Old { get; init; }
	public Facade Front { get; init; }
	public bool TowersAcross { get; init; }

	public Facade? FarSide { get; init; }
	public bool Screens { get; init; }
	public CityTree Tree { get; init; }
	public CityTree ParkTree { get; init; }
	public FlagKind Flag { get; init; }
	public LampKind Lamp { get; init; }
	public bool Cobbles { get; init; }
	/// <summary>
	/// Crossings, Sights, Traffic and Kerbside default to arrays rather than null.
	/// </summary>
	public Crossing[] Crossings { get; init; } = [];
	public bool OneWay { get; init; }

	public AlpeData.RealRoad
		Real
	{
		get;
		init;
	}
	public Sight[] Sights { get; init; } = [];
	public SkyTheme Theme { get; init; } = RideThemes.HighSummer;

	public float Hills { get; init; } = 1f;
	public float Backdrop { get; init; } = 0.25f;
	/// <summary>
	/// Each pair gives a range with the fewest value first.
	/// </summary>
	public (int fewest, int most) Floors { get; init; } = (4, 6);
	public (int fewest, int most) OldFloors { get; init; } = (2, 4);
	public float Towers { get; init; } = 1f;
	public Vehicle[] Traffic { get; init; } = [Vehicle.Car];
	public Furniture[] Kerbside { get; init; } = [Furniture.Bench];
	public float StartHeight { get; init; } = 35f;
	public float?
		SnowFrom
	{
		get;
		init;
	}

	public float Finish { get; init; }
	public bool Wild
	{
		get;
		init;
	}
}
