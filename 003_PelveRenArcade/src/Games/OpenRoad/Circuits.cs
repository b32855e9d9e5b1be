using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using PelveRen.Core;
using PelveRen.Arcade.Games.SkyRings;
namespace PelveRen.Arcade.Games.OpenRoad;
/// <summary>
/// Every city is open road. Choose where to point the wheel — each set is a drive that sends
/// you down its own tarmac, with every gear and hill real for that place.
/// </summary>
public static partial class Circuits
{
    static City[] _all;
    /// <summary>
    /// This passes whatever _parisSights holds when this initializer runs. Static initializers in
    /// this file run top to bottom, and assigning the field later does not change the argument
    /// already passed.
    /// </summary>
    public static readonly City Paris = new City("Paris",
        "Paris",
        "Paris", new[] {
            new Route("Le Mans", "Le Mans", 310f, 4800f, new[] {38f,15f,44f,20f,50f,24f,40f,17f,47f,22f}),
            new Route("Alpe d'Huez", "Alpe d'Huez", AlpeClimb, 130f, new[] {4f,6f,-5f,3f,7f,-3f,5f,8f,-6f,4f,7f,-4f,6f}) }, _parisSights);
    /// <summary>
    /// As a const it is fixed at compile time, so the Paris route above can use it even though it
    /// is declared further down. The Paris Alpe d'Huez route and the AlpeDHuez city both take their
    /// length from it, so changing it moves both.
    /// </summary>
    public const float AlpeClimb = 13800f; // 8½ miles: the real Alpe from the village to the line
    static readonly string[] AlpeWinners = {
        "Pantani, 1997", "Armstrong, 2001", "Ullrich, 1997", "Bernard, 1986",
        "Virenque, 1994", "O Grady, 2000", "Zoetemelk, 1976", "Zülle, 2000" };
    /// <summary>
    /// This profile holds 71 values, read in order from the village to the line. It shares its
    /// length with the Paris Alpe d'Huez route, but that route has its own 13-value profile,
    /// descents included, so editing one shape leaves the other alone.
    /// </summary>
    public static readonly City AlpeDHuez = new City("Alpe d'Huez",
        "l'Alpe d'Huez",
        "Alpe d'Huez", new[] { new Route("The Climb", "France", AlpeClimb, 130f,
            new[] {
                0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,0f,   // the village, flat while the wheels find the road
                3f,3f,7f,7f,3f,3f,7f,7f,3f,3f,7f,7f,3f,3f,   // Villard Reculas, green at first…
                10f,10f,10f,10f,10f,8f,9f,                   // …then two miles pressed against 10%
                5f,5f,8f,8f,6f, 0f,0f,
                9f,8f,10f,10f,11f,10f,10f,8f,10f,11f,9f,10f,10f,
                8f,9f,10f,10f,11f,10f,10f,
                5f,5f,8f,8f,6f,5f,6f,                         // the last miles ease as the cor opens out
                0f,0f })}, null);
    /// <summary>
    /// This is readonly with no initializer, so only a static constructor of this class can assign
    /// it. That constructor runs after every field initializer, so no initializer may read Beijing
    /// and expect a city.
    /// </summary>
    public static readonly City Beijing;
    static List<VertexPositionColorNormal> _tiananmen, _cornerTower, _templeOfHeaven, _cctv, _chinaZun, _birdsNest;

    static readonly Color PalaceRed = new Color(150, 22, 28), ImperialYellow = new Color(244, 196, 60), WhiteMarble = new Color(236, 234, 226);
    static List<VertexPositionColorNormal> _beijingGreatHall, _beijingHeroes, _beijingJingshan, _beijingDagoba,
        _beijingPaifang, _beijingRickshaws, _beijingDrumTower, _beijingHutongLane, _beijingBellTower,
        _beijingMarbleBoat, _beijingWaterCube, _beijingGreatWall;
    static readonly Color BeijingGreyTiles = new Color(90, 88, 92), BeijingGlazeGreen = new Color(58, 180, 125),
        BeijingPainted = new Color(198, 152, 46);


    public static readonly City Copenhagen = new City("Copenhagen",
        "København",
        "Copenhagen", new[] { new Route("Strøget Run", "Denmark", 310f, -0.15f,
            new[] { 14f,28f,18f,26f,17f,30f,20f,22f,22f,19f,25f,20f,20f,21f,21f,20f }) }, null);
    static List<VertexPositionColorNormal> _cityHall, _tivoli, _roundTower, _ship, _marbleChurch, _amalienborg, _gefion, _kastellet, _mermaid, _holmen, _blackDiamond, _vorFrelsers, _borsen, _christiansborg;

    static readonly Color DanishBrick = new Color(166, 64, 52), Copper = new Color(82, 138, 118), Gilt = new Color(212, 180, 92);
    static List<VertexPositionColorNormal> _cphDragon, _cphLur, _cphAndersen, _cphPagoda, _cphStork, _cphAnchor, _cphCanalBoat, _cphCruise, _cphSnake, _cphChristiania, _cphPlanetarium, _cphRosenborg, _cphSwans, _cphQueenLouise;
    static List<VertexPositionColorNormal>[] _cphCyclists;
    static readonly Color CphBronze = new Color(110, 130, 120), CphGranite = new Color(128, 130, 138), CphWater = new Color(84, 150, 206);
    /// <summary>
    /// Each glyph is a 3-wide grid, 'X' lit and '.' dark, with five rows top to bottom. 'Q' adds a
    /// sixth row only two characters wide, so code reading these must not assume five rows of
    /// three. Keys are capitals only, and at this size 'Ø' draws the same as 'O' and 'Å' the same
    /// as 'A'.
    /// </summary>
    static readonly Dictionary<char, string[]> CphLetters = new Dictionary<char, string[]>
    {
        {'A',new[]{".X.","X.X","XXX","X.X","X.X"}},{'B',new[]{"XX.","X.X","XX.","XX.","XXX"}},{'C',new[]{"XXX","X..","X..","X..","XXX"}},{'D',new[]{"XX.","X.X","X.X","X.X","XX."}},
        {'E',new[]{"XXX","X..","XXX","X..","XXX"}},{'F',new[]{"XXX","X..","XXX","X..","X.."}},{'G',new[]{"XXX","X..","X.X","X.X","XXX"}},{'H',new[]{"X.X","X.X","XXX","X.X","X.X"}},
        {'I',new[]{"XXX",".X.",".X.",".X.","XXX"}},{'J',new[]{"XXX","..X","..X","X.X",".X."}},{'K',new[]{"X.X","X.X","XX.","X.X","X.X"}},{'L',new[]{"X..","X..","X..","X..","XXX"}},
        {'M',new[]{"X.X","XXX","XXX","X.X","X.X"}},{'N',new[]{"X.X","XXX","XXX","XXX","X.X"}},{'O',new[]{"XXX","X.X","X.X","X.X","XXX"}},{'P',new[]{"XXX","X.X","XXX","X..","X.."}},
        {'Q',new[]{"XXX","X.X","X.X","X.X","XXX",".X"}},{'R',new[]{"XXX","X.X","XXX","XX.","X.X"}},{'S',new[]{"XXX","X..","XXX","..X","XXX"}},{'T',new[]{"XXX",".X.",".X.",".X.",".X."}},
        {'U',new[]{"X.X","X.X","X.X","X.X","XXX"}},{'V',new[]{"X.X","X.X","X.X",".X.",".X."}},{'W',new[]{"X.X","X.X","XXX","XXX","X.X"}},{'X',new[]{"X.X","X.X",".X.","X.X","X.X"}},
        {'Y',new[]{"X.X","X.X",".X.",".X.",".X."}},{'Z',new[]{"XXX","..X",".X.","X..","XXX"}},{'Ø',new[]{"XXX","X.X","X.X","X.X","XXX"}},{'Å',new[]{".X.","X.X","XXX","X.X","X.X"}},
        {'Æ',new[]{"XXX","XXX","XXX","X.X","X.X"}}};

    public static readonly City Dubai = new City("Dubai",
        "Dubai",
        "Dubai", new[] { new Route("Sheikh Zayed Road", "Dubai", 2700f, 0.2f, new[] {23f,18f,25f,-15f,27f,19f,22f,26f,18f,24f,20f,21f}) }, null);
    static List<VertexPositionColorNormal> _emirates, _museum, _frame, _fountain;
    static List<VertexPositionColorNormal> _burjKhalifa, _burjAlArab, _cayan, _jumeirahMosque, _dubaiVerge,
        _dubaiMall, _dubaiSouk, _dubaiFort, _dubaiAtlantis, _dubaiAin, _dubaiDhows, _dubaiAbras, _dubaiCamp, _dubaiEtihad;

    static readonly Color DubaiCoral = new Color(225, 140, 105), DubaiTeak = new Color(118, 76, 38), DubaiGold = new Color(225, 178, 58);
    const float DubaiAinHub = 136f;
    /// <summary>
    /// This uses the same grid as CphLetters but is a table of its own. 'A' has a closed top here,
    /// and there is no 'Q', 'Z' or Danish letter, so any text drawn with it must keep to the keys
    /// present.
    /// </summary>
    static readonly Dictionary<char, string[]> DubaiFont = new Dictionary<char, string[]>
    {
        {'A',new[]{"XXX","X.X","XXX","X.X","X.X"}},{'B',new[]{"XX.","X.X","XX.","XX.","XXX"}},{'C',new[]{"XXX","X..","X..","X..","XXX"}},{'D',new[]{"XX.","X.X","X.X","X.X","XX."}},
        {'E',new[]{"XXX","X..","XXX","X..","XXX"}},{'F',new[]{"XXX","X..","XXX","X..","X.."}},{'G',new[]{"XXX","X..","X.X","X.X","XXX"}},{'H',new[]{"X.X","X.X","XXX","X.X","X.X"}},
        {'I',new[]{"XXX",".X.",".X.",".X.","XXX"}},{'J',new[]{"XXX","..X","..X","X.X",".X."}},{'K',new[]{"X.X","X.X","XX.","X.X","X.X"}},{'L',new[]{"X..","X..","X..","X..","XXX"}},
        {'M',new[]{"X.X","XXX","XXX","X.X","X.X"}},{'N',new[]{"X.X","XXX","XXX","XXX","X.X"}},{'O',new[]{"XXX","X.X","X.X","X.X","XXX"}},{'P',new[]{"XXX","X.X","XXX","X..","X.."}},
        {'R',new[]{"XXX","X.X","XXX","XX.","X.X"}},{'S',new[]{"XXX","X..","XXX","..X","XXX"}},{'T',new[]{"XXX",".X.",".X.",".X.",".X."}},{'U',new[]{"X.X","X.X","X.X","X.X","XXX"}},
        {'V',new[]{"X.X","X.X","X.X",".X.",".X."}},{'W',new[]{"X.X","X.X","XXX","XXX","X.X"}},{'X',new[]{"X.X","X.X",".X.","X.X","X.X"}},{'Y',new[]{"X.X","X.X",".X.",".X.",".X."}}};

    public static readonly City Istanbul = new City("Istanbul",
        "İstanbul",
        "Istanbul", new[] { new Route("The Bridge", "Istanbul", 2600f, 0.5f,
            new[] { 22f,19f,24f,20f,23f,21f,25f,-12f,24f,22f,23f,21f,24f,21f,24f,22f }) }, null);

    static List<VertexPositionColorNormal> _blueMosque, _hagiaSophia, _galata, _ortakoy, _maiden;

    static readonly Color Lead = new Color(134, 140, 152), MosqueStone = new Color(232, 226, 210);
    static List<VertexPositionColorNormal> _istanbulSimit, _istanbulBazaarGate, _istanbulYeniCami, _istanbulFishBoats,
        _istanbulFerry, _istanbulGoldenHornFerry, _istanbulFishermen, _istanbulSuleymaniye, _istanbulRumeliHisari,
        _istanbulClockTower, _istanbulDolmabahce;
    static Route _istanbulRoad;
    static readonly Color IstanbulRed = new Color(168, 56, 56), IstanbulGold = new Color(218, 168, 64);


    /// <summary>
    /// Piccadilly is the only route here built with the longer constructor, which adds a two-value
    /// array and four AiCar entries. Whitehall and the other cities use the five-argument form.
    /// </summary>
    public static readonly City London = new City("London",
        "London",
        "London", new[] {
            new Route("Whitehall",  "London", 240f, 0.2f, new[] { 14f, 18f, 22f, 7f, 20f, 16f, 12f, 18f, 20f, 14f, 18f, 17f }),
            new Route("Piccadilly", "London", 260f, 0.3f,
                new[] { 18f, 21f, 14f, 24f, 23f, 16f, 21f, 22f, 14f, 20f, 22f, 16f, 21f, 19f, 22f, 21f, 14f, 20f, 18f, 15f, 21f, 20f },
                new[] { 5.5f, 11.5f },
                new[] { new AiCar { X = 5.5f, SpeedKph = 104, Length = 6f, Color = Color.OrangeRed },
                        new AiCar { X = 10.2f, SpeedKph = 98, Length = 4f, Color = new Color(225, 200, 100) },
                        new AiCar { X = 3.6f, SpeedKph = 110, Length = 7f, Color = new Color(200, 70, 75) },
                        new AiCar { X = 12.4f, SpeedKph = 106, Length = 9f, Color = new Color(180, 185, 195) } }) }, null);

    static List<VertexPositionColorNormal> _palace, _memorial, _parliament, _bigBen, _eye, _whiteTower, _shard, _gherkin, _stPauls, _albert;
    static readonly Color Portland = new Color(205, 196, 180);
    static List<VertexPositionColorNormal> _londonAdmiralty, _londonTrafalgar, _londonHorseGuards, _londonAbbey,
        _londonClipper, _londonBattersea, _londonBelfast, _londonWalkieTalkie, _londonPiccadilly, _londonEros,
        _londonWellington, _londonDeckchairs, _londonBandstand, _londonAlbertMemorial;
    static readonly Color LondonBronze = new Color(150, 112, 72), LondonLead = new Color(60, 66, 78), LondonGold = new Color(210, 176, 88);


    public static readonly City NewYork = new City("New York",
        "New York",
        "New York", new[] { new Route("Broadway", "New York", 300f, 0.3f,
            new[] { 32f,27f,36f,30f,39f,30f,34f,33f,30f,37f,31f,28f,33f,32f,30f,35f,29f,31f,31f,30f }) }, null);
    static List<VertexPositionColorNormal> _empire, _chrysler, _flatiron, _washington, _oneWorld, _liberty;
    static List<VertexPositionColorNormal> _nyRedSteps, _nyTimesTower, _nyRockefeller,
        _ny30Rock, _nyStPatricks, _nyGrandCentral, _nyMetLife, _nyGuggenheim, _nyCarriage,
        _nyBowBridge, _nyBull, _nyVessel, _nyHudsonYards, _nyFerry, _nyFoodTrucks;

    static readonly Color NyDark = new Color(54, 58, 66), NyGlass = new Color(92, 132, 172), NyBronze = new Color(160, 118, 66);
    /// <summary>
    /// Colours repeat, so a uniform pick by index gives white three times in six, black twice and
    /// red once.
    /// </summary>
    static readonly Color[] NyClothes = { Color.White, Color.Black, Color.Black,
        Color.White, Color.White, new Color(210, 50, 50) };
    static readonly Color[] NySkins = { new Color(212, 170, 140), new Color(168, 122, 88), new Color(236, 200, 170) };


    static Sight[] _parisSights;
    static List<VertexPositionColorNormal> _parisConcorde, _parisGrandPalais, _parisOpera, _parisPantheon, _parisLouvre,
        _parisPontAlexandre, _parisInvalides, _parisNotreDame, _parisBoat, _parisMorris, _parisWallace, _parisMetro;

    static readonly Color ParisStone = new Color(200, 196, 184), ParisShade = new Color(88, 92, 104),
        ParisZinc = new Color(160, 168, 168), ParisGold = new Color(224, 182, 76), ParisBronze = new Color(142, 116, 76),
        ParisGreen = new Color(86, 148, 96);

    /// <summary>
    /// This has the same value as NyDark and TokyoDark, but each is its own field, so changing one
    /// leaves the other cities' shade alone.
    /// </summary>
    static readonly Color ParisDark = new Color(54, 58, 66);


    public static readonly City Rio = new City("Rio",
        "Rio",
        "Rio", new[] {
            new Route("Ipanema",  "Rio de Janeiro", 260f, 0.4f, new[] {18f,-12f,22f,-10f,20f,-14f,21f,-12f,19f,-8f,22f,-11f,20f}),
            new Route("Santa Teresa", "Rio de Janeiro", 300f, 6.5f, new[] {17f,-13f,18f,-16f,-14f,16f,-14f,18f,-20f,12f,-14f,18f,-15f,16f,-14f,20f,-16f,14f}) }, null);
    static List<VertexPositionColorNormal> _sugarLoaf, _corcovado;
    static List<VertexPositionColorNormal> _selaron, _arcos, _favela, _maracana;
    static readonly Color Granite = new Color(96, 98, 108), Forest = new Color(58, 120, 74);


    static List<VertexPositionColorNormal> _rioCalcadao, _rioPosto, _rioVolley, _rioPalace;
    static List<VertexPositionColorNormal> _rioBayBoats, _rioFishingBoats, _rioMuseum, _rioDoisIrmaos, _rioBonde, _rioCathedral, _rioTheatro, _rioSambodromo, _rioFloats;
    const float RioSand = 0.5f, RioPromenade = 1.8f;

    static readonly Color RioWhite = new Color(236, 234, 226), RioYellow = new Color(250, 204, 21), RioBlue = new Color(30, 58, 120);


    public static readonly City Rome = new City("Rome",
        "Roma",
        "Roma", new[] { new Route("Via del Corso", "Roma", 250f, 0.2f, new[] {17f,21f,25f,22f,21f,24f,23f,19f,25f,21f,22f,24f,21f,20f}) }, null);
    static List<VertexPositionColorNormal> _vittoriano, _forum, _colosseum, _palatine, _castel, _stPeters, _pantheon, _obelisk;

    static readonly Color Travertine = new Color(214, 200, 172), Marble = new Color(236, 232, 222);
    static List<VertexPositionColorNormal> _romeGladiators, _romeConstantine, _romeAqueduct, _romeVespas,
        _romeColonnade, _romeAngels, _romeSpanishSteps, _romeNavona, _romeTrevi;
    static Route _romeRoad;
    static readonly Color RomeOchre = new Color(196, 102, 62), RomeWater = new Color(88, 140, 200), RomeLead = new Color(70, 150, 110);


    public static readonly City Shanghai = new City("Shanghai",
        "Shanghai",
        "Shanghai", new[] { new Route("The Bund", "Shanghai", 280f, 0.3f, new[] {30f,25f,33f,-28f,32f,26f,31f,29f,32f,28f,30f,27f,31f,29f}) }, null);
    static List<VertexPositionColorNormal> _customs, _pearl, _jinMao, _swfc, _shanghaiTower, _teahouse, _shanghaiBull, _shanghaiCruiser, _shanghaiCruiserOnRiver, _shanghaiBarges, _shanghaiFerry, _shanghaiPeace, _shanghaiNanjing, _shanghaiMuseum, _shanghaiShikumen, _shanghaiLupu, _shanghaiJingan;

    static readonly Color ShanghaiGold = new Color(214, 168, 74), ShanghaiGranite = new Color(150, 152, 158),
        ShanghaiTiles = new Color(163, 168, 178);


    public static readonly City Sydney = new City("Sydney",
        "Sydney",
        "Sydney", new[] { new Route("Macquarie Street", "Sydney", 300f, 10f, new[] {17f,-11f,21f,-18f,19f,-10f,15f,-9f,-18f,20f,17f,-16f,20f,-14f,16f,-12f,19f,-15f,18f,-11f,17f,-13f,20f,-10f,18f,-16f,17f,-12f}) }, null);
    static List<VertexPositionColorNormal> _opera, _sydneyTower, _stMarys, _bondi;
    static List<VertexPositionColorNormal> _sydneyWharf, _sydneyManly, _sydneyDenison, _sydneyLuna, _sydneyCrown,
        _sydneyQvb, _sydneyTownHall, _sydneyAnzac, _sydneyArchibald, _sydneySurfClub, _sydneyFlags, _sydneySurfers, _sydneyIcebergs;

    static readonly Color SydneyStone = new Color(216, 204, 178), SydneyGreen = new Color(108, 150, 110),
        SydneyCream = new Color(236, 232, 224), SydneyBronze = new Color(150, 110, 72);


    public static readonly City Tokyo = new City("Tokyo",
        "Tokyo",
        "Tokyo", new[] { new Route("Shuto Expressway", "Tokyo", 300f, 0.2f, new[] {17f,20f,23f,-15f,24f,21f,18f,24f,-15f,22f,19f,21f,24f,20f,22f,17f,24f,18f,22f,19f,23f,20f}) }, null);
    static List<VertexPositionColorNormal> _tokyoTower, _skytree, _kaminarimon, _pagoda, _torii, _yagura;

    static readonly Color Vermilion = new Color(188, 44, 42), JapanTiles = new Color(184, 192, 200),
        TokyoDark = new Color(54, 58, 66), TokyoWood = new Color(188, 148, 68), TokyoPine = new Color(66, 122, 64);
    static List<VertexPositionColorNormal> _tokyoHachiko, _tokyo109, _tokyoKabukicho, _tokyoGodzilla, _tokyoMeiji,
        _tokyoSensoji, _tokyoLanterns, _tokyoMatsuri, _tokyoNijubashi, _tokyoStation;
}
