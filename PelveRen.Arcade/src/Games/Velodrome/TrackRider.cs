namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>The rest of a rider on the boards: whether their race is run.</summary>
public sealed partial class TrackRider
{
    /// <summary>Over the line: a finish time has been stamped, by the race or by the rider's server.</summary>
    public bool Finished => FinishTime != null;
}
