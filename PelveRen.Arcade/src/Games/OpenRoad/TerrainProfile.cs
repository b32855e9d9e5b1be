namespace PelveRen.Arcade.Games.OpenRoad;

public enum RideGoal { Distance, Time }

/// <summary>The look of the open-road ride.</summary>
public enum RideStyle
{
    Nature,
    Neon,
}

/// <summary>How a rider and bike are drawn.</summary>
public enum RiderKit
{
    Road,
    TrackAero,
    TrackBunch,
    Derny,
}
