namespace PelveRen.Arcade.Games.OpenRoad;

public sealed partial class Rider
{
    /// <summary>Ridden from another machine: its position comes from what that machine sends.</summary>
    public bool IsRemote => RemoteId != null;
    public bool Finished => FinishTime != null;
}
