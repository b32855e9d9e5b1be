namespace PelveRen.Arcade.Online;

/// <summary>
/// Who runs the robots for a multiplayer session - the whole party, and not
/// one running robots while the rest replay them.
/// </summary>
/// <remarks>
/// <para>
/// The host announces carry two things: who holds the robots, and a number -
/// the epoch - that starts at zero for a session's first host and then
/// RISES by one every time a machine takes the robots on. A larger epoch
/// always wins; at the same epoch the order everyone agrees on breaks the tie.
/// </para>
/// </remarks>
public sealed class RobotHost(IReadOnlyList<Guid> order, Guid me, bool heardWins) {
    /// <summary>
    /// How long without hearing the host, in seconds, before a machine takes
    /// the robots on.
    /// </summary>
    public const double TakeOverSeconds = 8;

    /// <summary>
    /// The machines by seniority.
    /// </summary>
    private readonly IReadOnlyList<Guid> _order = order;

    private readonly Guid _me = me;

    /// <summary>Whether an announce at the same epoch wins even from a machine ranked below the host already heard.</summary>
    private readonly bool _heardWins = heardWins;

    /// <summary>
    /// When the last accepted announce arrived, or when this machine took over. It starts at zero,
    /// so no takeover happens before now reaches TakeOverSeconds.
    /// </summary>
    private double _heard;

    /// <summary>
    /// Whoever the announces say holds the robots right now - before the
    /// first announce, the first machine in the order.
    /// </summary>
    public Guid Host { get; private set; } = order.Count > 0 ? order[0] : me;

    /// <summary>The generation of the current host - it rises by one every time this machine takes the robots on.</summary>
    public int Epoch { get; private set; }

    /// <summary>Whether this machine runs the robots.</summary>
    public bool Mine => Host == _me;

    /// <summary>
    /// Position in the agreed order. A machine not in the order ranks last (int.MaxValue), so at
    /// the same epoch it never displaces a listed host unless _heardWins is set.
    /// </summary>
    private int Rank(Guid id) {
        for (int i = 0; i < _order.Count; i++) {
            if (_order[i] == id) return i;
        }
        return int.MaxValue;
    }

    /// <summary>What to do about one host announce.</summary>
    public enum Verdict {
        /// <summary>Run, or stop, the brains to match the announce.</summary>
        Apply,

        /// <summary>Stale, or from a machine not ranked above the host already heard.</summary>
        Ignore,

        /// <summary>This machine held the robots and hands them back.</summary>
        GiveUp,
    }

    /// <summary>
    /// One machine's host announce - who holds the robots, and the epoch
    /// they are under. An announce with a smaller epoch is ignored; at the
    /// same epoch a machine ranked below the current host is ignored too.
    /// </summary>
    public Verdict Heard(Guid host, int epoch, double now) {
        // This machine's own announces coming back are ignored, as are announces from an older
        // epoch.
        if (host == _me || epoch < Epoch) return Verdict.Ignore;
        // Two machines that took over at the same epoch are settled by seniority: the lower-ranked
        // one (larger index) is dropped, unless _heardWins is set.
        if (epoch == Epoch && host != Host && !_heardWins
            && Rank(host) > Rank(Host)) return Verdict.Ignore;

        // Read before Host changes, so GiveUp comes only when this machine held the robots. The
        // current host re-announcing itself returns Apply and refreshes _heard, which is what
        // keeps others from taking over.
        bool was = Mine;
        Host = host;
        Epoch = epoch;
        _heard = now;
        return was ? Verdict.GiveUp : Verdict.Apply;
    }

    /// <summary>
    /// Takes the robots on when the host has been silent for
    /// <see cref="TakeOverSeconds"/> and no machine ranked ahead of this one
    /// is still heard from.
    /// </summary>
    public bool TakeOver(double now, Func<Guid, bool> heardFrom) {
        // The host never times itself out. Silence is counted from the last accepted announce.
        if (Mine || now - _heard < TakeOverSeconds) return false;

        // Walk the order by seniority, skipping the silent host. Machines ahead of this one that
        // are not heard from are passed over.
        foreach (Guid id in _order) {
            if (id == Host) continue;
            if (id == _me) {
                // Vacant and no machine ahead of this one heard from: this
                // machine runs them until an announce says otherwise. The
                // epoch goes up so its own announce wins.
                Host = _me;
                // For example, a host at epoch 0 goes quiet and this machine announces epoch 1,
                // which beats any late epoch-0 announce.
                Epoch++;
                _heard = now;
                return true;
            }
            // A more senior machine is still heard from, so it gets the robots and this one waits.
            if (heardFrom(id)) return false;
        }
        // This machine is not in the order, so it never takes the robots on.
        return false;
    }
}
