/*
 * Names the landscape of a road stretch, the course a ride follows and a broad zone. Outskirts,
 * GreenValley and LakeForest hold the values of Farmland, Woods and Lakeside, so a switch or
 * dictionary cannot tell an alias from its original.
 */
namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>The kind of landscape a stretch of road runs through.</summary>
public enum Scene
{
    Farmland,
    Vineyards,
    Orchards,
    FlowerFields,
    EnergyPark,
    Suburbs,
    Downtown,
    OldTown,
    Industrial,
    Village,
    Woods,
    Pinewoods,
    Lakeside,
    Beach,
    Harbour,
    Alpine,
    ParisAvenue,
    ParisStreets,
    MoulinRouge,
    Montmartre,
    SacreCoeur,
    ParisQuay,
    CityAvenue,
    CityStreets,
    CityClimb,
    CityTowers,
    CityOldTown,
    CityPark,
    CityQuay,
    CityBeach,
    CityBridge,
    CityDesert,
    Outskirts = Farmland,
    GreenValley = Woods,
    LakeForest = Lakeside,
}

/// <summary>The course a ride follows.</summary>
public enum TerrainKind
{
    Flat,
    Rolling,
    Hilly,
    /// <summary>
    /// Scene.Alpine and TerrainKind.Alpine are separate values in different enums.
    /// </summary>
    Alpine,
    Paris,
    NewYork,
    London,
    Tokyo,
    Shanghai,
    Dubai,
    Rome,
    Sydney,
    Rio,
    Istanbul,
    Beijing,
    Copenhagen,
    AlpeDHuez,
}

public enum Zone
{
    Countryside,
    Forest,
    Village,
    Lakeside,
    Mountains,
    City,
    Coast,
}
