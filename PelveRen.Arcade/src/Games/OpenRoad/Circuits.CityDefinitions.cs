/*
 * Builds every city as a static read-only City, each assembled once during type initialization
 * from an object initializer, except AlpeDHuez, which comes from a call. In each city listed here
 * the stretch lengths passed to S add up exactly to Lap (Paris: 1200+700+500+800+200+700+900 =
 * 5000), so the stretches cover the whole loop. The corner tuples and the inline sights are keyed
 * by a distance below Lap. Every crossing sits at the midpoint of the bridge stretch with the same
 * name, such as Rome's 3900–4400 stretch and its crossing at 4150. Themes are shared RideThemes
 * copied with a with expression, which replaces only the named properties.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using PelveRen.Arcade.Games.SkyRings;
using Col = Microsoft.Xna.Framework.Color;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// The cities. Each <see cref="City"/> is a loop of named stretches with their grades, corners
/// where the bearing turns, bridge crossings, and the sights set along the road, together with
/// the colour theme and the buildings, trees, traffic, lamps and kerbside furniture of its streets.
/// </summary>
public static partial class Circuits
{
    /// <summary>Paris — the Champs-Élysées up to Montmartre and the Sacré-Cœur, and back along the Seine.</summary>
    public static readonly City Paris = new()
    {
        Terrain = TerrainKind.Paris,
        Lap = 5000f,
        Stretches = new Stretch[]
        {
            S(1200f, 1.2f,                             "CHAMPS-ELYSEES", Scene.ParisAvenue),
            S(700f,  -1.8f,                            "AVENUE DE WAGRAM", Scene.ParisStreets),
            S(500f,  0f,                               "BOULEVARD DE CLICHY", Scene.MoulinRouge),
            S(800f,  new[]{5.5f, 9.5f, 7.5f, 4.5f},    "RUE LEPIC", Scene.Montmartre),
            S(200f,  0.5f,                             "SACRE-COEUR", Scene.SacreCoeur),
            S(700f,  -6.2f,                            "RUE CAULAINCOURT", Scene.ParisStreets),
            S(900f,  -1.4f,                            "QUAI DE SEINE", Scene.ParisQuay, Zone.Lakeside, -1, 135f),
        },
        Corners = new[]
        {
            (1170f, 70f, 35f), (1850f, -45f, 60f), (2100f, 20f, 200f), (2420f, -55f, 25f), (2650f, 75f, 22f),
            (2900f, -50f, 25f), (3120f, 30f, 40f), (3300f, -40f, 40f), (3550f, 35f, 45f), (3800f, -50f, 40f),
            (4150f, 40f, 60f), (4650f, -30f, 60f),
        },
        Sights = ParisSights,
        Hills  = 1.8f,
    };

    /// <summary>
    /// Holds twenty-one labels, each an upper-case word, a space and a four-digit number, sorted by
    /// that number in ascending order. Some words appear more than once: one appears in two
    /// neighbouring entries and two others appear twice each, but no whole string repeats. The
    /// array is declared above AlpeDHuez, and static initializers in this file run top to bottom.
    /// Because of that, a call made from that initializer finds this array already built. A static
    /// field declared further down would still be null at that point.
    /// </summary>
    static readonly string[] AlpeWinners =
    {
        "COPPI 1952", "ZOETEMELK 1976", "KUIPER 1977", "AGOSTINHO 1979", "WINNEN 1981", "BREU 1982", "WINNEN 1983",
        "HERRERA 1984", "HINAULT 1986", "ECHAVE 1987", "ROOKS 1988", "THEUNISSE 1989", "BUGNO 1990", "BUGNO 1991",
        "HAMPSTEN 1992", "CONTI 1994", "PANTANI 1995", "PANTANI 1997", "GUERINI 1999", "SASTRE 2008", "PIDCOCK 2022",
    };

    /// <summary>
    /// This city is the only one built by calling Alpe() rather than by an inline initializer, and
    /// the call runs once, while Circuits is being type-initialized. Initializers within one part
    /// of a partial class run in the order written. Paris and AlpeWinners are therefore set when
    /// Alpe runs, but Rio, Rome, the letter tables and every colour declared below still hold null
    /// or the default Color (0, 0, 0, 0). The language leaves the order of parts in other files
    /// unspecified. If Alpe throws, the first access to Circuits fails with a
    /// TypeInitializationException.
    /// </summary>
    public static readonly City AlpeDHuez = Alpe();

    /// <summary>Rio de Janeiro — the bay, the beaches, the Pão de Açúcar, the Cristo, the Selarón Steps — the coastal trail.</summary>
    public static readonly City Rio = new()
    {
        Terrain = TerrainKind.Rio,
        Lap = 6000f,
        Stretches = new Stretch[]
        {
            S(1300f, 0f,                               "COPACABANA", Scene.CityBeach, Zone.Coast, 1),
            S(900f,  0.2f,                             "LAGOA", Scene.CityQuay, Zone.Lakeside, -1, 2600f),
            S(700f,  new[]{6f, 8.5f, 5f},              "SANTA TERESA", Scene.CityClimb),
            S(500f,  -5.5f,                            "LAPA", Scene.CityStreets),
            S(600f,  -1.0f,                            "CENTRO", Scene.CityStreets),
            S(800f,  new[]{0.6f, -0.6f},               "MARACANA", Scene.CityAvenue),
            S(1200f, new[]{0.3f, -0.3f},               "ATERRO DO FLAMENGO", Scene.CityPark),
        },
        Corners = new[]
        {
            (1280f, -40f, 50f), (1700f, 20f, 150f), (2180f, -55f, 30f), (2450f, 60f, 22f),
            (2700f, -50f, 22f), (2880f, 30f, 40f), (3380f, 45f, 35f), (3980f, -35f, 40f), (4780f, -40f, 40f),
            (5300f, 25f, 120f), (5700f, 50f, 50f), (5900f, -10f, 80f),
        },
        Sights =
        [
            // the coast — Pão de Açúcar out over the bay, Cristo above the city on Corcovado
            new Sight(Along: 1000f, Lateral: 250f, Field: () => SugarLoaf,  Bearing: -0.3f,   Height: 90f, AlongRoad: true),
            new Sight(Along: 2080f, Lateral: 150f, Field: () => Corcovado, Height: 120f),
            new Sight(Along: 2620f, Lateral: -12f, Field: () => SelaronSteps, Height: 5f),
            new Sight(Along: 3150f, Lateral: 32f, Field: () => ArcosDaLapa, Height: 48f),
            new Sight(Along: 3700f, Lateral: -95f, Field: () => Favela, Height: 75f),
            new Sight(Along: 4400f, Lateral: 110f, Field: () => Maracana, Height: 85f),
            // Copacabana's calçadão
            .. new[] { 330f, 490f, 650f, 810f }.Select(at => new Sight(at, 7f, () => RioCalcadao, 0, 0.5f, true)),
            // the beach huts at Copacabana's postos
            new Sight(Along: 300f,  Lateral: 42f, Field: () => RioPosto, Height: 4f, AlongRoad: true),
            new Sight(Along: 860f,  Lateral: 42f, Field: () => RioPosto, Height: 4f, AlongRoad: true),
            new Sight(Along: 450f,  Lateral: -40f, Field: () => RioPalace, Height: 30f),
            new Sight(Along: 600f,  Lateral: 140f, Field: () => RioBayBoats, Height: 4f, AlongRoad: true),
            new Sight(Along: 620f,  Lateral: 46f, Field: () => RioVolley, Height: 6f, AlongRoad: true),
            new Sight(Along: 1080f, Lateral: 64f, Field: () => RioFishingBoats, Height: 6f, AlongRoad: true),
            new Sight(Along: 1500f, Lateral: -95f, Field: () => RioMuseum, Height: 30f, AlongRoad: true),
            new Sight(Along: 1700f, Lateral: -210f, Field: () => RioDoisIrmaos, Height: 60f, AlongRoad: true),
            new Sight(Along: 2330f, Lateral: -12f, Field: () => RioBonde, Height: 8f),
            new Sight(Along: 3600f, Lateral: 75f, Field: () => RioCathedral, Height: 50f),
            new Sight(Along: 3880f, Lateral: 40f, Field: () => RioTheatro, Height: 28f),
            new Sight(Along: 4120f, Lateral: 0f,  Field: () => RioSambodromo, Height: 22f),
            new Sight(Along: 4250f, Lateral: -34f, Field: () => RioFloats, Height: 20f),
        ],
        Theme = RideThemes.HighSummer with
        {
            Name    = "TROPICAL SUN",
            Grass   = new Col(70, 150, 60),
            HighGrass = new Col(50, 120, 50),
            Rock    = new Col(70, 110, 65),
            Water   = new Col(30, 130, 175),
            Sand    = new Col(240, 228, 195),
        },
        Hills    = 2.4f,
        Backdrop = 1.1f,
        Street   = Facade.Colonial,
        Old      = Facade.Colonial,
        Front    = Facade.Apartment,
        Floors   = (2, 4),
        OldFloors = (2, 3),
        Towers   = 0.8f,
        Tree     = CityTree.Palm,
        ParkTree = CityTree.Palm,
        Flag     = FlagKind.Brazil,
        Traffic  = new[] { Vehicle.Bus, Vehicle.Car, Vehicle.Car, Vehicle.Tram, Vehicle.SmallCar },
        Lamp     = LampKind.Modern,
        Kerbside = new[] { Furniture.Kiosk, Furniture.Bench, Furniture.FoodCart },
        Cobbles  = true,             // the streets of Rio are calçada portuguesa
    };

    // Rio's colours — granite, forest and the flag's white, yellow and blue
    static readonly Col Granite    = new(125, 118, 110);
    /// <summary>
    /// Each three-int Col here is opaque, with alpha 255, and every channel lies inside 0–255, so
    /// the XNA Color constructor clamps nothing. Forest (55, 105, 55) is darker than both greens in
    /// Rio's theme. Grass is 45 higher on green and HighGrass is 15 higher, which makes this the
    /// deepest of the three. It is a separate value, so editing the theme leaves it unchanged.
    /// </summary>
    static readonly Col Forest     = new(55, 105, 55);
    /// <summary>
    /// Matches Rome's Marble exactly, channel for channel, yet the two are independent fields, and
    /// changing either leaves the other as it is. It sits 8 above Beijing's WhiteMarble (236, 234,
    /// 228) on every channel. Because Col is a struct, each read copies the value, and readonly
    /// prevents the field from being reassigned after initialization.
    /// </summary>
    static readonly Col RioWhite   = new(244, 242, 236);
    /// <summary>
    /// This is the brightest of the file's yellows and golds on red and green. It leads
    /// ShanghaiGold (234, 186, 58) by 12 on red and 14 on green, and leads ImperialYellow (228,
    /// 175, 42) by 18 and 25. Its blue of 40 is the lowest among them, which makes it the most
    /// saturated yellow in the file.
    /// </summary>
    static readonly Col RioYellow  = new(246, 200, 40);
    /// <summary>
    /// This blue is not the water in Rio's theme. The theme's Water (30, 130, 175) has 40 more
    /// green and 5 more blue, and 10 less red, so RioBlue is the deeper, purer blue of the two.
    /// Changing the theme's water does not touch this field, and changing this field does not touch
    /// the theme.
    /// </summary>
    static readonly Col RioBlue    = new(40, 90, 170);

    /// <summary>Rome — the Tiber, the Colosseum and the Eternal City of Antiquity, the Baroque and the Radiant City.</summary>
    public static readonly City Rome = new()
    {
        Terrain = TerrainKind.Rome,
        Lap = 5500f,
        Stretches = new Stretch[]
        {
            S(900f,  -0.8f,                                     "VIA DEI FORI IMPERIALI", Scene.CityAvenue, Zone.City, 0),
            S(800f,  new[]{0.5f, -0.5f},                        "CIRCO MASSIMO", Scene.CityPark, Zone.City, 0),
            S(600f,  new[]{5.5f, 8.2f, 6.5f},                   "AVENTINO", Scene.CityClimb, Zone.City, 0),
            S(500f,  -4.5f,                                     "VIA DI SANTA SABINA", Scene.CityStreets, Zone.City, 0),
            S(1100f, -0.3f,                                     "LUNGOTEVERE", Scene.CityQuay, Zone.Lakeside, 1, 140f),
            S(500f,  new[]{0f, 1.8f, -1.8f, 0f},                "PONTE SANT'ANGELO", Scene.CityBridge),
            S(1100f, new[]{1.2f, -0.6f, 0.9f},                  "CENTRO STORICO", Scene.CityOldTown, Zone.City, 0),
        },
        Corners = new[]
        {
            (880f, 55f, 40f), (1300f, -25f, 120f), (1690f, 70f, 25f), (2000f, -45f, 22f), (2290f, 35f, 30f),
            (2780f, -40f, 60f), (3400f, 20f, 150f), (3880f, -60f, 30f), (4410f, 50f, 25f), (4800f, -35f, 30f), (5200f, 40f, 25f), (5420f, -65f, 40f),
        },
        Crossings = new[] { new Crossing(4150f, 70f, BridgeKind.Arch, "PONTE SANT'ANGELO", 7f) },
        Sights = new[]
        {
            new Sight(Along: 60f,   Lateral: 62f,  Field: () => Vittoriano,   Bearing: -0.5f,  Height: 40f),
            new Sight(Along: 300f,  Lateral: -24f, Field: () => ForumColumns,  Height: 12f),
            new Sight(Along: 520f,  Lateral: 26f,  Field: () => ForumColumns,  Bearing: 0.3f, Height: 12f),
            new Sight(Along: 760f,  Lateral: -12f, Field: () => RomeGladiators, Bearing: 0,     Height: 2f),
            new Sight(Along: 860f,  Lateral: -55f, Field: () => Colosseum,     Height: 52f),
            new Sight(Along: 1000f, Lateral: -26f, Field: () => RomeConstantine, Bearing: -1.2f, Height: 16f),
            new Sight(Along: 1250f, Lateral: -90f, Field: () => Palatine,      Height: 40f),
            new Sight(Along: 1500f, Lateral: 70f,  Field: () => RomeAqueduct,  Height: 30f),
            new Sight(Along: 2450f, Lateral: 8.2f, Field: () => RomeVespas),
            new Sight(Along: 2660f, Lateral: -8.2f, Field: () => RomeVespas,   Bearing: 0.2f),
            new Sight(Along: 3150f, Lateral: -10f, Field: () => RomeVespas),
            new Sight(Along: 3300f, Lateral: 190f, Field: () => CastelSantAngelo, Height: 34f),
            new Sight(Along: 3650f, Lateral: 150f, Field: () => RomeColonnade, Height: 50f),   // Bernini's colonnade — embraces St Peter's
            new Sight(Along: 3650f, Lateral: 240f, Field: () => StPeters,      Height: 60f),
            new Sight(Along: 4150f, Lateral: 0f,   Field: () => RomeAngels),   // Bernini's angels on the bridge
            new Sight(Along: 4440f, Lateral: -46f, Field: () => RomeSpanishSteps, Bearing: -0.6f, Height: 40f),
            new Sight(Along: 4600f, Lateral: -20f, Field: () => Obelisk,       Height: 4f),
            new Sight(Along: 4680f, Lateral: 30f,  Field: () => RomeNavona,    Height: 34f),
            new Sight(Along: 4950f, Lateral: 30f,  Field: () => Pantheon,      Height: 22f),
            new Sight(Along: 5215f, Lateral: -24f, Field: () => RomeTrevi,     Bearing: -0.5f, Height: 26f),
        },
        Theme = RideThemes.LavenderCoast with { Name = "ROMAN SUMMER" },
        Hills    = 1.1f,
        Backdrop = 0.45f,
        Street   = Facade.Roman,
        Old      = Facade.Roman,
        Front    = Facade.Roman,
        Floors    = (3, 5),
        OldFloors = (3, 4),
        Towers = 0f,
        Tree = CityTree.UmbrellaPine,
        ParkTree = CityTree.UmbrellaPine,
        Flag   = FlagKind.Italy,
        Traffic = new[] { Vehicle.Scooter, Vehicle.Scooter, Vehicle.Scooter, Vehicle.SmallCar, Vehicle.SmallCar, Vehicle.Car },
        Lamp   = LampKind.Lantern,
        Kerbside = new[] { Furniture.Bench, Furniture.Kiosk, Furniture.Planter, Furniture.FoodCart },
        Cobbles = true,
    };

    /// <summary>
    /// Travertine (222, 210, 185) sits just below Paris's stone (232, 222, 196), at 10, 12 and 11
    /// lower per channel. It shares its red of 222 with MosqueStone but is 27 lower on blue. That
    /// makes it the warmest of these three pale stones.
    /// </summary>
    static readonly Col Travertine = new(222, 210, 185);
    /// <summary>
    /// Identical to RioWhite, but a separate field. Against Travertine it is 22 higher on red, 32
    /// on green and 51 on blue, so the gap grows towards blue. Marble is therefore the cooler,
    /// whiter stone of Rome's pair.
    /// </summary>
    static readonly Col Marble     = new(244, 242, 236);
    /// <summary>
    /// RomeOchre (214, 158, 96) falls 4 below Sydney's stone (218, 178, 124) on red, 20 on green
    /// and 28 on blue. The larger drop in blue leaves it the more orange of the two earth tones.
    /// </summary>
    static readonly Col RomeOchre  = new(214, 158, 96);
    /// <summary>
    /// Rome's theme is LavenderCoast with only its Name replaced, so the theme's water comes
    /// unchanged from LavenderCoast, and this field is not that value. Against CphWater (70, 125,
    /// 160) it is 10 higher on red, 43 on green and 26 on blue, which makes it a lighter, greener
    /// water.
    /// </summary>
    static readonly Col RomeWater  = new(80, 168, 186);
    /// <summary>
    /// Of the three lead greys this is the lightest, and its blue sits 16 above its red. That
    /// spread is 20 for the unprefixed Lead and 12 for LondonLead. Swapping it for either of the
    /// others shifts both brightness and coolness.
    /// </summary>
    static readonly Col RomeLead   = new(150, 160, 166);

    /// <summary>New York — Manhattan streets under the towers, Central Park, the Brooklyn Bridge and the harbour.</summary>
    public static readonly City NewYork = new()
    {
        Terrain = TerrainKind.NewYork,
        Lap = 6500f,
        Stretches = new Stretch[]
        {
            S(600f,  0.3f,                                              "TIMES SQUARE", Scene.CityTowers, Zone.City, 0),
            S(1100f, new[]{-0.6f, 0.8f},                                "FIFTH AVENUE", Scene.CityTowers),
            S(1300f, new[]{1.5f, -2.5f, 4.2f, -3f, 0.5f},               "CENTRAL PARK", Scene.CityPark),
            S(600f,  -0.8f,                                             "BROADWAY", Scene.CityStreets),
            S(500f,  0f,                                                "GREENWICH VILLAGE", Scene.CityOldTown, Zone.City, 0),
            S(500f,  -0.4f,                                             "FINANCIAL DISTRICT", Scene.CityTowers),
            S(1000f, new[]{0f, 3.5f, 3.5f, 1f, -1f, -3.5f, -3.5f, 0f},  "BROOKLYN BRIDGE", Scene.CityBridge),
            S(900f,  0.2f,                                              "HUDSON RIVER", Scene.CityQuay, Zone.Lakeside, -1, 2600f),
        },
        Corners = new[]
        {
            (580f, 60f, 30f), (1720f, -50f, 40f), (2100f, 35f, 80f), (2500f, -40f, 70f), (2800f, 25f, 90f),
            (3010f, -45f, 35f), (3320f, 30f, 40f), (3620f, -40f, 25f), (4120f, 50f, 30f), (5480f, -70f, 30f),
            (5800f, 20f, 120f), (6420f, 25f, 40f),
        },
        Crossings = new[] { new Crossing(5100f, 230f, BridgeKind.StoneSuspension, "BROOKLYN BRIDGE", 9f) },
        Sights = new[]
        {
            new Sight(Along: 260f, Lateral: -13f, Field: () => NyRedSteps, Height: 18f),
            new Sight(Along: 540f, Lateral: -18f, Field: () => NyTimesTower, Bearing: -0.6f, Height: 16f),
            new Sight(Along: 700f, Lateral: 16f, Field: () => NyRockefeller, Height: 30f),
            new Sight(Along: 700f, Lateral: 104f, Field: () => Ny30Rock, Height: 24f),
            new Sight(Along: 770f, Lateral: -20f, Field: () => NyStPatricks, Height: 26f),
            new Sight(Along: 1000f, Lateral: -70f, Field: () => EmpireState,   Height: 34f),
            new Sight(Along: 1450f, Lateral: 75f,  Field: () => Chrysler,      Height: 22f),
            // Grand Central and the MetLife Building share one site
            new Sight(Along: 1765f, Lateral: 44f,  Field: () => NyGrandCentral, Bearing: 0.7f, Height: 40f),
            new Sight(Along: 1765f, Lateral: 44f,  Field: () => NyMetLife, Bearing: 0.7f, Height: 2f),
            new Sight(Along: 1880f, Lateral: -38f, Field: () => NyGuggenheim, Height: 30f),
            new Sight(Along: 1990f, Lateral: -6.8f, Field: () => NyCarriage, Height: 3f),
            new Sight(Along: 2650f, Lateral:  6.8f, Field: () => NyCarriage, Bearing: MathHelper.Pi, Height: 3f),   // a horse and carriage going the other way
            new Sight(Along: 2900f, Lateral: 34f,  Field: () => NyBowBridge, Bearing: 0.9f, Height: 42f),
            new Sight(Along: 3420f, Lateral: 30f,  Field: () => Flatiron,     Bearing: -0.5f, Height: 22f),
            new Sight(Along: 3850f, Lateral: 0f,   Field: () => WashingtonArch, Height: 9f),
            new Sight(Along: 4330f, Lateral: -85f, Field: () => OneWorldTrade,     Height: 38f),
            new Sight(Along: 4480f, Lateral: 11f,  Field: () => NyBull,            Height: 7f),
            new Sight(Along: 5720f, Lateral: 40f, Field: () => NyVessel, Height: 30f),
            new Sight(Along: 5760f, Lateral: 110f, Field: () => NyHudsonYards, Height: 30f),
            // the harbour — Lady Liberty out in the bay, the food trucks, the ferry
            new Sight(Along: 6050f, Lateral: -320f,                   Field: () => Liberty,      Bearing: 0.6f,  Height: 60f, AlongRoad: true),
            new Sight(Along: 6250f, Lateral: 10.5f,                   Field: () => NyFoodTrucks, Height: 5f),
            new Sight(Along: 6400f, Lateral: -110f,                   Field: () => NyFerry,      Bearing: 0.3f,  Height: 2f, AlongRoad: true),
        },
        Theme    = RideThemes.HighSummer,
        Hills    = 0.5f,
        Street   = Facade.Brownstone,
        Old      = Facade.Brownstone,
        Front    = Facade.Brownstone,
        Floors   = (4, 8),
        OldFloors = (3, 4),
        Towers   = 1.6f,
        Screens  = true,
        Tree     = CityTree.Plane,   // the London plane trees line the New York avenues
        ParkTree = CityTree.Plane,
        Flag     = FlagKind.Usa,
        Traffic  = new[] { Vehicle.YellowCab, Vehicle.YellowCab, Vehicle.YellowCab, Vehicle.Car, Vehicle.Bus, Vehicle.Suv },
        Lamp     = LampKind.Modern,
        Kerbside = new[] { Furniture.Hydrant, Furniture.Subway, Furniture.FoodCart, Furniture.Hydrant, Furniture.Bench },
    };

    // New York's dark steel, glass and bronze, and the clothes and skins of the people on its sidewalks
    static readonly Col NyDark     = new(32, 34, 38);
    /// <summary>
    /// Its channels climb from red to blue (64, 78, 94), giving a blue-grey. It has double NyDark's
    /// red (64 against 32) and more than twice its green (78 against 34). This makes it the lighter
    /// of New York's two dark building tones.
    /// </summary>
    static readonly Col NyGlass    = new(64, 78, 94);
    /// <summary>
    /// NyBronze (122, 90, 56) has red as its highest channel, a brown bronze. ParisBronze (62, 110,
    /// 95) and CphBronze (70, 108, 94) both have green highest and read as green patina.
    /// LondonBronze (48, 56, 54) is far darker than all three.
    /// </summary>
    static readonly Col NyBronze   = new(122, 90, 56);
    /// <summary>
    /// Nine colours, valid indices 0 through 8, and the initializer continues onto the next line.
    /// No entry repeats, and the set spans a white (242, 242, 238) and a near-black (35, 35, 40) as
    /// well as the hues. readonly fixes only the array reference, so elements can still be
    /// overwritten. Because Color is a struct, reading an element yields a copy. Any index must
    /// first be brought into 0–8; for example, 20 modulo 9 gives 2, which is (242, 242, 238).
    /// </summary>
    static readonly Col[] NyClothes = { new(205, 45, 50), new(45, 85, 165), new(242, 242, 238), new(35, 35, 40),
        new(245, 195, 45), new(60, 145, 95), new(150, 95, 165), new(235, 125, 50), new(120, 170, 220) };
    /// <summary>
    /// Four colours, valid indices 0 through 3, ordered from lightest to darkest. Their channel
    /// sums fall 595, 490, 352, 229, so a higher index always gives a darker entry. Like NyClothes,
    /// the array's elements can be overwritten even though the field cannot be reassigned.
    /// </summary>
    static readonly Col[] NySkins  = { new(235, 195, 165), new(205, 160, 125), new(160, 112, 80), new(105, 72, 52) };

    // Paris stone, zinc, gilt and bronze
    static readonly Col ParisStone  = new(232, 222, 196);
    /// <summary>
    /// Sits below ParisStone by 24 on red, 26 on green and 28 on blue. It keeps the stone's hue but
    /// shifts slightly cooler as it darkens, which makes it the shaded face of the same stone.
    /// Changing ParisStone does not move this value with it.
    /// </summary>
    static readonly Col ParisShade  = new(208, 196, 168);
    /// <summary>
    /// ParisZinc (100, 110, 125) has blue 25 above red, a cool grey. It sits 18 below the
    /// unprefixed Lead on red and green and 13 below on blue. It is only 2, 6 and 15 above
    /// LondonLead, so it lies between those two greys.
    /// </summary>
    static readonly Col ParisZinc   = new(100, 110, 125);
    /// <summary>
    /// Exactly equal to DubaiGold, channel for channel, but a separate field, so changing one
    /// leaves the other untouched. LondonGold differs from it by 2 on each channel: 2 lower on red
    /// and green, 2 higher on blue.
    /// </summary>
    static readonly Col ParisGold   = new(228, 184, 72);
    /// <summary>
    /// Green is the highest channel here, at 110. ParisBronze sits above ParisGreen (38, 78, 58) by
    /// 24 on red, 32 on green and 37 on blue. It is the lighter of the two Paris greens.
    /// </summary>
    static readonly Col ParisBronze = new(62, 110, 95);
    /// <summary>
    /// ParisGreen (38, 78, 58) is close to TokyoPine (40, 74, 48), differing by 2, 4 and 10.
    /// SydneyGreen (28, 105, 62) is 10 lower on red but 27 higher on green, so Sydney's is the
    /// brighter, purer green of the three.
    /// </summary>
    static readonly Col ParisGreen  = new(38, 78, 58);
    /// <summary>
    /// ParisDark (62, 64, 72) sits 30, 30 and 34 above NyDark (32, 34, 38). It is a mid-dark slate
    /// rather than New York's near-black. Its blue leads its red by 10.
    /// </summary>
    static readonly Col ParisDark   = new(62, 64, 72);

    /// <summary>Beijing — the great axis (Tiananmen, the Temple of Heaven, the Olympic Green) with the hutongs beside it.</summary>
    public static readonly City Beijing = new()
    {
        Terrain = TerrainKind.Beijing,
        Lap = 5500f,
        Stretches = new Stretch[]
        {
            S(1000f, 0.2f,                     "CHANG'AN AVENUE", Scene.CityAvenue, Zone.City, 0),
            S(900f,  -0.2f,                    "FORBIDDEN CITY", Scene.CityQuay, Zone.Lakeside, 1, 52f),
            S(700f,  new[]{0.6f, -0.6f},       "HUTONG", Scene.CityOldTown, Zone.City, 0),
            S(900f,  new[]{1f, -1f},           "TEMPLE OF HEAVEN", Scene.CityPark, Zone.City, 0),
            S(900f,  new[]{0.3f, 0.6f},        "CBD", Scene.CityTowers, Zone.City, 0),
            S(1100f, new[]{-0.4f, 0.4f},       "OLYMPIC GREEN", Scene.CityAvenue, Zone.City, 0),
        },
        Corners = new[]
        {
            (980f, 85f, 30f), (1880f, -80f, 25f), (2250f, 50f, 20f), (2580f, -45f, 30f), (3000f, 20f, 120f),
            (3480f, -35f, 40f), (4380f, 60f, 35f), (4900f, -20f, 150f), (5440f, -35f, 40f),
        },
        Sights = new[]
        {
            // the great axis: the Great Hall, the heroes' monument, Tiananmen, the corner tower,
            // Jingshan, the dagoba, the hutongs with the Drum and Bell Towers, the Temple of Heaven,
            // the towers of the CBD and the Olympic Green
            new Sight(Along: 260f,  Lateral: 100f, Field: () => BeijingGreatHall, Height: 60f),
            new Sight(Along: 470f,  Lateral: 48f, Field: () => BeijingHeroes, Height: 22f),
            new Sight(Along: 480f,  Lateral: -75f, Field: () => Tiananmen, Height: 64f),
            new Sight(Along: 1450f, Lateral: 75f,  Field: () => CornerTower, Height: 24f),
            new Sight(Along: 1560f, Lateral: 170f, Field: () => BeijingJingshan, Height: 18f),
            new Sight(Along: 1800f, Lateral: 175f, Field: () => BeijingDagoba,   Height: 20f),
            new Sight(Along: 1960f, Lateral: 0f,   Field: () => BeijingPaifang,  Height: 3f),
            new Sight(Along: 2060f, Lateral: -6.5f, Field: () => BeijingRickshaws, Height: 3f),
            new Sight(Along: 2120f, Lateral: -36f, Field: () => BeijingDrumTower, Height: 24f),
            new Sight(Along: 2350f, Lateral: 7.5f, Field: () => BeijingHutongLane, Height: 10f),
            new Sight(Along: 2420f, Lateral: -36f, Field: () => BeijingBellTower, Height: 20f),
            new Sight(Along: 2770f, Lateral: 30f,  Field: () => BeijingMarbleBoat, Height: 30f),
            new Sight(Along: 3000f, Lateral: -115f, Field: () => TempleOfHeaven,   Height: 60f),
            new Sight(Along: 3750f, Lateral: 85f,  Field: () => Cctv,  Height: 55f),
            new Sight(Along: 4020f, Lateral: -90f, Field: () => ChinaZun,          Height: 30f),
            new Sight(Along: 4790f, Lateral: -85f, Field: () => BeijingWaterCube,  Height: 60f),
            new Sight(Along: 4850f, Lateral: 130f, Field: () => BirdsNest,         Height: 95f),
            new Sight(Along: 4980f, Lateral: 330f, Field: () => BeijingGreatWall,  Height: 20f),
        },
        Theme = RideThemes.HighSummer with
        {
            Name    = "NORTHERN SUMMER",
            Horizon = new Col(210, 212, 215), Haze = 0.9f,
        },
        Hills = 0.6f,
        Backdrop = 0.5f,
        Street   = Facade.Apartment,
        Old      = Facade.Hutong,
        Front    = Facade.Apartment,
        FarSide  = Facade.PalaceWall,   // across the road: the vermilion palace wall
        Floors    = (5, 9),
        OldFloors = (1, 1),
        Towers   = 1.6f,
        Tree     = CityTree.Willow,
        ParkTree = CityTree.Plane,
        Flag     = FlagKind.China,
        Traffic  = new[] { Vehicle.Car, Vehicle.Car, Vehicle.Bus, Vehicle.Suv, Vehicle.Scooter },
        Lamp     = LampKind.RedLantern,
        Kerbside = new[] { Furniture.Bicycle, Furniture.Bicycle, Furniture.Bicycle, Furniture.Bench, Furniture.Kiosk, Furniture.FoodCart },
    };

    // the palace colours — vermilion walls, imperial yellow, white marble, grey and green-glazed tiles
    static readonly Col PalaceRed         = new(168, 42, 36);
    /// <summary>
    /// Shares its red of 228 with ParisGold (228, 184, 72). It is 9 lower on green and 30 lower on
    /// blue, which makes it the more saturated yellow of the two. These are distinct fields, and
    /// neither follows a change to the other.
    /// </summary>
    static readonly Col ImperialYellow    = new(228, 175, 42);
    /// <summary>
    /// Every channel sits 8 below Marble and RioWhite (244, 242, 236). It is 14, 14 and 16 above
    /// MosqueStone (222, 220, 212). Blue is its lowest channel, at 228, so it is a faintly warm
    /// white.
    /// </summary>
    static readonly Col WhiteMarble       = new(236, 234, 228);
    /// <summary>
    /// The lightest of the three tile greys. It sits 14, 13 and 10 above JapanTiles (70, 75, 82)
    /// and 12, 14 and 14 above ShanghaiTiles (72, 74, 78). Its blue leads its red by 8.
    /// </summary>
    static readonly Col BeijingGreyTiles  = new(84, 88, 92);
    /// <summary>
    /// BeijingGlazeGreen (42, 122, 92) is much deeper than Copenhagen's Copper (95, 160, 135),
    /// being 53 lower on red, 38 on green and 43 on blue. Its low red keeps the green strongly
    /// saturated.
    /// </summary>
    static readonly Col BeijingGlazeGreen = new(42, 122, 92);
    /// <summary>
    /// Blue leads here, at 128, so this is a blue-green, where BeijingGlazeGreen has green leading.
    /// The two share almost the same red (44 against 42). They therefore differ mostly in the
    /// balance between green and blue.
    /// </summary>
    static readonly Col BeijingPainted    = new(44, 104, 128);

    /// <summary>
    /// Copenhagen — from the Rådhuspladsen down Strøget, along Nyhavn, past Amalienborg and out along
    /// Langelinie, over Knippelsbro to Christianshavn and Slotsholmen, and home by the lakes.
    /// </summary>
    public static readonly City Copenhagen = new()
    {
        Terrain = TerrainKind.Copenhagen,
        Lap = 6200f,
        Stretches = new Stretch[]
        {
            S(600f,  0.2f,                                  "RÅDHUSPLADSEN", Scene.CityAvenue, Zone.City, 0),
            S(600f,  -0.3f,                                 "STRØGET", Scene.CityOldTown, Zone.City, 0),
            S(700f,  0f,                                    "NYHAVN", Scene.CityQuay, Zone.Lakeside, -1, 42f),
            S(600f,  new[]{0.6f, -0.4f},                    "AMALIENBORG", Scene.CityAvenue, Zone.City, 0),
            S(1100f, new[]{0.3f, 1.2f, -1.4f, 0f},          "LANGELINIE", Scene.CityQuay, Zone.Lakeside, 1, 2600f),
            S(500f,  new[]{0f, 2.4f, -2.4f, 0f},            "KNIPPELSBRO", Scene.CityBridge),
            S(700f,  0.2f,                                  "CHRISTIANSHAVN", Scene.CityStreets, Zone.City, 0),
            S(600f,  -0.2f,                                 "SLOTSHOLMEN", Scene.CityStreets, Zone.City, 0),
            S(800f,  new[]{0.4f, -0.4f},                    "SØERNE", Scene.CityQuay, Zone.Lakeside, 1, 150f),
        },
        Corners = new[]
        {
            (580f, 70f, 25f), (1180f, -60f, 30f), (1880f, 80f, 25f), (2480f, -70f, 30f), (3000f, 20f, 150f),
            (3560f, 40f, 40f), (4080f, -50f, 30f), (4500f, 35f, 40f), (4780f, -60f, 25f), (5380f, 50f, 30f),
            (5800f, -20f, 150f), (6120f, -35f, 60f),
        },
        Crossings = new[] { new Crossing(3850f, 75f, BridgeKind.Viaduct, "KNIPPELSBRO", 6f) },
        Sights = new[]
        {
            new Sight(Along: 180f,  Lateral: -34f, Field: () => CphDragonFountain, Height: 9f),
            new Sight(Along: 245f,  Lateral: -24f, Field: () => CphLurBlowers, Height: 4f),
            new Sight(Along: 300f,  Lateral: -58f, Field: () => CityHall, Height: 45f),
            new Sight(Along: 345f,  Lateral: -22f, Bearing: 0.6f, Field: () => CphAndersen, Height: 3f),
            new Sight(Along: 430f,  Lateral: 42f, Field: () => Tivoli, Height: 30f),
            new Sight(Along: 505f,  Lateral: 62f, Field: () => CphPagoda, Height: 12f),
            new Sight(Along: 820f,  Lateral: 11f, Field: () => CphStorkFountain, Height: 7f),
            new Sight(Along: 900f,  Lateral: 26f, Field: () => RoundTower, Height: 12f),
            new Sight(Along: 1240f, Lateral: -25f, Field: () => CphAnchor,       AlongRoad: true, Height: 3f),
            new Sight(Along: 1300f, Lateral: 4.4f,  Field: () => CphCyclists[0],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 1350f, Lateral: -26f, Field: () => Ship,            AlongRoad: true, Height: 2f),
            new Sight(Along: 1460f, Lateral: -30f, Field: () => CphCanalBoat,    AlongRoad: true, Height: 2f),
            new Sight(Along: 1480f, Lateral: 4.4f,  Field: () => CphCyclists[1],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 1560f, Lateral: -27f, Field: () => Ship, Bearing: 3.1f, AlongRoad: true, Height: 2f),
            new Sight(Along: 1665f, Lateral: -31f, Field: () => CphCanalBoat, Bearing: MathHelper.Pi, AlongRoad: true, Height: 2f),
            new Sight(Along: 1700f, Lateral: 4.4f,  Field: () => CphCyclists[2],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 1770f, Lateral: -25f, Field: () => Ship,            AlongRoad: true, Height: 2f),
            new Sight(Along: 2200f, Lateral: 66f,  Field: () => MarbleChurch, Height: 34f),
            new Sight(Along: 2330f, Lateral: -62f, Field: () => Amalienborg, Height: 46f),
            new Sight(Along: 2570f, Lateral: -4.4f, Field: () => CphCyclists[0],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 2640f, Lateral: 24f,  Field: () => Gefion,       AlongRoad: true, Height: 12f),
            new Sight(Along: 2800f, Lateral: 4.4f,  Field: () => CphCyclists[1],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 2950f, Lateral: -70f, Field: () => Kastellet, Height: 40f,
                Spinner: SpinnerKind.Sails, SpinnerHub: new Vector3(0f, 12f, -37.2f), SpinnerSpeed: 0.8f),
            new Sight(Along: 3060f, Lateral: 88f,  Field: () => CphCruiseShip, AlongRoad: true, Height: 4f),
            new Sight(Along: 3150f, Lateral: -4.4f, Field: () => CphCyclists[2],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 3260f, Lateral: 17f,  Field: () => LittleMermaid, Bearing: 0.4f, AlongRoad: true, Height: 6f),
            new Sight(Along: 3330f, Lateral: 330f, Field: () => HolmenOpera,   Bearing: -0.3f, AlongRoad: true, Height: 60f),
            new Sight(Along: 3440f, Lateral: 46f,  Field: () => CphBicycleSnake, AlongRoad: true, Height: 4f),
            new Sight(Along: 3700f, Lateral: 70f,  Field: () => BlackDiamond, Height: 30f),
            new Sight(Along: 4200f, Lateral: 4.4f,  Field: () => CphCyclists[0],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 4350f, Lateral: -4.4f, Field: () => CphCyclists[1],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 4420f, Lateral: -48f, Field: () => VorFrelsers, Height: 20f),
            new Sight(Along: 4560f, Lateral: 4.4f,  Field: () => CphCyclists[2],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 4660f, Lateral: 22f,  Field: () => CphChristiania, Bearing: 0.5f, Height: 9f),
            new Sight(Along: 4880f, Lateral: -4.4f, Field: () => CphCyclists[0],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 4980f, Lateral: 46f,  Field: () => Borsen, Height: 32f),
            new Sight(Along: 5060f, Lateral: 4.4f,  Field: () => CphCyclists[1],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 5230f, Lateral: -72f, Field: () => Christiansborg, Height: 52f),
            new Sight(Along: 5320f, Lateral: -4.4f, Field: () => CphCyclists[2],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 5540f, Lateral: 62f,  Field: () => CphPlanetarium, AlongRoad: true, Height: 6f),
            new Sight(Along: 5560f, Lateral: 4.4f,  Field: () => CphCyclists[0],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 5650f, Lateral: -78f, Field: () => CphRosenborg, Height: 42f),
            new Sight(Along: 5700f, Lateral: 70f,  Field: () => CphSwans,     AlongRoad: true, Height: 2f),
            new Sight(Along: 5780f, Lateral: -4.4f, Field: () => CphCyclists[1],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 5950f, Lateral: 4.4f,  Field: () => CphCyclists[2],  Bearing: -MathHelper.PiOver2, Height: 1f),
            new Sight(Along: 6040f, Lateral: 80f,  Field: () => CphQueenLouiseBridge, AlongRoad: true, Height: 4f),
            new Sight(Along: 6160f, Lateral: -4.4f, Field: () => CphCyclists[0],  Bearing: -MathHelper.PiOver2, Height: 1f),
        },
        Theme = RideThemes.HighSummer with
        {
            Name    = "DANISH SUMMER",
            SkyTop  = new Col(70, 130, 215),
            Clouds  = 0.5f,
        },
        Hills    = 0.3f,
        Street   = Facade.Copenhagen,
        Old      = Facade.Copenhagen,
        Front    = Facade.Copenhagen,
        FarSide  = Facade.Nyhavn,           // the painted Nyhavn terraces across the road
        Floors    = (3, 5),
        OldFloors = (3, 4),
        Towers = 0f,
        Tree = CityTree.Plane,
        ParkTree = CityTree.Plane,
        Flag   = FlagKind.Denmark,
        Traffic = new[] { Vehicle.CargoBike, Vehicle.CargoBike, Vehicle.Bus, Vehicle.Car, Vehicle.SmallCar },
        Lamp   = LampKind.Hanging,
        Kerbside = new[] { Furniture.Bicycle, Furniture.Bicycle, Furniture.Bicycle, Furniture.FoodCart, Furniture.Bench },
        Cobbles = true,
    };

    // the colours the city keeps coming back to — brick and copper and gilt
    static readonly Col DanishBrick = new(165, 70, 50);
    /// <summary>
    /// Copper (95, 160, 135) sits above CphBronze (70, 108, 94) by 25 on red, 52 on green and 41 on
    /// blue. It is the brighter, greener of Copenhagen's two patinas.
    /// </summary>
    static readonly Col Copper      = new(95, 160, 135);
    /// <summary>
    /// Gilt (225, 185, 80) is 3 below ParisGold on red, 1 above on green and 8 above on blue. It is
    /// a separate value despite being this close. Its name carries no city prefix, so a search for
    /// Copenhagen's fields by prefix does not find it.
    /// </summary>
    static readonly Col Gilt        = new(225, 185, 80);
    /// <summary>
    /// Differs from ParisBronze (62, 110, 95) by only 8 on red, 2 on green and 1 on blue. Apart
    /// from red the two greens are nearly equal, but they are separate fields, so retuning one
    /// leaves the other as it was.
    /// </summary>
    static readonly Col CphBronze   = new(70, 108, 94);   // weathered bronze
    /// <summary>
    /// CphGranite (160, 156, 150) sits 35, 38 and 40 above the unprefixed Granite (125, 118, 110).
    /// ShanghaiGranite (204, 196, 180) is lighter still. Its red-to-blue spread of 10 makes it the
    /// most neutral of the three granites.
    /// </summary>
    static readonly Col CphGranite  = new(160, 156, 150); // pale granite
    /// <summary>
    /// Copenhagen's theme overrides Name, SkyTop and Clouds but not Water, so the theme's water
    /// comes unchanged from HighSummer. This field is a separate value. It is the darkest of the
    /// named waters here: 10 lower on red than RomeWater, 43 on green and 26 on blue.
    /// </summary>
    static readonly Col CphWater    = new(70, 125, 160);

    // narrow block letters for Copenhagen's signs
    static readonly Dictionary<char, string[]> CphLetters = new()
    {
        ['C'] = new[] { "###", "#..", "#..", "#..", "###" },
        ['H'] = new[] { "#.#", "#.#", "###", "#.#", "#.#" },
        ['R'] = new[] { "##.", "#.#", "##.", "#.#", "#.#" },
        ['I'] = new[] { "#", "#", "#", "#", "#" },
        ['S'] = new[] { "###", "#..", "###", "..#", "###" },
        ['T'] = new[] { "###", ".#.", ".#.", ".#.", ".#." },
        ['A'] = new[] { ".#.", "#.#", "###", "#.#", "#.#" },
        ['N'] = new[] { "#..#", "##.#", "#.##", "#..#", "#..#" },
    };

    /// <summary>Dubai — the desert promenade: Burj Khalifa, the Emirates Towers, the old quarter, the Marina and the Jumeirah coast.</summary>
    public static readonly City Dubai = new()
    {
        Terrain = TerrainKind.Dubai,
        Lap = 6000f,
        Stretches = new Stretch[]
        {
            S(1300f, new[]{0.4f, -0.4f},        "SHEIKH ZAYED ROAD", Scene.CityTowers, Zone.City, 0),
            S(800f,  0f,                        "DOWNTOWN DUBAI", Scene.CityQuay, Zone.Lakeside, -1, 150f),
            S(600f,  0.2f,                      "AL FAHIDI", Scene.CityOldTown, Zone.City, 0),
            S(1200f, 0f,                        "JUMEIRAH BEACH", Scene.CityBeach, Zone.Coast, 1),
            S(900f,  -0.2f,                     "DUBAI MARINA", Scene.CityQuay, Zone.Lakeside, -1, 130f),
            S(700f,  new[]{1.8f, -1.2f, 0.8f, -1.4f}, "THE DUNES", Scene.CityDesert, Zone.Countryside, 0),
            S(500f,  0f,                        "AL WASL ROAD", Scene.CityAvenue, Zone.City, 0),
        },
        Corners = new[]
        {
            (1280f, -50f, 40f), (1750f, 15f, 200f), (2080f, 60f, 30f), (2400f, -30f, 30f), (2680f, -40f, 40f),
            (3300f, 10f, 300f), (3880f, 30f, 50f), (4400f, -20f, 120f), (4780f, 45f, 40f), (5150f, -25f, 100f),
            (5480f, 35f, 40f), (5930f, -30f, 50f),
        },
        Sights =
        [
            new Sight(Along: 300f,  Lateral: -64f,  Field: () => EmiratesTowers, Height: 28f),
            new Sight(Along: 700f,  Lateral: 52f, Field: () => MuseumOfTheFuture, Height: 26f),
            new Sight(Along: 1060f, Lateral: 110f, Field: () => DubaiFrame, Height: 30f),
            new Sight(Along: 1600f, Lateral: -70f,  Field: () => Fountain,       Height: 2f, AlongRoad: true),
            new Sight(Along: 1720f, Lateral: -215f, Field: () => BurjKhalifa, Height: 50f),
            new Sight(Along: 3250f, Lateral: 250f, Field: () => BurjAlArab, Bearing: -0.4f, Height: 40f, AlongRoad: true),
            new Sight(Along: 4330f, Lateral: -185f, Field: () => CayanTower,       Height: 24f),
            new Sight(Along: 5750f, Lateral: -56f, Field: () => JumeirahMosque, Height: 28f),
            // the planted verges on both sides of the road, in pairs
            .. Enumerable.Range(0, 10).Select(i => new Sight(Along: 410 + i / 2 * 24, Lateral: i % 2 == 0 ? -10f : 10f, Field: () => DubaiVerge)),
            new Sight(Along: 1480f, Lateral: 60f,  Field: () => DubaiMall, Height: 45f),
            new Sight(Along: 2200f, Lateral: 0f,   Field: () => DubaiGoldSouk, Bearing: MathHelper.Pi, Height: 7f),
            new Sight(Along: 2560f, Lateral: 34f,  Field: () => DubaiFort,     Height: 26f),
            new Sight(Along: 2930f, Lateral: 240f, Field: () => DubaiAtlantis, Height: 60f, AlongRoad: true),
            new Sight(Along: 3700f, Lateral: 235f, Field: () => DubaiAinStand, Height: 50f, AlongRoad: true,
                Spinner: SpinnerKind.BigWheel, SpinnerHub: new Vector3(0f, DubaiAinHub, 0f), SpinnerSpeed: 3.8f),
            new Sight(Along: 4060f, Lateral: -32f, Field: () => DubaiDhows, AlongRoad: true, Height: 8f),
            new Sight(Along: 4620f, Lateral: -34f, Field: () => DubaiAbras, AlongRoad: true, Height: 6f),
            new Sight(Along: 5060f, Lateral: -32f, Field: () => DubaiCamp, Height: 26f),
            new Sight(Along: 5620f, Lateral: 46f, Field: () => DubaiEtihad, Height: 30f),
        ],
        Theme = RideThemes.HighSummer with
        {
            Name = "DESERT HEAT",
            Horizon = new Col(232, 222, 198),
            Sand  = new Col(236, 210, 160), Grass = new Col(115, 160, 75),
            Rock  = new Col(205, 165, 115), Water = new Col(40, 150, 190),
        },
        Hills    = 0.25f,
        Backdrop = 0.15f,
        Street   = Facade.Apartment,
        Old      = Facade.Arabic,
        Front    = Facade.Apartment,
        Floors    = (6, 10),
        OldFloors = (2, 3),
        Towers   = 2.2f,
        TowersAcross = true,
        Tree     = CityTree.Palm,
        ParkTree = CityTree.Palm,
        Flag     = FlagKind.Emirates,
        Traffic  = new[] { Vehicle.Suv, Vehicle.Suv, Vehicle.Car, Vehicle.Car, Vehicle.Bus },
        Lamp     = LampKind.Modern,
        Kerbside = new[] { Furniture.Bench, Furniture.Kiosk, Furniture.Planter },
    };

    // desert colours — pale stone, teak and gold
    /// <summary>
    /// This is a pale stone tone (214, 192, 152), darker than the Sand set in Dubai's Theme (236,
    /// 210, 160). The two are independent values.
    /// </summary>
    static readonly Col DubaiCoral = new(214, 192, 152);
    /// <summary>
    /// DubaiTeak (122, 80, 46) is darker than TokyoWood (150, 118, 86) by 28, 38 and 40. It shares
    /// its red of 122 with NyBronze but is 10 lower on both green and blue. That makes it the
    /// deeper, more reddish brown of the two.
    /// </summary>
    static readonly Col DubaiTeak  = new(122, 80, 46);
    /// <summary>
    /// The same channels as ParisGold, held in its own field, so editing either leaves the other
    /// unchanged. Against IstanbulGold (212, 176, 82) it is 16 higher on red and 8 on green, and 10
    /// lower on blue.
    /// </summary>
    static readonly Col DubaiGold  = new(228, 184, 72);

    // block letters for Dubai's signs
    static readonly Dictionary<char, string[]> DubaiFont = new()
    {
        ['A'] = new[] { ".###.", "#...#", "#####", "#...#", "#...#" },
        ['B'] = new[] { "####.", "#...#", "####.", "#...#", "####." },
        ['C'] = new[] { ".####", "#....", "#....", "#....", ".####" },
        ['D'] = new[] { "####.", "#...#", "#...#", "#...#", "####." },
        ['E'] = new[] { "#####", "#....", "####.", "#....", "#####" },
        ['G'] = new[] { ".####", "#....", "#..##", "#...#", ".###." },
        ['H'] = new[] { "#...#", "#...#", "#####", "#...#", "#...#" },
        ['I'] = new[] { "#####", "..#..", "..#..", "..#..", "#####" },
        ['K'] = new[] { "#...#", "#..#.", "###..", "#..#.", "#...#" },
        ['L'] = new[] { "#....", "#....", "#....", "#....", "#####" },
        ['M'] = new[] { "#...#", "##.##", "#.#.#", "#...#", "#...#" },
        ['N'] = new[] { "#...#", "##..#", "#.#.#", "#..##", "#...#" },
        ['O'] = new[] { ".###.", "#...#", "#...#", "#...#", ".###." },
        ['P'] = new[] { "####.", "#...#", "####.", "#....", "#...." },
        ['R'] = new[] { "####.", "#...#", "####.", "#..#.", "#...#" },
        ['S'] = new[] { ".####", "#....", ".###.", "....#", "####." },
        ['T'] = new[] { "#####", "..#..", "..#..", "..#..", "..#.." },
        ['U'] = new[] { "#...#", "#...#", "#...#", "#...#", ".###." },
    };

    /// <summary>Istanbul — Sultanahmet, Galata, and the crossings between Asia and Europe.</summary>
    public static readonly City Istanbul = new()
    {
        Terrain = TerrainKind.Istanbul,
        Lap = 5500f,
        Stretches = new Stretch[]
        {
            S(900f,  new[]{0.6f, -0.6f},                        "SULTANAHMET", Scene.CityAvenue, Zone.City, 0),
            S(500f,  -1.5f,                                     "DIVAN YOLU", Scene.CityOldTown, Zone.City, 0),
            S(600f,  new[]{0f, 1.3f, -1.3f, 0f},                "GALATA BRIDGE", Scene.CityBridge, Zone.City, 0),
            S(600f,  new[]{6.5f, 9f, 4f},                       "GALATA", Scene.CityClimb, Zone.City, 0),
            S(700f,  new[]{0.5f, -1.5f},                        "ISTIKLAL", Scene.CityStreets, Zone.City, 0),
            S(1200f, new[]{0f, 3.2f, 3.2f, 0.5f, -0.5f, -3.2f, -3.2f, 0f}, "BOSPHORUS BRIDGE", Scene.CityBridge, Zone.City, 0),
            S(1000f, -0.4f,                                     "BOSPHORUS SHORE", Scene.CityQuay, Zone.Lakeside, -1, 2600f),
        },
        Corners = new[]
        {
            (880f, -50f, 40f), (1380f, 40f, 40f), (2020f, -60f, 22f), (2300f, 55f, 22f), (2580f, -35f, 30f),
            (3000f, 20f, 100f), (3270f, 30f, 50f), (4480f, -40f, 60f), (4900f, 15f, 150f), (5200f, 30f, 80f),
            (5480f, -5f, 100f),
        },
        Crossings = new[]
        {
            new Crossing(1700f, 160f, BridgeKind.Viaduct, "GALATA BRIDGE", 7f),
            new Crossing(3900f, 280f, BridgeKind.Suspension, "BOSPHORUS BRIDGE", 12f),
        },
        Sights = new[]
        {
            // the promontory, the Golden Horn and the Bosphorus along its shore
            new Sight(Along: 150f,  Lateral: -22f, Field: () => Obelisk, Bearing: 0, Height: 4f),
            new Sight(Along: 330f,  Lateral: -88f, Field: () => BlueMosque, Height: 62f),
            new Sight(Along: 520f,  Lateral: 13f,  Bearing: -0.4f, Field: () => IstanbulSimit, Height: 2f),
            new Sight(Along: 650f,  Lateral: 92f,  Field: () => HagiaSophia, Height: 62f),
            new Sight(Along: 1060f, Lateral:-6.5f, Field: () => IstanbulSimit, Height: 1f),
            new Sight(Along: 1200f, Lateral: -9f,  Field: () => IstanbulBazaarGate, Height: 18f),
            new Sight(Along: 1470f, Lateral: -55f, Field: () => IstanbulYeniCami, Bearing: -0.4f, Height: 34f),
            new Sight(Along: 1575f, Lateral: -26f, Field: () => IstanbulFishBoats, Height: 1f),
            new Sight(Along: 1660f, Lateral: 95f,  Field: () => IstanbulGoldenHornFerry, Bearing: 0.3f, Height: 1f),
            new Sight(Along: 1700f, Lateral: 0f,   Field: () => IstanbulFishermen, Height: 1f),
            new Sight(Along: 2000f, Lateral: 150f, Field: () => IstanbulSuleymaniye, Bearing: 0.5f, Height: 60f),
            new Sight(Along: 2250f, Lateral: 24f,  Field: () => GalataTower, Height: 12f),
            new Sight(Along: 2900f, Lateral: 7.8f, Field: () => IstanbulSimit, Height: 1f),
            new Sight(Along: 4270f, Lateral: -100f, Field: () => IstanbulRumeliHisari, Bearing: -0.3f, Height: 50f),  // the fortress on the European bank
            new Sight(Along: 4570f, Lateral: 17f,  Field: () => IstanbulClockTower,   Height: 8f),
            new Sight(Along: 4660f, Lateral: 44f,  Field: () => IstanbulDolmabahce,   Height: 40f),
            new Sight(Along: 4760f, Lateral: -42f, Field: () => Ortakoy, Height: 26f, AlongRoad: true),
            new Sight(Along: 4950f, Lateral: -170f, Field: () => IstanbulFerry, Bearing: 0.4f, AlongRoad: true, Height: 2f),
            new Sight(Along: 5150f, Lateral: -240f, Field: () => MaidensTower, Bearing: 0f,   Height: 20f, AlongRoad: true),
            new Sight(Along: 5330f, Lateral: -110f, Field: () => IstanbulFerry, Bearing: -0.3f, AlongRoad: true, Height: 2f),
        },
        Theme = RideThemes.HighSummer with
        {
            Name  = "BOSPHORUS LIGHT",
            Water = new Col(35, 110, 160),
        },
        Hills    = 1.6f,
        Backdrop = 0.4f,
        Street   = Facade.Ottoman,
        Old      = Facade.Ottoman,
        Front    = Facade.Ottoman,
        Floors    = (2, 4),
        OldFloors = (2, 3),
        Towers   = 0.6f,
        Tree     = CityTree.Plane,
        ParkTree = CityTree.Plane,
        Flag     = FlagKind.Turkey,
        Traffic  = new[] { Vehicle.Tram, Vehicle.YellowCab, Vehicle.YellowCab, Vehicle.Car, Vehicle.SmallCar, Vehicle.Bus },
        Lamp     = LampKind.Lantern,
        Kerbside = new[] { Furniture.FoodCart, Furniture.Bench, Furniture.Kiosk },
        Cobbles  = true,
    };

    // Bosphorus colours — limestone and lead, the Ottoman red and gold
    /// <summary>
    /// This is the unprefixed member of three leads, the others being RomeLead (150, 160, 166) and
    /// LondonLead (98, 104, 110). Using this name where a city-prefixed one was meant changes the
    /// tint.
    /// </summary>
    static readonly Col Lead         = new(118, 128, 138);
    /// <summary>
    /// A near-white with only 10 between its red and its blue. It shares Travertine's red of 222
    /// but is 10 higher on green and 27 higher on blue, so this stone is cooler and greyer than
    /// Rome's.
    /// </summary>
    static readonly Col MosqueStone  = new(222, 220, 212);
    /// <summary>
    /// Shares its red of 205 and its blue of 35 with the Japanese Vermilion (205, 55, 35) and
    /// differs only in green, 25 against 55. That lower green makes it a purer red. Against
    /// PalaceRed (168, 42, 36) it is 37 brighter on red.
    /// </summary>
    static readonly Col IstanbulRed  = new(205, 25, 35);
    /// <summary>
    /// IstanbulGold (212, 176, 82) is the palest-blued gold apart from Gilt: its blue of 82 tops
    /// ParisGold's 72 and ShanghaiGold's 58. Its red of 212 is the lowest of the file's golds,
    /// which makes it the most muted of them.
    /// </summary>
    static readonly Col IstanbulGold = new(212, 176, 82);

    /// <summary>Shanghai — the Bund facing the towers of Pudong across the river.</summary>
    public static readonly City Shanghai = new()
    {
        Terrain = TerrainKind.Shanghai,
        Lap = 5500f,
        Stretches = new Stretch[]
        {
            S(1100f, 0f,                          "THE BUND", Scene.CityQuay, Zone.Lakeside, 1, 170f),
            S(800f,  0.3f,                        "NANJING ROAD", Scene.CityStreets, Zone.City, 0),
            S(600f,  -0.3f,                       "YU GARDEN", Scene.CityOldTown, Zone.City, 0),
            S(900f,  new[]{0f, 3.4f, 3.4f, 0.6f, -0.6f, -3.4f, -3.4f, 0f}, "NANPU BRIDGE", Scene.CityBridge),
            S(1100f, new[]{0.5f, -0.5f},          "LUJIAZUI", Scene.CityTowers, Zone.City, 0),
            S(1000f, new[]{0.4f, -0.4f},          "CENTURY AVENUE", Scene.CityAvenue, Zone.City, 0),
        },
        Corners = new[]
        {
            (1080f, -70f, 30f), (1500f, 20f, 100f), (1880f, 55f, 30f), (2200f, -40f, 25f),
            (2470f, 40f, 40f), (3420f, -30f, 60f), (3900f, 25f, 80f), (4480f, -45f, 40f),
            (5000f, 20f, 150f), (5440f, 25f, 50f),
        },
        Crossings = new[] { new Crossing(2950f, 210f, BridgeKind.CableStayed, "NANPU BRIDGE", 10f) },
        Sights = new[]
        {
            // the Bund, with Pudong's towers across the river
            new Sight(Along: 180f,  Lateral: -9f, Bearing: 0, Field: () => ShanghaiBull, Height: 4f),
            new Sight(Along: 300f,  Lateral: -24f, Field: () => CustomsHouse,      Height: 16f),
            new Sight(Along: 420f,  Lateral: 72f,  Field: () => ShanghaiCruiser,   Height: 8f, AlongRoad: true),
            new Sight(Along: 520f,  Lateral: 235f, Field: () => OrientalPearl,     Height: 30f),
            new Sight(Along: 680f,  Lateral: 85f,  Field: () => ShanghaiBarges,    Height: 8f, AlongRoad: true),
            new Sight(Along: 760f,  Lateral: 265f, Field: () => JinMao,            Height: 24f),
            new Sight(Along: 880f,  Lateral: 300f, Field: () => FinancialCentre,   Height: 30f),
            new Sight(Along: 940f,  Lateral: 50f,  Field: () => ShanghaiFerry,     Height: 8f, AlongRoad: true),
            new Sight(Along: 1010f, Lateral: 250f, Field: () => ShanghaiTower,     Height: 30f),
            new Sight(Along: 1112f, Lateral: 22f,  Field: () => ShanghaiPeaceHotel, Height: 18f),
            new Sight(Along: 1160f, Lateral: 0f,   Field: () => ShanghaiNanjingArch, Height: 3f),
            // inland: Nanjing Road, the old city and Yu Garden
            new Sight(Along: 1700f, Lateral: -46f, Field: () => ShanghaiMuseum, Height: 40f),
            new Sight(Along: 1830f, Lateral: 0f,   Field: () => ShanghaiNanjingArch, Height: 3f),
            new Sight(Along: 2040f, Lateral: 8f,   Field: () => ShanghaiShikumen, Height: 16f),
            new Sight(Along: 2200f, Lateral: -42f, Field: () => Teahouse, Height: 26f),
            new Sight(Along: 2950f, Lateral: 170f, Field: () => ShanghaiLupu,     Height: 10f),
            // over the bridge and out through Pudong
            new Sight(Along: 3060f, Lateral: -160f, Field: () => ShanghaiCruiserOnRiver, Bearing: 0, Height: 8f),
            new Sight(Along: 3700f, Lateral: -46f, Field: () => ShanghaiJingan, Height: 34f),
        },
        Theme = RideThemes.HighSummer with
        {
            Name    = "SHANGHAI HAZE",
            Horizon = new Col(205, 210, 215), Haze = 0.9f,
        },
        Hills    = 0.3f,
        Street   = Facade.Neon,
        Old      = Facade.Pavilion,
        Front    = Facade.Bund,
        Floors    = (5, 8),
        OldFloors = (1, 1),
        Towers   = 1.8f,
        Screens  = true,
        TowersAcross = true,
        Tree     = CityTree.Plane,
        ParkTree = CityTree.Willow,
        Flag     = FlagKind.China,
        Traffic  = new[] { Vehicle.Car, Vehicle.Car, Vehicle.Bus, Vehicle.Suv, Vehicle.Scooter },
        Lamp     = LampKind.Ornate,
        Kerbside = new[] { Furniture.Bicycle, Furniture.Bicycle, Furniture.Bench, Furniture.Kiosk, Furniture.FoodCart },
    };

    // Shanghai gold, granite and roof tiles
    static readonly Col ShanghaiGold    = new(234, 186, 58);
    /// <summary>
    /// The lightest of the three granites. Its red-to-blue spread of 24 is more than Granite's 15
    /// and CphGranite's 10, so it is also the warmest. It sits 44, 40 and 30 above CphGranite.
    /// </summary>
    static readonly Col ShanghaiGranite = new(204, 196, 180);
    /// <summary>
    /// ShanghaiTiles (72, 74, 78) is the most neutral of the tile greys, with a red-to-blue spread
    /// of 6. BeijingGreyTiles has a spread of 8 and JapanTiles of 12. It is 2 above JapanTiles on
    /// red but 4 below on blue.
    /// </summary>
    static readonly Col ShanghaiTiles   = new(72, 74, 78);

    /// <summary>
    /// Sydney — the harbour and the Opera House, over the Harbour Bridge, up George Street and
    /// past Hyde Park out to Bondi, and home along Macquarie Street.
    /// </summary>
    public static readonly City Sydney = new()
    {
        Terrain = TerrainKind.Sydney,
        Lap = 5500f,
        Stretches = new Stretch[]
        {
            S(800f,  0f,                    "CIRCULAR QUAY", Scene.CityQuay, Zone.Lakeside, 1, 2600f),
            S(1100f, new[]{0f, 3f, 3f, 1f, -1f, -3f, -3f, 0f}, "HARBOUR BRIDGE", Scene.CityBridge),
            S(600f,  new[]{4.5f, 6.5f, 3f}, "THE ROCKS", Scene.CityClimb, Zone.City, 0),
            S(900f,  new[]{-1.2f, -0.6f},   "GEORGE STREET", Scene.CityTowers, Zone.City, 0),
            S(600f,  new[]{0.4f, -0.4f},    "HYDE PARK", Scene.CityPark, Zone.City, 0),
            S(1000f, 0f,                    "BONDI BEACH", Scene.CityBeach, Zone.Coast, 1),
            S(500f,  -0.5f,                 "MACQUARIE STREET", Scene.CityAvenue, Zone.City, 0),
        },
        Corners = new[]
        {
            (780f, 40f, 40f), (1960f, -60f, 25f), (2250f, 45f, 25f), (2480f, -50f, 30f), (3000f, 20f, 100f),
            (3380f, 40f, 35f), (3700f, -25f, 90f), (3980f, 55f, 40f), (4500f, -15f, 200f), (4980f, -60f, 30f),
            (5300f, 20f, 60f), (5400f, -10f, 80f),
        },
        Crossings = new[] { new Crossing(1350f, 250f, BridgeKind.SteelArch, "HARBOUR BRIDGE", 12f) },
        Sights = new[]
        {
            new Sight(Along: 520f, Lateral: 175f, Field: () => OperaHouse, Bearing: -0.6f, Height: 55f, AlongRoad: true),
            new Sight(Along: 2950f, Lateral: -58f, Field: () => SydneyTower,     Height: 18f),
            new Sight(Along: 3700f, Lateral: -95f, Field: () => StMarys, Height: 32f),
            new Sight(Along: 4450f, Lateral: 34f, Field: () => BondiPavilion,  Height: 30f),
            // the harbour — the wharf, Fort Denison, the Manly ferry, Luna Park
            new Sight(Along: 130f, Lateral: 42f, Field: () => SydneyWharf, Height: 10f, AlongRoad: true),
            new Sight(Along: 330f,  Lateral: 245f, Field: () => SydneyDenison,    Height: 30f, AlongRoad: true),
            new Sight(Along: 200f, Lateral: 110f, Bearing: 0.15f, Field: () => SydneyManly, Height: 10f, AlongRoad: true),
            new Sight(Along: 1720f, Lateral: 45f,  Field: () => SydneyLuna,         Height: 30f,
                Spinner: SpinnerKind.BigWheel, SpinnerHub: new Vector3(-26f, 25f, -12f), SpinnerSpeed: 0.8f),
            // the city — the Crown, the QVB, the Town Hall, the ANZAC memorial in Hyde Park
            new Sight(Along: 2330f, Lateral: -200f, Field: () => SydneyCrown,    Height: 26f),
            new Sight(Along: 2720f, Lateral: 45f,  Field: () => SydneyQvb,        Height: 45f),
            new Sight(Along: 2870f, Lateral: 40f,  Field: () => SydneyTownHall,   Height: 30f),
            new Sight(Along: 3540f, Lateral: 60f,  Field: () => SydneyAnzac,      Height: 36f),
            // the Archibald Fountain, then Bondi — the surf club, the surfers, the flags, the Icebergs
            new Sight(Along: 3870f, Lateral: 26f,  Field: () => SydneyArchibald,  Height: 14f),
            new Sight(Along: 4230f, Lateral: 30f,  Field: () => SydneySurfClub,    Height: 8f),
            new Sight(Along: 4330f, Lateral: 120f, Field: () => SydneySurfers,     Bearing: 0, Height: 2f, AlongRoad: true),
            new Sight(Along: 4640f, Lateral: 28f,  Field: () => SydneyFlags,       Height: 4f),
            new Sight(Along: 4880f, Lateral: 66f,  Field: () => SydneyIcebergs,    Height: 20f, AlongRoad: true),
        },
        Theme = RideThemes.HighSummer with
        {
            Name    = "HARBOUR BLUE",
            Water   = new Col(30, 125, 190), Sand  = new Col(240, 225, 185),
        },
        Hills    = 0.9f,
        Backdrop = 0.35f,
        Street   = Facade.Sandstone,
        Old      = Facade.Sandstone,
        Front    = Facade.Apartment,
        Floors    = (3, 5),
        OldFloors = (2, 3),
        Towers   = 1.2f,
        Tree     = CityTree.Gum,
        ParkTree = CityTree.Fig,
        Flag     = FlagKind.Australia,
        Traffic  = new[] { Vehicle.Car, Vehicle.Bus, Vehicle.Suv, Vehicle.Car },
        Lamp     = LampKind.Ornate,
        Kerbside = new[] { Furniture.Bench, Furniture.Kiosk, Furniture.Bicycle, Furniture.PostBox },
    };

    // Sydney colours — sandstone, green, cream and bronze
    /// <summary>
    /// Sydney's Theme sets Water and Sand of its own (240, 225, 185). This stone colour is not part
    /// of that theme.
    /// </summary>
    static readonly Col SydneyStone = new(218, 178, 124);
    /// <summary>
    /// SydneyGreen (28, 105, 62) has the lowest red of the file's greens. It is 10 below ParisGreen
    /// on red and 27 above on green, which gives the most saturated of the dark greens.
    /// </summary>
    static readonly Col SydneyGreen = new(28, 105, 62);
    /// <summary>
    /// SydneyCream (244, 226, 170) sits above SydneyStone by 26 on red, 48 on green and 46 on blue.
    /// It shares its red of 244 with Marble and RioWhite but has 66 less blue, so it reads as
    /// yellow rather than white.
    /// </summary>
    static readonly Col SydneyCream = new(244, 226, 170);
    /// <summary>
    /// Only 18 separates its green from its red (72 against 92), and 18 from its blue. That makes
    /// it the greyest of the green bronzes, against ParisBronze's 48 and CphBronze's 38. It is 24,
    /// 36 and 20 above LondonBronze.
    /// </summary>
    static readonly Col SydneyBronze = new(72, 92, 74);

    /// <summary>Tokyo — Shibuya, Omotesando, Shiba Park, the Rainbow Bridge, the Sumida, Asakusa and the Imperial Palace.</summary>
    public static readonly City Tokyo = new()
    {
        Terrain = TerrainKind.Tokyo,
        Lap = 5500f,
        Stretches = new Stretch[]
        {
            S(600f,  0.5f,                            "SHIBUYA CROSSING", Scene.CityTowers, Zone.City, 0),
            S(700f,  new[]{1.2f, -0.8f},              "OMOTESANDO", Scene.CityAvenue, Zone.City, 0),
            S(700f,  new[]{2.6f, 1f, -3.2f},          "SHIBA PARK", Scene.CityStreets),
            S(900f,  new[]{0f, 3.2f, 3.2f, 0.5f, -0.5f, -3.2f, -3.2f, 0f}, "RAINBOW BRIDGE", Scene.CityBridge),
            S(900f,  0f,                              "SUMIDA RIVER", Scene.CityQuay, Zone.Lakeside, 1, 170f),
            S(700f,  0.4f,                            "ASAKUSA", Scene.CityOldTown, Zone.City, 0),
            S(1000f, new[]{0.8f, -1.2f, 0.4f},        "IMPERIAL PALACE", Scene.CityPark, Zone.City, 0),
        },
        Corners = new[]
        {
            (590f, 60f, 30f), (1290f, -45f, 40f), (1700f, 30f, 60f), (1980f, -40f, 40f), (2900f, 50f, 60f),
            (3400f, -15f, 150f), (3790f, -60f, 30f), (4150f, 25f, 50f), (4490f, 40f, 35f), (5000f, -30f, 80f),
            (5440f, -15f, 60f),
        },
        Crossings = new[] { new Crossing(2450f, 200f, BridgeKind.Suspension, "RAINBOW BRIDGE", 10f) },
        Sights = new[]
        {
            new Sight(Along: 130f,  Lateral: -9f,  Field: () => TokyoHachiko,     Height: 4f),
            new Sight(Along: 290f,                 Field: () => TokyoKabukicho,   Height: 3f),
            new Sight(Along: 440f,  Lateral: -34f, Field: () => TokyoGodzilla,    Height: 26f),
            new Sight(Along: 606f,  Lateral: -22f, Field: () => Tokyo109,         Height: 18f),
            new Sight(Along: 780f,  Lateral: -42f, Field: () => TokyoMeiji,       Height: 34f),
            new Sight(Along: 1640f, Lateral: 60f,  Field: () => TokyoTower,       Height: 36f),
            new Sight(Along: 3350f, Lateral: 250f, Field: () => Skytree, Height: 30f),
            // Asakusa — the lanterns, the Kaminarimon gate, Sensō-ji and its pagoda
            new Sight(Along: 3880f,                Field: () => TokyoLanterns, Height: 2f),
            new Sight(Along: 3960f, Lateral: 15f,  Field: () => Kaminarimon,       Height: 8f),
            new Sight(Along: 3960f, Lateral: 60f,  Field: () => TokyoSensoji,      Height: 30f),
            new Sight(Along: 4060f,                Field: () => TokyoLanterns,     Height: 2f),
            new Sight(Along: 4160f, Lateral: 48f,  Field: () => Pagoda,            Height: 12f),
            new Sight(Along: 4250f,                Field: () => TokyoLanterns,     Height: 2f),
            new Sight(Along: 4320f, Lateral: -16f, Field: () => TokyoMatsuri, Height: 14f),
            new Sight(Along: 4420f,                Field: () => TokyoLanterns, Height: 2f),
            new Sight(Along: 4600f,                Field: () => Torii, Height: 4f),
            new Sight(Along: 4800f, Lateral: -50f, Field: () => TokyoNijubashi, Height: 40f),
            // the palace approach — the castle's watchtower, then Tokyo Station
            new Sight(Along: 5050f, Lateral: -75f, Field: () => Yagura, Bearing: 0.3f, Height: 30f),
            new Sight(Along: 5260f, Lateral: 66f,  Field: () => TokyoStation,    Height: 78f),
        },
        Theme = RideThemes.SpringMorning,
        Hills    = 0.4f,
        Backdrop = 0.3f,
        Peak     = (2.3f, 420f),
        Street   = Facade.Tokyo,
        Old      = Facade.Machiya,
        Front    = Facade.Tokyo,
        Floors    = (5, 9),
        OldFloors = (2, 2),
        Towers   = 1.3f,
        Screens  = true,
        Tree     = CityTree.Plane,
        ParkTree = CityTree.Cherry,
        Flag     = FlagKind.Japan,
        Traffic  = new[] { Vehicle.KeiCar, Vehicle.KeiCar, Vehicle.Car, Vehicle.Bus, Vehicle.Car, Vehicle.Scooter },
        Lamp     = LampKind.Modern,
        Kerbside = new[] { Furniture.Vending, Furniture.Vending, Furniture.Bicycle, Furniture.Bicycle, Furniture.Bench },
    };

    // Japan — vermilion, temple tiles, dark timber, wood and pine
    static readonly Col Vermilion = new(205, 55, 35);
    /// <summary>
    /// JapanTiles (70, 75, 82) is the coolest tile grey, with blue 12 above red. It is the darkest
    /// of the three on red, 2 below ShanghaiTiles and 14 below BeijingGreyTiles.
    /// </summary>
    static readonly Col JapanTiles = new(70, 75, 82);
    /// <summary>
    /// TokyoDark (38, 36, 34) mirrors NyDark (32, 34, 38): the same three step values, with red
    /// leading here and blue leading there. Tokyo's near-black is warm and New York's is cool, at
    /// the same brightness.
    /// </summary>
    static readonly Col TokyoDark = new(38, 36, 34);
    /// <summary>
    /// TokyoWood (150, 118, 86) falls by 32 from red to green and again from green to blue, an even
    /// brown. It is 28, 38 and 40 lighter than DubaiTeak.
    /// </summary>
    static readonly Col TokyoWood = new(150, 118, 86);
    /// <summary>
    /// TokyoPine (40, 74, 48) is within 2 of ParisGreen on red, 4 lower on green and 10 lower on
    /// blue. It is a darker, less blue green that sits close to Paris's but is held in its own
    /// field.
    /// </summary>
    static readonly Col TokyoPine = new(40, 74, 48);

    /// <summary>
    /// London — down the Mall and Whitehall, over Westminster Bridge, along the South Bank, over
    /// Tower Bridge, up Ludgate Hill past St Paul's, along Piccadilly and round Hyde Park.
    /// </summary>
    public static readonly City London = new()
    {
        Terrain = TerrainKind.London,
        Lap = 6000f,
        Stretches = new Stretch[]
        {
            S(900f,  0.2f,                    "THE MALL", Scene.CityAvenue, Zone.City, 0),
            S(700f,  -0.3f,                   "WHITEHALL", Scene.CityStreets, Zone.City, 0),
            S(500f,  new[]{0f, 1.6f, -1.6f, 0f}, "WESTMINSTER BRIDGE", Scene.CityBridge),
            S(900f,  0f,                      "SOUTH BANK", Scene.CityQuay, Zone.Lakeside, -1, 230f),
            S(700f,  new[]{0f, 2.6f, 0f, -2.6f, 0f}, "TOWER BRIDGE", Scene.CityBridge),
            S(900f,  new[]{1.5f, 2.8f, 0.6f}, "LUDGATE HILL", Scene.CityTowers, Zone.City, 0),
            S(600f,  -1.6f,                   "PICCADILLY", Scene.CityStreets, Zone.City, 0),
            S(800f,  new[]{0.6f, -0.6f},      "HYDE PARK", Scene.CityPark, Zone.City, 0),
        },
        Corners = new[]
        {
            (880f, 75f, 30f), (1560f, -60f, 30f), (2120f, 45f, 40f), (2600f, -20f, 150f), (2960f, 50f, 35f),
            (3650f, -60f, 30f), (4200f, 25f, 60f), (4620f, -50f, 30f), (5000f, 30f, 50f), (5250f, 40f, 40f),
            (5600f, -20f, 120f), (5880f, -55f, 60f),
        },
        Crossings = new[]
        {
            new Crossing(1850f, 110f, BridgeKind.Arch, "WESTMINSTER BRIDGE", 6f),
            new Crossing(3350f, 120f, BridgeKind.Bascule, "TOWER BRIDGE", 8f),
        },
        Sights = new[]
        {
            // the Mall, Whitehall and Westminster: the palace and the Victoria Memorial, the
            // Admiralty Arch, Trafalgar Square, Horse Guards, the Abbey, Parliament and Big Ben
            new Sight(Along: 130f,  Lateral: -105f, Field: () => BuckinghamPalace, Height: 56f),
            new Sight(Along: 200f,  Lateral: -34f, Field: () => VictoriaMemorial,   Height: 9f),
            new Sight(Along: 790f,                 Field: () => LondonAdmiraltyArch, Bearing: 0, Height: 26f),
            new Sight(Along: 868f, Lateral: -50f, Field: () => LondonTrafalgar, Height: 28f),
            new Sight(Along: 1150f, Lateral: 40f, Field: () => LondonHorseGuards, Height: 36f),
            new Sight(Along: 1420f, Lateral: 62f, Field: () => LondonAbbey, Height: 48f),
            new Sight(Along: 1500f, Lateral: -62f, Field: () => Parliament, Height: 40f),
            new Sight(Along: 1655f, Lateral: -30f, Field: () => BigBen, Height: 10f),
            // the South Bank — the Eye, the clippers on the river, Battersea, HMS Belfast, the Tower, the Shard
            new Sight(Along: 2070f, Lateral: 80f,  Field: () => EyeStand,  Height: 34f,
                Spinner: SpinnerKind.BigWheel, SpinnerHub: new Vector3(0f, 68f, 0f), SpinnerSpeed: 2f),
            new Sight(Along: 2250f, Lateral: -70f, Field: () => LondonClipper, Height: 2f, AlongRoad: true),
            new Sight(Along: 2480f, Lateral: -140f, Field: () => LondonClipper, Bearing: MathHelper.Pi, Height: 2f, AlongRoad: true),
            new Sight(Along: 2620f, Lateral: -282f, Field: () => LondonBattersea, Bearing: 0, Height: 70f),
            new Sight(Along: 2860f, Lateral: -85f, Field: () => LondonBelfast, Height: 6f, AlongRoad: true),
            new Sight(Along: 3120f, Lateral: -95f, Field: () => WhiteTower, Bearing: 0.3f, Height: 30f),
            new Sight(Along: 3560f, Lateral: 170f, Field: () => Shard,      Height: 32f),
            // the City, St Paul's, Piccadilly Circus and Hyde Park
            new Sight(Along: 3980f, Lateral: 70f,  Field: () => Gherkin,   Height: 26f),
            new Sight(Along: 4240f, Lateral: -105f, Field: () => LondonWalkieTalkie, Height: 30f),
            new Sight(Along: 4520f, Lateral: -62f, Field: () => StPauls,   Height: 42f),
            new Sight(Along: 4700f, Lateral: 34f,  Field: () => LondonPiccadillyLights, Height: 22f),
            new Sight(Along: 4712f, Lateral: -15f, Field: () => LondonEros, Height: 5f),
            new Sight(Along: 5170f, Lateral: 0f,   Field: () => LondonWellingtonArch,  Height: 18f),
            new Sight(Along: 5330f, Lateral: -22f, Field: () => LondonDeckchairs, Height: 4f),
            new Sight(Along: 5420f, Lateral: 40f,  Field: () => LondonBandstand, Height: 10f),
            new Sight(Along: 5560f, Lateral: 24f,  Field: () => LondonDeckchairs, Bearing: 2.4f, Height: 4f),
            new Sight(Along: 5720f, Lateral: -48f, Field: () => LondonAlbertMemorial, Height: 16f),
            new Sight(Along: 5720f, Lateral: 120f, Field: () => AlbertHall,      Height: 42f),
        },
        Theme = RideThemes.MistyHighlands with
        {
            Name    = "LONDON SKY",
            Haze    = 0.85f,
            Clouds  = 0.6f,
        },
        Hills    = 0.4f,
        Street   = Facade.Terrace,
        Old      = Facade.Terrace,
        Front    = Facade.Terrace,
        Floors    = (3, 5),
        OldFloors = (3, 4),
        Towers   = 1.1f,
        Tree = CityTree.Plane,
        ParkTree = CityTree.Plane,
        Flag   = FlagKind.Britain,
        Traffic = new[] { Vehicle.DoubleDecker, Vehicle.BlackCab, Vehicle.BlackCab, Vehicle.Car, Vehicle.DoubleDecker },
        Lamp   = LampKind.Ornate,
        Kerbside = new[] { Furniture.PhoneBox, Furniture.PostBox, Furniture.Bench, Furniture.PhoneBox },
    };

    // the terrace's stonework, bronze, lead and gilt
    static readonly Col Portland      = new(226, 220, 204);
    /// <summary>
    /// LondonBronze (48, 56, 54) is the darkest of the bronzes, with green only 8 above red. It is
    /// nearer a grey than a patina. It sits 16, 22 and 16 above NyDark.
    /// </summary>
    static readonly Col LondonBronze  = new(48, 56, 54);
    /// <summary>
    /// The darkest of the three lead greys. It is 2 below ParisZinc on red, 6 below on green and 15
    /// below on blue, which makes it the closest match to that zinc. Reading it as RomeLead would
    /// lighten the result by 52 on red.
    /// </summary>
    static readonly Col LondonLead    = new(98, 104, 110);
    /// <summary>
    /// LondonGold is 2 off ParisGold and DubaiGold on every channel: lower on red and green, higher
    /// on blue. It sits 1 above Gilt on red, 3 below on green and 6 below on blue, so the four
    /// golds differ by no more than 8 on any channel.
    /// </summary>
    static readonly Col LondonGold   = new(226, 182, 74);

}
