/*
 * Names PixelSprint's three steering modes: Easy, Auto and Classic.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Core;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.PixelSprint;

public enum SteerMode { Easy, Auto, Classic }
