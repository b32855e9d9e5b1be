/*
 * Wraps a match's players with the local player's ID, taking the lowest-slot player as host and
 * deriving bot IDs from the host's ID.
 */
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Games.Velodrome;

public sealed record LiveBunch(Guid Me, IReadOnlyList<TrackMatchPlayer> Players)
{
    public Guid Host {
        get => Players.OrderBy(p => p.Slot).First().PlayerId;
    }

    public bool IsHost => Me == Host;

    public IReadOnlyList<Guid> Order => Players.OrderBy(p => p.Slot).Select(p => p.PlayerId).ToList();

    public Guid BotId(int index) {
        byte[] b = Host.ToByteArray();
        // Index 0 flips byte 15 by 1 and index 1 by 2, so nearby indexes give distinct bot IDs.
        b[15] ^= (byte)(index + 1);
        b[14] ^= 0x5A;
        return new Guid(b);
    }
}
