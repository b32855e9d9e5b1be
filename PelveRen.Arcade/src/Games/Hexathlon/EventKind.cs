/*
 * Names the six Hexathlon events in one enum.
 */
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.Hexathlon;

public enum EventKind { Sprint100, Hurdles110, LongJump, Javelin, Discus, HighJump }
