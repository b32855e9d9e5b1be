using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    private sealed partial class jq
    {
        /// <summary>
        /// Builds the tower around a centre 9 units behind z = 0, so the 8.6-radius wall's front
        /// reaches z = -0.4. Heights stack without gaps: base 0 to 6, shaft 6 to 50, crown 50 to
        /// 60, rim at 60.
        /// </summary>
        internal void dqy(MeshBuilder m)
    {
        var white = new Color(208, 211, 217);
        var cool = new Color(150, 155, 162);
        var dark = new Color(45, 52, 62);
        var center = new Vector3(0, 0, -9f);
        m.Block(RioSpan(0, 40), white);
        // Nine stripes start at 4.5, 8.9, 13.3 and so on up to 39.7. The loop tests only the start
        // value against 40.
        for (var z = 4.5f; z < 40; z += 4.4f) m.Block(RioSpan(z, z + 0.9f, 0.12f), dark);
        Props.Cylinder(m, center, 8.6f, 6.0f, dark);
        Props.Cylinder(m, center + new Vector3(0, 6, 0), 8.6f, 44f, white);
        // Twelve bands sit at 9, 12.6 and so on up to 48.6. Their 8.75 radius stands 0.15 proud of
        // the 8.6 shaft so they stay visible.
        for (var y = 9f; y < 50f; y += 3.6f) Props.Cylinder(m, center + new Vector3(0, y, 0), 8.75f, 0.35f, cool);
        // This thin slab from 5.6 to 6.2 straddles the seam at y = 6 between base and shaft. It
        // runs from 7 to 10.5 in front of the centre, past the 8.6 wall.
        m.Box(center + new Vector3(-6, 5.6f, 7), center + new Vector3(6, 6.2f, 10.5f), cool);
        // Six panel columns span 55 to 125 degrees, about 11.67 degrees each. They centre on 90
        // degrees, where sin is 1, which is the +Z side carrying the sign and lettering.
        for (var i = 0; i < 6; i++)
        {
            var a0 = MathHelper.ToRadians(55 + i * 70f / 6f);
            var a1 = MathHelper.ToRadians(55 + (i + 1) * 70f / 6f);
            // Each panel is a flat chord at radius 8.9. Its midpoint lies at 8.9 × cos(5.83°) ≈
            // 8.85, still outside the 8.75 bands, so panels never cut into them.
            var p0 = new Vector3((float)Math.Cos(a0), 0, (float)Math.Sin(a0)) * 8.9f;
            var p1 = new Vector3((float)Math.Cos(a1), 0, (float)Math.Sin(a1)) * 8.9f;
            for (var t = 0; t < 4; t++)
            {
                // Four rows of 8.5 run from 11 to 45, ending below the top band at 48.6 and the
                // crown at 50.
                var y0 = 11f + t * 8.5f; var y1 = y0 + 8.5f;
                // Columns 2 and 3 cover 78.3° to 101.7° and straddle the front, so they take the
                // second palette, where rows 0 and 1 share a colour. In the other columns row 0
                // has one colour and rows 1 to 3 another.
                var accent = i is >= 2 and <= 3
                    ? t == 0 ? new Color(245, 195, 55) : t == 1 ? new Color(245, 195, 55) : t == 2 ? new Color(245, 210, 190) : new Color(55, 45, 50)
                    : t == 0 ? new Color(250, 245, 245) : new Color(232, 88, 150);
                // Corners go bottom p0, bottom p1, top p1, top p0. The normal p0 + p1 points
                // outward along the column's mid angle, and its length is about 17.7.
                m.Quad(center + p0 + new Vector3(0, y0, 0), center + p1 + new Vector3(0, y0, 0),
                    center + p1 + new Vector3(0, y1, 0), center + p0 + new Vector3(0, y1, 0), accent, p0 + p1);
            }
        }
        // The crown's 8.9 radius matches the panel radius, so the panels meet it flush at the
        // front.
        Props.Cylinder(m, center + new Vector3(0, 50, 0), 8.9f, 10f, new Color(245, 245, 242));
        Props.Cylinder(m, center + new Vector3(0, 60, 0), 9.2f, .8f, cool, 20, 8.6f);
        // The board's front face lies 9.4 ahead of the centre, in front of the 8.9 crown, and
        // covers x ±5.8 and y 50.5 to 59.6.
        m.Box(center + new Vector3(-5.8f, 50.5f, 6.4f), center + new Vector3(5.8f, 59.6f, 9.4f), new Color(250, 250, 248));
        var black = new Color(28, 26, 30);
        // Letters sit at 9.45, which is 0.05 in front of the board face, so they never lie in its
        // plane. Both strings start inside the ±5.8 board width.
        TokyoLetters(m, "109", -4.94f, 51.3f, 2.6f, 5f, center.Z + 9.45f, black);
        TokyoLetters(m, "SHIBUYA", -4.23f, 57.2f, .9f, RioPromenade, center.Z + 9.45f, black);
    }
        /// <summary>
        /// Each accessor returns the named mesh, and some meshes are returned by more than one
        /// accessor.
        /// </summary>
        internal List<VertexPositionColorNormal> drh() => BeijingGreatHall;
        internal List<VertexPositionColorNormal> dri() => BeijingHeroes;
        internal List<VertexPositionColorNormal> drj() => Tiananmen;
        internal List<VertexPositionColorNormal> drk() => CornerTower;
        internal List<VertexPositionColorNormal> drl() => BeijingJingshan;
        internal List<VertexPositionColorNormal> drm() => BeijingDagoba;
        internal List<VertexPositionColorNormal> drn() => BeijingPaifang;
        internal List<VertexPositionColorNormal> dro() => BeijingRickshaws;
        internal List<VertexPositionColorNormal> drp() => BeijingDrumTower;
        internal List<VertexPositionColorNormal> drq() => BeijingHutongLane;
        internal List<VertexPositionColorNormal> drr() => BeijingBellTower;
        internal List<VertexPositionColorNormal> drs() => BeijingMarbleBoat;
        internal List<VertexPositionColorNormal> drt() => TempleOfHeaven;
        internal List<VertexPositionColorNormal> dru() => Cctv;
        internal List<VertexPositionColorNormal> drv() => ChinaZun;
        internal List<VertexPositionColorNormal> drw() => BeijingWaterCube;
        internal List<VertexPositionColorNormal> drx() => BirdsNest;
        internal List<VertexPositionColorNormal> dry() => BeijingGreatWall;
        internal List<VertexPositionColorNormal> drz() => CphDragonFountain;
        internal List<VertexPositionColorNormal> dsa() => CphLurBlowers;
        internal List<VertexPositionColorNormal> dsb() => CityHall;
        internal List<VertexPositionColorNormal> dsc() => CphAndersen;
        internal List<VertexPositionColorNormal> dsd() => Tivoli;
        internal List<VertexPositionColorNormal> dse() => CphPagoda;
        internal List<VertexPositionColorNormal> dsf() => CphStorkFountain;
        internal List<VertexPositionColorNormal> dsg() => RoundTower;
        internal List<VertexPositionColorNormal> dsh() => CphAnchor;
        /// <summary>
        /// CphCyclists is indexed 0, 1 and 2 in rotation, so it needs at least three entries.
        /// </summary>
        internal List<VertexPositionColorNormal> dsi() => CphCyclists[0];
        /// <summary>
        /// Ship is also returned by dsm and dsp, and CphCanalBoat by both dsk and dsn.
        /// </summary>
        internal List<VertexPositionColorNormal> dsj() => Ship;
        internal List<VertexPositionColorNormal> dsk() => CphCanalBoat;
        internal List<VertexPositionColorNormal> dsl() => CphCyclists[1];
        internal List<VertexPositionColorNormal> dsm() => Ship;
        internal List<VertexPositionColorNormal> dsn() => CphCanalBoat;
        internal List<VertexPositionColorNormal> dso() => CphCyclists[2];
        internal List<VertexPositionColorNormal> dsp() => Ship;
        internal List<VertexPositionColorNormal> dsq() => MarbleChurch;
        internal List<VertexPositionColorNormal> dsr() => Amalienborg;
        internal List<VertexPositionColorNormal> dss() => CphCyclists[0];
        internal List<VertexPositionColorNormal> dsu() => Gefion;
        internal List<VertexPositionColorNormal> dsv() => CphCyclists[1];
        internal List<VertexPositionColorNormal> dsw() => Kastellet;
        internal List<VertexPositionColorNormal> dsx() => CphCruiseShip;
        internal List<VertexPositionColorNormal> dsy() => CphCyclists[2];
        internal List<VertexPositionColorNormal> dsz() => LittleMermaid;
        internal List<VertexPositionColorNormal> dta() => HolmenOpera;
        internal List<VertexPositionColorNormal> dtb() => CphBicycleSnake;
        internal List<VertexPositionColorNormal> dtc() => BlackDiamond;
        internal List<VertexPositionColorNormal> dtd() => CphCyclists[0];
        internal List<VertexPositionColorNormal> dte() => CphCyclists[1];
        internal List<VertexPositionColorNormal> dtf() => VorFrelsers;
        internal List<VertexPositionColorNormal> dtg() => CphCyclists[2];
        internal List<VertexPositionColorNormal> dth() => CphChristiania;
        internal List<VertexPositionColorNormal> dti() => CphCyclists[0];
        internal List<VertexPositionColorNormal> dtj() => Borsen;
        internal List<VertexPositionColorNormal> dtk() => CphCyclists[1];
        internal List<VertexPositionColorNormal> dtl() => Christiansborg;
        internal List<VertexPositionColorNormal> dtm() => CphCyclists[2];
        internal List<VertexPositionColorNormal> dtn() => CphPlanetarium;
        internal List<VertexPositionColorNormal> dto() => CphCyclists[0];
        internal List<VertexPositionColorNormal> dtp() => CphRosenborg;
        internal List<VertexPositionColorNormal> dtq() => CphSwans;
        internal List<VertexPositionColorNormal> dtr() => CphCyclists[1];
        internal List<VertexPositionColorNormal> dts() => CphCyclists[2];
        internal List<VertexPositionColorNormal> dtt() => CphQueenLouiseBridge;
        internal List<VertexPositionColorNormal> dtu() => CphCyclists[0];
        internal List<VertexPositionColorNormal> dtv() => EmiratesTowers;
        internal List<VertexPositionColorNormal> dtw() => MuseumOfTheFuture;
        internal List<VertexPositionColorNormal> dtx() => DubaiFrame;
        internal List<VertexPositionColorNormal> dty() => Fountain;
        internal List<VertexPositionColorNormal> dtz() => BurjKhalifa;
        internal List<VertexPositionColorNormal> dua() => BurjAlArab;
        internal List<VertexPositionColorNormal> dub() => CayanTower;
        internal List<VertexPositionColorNormal> duc() => JumeirahMosque;
        /// <summary>
        /// Places roadside pairs with z = 410 + (i / 2) × 24 using integer division, with even i at
        /// -10 and odd i at +10. For example, i = 0 and i = 1 both sit at 410, and i = 5 sits at
        /// 458 on the +10 side. A negative odd i also lands at +10, because i % 2 is -1.
        /// </summary>
        internal Sight dud(int i)
    {
        var z = 410 + (i / 2) * 24f;
        var side = i % 2 == 0 ? -10f : 10f;
        return new(
                    z, side, () => DubaiVerge);
    }
        internal List<VertexPositionColorNormal> duf() => DubaiMall;
        internal List<VertexPositionColorNormal> dug() => DubaiGoldSouk;
        internal List<VertexPositionColorNormal> duh() => DubaiFort;
        internal List<VertexPositionColorNormal> dui() => DubaiAtlantis;
        internal List<VertexPositionColorNormal> duj() => DubaiAinStand;
        internal List<VertexPositionColorNormal> duk() => DubaiDhows;
        internal List<VertexPositionColorNormal> dul() => DubaiAbras;
        internal List<VertexPositionColorNormal> dum() => DubaiCamp;
        internal List<VertexPositionColorNormal> dun() => DubaiEtihad;
        internal List<VertexPositionColorNormal> duo() => Obelisk;
        internal List<VertexPositionColorNormal> dup() => BlueMosque;
        /// <summary>
        /// IstanbulSimit is also returned by dus and dva, and IstanbulFerry by both dvf and dvh.
        /// </summary>
        internal List<VertexPositionColorNormal> duq() => IstanbulSimit;
        internal List<VertexPositionColorNormal> dur() => HagiaSophia;
        internal List<VertexPositionColorNormal> dus() => IstanbulSimit;
        internal List<VertexPositionColorNormal> dut() => IstanbulBazaarGate;
        internal List<VertexPositionColorNormal> duu() => IstanbulYeniCami;
        internal List<VertexPositionColorNormal> duv() => IstanbulFishBoats;
        internal List<VertexPositionColorNormal> duw() => IstanbulGoldenHornFerry;
        internal List<VertexPositionColorNormal> dux() => IstanbulFishermen;
        internal List<VertexPositionColorNormal> duy() => IstanbulSuleymaniye;
        internal List<VertexPositionColorNormal> duz() => GalataTower;
        internal List<VertexPositionColorNormal> dva() => IstanbulSimit;
        internal List<VertexPositionColorNormal> dvb() => IstanbulRumeliHisari;
        internal List<VertexPositionColorNormal> dvc() => IstanbulClockTower;
        internal List<VertexPositionColorNormal> dvd() => IstanbulDolmabahce;
        internal List<VertexPositionColorNormal> dve() => Ortakoy;
        internal List<VertexPositionColorNormal> dvf() => IstanbulFerry;
        internal List<VertexPositionColorNormal> dvg() => MaidensTower;
        internal List<VertexPositionColorNormal> dvh() => IstanbulFerry;
        internal List<VertexPositionColorNormal> dvi() => BuckinghamPalace;
        internal List<VertexPositionColorNormal> dvj() => VictoriaMemorial;
        internal List<VertexPositionColorNormal> dvk() => LondonAdmiraltyArch;
        internal List<VertexPositionColorNormal> dvl() => LondonTrafalgar;
        internal List<VertexPositionColorNormal> dvm() => LondonHorseGuards;
        internal List<VertexPositionColorNormal> dvn() => LondonAbbey;
        internal List<VertexPositionColorNormal> dvo() => Parliament;
        internal List<VertexPositionColorNormal> dvp() => BigBen;
        internal List<VertexPositionColorNormal> dvq() => EyeStand;
        /// <summary>
        /// LondonClipper is returned twice here, as are LondonDeckchairs (dwd, dwf) and NyCarriage
        /// (dws, dwt).
        /// </summary>
        internal List<VertexPositionColorNormal> dvr() => LondonClipper;
        internal List<VertexPositionColorNormal> dvs() => LondonClipper;
        internal List<VertexPositionColorNormal> dvt() => LondonBattersea;
        internal List<VertexPositionColorNormal> dvu() => LondonBelfast;
        internal List<VertexPositionColorNormal> dvv() => WhiteTower;
        internal List<VertexPositionColorNormal> dvw() => Shard;
        internal List<VertexPositionColorNormal> dvx() => Gherkin;
        internal List<VertexPositionColorNormal> dvy() => LondonWalkieTalkie;
        internal List<VertexPositionColorNormal> dvz() => StPauls;
        internal List<VertexPositionColorNormal> dwa() => LondonPiccadillyLights;
        internal List<VertexPositionColorNormal> dwb() => LondonEros;
        internal List<VertexPositionColorNormal> dwc() => LondonWellingtonArch;
        internal List<VertexPositionColorNormal> dwd() => LondonDeckchairs;
        internal List<VertexPositionColorNormal> dwe() => LondonBandstand;
        internal List<VertexPositionColorNormal> dwf() => LondonDeckchairs;
        internal List<VertexPositionColorNormal> dwg() => LondonAlbertMemorial;
        internal List<VertexPositionColorNormal> dwh() => AlbertHall;
        internal List<VertexPositionColorNormal> dwi() => NyRedSteps;
        internal List<VertexPositionColorNormal> dwj() => NyTimesTower;
        internal List<VertexPositionColorNormal> dwk() => NyRockefeller;
        internal List<VertexPositionColorNormal> dwl() => Ny30Rock;
        internal List<VertexPositionColorNormal> dwm() => NyStPatricks;
        internal List<VertexPositionColorNormal> dwn() => EmpireState;
        internal List<VertexPositionColorNormal> dwo() => Chrysler;
        internal List<VertexPositionColorNormal> dwp() => NyGrandCentral;
        internal List<VertexPositionColorNormal> dwq() => NyMetLife;
        internal List<VertexPositionColorNormal> dwr() => NyGuggenheim;
        internal List<VertexPositionColorNormal> dws() => NyCarriage;
        internal List<VertexPositionColorNormal> dwt() => NyCarriage;
        internal List<VertexPositionColorNormal> dwu() => NyBowBridge;
        internal List<VertexPositionColorNormal> dwv() => Flatiron;
        internal List<VertexPositionColorNormal> dww() => WashingtonArch;
        internal List<VertexPositionColorNormal> dwx() => OneWorldTrade;
        internal List<VertexPositionColorNormal> dwy() => NyBull;
        internal List<VertexPositionColorNormal> dwz() => NyVessel;
        internal List<VertexPositionColorNormal> dxa() => NyHudsonYards;
        internal List<VertexPositionColorNormal> dxb() => Liberty;
    }
}
