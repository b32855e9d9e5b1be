namespace PelveRen.Arcade.Online;

/// <summary>
/// A rider-reported state is from the past: it has to be credited for how long it
/// took to get here, the speed has to carry on in the meantime, and the bike has
/// to be walked to where that says it is rather than snapped there. One place, so
/// the home ride and every other ride play back the same way.
/// </summary>
public sealed class RemoteMotion
{
    /// <summary>How long the way there takes - long enough that nobody's gesture looks jumpy.</summary>
    public const double Blend = 1;
    /// <summary>Never extrapolate past this: a frozen phone reported once, long ago.</summary>
    private const double MaxLag = 2.0;
    /// <summary>
    /// Caps the estimated acceleration at ±4 speed units per second.
    /// </summary>
    private const double MaxAcceleration = 4;

    /// <summary>
    /// NaN means no report yet. The first report sets the speed but no acceleration.
    /// </summary>
    private double _lastSpeed = double.NaN;
    private double _lastSent  = double.NegativeInfinity;
    private double _acceleration, _error, _rate, _since;

    public bool Started => !double.IsNaN(_lastSpeed);

    /// <summary>A state from the past says where the rider WAS: credit it to now, keep
    /// their acceleration carrying on, ease the bike round to that rather than snapping.
    /// <paramref name="scale"/> turns a drawn distance into whatever unit the rides draw.</summary>
    public void Heard(ref double shown, ref double shownSpeed,
                      double position, double speed, double sentAt, double now,
                      double snap, double scale = 1)
    {
        // A report with the same timestamp as the last one is still taken.
        if (sentAt < _lastSent) return; // a late one - the newer report already won
        // Reports under 0.2 s apart don't update the acceleration. Speed 8 then 10 half a second
        // later gives (10 - 8) / 0.5 = 4.
        if (!double.IsNaN(_lastSpeed) && sentAt - _lastSent > 0.2)
            _acceleration = Math.Clamp((speed - _lastSpeed) / (sentAt - _lastSent), -MaxAcceleration, MaxAcceleration);
        _lastSpeed = speed; _lastSent = sentAt;

        // Negative lag (clock skew) counts as zero.
        double lag = Math.Clamp(now - sentAt, 0, MaxLag);
        // Position 100, speed 10, acceleration 2, lag 0.5, scale 1 gives 100 + 5 + 0.25 = 105.25.
        double claim = position + (speed * lag + 0.5 * _acceleration * lag * lag) * scale;
        shownSpeed = Math.Max(0, speed + _acceleration * lag);
        _error = claim - shown;
        if (Math.Abs(_error) > snap) { shown = claim; _error = 0; }
        // The gap is closed at a rate that takes Blend seconds.
        _rate = _error / Blend;
        // Starting at the lag means extrapolation stops 2 s after the report was sent, not 2 s
        // after it arrived.
        _since = lag;
    }

    /// <summary>Advance the bike a frame while waiting for the next word about it, and
    /// walk whatever is left over of the handback, so it never ends with a jump.</summary>
    public double Advance(double dt, ref double speed, double scale = 1)
    {
        _since += dt;
        if (_since < MaxLag && !double.IsNaN(_lastSpeed))
            speed = Math.Max(0, speed + _acceleration * dt);
        // The last step takes exactly what is left, so the correction never overshoots.
        double step = Math.Abs(_rate * dt) >= Math.Abs(_error) ? _error : _rate * dt;
        _error -= step;
        return speed * scale * dt + step;
    }

    /// <summary>Walks a lane toward its target, at most two units a second.</summary>
    public static float Ease(float lane, float target, double dt)
    {
        // Moves 4·dt of the gap, capped at 2·dt. With dt 0.1 and a gap of 1, that is 0.4, capped
        // to 0.2.
        float want = (target - lane) * (float)Math.Min(1, dt * 4);
        float max  = (float)(2 * dt);
        return lane + Math.Clamp(want, -max, max);
    }
}
