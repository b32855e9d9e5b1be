/*
 * Gathers one instance of each of the seven game modules into a single read-only list, built once
 * when the class is first used.
 */
using PelveRen.Arcade.Games.FireCrew;
using PelveRen.Arcade.Games.GearTower;
using PelveRen.Arcade.Games.Hexathlon;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Games.PixelSprint;
using PelveRen.Arcade.Games.SkyRings;
using PelveRen.Arcade.Games.WattInvaders;

namespace PelveRen.Arcade.Games;

public static class GameCatalog
{
    /// <summary>
    /// Entries keep the order written here.
    /// </summary>
    public static IReadOnlyList<IGameModule> All { get; } = [new PixelSprintModule(), new OpenRoadModule(), new GearTowerModule(), new HexathlonModule(), new WattInvadersModule(), new FireCrewModule(), new SkyRingsModule()];
}
