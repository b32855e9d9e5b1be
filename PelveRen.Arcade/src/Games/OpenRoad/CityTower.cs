/*
 * Enums that pick the look of city scenery: street trees, building fronts, lamps, flags and street
 * furniture. Each is a plain list of named choices with no assigned values, so members take their
 * order as their number.
 */
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public enum CityTree { Plane, Palm, UmbrellaPine, Cherry, Gum, Willow, Fig }

/// <summary>
/// The style of a town building's front.
/// </summary>
public enum Facade
{
    Haussmann,
    Brownstone,
    Terrace,
    Tokyo,
    Neon,
    Bund,
    Arabic,
    Roman,
    Sandstone,
    Colonial,
    Apartment,
    Ottoman,
    Hutong,
    Machiya,
    Pavilion,
    PalaceWall,
    Copenhagen,
    Nyhavn,
}

public enum LampKind
{
    Lantern,
    Modern,
    Ornate,
    RedLantern,
    Hanging,
}

public enum FlagKind { France, Usa, Britain, Japan, China, Emirates, Italy, Australia, Brazil, Turkey, Denmark, Netherlands }

public enum Furniture { PhoneBox, PostBox, Hydrant, Vending, Kiosk, Bench, Subway, FoodCart, Bicycle, Planter }
