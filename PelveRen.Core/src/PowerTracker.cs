namespace PelveRen.Core;

/// Integrates mechanical watts over time into total kJ, with a short rolling
/// average and one averaged point per second of run time.
public sealed class PowerTracker
{
    /// <summary>
    /// Seconds of recent data that the short average covers.
    /// </summary>
    private const double ShortWindow = 3;

    private readonly List<float> _history = [];

    private readonly Queue<(double Time, double Watts)> _recent = new();

    private double _recentTime;
    private double _recentEnergy;

    private double _bucketTime;
    private double _bucketEnergy;

    private double _energy; // joules

    /// Seconds with power data.
    public double Elapsed { get; private set; }

    /// Whole-run average in watts.
    public double Average => Elapsed <= 0 ? 0 : _energy / Elapsed;

    /// Total energy, in kJ.
    public double KiloJoules => _energy / 1000;

    /// Peak power.
    public int Max { get; private set; }

    /// Seconds accumulated from demo data instead of real hardware.
    public double DemoSeconds { get; private set; }

    /// Recent power, for the live readout.
    public double ShortAverage => _recentTime <= 0 ? 0 : _recentEnergy / _recentTime;

    /// One averaged point per second.
    public IReadOnlyList<float> History => _history;

    public void Add(double dt, double watts, bool demo = false)
    {
        if (dt <= 0) return;
        // Negative readings count as zero, so energy and the averages never drop.
        watts = Math.Max(0, watts);

        Elapsed += dt;
        if (demo) DemoSeconds += dt;
        _energy += watts * dt;
        Max = Math.Max(Max, (int)Math.Round(watts));

        _recent.Enqueue((dt, watts));
        _recentTime += dt;
        _recentEnergy += watts * dt;

        // Drop the oldest entries until the window is 3 s or less. Always keep one, so a single
        // long step still gives a reading.
        while (_recentTime > ShortWindow && _recent.Count > 1)
        {
            var e = _recent.Dequeue();
            _recentTime -= e.Time;
            _recentEnergy -= e.Time * e.Watts;
        }

        _bucketTime += dt;
        _bucketEnergy += watts * dt;

        // Each call adds at most one point, and overshoot is not carried. For example, 0.6 s plus
        // 0.6 s gives one point averaged over 1.2 s.
        if (_bucketTime >= 1.0)
        {
            _history.Add((float)(_bucketEnergy / _bucketTime));
            _bucketTime = 0;
            _bucketEnergy = 0;
        }
    }
}
