namespace PelveRen.Core;

/// One second of a ride, averaged over that second, with the
/// cumulative distance since the start of the ride.
public readonly record struct RideSample(
    int Second,
    float Watts,
    float? Cadence,
    int? HeartRate,
    float Speed,
    double Distance,
    float Altitude
);

/// Reduces the telemetry stream down to a sample per second, so a ride
/// can be replayed or exported as a normal 1 Hz file.
public sealed class RideRecorder
{
    public DateTime Start { get; } = DateTime.UtcNow;

    private readonly List<RideSample> _samples = [];

    private double _time;
    private double _energy;
    private double _cadence;
    private double _cadenceTime;
    private double _speed;
    private int? _heart;

    public IReadOnlyList<RideSample> Samples => _samples;

    public void Add(
        double dt,
        double watts,
        double? cadence,
        int? heartRate,
        double speed,
        double distance,
        double altitude
    )
    {
        if (dt <= 0)
            return;

        _time += dt;
        _energy += Math.Max(0, watts) * dt;

        // Cadence is averaged only over time that had a reading, so gaps don't pull it down. It is
        // null when the whole second had none.
        if (cadence is { } c)
        {
            _cadence += c * dt;
            _cadenceTime += dt;
        }

        _speed += speed * dt;
        // Keeps the last positive reading of the second, so zero or null never overwrites it.
        if (heartRate is > 0)
            _heart = heartRate;

        // Time past 1 s is dropped on reset, so Second counts samples rather than exact ride time.
        if (_time < 1.0)
            return;

        // Distance is the latest value passed in, not an average.
        _samples.Add(
            new RideSample(
                Second: _samples.Count + 1,
                Watts: (float)(_energy / _time),
                Cadence: _cadenceTime > 0 ? (float)(_cadence / _cadenceTime) : null,
                HeartRate: _heart,
                Speed: (float)(_speed / _time),
                Distance: distance,
                Altitude: (float)altitude
            )
        );

        _time = _energy = _cadence = _cadenceTime = _speed = 0;
        _heart = null;
    }

    public bool HasHeartRate => _samples.Any(s => s.HeartRate is > 0);

    public int? AverageHeartRate =>
        HasHeartRate ? (int)Math.Round(_samples.Where(s => s.HeartRate is > 0).Average(s => s.HeartRate!.Value)) : null;

    /// <summary>
    /// HasHeartRate guarantees at least one positive value, so the zero fallback never wins.
    /// </summary>
    public int? MaxHeartRate => HasHeartRate ? _samples.Max(s => s.HeartRate ?? 0) : null;
}
