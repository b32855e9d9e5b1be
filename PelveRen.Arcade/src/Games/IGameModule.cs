using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.Hexathlon;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Games.PixelSprint;
using PelveRen.Arcade.Games.SkyRings;
using PelveRen.Arcade.Games.Velodrome;

namespace PelveRen.Arcade.Games;

/// <summary>One game: the card on the menu, and how to start a ride in it.</summary>
public interface IGameModule
{
    string Id { get; }
    string Title { get; }
    string Tagline { get; }

    /// <summary>Opens the game's own menu.</summary>
    Screen CreateEntryScreen();

    /// <summary>Starts the game straight in the given variant, with no menu at all.</summary>
    Screen CreateQuickStart(string variant);
}
