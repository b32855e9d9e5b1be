/*
 * Builds landmark geometry for the road circuits and hands out prebuilt vertex lists by name.
 * BuildShibuya109 writes one tower into a caller-supplied MeshBuilder as blocks, cylinders, boxes,
 * quads and letters, all placed relative to a single center point. Most other members return a
 * vertex-list field of this class as is, so several getters share one list and a change made
 * through any of them shows through all. DubaiVergeSight creates Sight entries at computed
 * positions whose mesh lambda reads the DubaiVerge field only when it is invoked.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    private sealed partial class SightMeshes
    {
        /// <summary>
        /// Appends the tower to m and returns nothing, so callers own the builder and see the
        /// geometry only through it. The wedge and its bands are placed without center, while every
        /// cylinder, box, panel and letter is offset from center. Moving center therefore shifts
        /// the tower but not the wedge.
        /// </summary>
        internal void BuildShibuya109(MeshBuilder m)
    {
        // The three palette colours are reused across the wedge, shaft and rings, so changing one
        // recolours several parts at once.
        var white = new Color(208, 211, 217);
        var cool = new Color(150, 155, 162);
        var dark = new Color(45, 52, 62);
        // The tower is built around this point, 9 units along -Z. The panels, canopy and sign all
        // reach forward toward +Z from it.
        var center = new Vector3(0, 0, -9f);
        // The base wedge runs from height 0 to 40 in white. The loop below lays dark bands over
        // it.
        m.Block(FlaredWedge(0, 40), white);
        // Bands start at 4.5 and repeat every 4.4 while y is under 40, which gives nine bands. The
        // last runs from 39.7 to 40.6, slightly past the wedge top. Only these calls pass the
        // extra 0.12 argument.
        for (var y = 4.5f; y < 40; y += 4.4f) m.Block(FlaredWedge(y, y + 0.9f, 0.12f), dark);
        // The offsets 6, 50 and 60 used below match the heights 6, 44 and 10 passed before them.
        // So the dark base, the white shaft and the top drum sit end to end.
        Props.Cylinder(m, center, 8.6f, 6.0f, dark);
        // The white shaft covers heights 6 to 50 above the base.
        Props.Cylinder(m, center + new Vector3(0, 6, 0), 8.6f, 44f, white);
        // The rings have radius 8.75, just outside the 8.6 shaft, so they stand proud of it. They
        // start at 9 and repeat every 3.6 while under 50, which gives twelve rings, the last at
        // 48.6.
        for (var y = 9f; y < 50f; y += 3.6f) Props.Cylinder(m, center + new Vector3(0, y, 0), 8.75f, 0.35f, cool);
        // This thin slab spans y 5.6 to 6.2, across the seam at height 6 between base and shaft.
        // It projects on the +Z side out to 10.5, past the 8.6 shaft radius.
        m.Box(center + new Vector3(-6, 5.6f, 7), center + new Vector3(6, 6.2f, 10.5f), cool);
        // Six panels split the 70-degree arc from 55 to 125 degrees into steps of about 11.67
        // degrees. With cos on X and sin on Z, 90 degrees points to +Z, so the arc faces the same
        // way as the canopy and sign.
        for (var i = 0; i < 6; i++)
        {
            // For example, i = 2 gives 55 + 23.33 = 78.33 degrees and i = 3 ends at 55 + 46.67 =
            // 101.67. Together these two panels straddle the +Z direction.
            var a0 = MathHelper.ToRadians(55 + i * 70f / 6f);
            var a1 = MathHelper.ToRadians(55 + (i + 1) * 70f / 6f);
            // The radius 8.9 puts the panels outside both the 8.6 shaft and the 8.75 rings. The Y
            // component is 0, so height is added later per tier.
            var p0 = new Vector3((float)Math.Cos(a0), 0, (float)Math.Sin(a0)) * 8.9f;
            var p1 = new Vector3((float)Math.Cos(a1), 0, (float)Math.Sin(a1)) * 8.9f;
            // Each panel column has four tiers 8.5 high, covering heights 11 to 45 in the shaft's
            // middle.
            for (var t = 0; t < 4; t++)
            {
                // Tier t runs from 11 + 8.5t to 11 + 8.5(t + 1). For example, t = 2 spans 28 to
                // 36.5.
                var y0 = 11f + t * 8.5f; var y1 = y0 + 8.5f;
                // The two central panels (i of 2 or 3) take a separate colour per tier, yellow for
                // the lower two. The four outer panels are near-white in tier 0 and pink above it.
                var accent = i is >= 2 and <= 3
                    ? t == 0 ? new Color(245, 195, 55) : t == 1 ? new Color(245, 195, 55) : t == 2 ? new Color(245, 210, 190) : new Color(55, 45, 50)
                    : t == 0 ? new Color(250, 245, 245) : new Color(232, 88, 150);
                // The corners go bottom-left, bottom-right, top-right, top-left in shaft-local
                // angle order. The last argument p0 + p1 points outward through the panel's middle
                // angle, since both are radius vectors of equal length.
                m.Quad(center + p0 + new Vector3(0, y0, 0), center + p1 + new Vector3(0, y0, 0),
                    center + p1 + new Vector3(0, y1, 0), center + p0 + new Vector3(0, y1, 0), accent, p0 + p1);
            }
        }
        // The crown drum spans heights 50 to 60. Its 8.9 radius is flush with the panels rather
        // than the narrower shaft.
        Props.Cylinder(m, center + new Vector3(0, 50, 0), 8.9f, 10f, new Color(245, 245, 242));
        // This cap sits at height 60 and is only 0.8 tall. Its 9.2 radius is wider than the 8.9
        // drum below, so it overhangs it.
        Props.Cylinder(m, center + new Vector3(0, 60, 0), 9.2f, .8f, cool, 20, 8.6f);
        // The sign slab covers heights 50.5 to 59.6 within the crown drum. Its front face is 9.4
        // units in front of center on Z.
        m.Box(center + new Vector3(-5.8f, 50.5f, 6.4f), center + new Vector3(5.8f, 59.6f, 9.4f), new Color(250, 250, 248));
        var black = new Color(28, 26, 30);
        // The letters are placed at center.Z + 9.45, 0.05 beyond the sign's front face at 9.4, so
        // they do not share a plane with it. "109" goes in the lower part of the sign, from y
        // 51.3.
        TokyoLetters(m, "109", -4.94f, 51.3f, 2.6f, 5f, center.Z + 9.45f, black);
        // Uses the same depth and colour as "109", but with smaller size arguments. It sits
        // higher, from y 57.2, still under the sign top at 59.6.
        TokyoLetters(m, "SHIBUYA", -4.23f, 57.2f, .9f, 1.8f, center.Z + 9.45f, black);
    }
        /// <summary>
        /// Each getter returns its field directly, not a copy. Callers get the same list instance
        /// on every call and must not change it unless every user of that field should see the
        /// change.
        /// </summary>
        internal List<VertexPositionColorNormal> GetBeijingGreatHall() => BeijingGreatHall;
        internal List<VertexPositionColorNormal> GetBeijingHeroes() => BeijingHeroes;
        internal List<VertexPositionColorNormal> GetTiananmen() => Tiananmen;
        internal List<VertexPositionColorNormal> GetCornerTower() => CornerTower;
        internal List<VertexPositionColorNormal> GetBeijingJingshan() => BeijingJingshan;
        internal List<VertexPositionColorNormal> GetBeijingDagoba() => BeijingDagoba;
        internal List<VertexPositionColorNormal> GetBeijingPaifang() => BeijingPaifang;
        internal List<VertexPositionColorNormal> GetBeijingRickshaws() => BeijingRickshaws;
        internal List<VertexPositionColorNormal> GetBeijingDrumTower() => BeijingDrumTower;
        internal List<VertexPositionColorNormal> GetBeijingHutongLane() => BeijingHutongLane;
        internal List<VertexPositionColorNormal> GetBeijingBellTower() => BeijingBellTower;
        internal List<VertexPositionColorNormal> GetBeijingMarbleBoat() => BeijingMarbleBoat;
        internal List<VertexPositionColorNormal> GetTempleOfHeaven() => TempleOfHeaven;
        internal List<VertexPositionColorNormal> GetCctv() => Cctv;
        internal List<VertexPositionColorNormal> GetChinaZun() => ChinaZun;
        internal List<VertexPositionColorNormal> GetBeijingWaterCube() => BeijingWaterCube;
        internal List<VertexPositionColorNormal> GetBirdsNest() => BirdsNest;
        internal List<VertexPositionColorNormal> GetBeijingGreatWall() => BeijingGreatWall;
        internal List<VertexPositionColorNormal> GetCphDragonFountain() => CphDragonFountain;
        internal List<VertexPositionColorNormal> GetCphLurBlowers() => CphLurBlowers;
        internal List<VertexPositionColorNormal> GetCityHall() => CityHall;
        internal List<VertexPositionColorNormal> GetCphAndersen() => CphAndersen;
        internal List<VertexPositionColorNormal> GetTivoli() => Tivoli;
        internal List<VertexPositionColorNormal> GetCphPagoda() => CphPagoda;
        internal List<VertexPositionColorNormal> GetCphStorkFountain() => CphStorkFountain;
        internal List<VertexPositionColorNormal> GetRoundTower() => RoundTower;
        internal List<VertexPositionColorNormal> GetCphAnchor() => CphAnchor;
        /// <summary>
        /// The cyclist getters cycle through CphCyclists indexes 0, 1, 2 in order of their numeric
        /// suffix, starting here with 0. So CphCyclists must hold at least three lists.
        /// </summary>
        internal List<VertexPositionColorNormal> GetCphCyclists1300() => CphCyclists[0];
        /// <summary>
        /// Ship is also returned by GetShip1560 and GetShip1770, and CphCanalBoat by both
        /// GetCphCanalBoat1460 and GetCphCanalBoat1665.
        /// </summary>
        internal List<VertexPositionColorNormal> GetShip1350() => Ship;
        internal List<VertexPositionColorNormal> GetCphCanalBoat1460() => CphCanalBoat;
        internal List<VertexPositionColorNormal> GetCphCyclists1480() => CphCyclists[1];
        internal List<VertexPositionColorNormal> GetShip1560() => Ship;
        internal List<VertexPositionColorNormal> GetCphCanalBoat1665() => CphCanalBoat;
        internal List<VertexPositionColorNormal> GetCphCyclists1700() => CphCyclists[2];
        internal List<VertexPositionColorNormal> GetShip1770() => Ship;
        internal List<VertexPositionColorNormal> GetMarbleChurch() => MarbleChurch;
        internal List<VertexPositionColorNormal> GetAmalienborg() => Amalienborg;
        /// <summary>
        /// The cycle starts again at index 0 here, after 1480 took 1 and 1700 took 2.
        /// </summary>
        internal List<VertexPositionColorNormal> GetCphCyclists2570() => CphCyclists[0];
        internal List<VertexPositionColorNormal> GetGefion() => Gefion;
        internal List<VertexPositionColorNormal> GetCphCyclists2800() => CphCyclists[1];
        internal List<VertexPositionColorNormal> GetKastellet() => Kastellet;
        internal List<VertexPositionColorNormal> GetCphCruiseShip() => CphCruiseShip;
        internal List<VertexPositionColorNormal> GetCphCyclists3150() => CphCyclists[2];
        internal List<VertexPositionColorNormal> GetLittleMermaid() => LittleMermaid;
        internal List<VertexPositionColorNormal> GetHolmenOpera() => HolmenOpera;
        internal List<VertexPositionColorNormal> GetCphBicycleSnake() => CphBicycleSnake;
        internal List<VertexPositionColorNormal> GetBlackDiamond() => BlackDiamond;
        /// <summary>
        /// Continues the 0, 1, 2 rotation (4200 at 0, 4350 at 1, 4560 at 2). It keeps going through
        /// 4880 to 6160, which ends back on index 0.
        /// </summary>
        internal List<VertexPositionColorNormal> GetCphCyclists4200() => CphCyclists[0];
        internal List<VertexPositionColorNormal> GetCphCyclists4350() => CphCyclists[1];
        internal List<VertexPositionColorNormal> GetVorFrelsers() => VorFrelsers;
        internal List<VertexPositionColorNormal> GetCphCyclists4560() => CphCyclists[2];
        internal List<VertexPositionColorNormal> GetCphChristiania() => CphChristiania;
        internal List<VertexPositionColorNormal> GetCphCyclists4880() => CphCyclists[0];
        internal List<VertexPositionColorNormal> GetBorsen() => Borsen;
        internal List<VertexPositionColorNormal> GetCphCyclists5060() => CphCyclists[1];
        internal List<VertexPositionColorNormal> GetChristiansborg() => Christiansborg;
        internal List<VertexPositionColorNormal> GetCphCyclists5320() => CphCyclists[2];
        internal List<VertexPositionColorNormal> GetCphPlanetarium() => CphPlanetarium;
        internal List<VertexPositionColorNormal> GetCphCyclists5560() => CphCyclists[0];
        internal List<VertexPositionColorNormal> GetCphRosenborg() => CphRosenborg;
        internal List<VertexPositionColorNormal> GetCphSwans() => CphSwans;
        internal List<VertexPositionColorNormal> GetCphCyclists5780() => CphCyclists[1];
        internal List<VertexPositionColorNormal> GetCphCyclists5950() => CphCyclists[2];
        internal List<VertexPositionColorNormal> GetCphQueenLouiseBridge() => CphQueenLouiseBridge;
        internal List<VertexPositionColorNormal> GetCphCyclists6160() => CphCyclists[0];
        internal List<VertexPositionColorNormal> GetEmiratesTowers() => EmiratesTowers;
        internal List<VertexPositionColorNormal> GetMuseumOfTheFuture() => MuseumOfTheFuture;
        internal List<VertexPositionColorNormal> GetDubaiFrame() => DubaiFrame;
        internal List<VertexPositionColorNormal> GetFountain() => Fountain;
        internal List<VertexPositionColorNormal> GetBurjKhalifa() => BurjKhalifa;
        internal List<VertexPositionColorNormal> GetBurjAlArab() => BurjAlArab;
        internal List<VertexPositionColorNormal> GetCayanTower() => CayanTower;
        internal List<VertexPositionColorNormal> GetJumeirahMosque() => JumeirahMosque;
        /// <summary>
        /// Places DubaiVerge copies in pairs, one on each side, at the same z. Each pair is 24
        /// units further along than the last, starting at 410.
        /// </summary>
        internal Sight DubaiVergeSight(int i)
    {
        // Integer division makes consecutive indexes share a z. For example, i = 0 and 1 both give
        // 410, while i = 5 gives 410 + 2 * 24 = 458. For negative i the division truncates toward
        // zero, so i = -1 also gives 410.
        var z = 410 + (i / 2) * 24f;
        // Even indexes go to -10 and odd ones to +10. For a negative odd index, i % 2 is -1, which
        // is not 0, so it also lands on +10.
        var side = i % 2 == 0 ? -10f : 10f;
        // The lambda captures the instance, not the list. DubaiVerge is read each time the Sight
        // invokes it, so it may be assigned after the Sight is created.
        return new(
                    z, side, () => DubaiVerge);
    }
        internal List<VertexPositionColorNormal> GetDubaiMall() => DubaiMall;
        internal List<VertexPositionColorNormal> GetDubaiGoldSouk() => DubaiGoldSouk;
        internal List<VertexPositionColorNormal> GetDubaiFort() => DubaiFort;
        internal List<VertexPositionColorNormal> GetDubaiAtlantis() => DubaiAtlantis;
        internal List<VertexPositionColorNormal> GetDubaiAinStand() => DubaiAinStand;
        internal List<VertexPositionColorNormal> GetDubaiDhows() => DubaiDhows;
        internal List<VertexPositionColorNormal> GetDubaiAbras() => DubaiAbras;
        internal List<VertexPositionColorNormal> GetDubaiCamp() => DubaiCamp;
        internal List<VertexPositionColorNormal> GetDubaiEtihad() => DubaiEtihad;
        internal List<VertexPositionColorNormal> GetObelisk() => Obelisk;
        internal List<VertexPositionColorNormal> GetBlueMosque() => BlueMosque;
        /// <summary>
        /// IstanbulSimit is also returned by GetIstanbulSimit1060 and GetIstanbulSimit2900, and
        /// IstanbulFerry by both GetIstanbulFerry4950 and GetIstanbulFerry5330.
        /// </summary>
        internal List<VertexPositionColorNormal> GetIstanbulSimit520() => IstanbulSimit;
        internal List<VertexPositionColorNormal> GetHagiaSophia() => HagiaSophia;
        /// <summary>
        /// Returns the same IstanbulSimit list as GetIstanbulSimit520 and GetIstanbulSimit2900, so
        /// all three share one instance.
        /// </summary>
        internal List<VertexPositionColorNormal> GetIstanbulSimit1060() => IstanbulSimit;
        internal List<VertexPositionColorNormal> GetIstanbulBazaarGate() => IstanbulBazaarGate;
        internal List<VertexPositionColorNormal> GetIstanbulYeniCami() => IstanbulYeniCami;
        internal List<VertexPositionColorNormal> GetIstanbulFishBoats() => IstanbulFishBoats;
        internal List<VertexPositionColorNormal> GetIstanbulGoldenHornFerry() => IstanbulGoldenHornFerry;
        internal List<VertexPositionColorNormal> GetIstanbulFishermen() => IstanbulFishermen;
        internal List<VertexPositionColorNormal> GetIstanbulSuleymaniye() => IstanbulSuleymaniye;
        internal List<VertexPositionColorNormal> GetGalataTower() => GalataTower;
        internal List<VertexPositionColorNormal> GetIstanbulSimit2900() => IstanbulSimit;
        internal List<VertexPositionColorNormal> GetIstanbulRumeliHisari() => IstanbulRumeliHisari;
        internal List<VertexPositionColorNormal> GetIstanbulClockTower() => IstanbulClockTower;
        internal List<VertexPositionColorNormal> GetIstanbulDolmabahce() => IstanbulDolmabahce;
        internal List<VertexPositionColorNormal> GetOrtakoy() => Ortakoy;
        /// <summary>
        /// Shares one IstanbulFerry list with GetIstanbulFerry5330, so a change through either
        /// shows in both.
        /// </summary>
        internal List<VertexPositionColorNormal> GetIstanbulFerry4950() => IstanbulFerry;
        internal List<VertexPositionColorNormal> GetMaidensTower() => MaidensTower;
        internal List<VertexPositionColorNormal> GetIstanbulFerry5330() => IstanbulFerry;
        internal List<VertexPositionColorNormal> GetBuckinghamPalace() => BuckinghamPalace;
        internal List<VertexPositionColorNormal> GetVictoriaMemorial() => VictoriaMemorial;
        internal List<VertexPositionColorNormal> GetLondonAdmiraltyArch() => LondonAdmiraltyArch;
        internal List<VertexPositionColorNormal> GetLondonTrafalgar() => LondonTrafalgar;
        internal List<VertexPositionColorNormal> GetLondonHorseGuards() => LondonHorseGuards;
        internal List<VertexPositionColorNormal> GetLondonAbbey() => LondonAbbey;
        internal List<VertexPositionColorNormal> GetParliament() => Parliament;
        internal List<VertexPositionColorNormal> GetBigBen() => BigBen;
        internal List<VertexPositionColorNormal> GetEyeStand() => EyeStand;
        /// <summary>
        /// LondonClipper is returned twice here, as are LondonDeckchairs (GetLondonDeckchairs5330,
        /// GetLondonDeckchairs5560) and NyCarriage (GetNyCarriage1990, GetNyCarriage2650).
        /// </summary>
        internal List<VertexPositionColorNormal> GetLondonClipper2250() => LondonClipper;
        /// <summary>
        /// Returns the same LondonClipper instance as GetLondonClipper2250, so the two cannot be
        /// changed independently.
        /// </summary>
        internal List<VertexPositionColorNormal> GetLondonClipper2480() => LondonClipper;
        internal List<VertexPositionColorNormal> GetLondonBattersea() => LondonBattersea;
        internal List<VertexPositionColorNormal> GetLondonBelfast() => LondonBelfast;
        internal List<VertexPositionColorNormal> GetWhiteTower() => WhiteTower;
        internal List<VertexPositionColorNormal> GetShard() => Shard;
        internal List<VertexPositionColorNormal> GetGherkin() => Gherkin;
        internal List<VertexPositionColorNormal> GetLondonWalkieTalkie() => LondonWalkieTalkie;
        internal List<VertexPositionColorNormal> GetStPauls() => StPauls;
        internal List<VertexPositionColorNormal> GetLondonPiccadillyLights() => LondonPiccadillyLights;
        internal List<VertexPositionColorNormal> GetLondonEros() => LondonEros;
        internal List<VertexPositionColorNormal> GetLondonWellingtonArch() => LondonWellingtonArch;
        internal List<VertexPositionColorNormal> GetLondonDeckchairs5330() => LondonDeckchairs;
        internal List<VertexPositionColorNormal> GetLondonBandstand() => LondonBandstand;
        internal List<VertexPositionColorNormal> GetLondonDeckchairs5560() => LondonDeckchairs;
        internal List<VertexPositionColorNormal> GetLondonAlbertMemorial() => LondonAlbertMemorial;
        internal List<VertexPositionColorNormal> GetAlbertHall() => AlbertHall;
        internal List<VertexPositionColorNormal> GetNyRedSteps() => NyRedSteps;
        internal List<VertexPositionColorNormal> GetNyTimesTower() => NyTimesTower;
        internal List<VertexPositionColorNormal> GetNyRockefeller() => NyRockefeller;
        internal List<VertexPositionColorNormal> GetNy30Rock() => Ny30Rock;
        internal List<VertexPositionColorNormal> GetNyStPatricks() => NyStPatricks;
        internal List<VertexPositionColorNormal> GetEmpireState() => EmpireState;
        internal List<VertexPositionColorNormal> GetChrysler() => Chrysler;
        internal List<VertexPositionColorNormal> GetNyGrandCentral() => NyGrandCentral;
        internal List<VertexPositionColorNormal> GetNyMetLife() => NyMetLife;
        internal List<VertexPositionColorNormal> GetNyGuggenheim() => NyGuggenheim;
        /// <summary>
        /// Paired with GetNyCarriage2650, and both return the one NyCarriage list.
        /// </summary>
        internal List<VertexPositionColorNormal> GetNyCarriage1990() => NyCarriage;
        internal List<VertexPositionColorNormal> GetNyCarriage2650() => NyCarriage;
        internal List<VertexPositionColorNormal> GetNyBowBridge() => NyBowBridge;
        internal List<VertexPositionColorNormal> GetFlatiron() => Flatiron;
        internal List<VertexPositionColorNormal> GetWashingtonArch() => WashingtonArch;
        internal List<VertexPositionColorNormal> GetOneWorldTrade() => OneWorldTrade;
        internal List<VertexPositionColorNormal> GetNyBull() => NyBull;
        internal List<VertexPositionColorNormal> GetNyVessel() => NyVessel;
        internal List<VertexPositionColorNormal> GetNyHudsonYards() => NyHudsonYards;
        /// <summary>
        /// Like the other getters, this returns the Liberty field as it stands when called. If the
        /// field has not been set, the caller receives whatever it holds.
        /// </summary>
        internal List<VertexPositionColorNormal> GetLiberty() => Liberty;
    }
}
