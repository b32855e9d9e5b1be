using System;
using System.Collections.Generic;
using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Hud;

/// <summary>
/// The big number on the ride HUDs: instant, or a rolling average over <see cref="Seconds"/>,
/// redrawn every <see cref="Hold"/> seconds.
/// </summary>
public sealed class PowerAverage
{
    public const string InstantKey = "hud.instantWatts";
    public const string SecondsKey = "hud.wattsSeconds";

    /// <summary>The default averaging window in seconds.</summary>
    public const int DefaultSeconds = 5;

    /// <summary>
    /// Starting at MaxValue makes the first Add refresh the held figure at once.
    /// </summary>
    private double _held, _sinceShown = double.MaxValue;
    private readonly Queue<(double dt, double watts)> _samples = new();
    /// <summary>
    /// _time is the summed dt in the window, _energy the summed dt × watts, and _last the latest
    /// reading.
    /// </summary>
    private double _time, _energy, _last;

    public PowerAverage(double seconds = 3)
    {
        Seconds = seconds;
    }

    /// <summary>The chosen window: 0 is instant, otherwise the averaging seconds, clamped to
    /// 0–10. The older instant flag maps to 0.</summary>
    public static int SecondsFor(SettingsStore s)
        => Math.Clamp(s.GetInt(SecondsKey, s.GetBool(InstantKey) ? 0 : DefaultSeconds), 0, 10);

    /// <summary>
    /// Choices and ChoiceNames pair by index, so keep their order and length together.
    /// </summary>
    public static readonly int[] Choices = [0, 3, DefaultSeconds, 10];
    public static readonly string[] ChoiceNames = ["INSTANT", "3 S AVERAGE", "5 S AVERAGE", "10 S AVERAGE"];

    /// <summary>Saves and clears InstantKey so every ride screen follows the same setting.</summary>
    public static void Choose(SettingsStore s, int seconds)
    {
        s.Set(SecondsKey, seconds);
        s.Remove(InstantKey);
        s.Save();
    }

    public double Seconds { get; set; }

    /// <summary>Seconds between redraws of the shown figure; 0 shows the rolling average
    /// live.</summary>
    public double Hold { get; set; }

    /// <summary>Per-frame power, no smoothing.</summary>
    public bool Instant { get; set; }

    public void Configure(SettingsStore settings)
    {
        var seconds = SecondsFor(settings);
        Instant = seconds == 0;
        // Instant leaves Seconds unchanged. A zero window would make Add trim down to a single
        // sample.
        if (seconds > 0) Seconds = seconds;
    }

    /// <summary>Adds a frame's elapsed time and its watts.</summary>
    public void Add(double dt, double watts)
    {
        // Non-finite watts and non-positive dt are dropped so they never enter the running sums.
        if (!double.IsFinite(watts) || dt <= 0) return;
        _last = watts;
        _samples.Enqueue((dt, watts));
        _time += dt;
        _energy += dt * watts;
        // Drops the oldest sample only while the rest still span Seconds, so the window holds
        // between Seconds and Seconds plus one frame. At least one sample is always kept. The 1e-6
        // absorbs rounding in the summed dt.
        while (_samples.Count > 1 && _time - _samples.Peek().dt >= Seconds - 1e-6)
        {
            var (oldestDt, oldestWatts) = _samples.Dequeue();
            _time -= oldestDt;
            _energy -= oldestDt * oldestWatts;
        }
        _sinceShown += dt;
        // A Hold of 0 refreshes on every Add; a Hold of 1 changes the held figure about once a
        // second.
        if (_sinceShown >= Hold)
        {
            _sinceShown = 0;
            _held = Average;
        }
    }

    /// <summary>
    /// Energy over time gives the time-weighted mean, floored at 0 against drift in the subtracted
    /// sums. With no time yet, it falls back to the last reading.
    /// </summary>
    private double Average => _time > 0 ? Math.Max(0, _energy / _time) : _last;

    /// <summary>What the number should read right now: the instant figure, or the averaging
    /// window if the rider chose one.</summary>
    public double Shown => Instant || _time <= 0 ? _last : Hold > 0 ? _held : Average;
}
