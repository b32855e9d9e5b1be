using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// The landscapes a ride passes through. Each zone kind has a weighted mix of scenes,
/// and the route's seed picks one per zone, so every rider sees the same road.
/// </summary>
public static class Landscapes
{
    /// <summary>
    /// The weights sum to 17, so farmland comes up about four zones in seventeen and industry about
    /// one.
    /// </summary>
    private static readonly (Scene Scene, int Weight)[] Countryside =
    [
        (Scene.Farmland, 4), (Scene.Vineyards, 2), (Scene.Orchards, 2),
        (Scene.FlowerFields, 2), (Scene.EnergyPark, 2), (Scene.Suburbs, 2),
        (Scene.Downtown, 2), (Scene.Industrial, 1),
    ];
    private static readonly (Scene, int)[] City =
        [(Scene.Downtown, 4), (Scene.OldTown, 2), (Scene.Industrial, 1)];
    private static readonly (Scene, int)[] Forest =
        [(Scene.Woods, 3), (Scene.Pinewoods, 2)];
    private static readonly (Scene, int)[] Coast = [(Scene.Beach, 2), (Scene.Harbour, 1)];
    private static readonly (Scene, int)[] Village = [(Scene.Village, 1)];
    private static readonly (Scene, int)[] Lakeside = [(Scene.Lakeside, 1)];
    private static readonly (Scene, int)[] Mountains = [(Scene.Alpine, 1)];
    private static readonly string[] CityNames =
        ["METRO CITY", "NEW HAVEN", "SKYPORT", "NORDBY", "STEELTOWN",
         "RIVERTON", "GLASS BAY", "HIGHGATE", "SUNVALE", "TOWER HILL"];

    /// <summary>
    /// A zone with a fixed look always shows it. Otherwise the route seed and the zone's start make
    /// the pick, so every client gets the same scene for the same zone.
    /// </summary>
    public static Scene For(Route route, ZoneSpan zone)
    {
        if (zone.Look is { } fixedLook) return fixedLook;
        // Any kind not listed here, mountains included, falls back to the alpine scene.
        var options = zone.Kind switch
        {
            Zone.Countryside => Countryside, Zone.City => City, Zone.Forest => Forest,
            Zone.Coast => Coast, Zone.Village => Village, Zone.Lakeside => Lakeside,
            _ => Mountains,
        };
        var total = 0;
        foreach (var (_, weight) in options) total += weight;
        // Worked example: Countryside totals 17, so a cell of 0.3 gives 5.1. Farmland takes off 4,
        // leaving 1.1, and vineyards take off 2, going below zero, so it is vineyards. Salt 101
        // keeps this draw apart from the city-name draw (103) for the same zone.
        var pick = Noise.Cell((int)zone.Start, 101, route.Seed) * total;
        foreach (var (scene, weight) in options)
            if ((pick -= weight) < 0) return scene;
        // Reached only if the subtractions never go below zero; the last scene takes that case.
        return options[^1].Item1;
    }

    /// <summary>
    /// This leans on enum order: every scene from ParisAvenue on counts as circuit. The quay and
    /// the CityPark to CityDesert range are left out of town.
    /// </summary>
    public static bool Urban(Scene scene) =>
        scene is Scene.Downtown or Scene.OldTown or Scene.Industrial
            or Scene.ParisStreets or Scene.ParisAvenue
            || Circuit(scene) && scene is not
               (Scene.ParisQuay or (>= Scene.CityPark and <= Scene.CityDesert));

    /// <summary>
    /// The Paris scenes must stay contiguous from ParisAvenue to ParisQuay in the enum.
    /// </summary>
    public static bool Paris(Scene scene) => scene >= Scene.ParisAvenue && scene <= Scene.ParisQuay;

    /// <summary>A set city-circuit district — world-built, not a place with a place name.</summary>
    public static bool Circuit(Scene scene) => scene >= Scene.ParisAvenue;

    /// <summary>Town with cobbles underfoot: Paris, the old quarter, the set's climb and
    /// its old town.</summary>
    public static bool Cobbled(Route route, Scene scene) =>
        scene is Scene.ParisAvenue or Scene.Montmartre
        || route.Circuit is { Cobbles: true } && scene is Scene.CityClimb or Scene.CityOldTown;

    /// <summary>A riding surface in town — pavement, boards or cobbles between the
    /// verges — wherever a town is built, a real place or one the set made.</summary>
    public static bool Paved(Route route, ZoneSpan zone) =>
        (zone.Kind is Zone.Village or Zone.City && For(route, zone) != Scene.CityDesert)
        || Urban(For(route, zone))
        || Circuit(For(route, zone)) && For(route, zone) != Scene.CityDesert;

    public static string Label(Scene scene) => scene switch
    {
        Scene.Farmland => "FARMLAND", Scene.Vineyards => "VINEYARDS",
        Scene.Orchards => "ORCHARDS", Scene.FlowerFields => "FLOWER FIELDS",
        Scene.EnergyPark => "WIND AND SUN", Scene.Suburbs => "SUBURBS",
        Scene.Downtown => "DOWNTOWN", Scene.OldTown => "OLD TOWN",
        Scene.Industrial => "INDUSTRY", Scene.Village => "VILLAGE",
        Scene.Woods => "FOREST", Scene.Pinewoods => "PINE FOREST",
        Scene.Lakeside => "LAKESIDE", Scene.Beach => "COAST",
        Scene.Harbour => "HARBOUR",
        Scene.ParisAvenue => "THE AVENUE", Scene.ParisStreets => "PARIS",
        Scene.MoulinRouge => "THE RED WINDMILL", Scene.Montmartre => "THE CLIMB TO MONTMARTRE",
        Scene.SacreCoeur => "THE TOP OF THE BUTTE", Scene.ParisQuay => "ALONG THE SEINE",
        Scene.CityAvenue => "THE AVENUE", Scene.CityStreets => "CITY STREETS",
        Scene.CityClimb => "THE CLIMB", Scene.CityTowers => "DOWNTOWN",
        Scene.CityOldTown => "THE OLD TOWN", Scene.CityPark => "THE PARK",
        Scene.CityQuay => "THE WATERFRONT", Scene.CityBeach => "THE BEACH",
        Scene.CityBridge => "THE BRIDGE", Scene.CityDesert => "THE DESERT",
        _ => "MOUNTAINS",
    };

    /// <summary>
    /// A stretch's name on the ribbon. A city zone, or a zone whose scene is not a town,
    /// keeps its own name; a town scene elsewhere gets a city name picked from the
    /// route's seed, so every rider reads the same one.
    /// </summary>
    public static string Name(Route route, ZoneSpan zone)
    {
        // For a town scene outside a city zone, the name comes from the seed, which keeps it the
        // same for every rider.
        if (zone.Kind == Zone.City || !Urban(For(route, zone))) return zone.Name;
        // A cell of 0.37 gives index 3 of ten. The trailing modulo keeps a cell of exactly 1 in
        // range.
        return CityNames[(int)(Noise.Cell((int)zone.Start, 103, route.Seed) * CityNames.Length)
                         % CityNames.Length];
    }

    /// <summary>
    /// Is there a downtown to ride round? True when any zone within reach of position s,
    /// in either direction, shows the downtown scene.
    /// </summary>
    public static bool NearDowntown(Route route, float s, float reach)
    {
        // The overlap test is strict, so a zone that only touches the window edge does not count.
        // A route with no zones gives false.
        foreach (var zone in route.Zones)
            if (zone.End > s - reach && zone.Start < s + reach
                && For(route, zone) == Scene.Downtown) return true;
        return false;
    }
}
