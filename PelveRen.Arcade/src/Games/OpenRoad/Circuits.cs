/*
 * Holds the shared static state of the Circuits partial class: one cache field per landmark mesh,
 * plus a few routes, a sight array and a handful of constants. Mesh properties such as TokyoTower
 * or SydneyIcebergs fill their field with `??= Make(...)` the first time they are read, so the
 * geometry is built once and every later read returns that same list. A field still holding null
 * simply means its mesh has not been asked for yet. Because the fields are static, a built mesh
 * stays referenced for as long as the field keeps it.
 */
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
    /// As a const it is fixed at compile time, so the Paris route above can use it even though it
    /// is declared further down. The Paris Alpe d'Huez route and the AlpeDHuez city both take their
    /// length from it, so changing it moves both.
    /// </summary>
    public const float AlpeClimb = 13800f; // 8½ miles: the real Alpe from the village to the line
    /// <summary>
    /// A property hands out the cached list itself, not a copy, so any change to its contents is
    /// seen by every later reader of that mesh.
    /// </summary>
    static List<VertexPositionColorNormal> _tiananmen, _cornerTower, _templeOfHeaven, _cctv, _chinaZun, _birdsNest;

    static List<VertexPositionColorNormal> _beijingGreatHall, _beijingHeroes, _beijingJingshan, _beijingDagoba,
        _beijingPaifang, _beijingRickshaws, _beijingDrumTower, _beijingHutongLane, _beijingBellTower,
        _beijingMarbleBoat, _beijingWaterCube, _beijingGreatWall;

    static List<VertexPositionColorNormal> _cityHall, _tivoli, _roundTower, _ship, _marbleChurch, _amalienborg, _gefion, _kastellet, _mermaid, _holmen, _blackDiamond, _vorFrelsers, _borsen, _christiansborg;

    static List<VertexPositionColorNormal> _cphDragon, _cphLur, _cphAndersen, _cphPagoda, _cphStork, _cphAnchor, _cphCanalBoat, _cphCruise, _cphSnake, _cphChristiania, _cphPlanetarium, _cphRosenborg, _cphSwans, _cphQueenLouise;
    static List<VertexPositionColorNormal>[] _cphCyclists;

    static List<VertexPositionColorNormal> _emirates, _museum, _frame, _fountain;
    static List<VertexPositionColorNormal> _burjKhalifa, _burjAlArab, _cayan, _jumeirahMosque, _dubaiVerge,
        _dubaiMall, _dubaiSouk, _dubaiFort, _dubaiAtlantis, _dubaiAin, _dubaiDhows, _dubaiAbras, _dubaiCamp, _dubaiEtihad;

    const float DubaiAinHub = 136f;

    static List<VertexPositionColorNormal> _blueMosque, _hagiaSophia, _galata, _ortakoy, _maiden;

    static List<VertexPositionColorNormal> _istanbulSimit, _istanbulBazaarGate, _istanbulYeniCami, _istanbulFishBoats,
        _istanbulFerry, _istanbulGoldenHornFerry, _istanbulFishermen, _istanbulSuleymaniye, _istanbulRumeliHisari,
        _istanbulClockTower, _istanbulDolmabahce;
    static Route _istanbulRoad;

    static List<VertexPositionColorNormal> _palace, _memorial, _parliament, _bigBen, _eye, _whiteTower, _shard, _gherkin, _stPauls, _albert;
    static List<VertexPositionColorNormal> _londonAdmiralty, _londonTrafalgar, _londonHorseGuards, _londonAbbey,
        _londonClipper, _londonBattersea, _londonBelfast, _londonWalkieTalkie, _londonPiccadilly, _londonEros,
        _londonWellington, _londonDeckchairs, _londonBandstand, _londonAlbertMemorial;

    static List<VertexPositionColorNormal> _empire, _chrysler, _flatiron, _washington, _oneWorld, _liberty;
    static List<VertexPositionColorNormal> _nyRedSteps, _nyTimesTower, _nyRockefeller,
        _ny30Rock, _nyStPatricks, _nyGrandCentral, _nyMetLife, _nyGuggenheim, _nyCarriage,
        _nyBowBridge, _nyBull, _nyVessel, _nyHudsonYards, _nyFerry, _nyFoodTrucks;

    static Sight[] _parisSights;
    static List<VertexPositionColorNormal> _parisConcorde, _parisGrandPalais, _parisOpera, _parisPantheon, _parisLouvre,
        _parisPontAlexandre, _parisInvalides, _parisNotreDame, _parisBoat, _parisMorris, _parisWallace, _parisMetro;

    static List<VertexPositionColorNormal> _sugarLoaf, _corcovado;
    static List<VertexPositionColorNormal> _selaron, _arcos, _favela, _maracana;

    static List<VertexPositionColorNormal> _rioCalcadao, _rioPosto, _rioVolley, _rioPalace;
    static List<VertexPositionColorNormal> _rioBayBoats, _rioFishingBoats, _rioMuseum, _rioDoisIrmaos, _rioBonde, _rioCathedral, _rioTheatro, _rioSambodromo, _rioFloats;
    const float RioSand = 0.5f, RioPromenade = 1.8f;

    static List<VertexPositionColorNormal> _vittoriano, _forum, _colosseum, _palatine, _castel, _stPeters, _pantheon, _obelisk;

    static List<VertexPositionColorNormal> _romeGladiators, _romeConstantine, _romeAqueduct, _romeVespas,
        _romeColonnade, _romeAngels, _romeSpanishSteps, _romeNavona, _romeTrevi;
    static Route _romeRoad;

    static List<VertexPositionColorNormal> _customs, _pearl, _jinMao, _swfc, _shanghaiTower, _teahouse, _shanghaiBull, _shanghaiCruiser, _shanghaiCruiserOnRiver, _shanghaiBarges, _shanghaiFerry, _shanghaiPeace, _shanghaiNanjing, _shanghaiMuseum, _shanghaiShikumen, _shanghaiLupu, _shanghaiJingan;

    static List<VertexPositionColorNormal> _opera, _sydneyTower, _stMarys, _bondi;
    /// <summary>
    /// `_sydneyIcebergs` is filled by the SydneyIcebergs property on its first read and reused
    /// after that.
    /// </summary>
    static List<VertexPositionColorNormal> _sydneyWharf, _sydneyManly, _sydneyDenison, _sydneyLuna, _sydneyCrown,
        _sydneyQvb, _sydneyTownHall, _sydneyAnzac, _sydneyArchibald, _sydneySurfClub, _sydneyFlags, _sydneySurfers, _sydneyIcebergs;

    /// <summary>
    /// The TokyoTower, Skytree, Kaminarimon, Pagoda, Torii and Yagura properties each fill one of
    /// these fields with `??=`, so each build runs only while its field is null. Setting a field
    /// back to null makes the next read build that mesh again.
    /// </summary>
    static List<VertexPositionColorNormal> _tokyoTower, _skytree, _kaminarimon, _pagoda, _torii, _yagura;

    static List<VertexPositionColorNormal> _tokyoHachiko, _tokyo109, _tokyoKabukicho, _tokyoGodzilla, _tokyoMeiji,
        _tokyoSensoji, _tokyoLanterns, _tokyoMatsuri, _tokyoNijubashi, _tokyoStation;
}
