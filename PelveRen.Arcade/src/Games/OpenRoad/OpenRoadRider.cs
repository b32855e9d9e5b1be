/*
 * Declares two plain enums in the open-road namespace, one listing vehicle kinds and one listing
 * workout kinds.
 */
using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Games.OpenRoad;

public enum Vehicle { Car, YellowCab, BlackCab, DoubleDecker, Bus, Tram, Scooter, KeiCar, SmallCar, Suv, CargoBike, Truck }

public enum WorkoutKind { Recovery, Endurance, Tempo, SweetSpot, Threshold, Vo2Max, Anaerobic, Mixed }
