using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>A long indoor ride: a named target-power script, by Intervals.icu's workout
/// convention. It is an order rather than a mode: what the screen asks for, not what the
/// rider must produce, which stays on the manual dial.</summary>
public sealed class Workout
{
    /// <summary>
    /// Listed in the same order as the kinds in All, recovery first and mixed last.
    /// </summary>
    public static readonly string[] KindNames =
    [
        "RECOVERY", "ENDURANCE", "TEMPO", "SWEET SPOT", "THRESHOLD", "VO2 MAX", "ANAEROBIC", "MIXED",
    ];

    /// <summary>EASY through VERY HARD: what the rating calls the ride, and the scale the
    /// list is sorted in, because a kind alone does not tell you how hard it is.</summary>
    public static readonly string[] LevelNames = ["EASY", "MODERATE", "HARD", "VERY HARD"];

    /// <summary>How long the ride takes: the axis the 30-45-60-90 choice is asked on.</summary>
    public static readonly string[] LengthNames = ["UNDER 30 MIN", "30-45 MIN", "45-60 MIN", "60-90 MIN", "OVER 90 MIN"];

    /// <summary>
    /// Pass rated: false to skip the level rating. LevelOf relies on this to measure a ride without
    /// recursing.
    /// </summary>
    public Workout(string name, WorkoutKind kind, string about, IReadOnlyList<WorkoutStep> steps, bool rated = true)
    {
        Name = name;
        Kind = kind;
        About = about;
        Steps = steps;
        Seconds = steps.Sum(s => s.Seconds);
        // An unrated ride keeps Level 0 (EASY). Every ride in All goes through W, so all of them
        // are rated.
        Level = rated ? LevelOf(steps) : 0;
    }

    /// <summary>EASY/MODERATE/HARD/VERY HARD, rated from the ride itself. A watts-per-kg
    /// scale is no use: the trainer gets no weight, and ERG rides the curve often enough
    /// that mean power says little. So the rating is how hard the ride bites: sustained
    /// time at or over threshold, time over VO2, intensity factor, the normalised-power
    /// measure that says how close to the edge the work is, and the training stress.</summary>
    private static int LevelOf(IReadOnlyList<WorkoutStep> steps)
    {
        // Built with rated set to false, because a rated build would call LevelOf again and never
        // stop. The probe only lends its Seconds, ShareAt, Intensity and Stress. Its name and kind
        // are never read here.
        var probe = new Workout(name: "", WorkoutKind.Mixed, about: "", steps, rated: false);
        var overThreshold = 0d;
        var overVo2 = 0d;
        // One sample per whole second, taken at the middle of that second. Step lengths are whole
        // seconds, so every sample falls inside exactly one step and never on an edge between two.
        for (int second = 0; second < probe.Seconds; second++)
        {
            var inside = probe.ShareAt(second + 0.5f);
            // Strictly above 1.05, so holds at 1.00 or at exactly 1.05 add nothing. OVER-UNDERS
            // 4x6 has 4 × 3 × 60 s at 1.08, which is 720 s. That passes the 480 s floor below, so
            // the ride is at least HARD.
            if (inside > 1.05f) overThreshold++;
            // Strictly above 1.1. VO2 MAX 5x4 has 5 × 240 s at 1.15, which is 1200 s. That is past
            // 720 s, so the ride is VERY HARD whatever its intensity says.
            if (inside > 1.1f) overVo2++;
        }
        // The first guess comes from intensity alone. Below 0.67 is EASY, below 0.77 MODERATE,
        // below 0.9 HARD, and anything higher VERY HARD.
        var level = probe.Intensity switch
        {
            < 0.67 => 0,
            < 0.77 => 1,
            < 0.9 => 2,
            _ => 3,
        };
        // Time over threshold can only raise the level, never lower it. Eight minutes at least
        // makes the ride HARD.
        if (overThreshold >= 8 * 60) level = Math.Max(level, 2);
        if (overVo2 >= 12 * 60) level = 3;
        // The stress bump comes last, so it stacks on top of the floors set above. Min keeps the
        // result at 3, the last index of LevelNames.
        if (probe.Stress > 100) level = Math.Min(3, level + 1);
        return level;
    }

    public string Name { get; }
    public WorkoutKind Kind { get; }
    public string About { get; }
    public IReadOnlyList<WorkoutStep> Steps { get; }
    /// <summary>
    /// Computed once, from the list as it was passed in. Minutes and Length derive from it. After W
    /// pads a ride it is a whole number of minutes: exactly 45 falls in the 30-45 band and exactly
    /// 60 in 45-60.
    /// </summary>
    public int Seconds { get; }

    /// <summary>Minutes, rounded up: <see cref="W"/> lets the last hold run a few seconds
    /// over so that a ride ends on a whole minute.</summary>
    public int Minutes => (int)Math.Ceiling(Seconds / 60.0);

    /// <summary>The length band of <see cref="LengthNames"/> the ride falls in, so the list
    /// groups rides anyone recognises.</summary>
    public int Length => Minutes switch { < 30 => 0, <= 45 => 1, <= 60 => 2, <= 90 => 3, _ => 4 };

    /// <summary>How hard the work reads, 0 (easy) through 3, with <see cref="LevelNames"/>
    /// beside it: the group a ride lives in.</summary>
    public int Level { get; }

    /// <summary>How hard the ride is, as a share of threshold: the fourth power of the
    /// moment share, averaged, and the quarter root of that. This is the normalised power
    /// Intervals.icu and TrainingPeaks divide by FTP to get intensity factor; here there
    /// are no numbers, so threshold stands in for FTP and a fourth-power share reaches 1
    /// over sustained time at threshold. The level rating and the stress score use the
    /// same yardstick.</summary>
    public double Intensity
    {
        // Recomputed on every read by walking each second through StepAt. LevelOf and Stress each
        // read it once.
        get
        {
            var power = 0d;
            // Every second is raised to the fourth power, so short hard efforts weigh far more
            // than their share of the time. An hour split half at 1.0 and half at 0.5 gives (1 +
            // 0.0625) / 2 = 0.531. Its quarter root is 0.85, while the plain mean would be 0.75.
            for (int s = 0; s < Seconds; s++)
                power += Math.Pow(ShareAt(s + 0.5f), 4);
            // Max(1, Seconds) stops a ride with no time from dividing 0 by 0. Such a ride reads 0.
            return Math.Pow(power / Math.Max(1, Seconds), 0.25);
        }
    }

    /// <summary>The step at <paramref name="t"/> seconds in, and how far into it.</summary>
    public (WorkoutStep step, int number, float into) StepAt(float t)
    {
        float start = 0;
        for (int i = 0; i < Steps.Count; i++)
        {
            // Strict less-than: a t that lands exactly on a boundary belongs to the step that
            // starts there.
            if (t < start + Steps[i].Seconds)
                return (Steps[i], i, t - start);
            start += Steps[i].Seconds;
        }
        // Any t at or past the end clamps to the last step at its full length. This needs at least
        // one step, since an empty list has no last element. A negative t matches the first step
        // with a negative offset.
        return (Steps[^1], Steps.Count - 1, Steps[^1].Seconds);
    }

    /// <summary>Share of threshold at <paramref name="t"/> seconds in.</summary>
    public float ShareAt(float t)
    {
        var (step, _, into) = StepAt(t);
        // What the step reads at that offset decides whether warm-ups and ramps change smoothly or
        // in steps.
        return step.At(into);
    }

    /// <summary>Target watts at <paramref name="t"/>: share × FTP. <paramref name="intensity"/>
    /// is the arcade's own squeeze, so the dial moves even the fixed targets.</summary>
    public int TargetAt(float t, int ftp, float intensity = 1f) =>
        (int)Math.Round(ShareAt(t) * ftp * intensity);

    /// <summary>Training Stress Score: hours × IF² × 100, where IF is the quarter root of
    /// the mean fourth power, the normalised power <see cref="Intensity"/> computes.</summary>
    public int Stress
    {
        get
        {
            var intensity = Intensity;
            // One hour at intensity 0.85 gives 1 × 0.7225 × 100, which rounds to 72. Two hours at
            // 1.0 would give 200.
            return (int)Math.Round(Seconds / 3600.0 * intensity * intensity * 100);
        }
    }

    /// <summary>Step builders: warm-ups, cool-downs and ramps move between two shares,
    /// the rest hold one.</summary>
    private static WorkoutStep Warm(int minutes, float from = 0.50f, float to = 0.75f) => new(minutes * 60, from, to, "WARM UP");
    /// <summary>
    /// The cool-down defaults run downward, from 0.60 to 0.45.
    /// </summary>
    private static WorkoutStep Cool(int minutes, float from = 0.60f, float to = 0.45f) => new(minutes * 60, from, to, "COOL DOWN");
    private static WorkoutStep Work(int seconds, float share) => new(seconds, share, share, "WORK");
    private static WorkoutStep Rest(int seconds, float share = 0.55f) => new(seconds, share, share, "REST");
    private static WorkoutStep Steady(int minutes, float share) => new(minutes * 60, share, share, "STEADY");
    private static WorkoutStep Ramp(int minutes, float from, float to) => new(minutes * 60, from, to, "RAMP");
    /// <summary>
    /// The same step values repeat unchanged. The sequence is lazy and is built each time it is
    /// enumerated.
    /// </summary>
    private static IEnumerable<WorkoutStep> Repeat(int times, params WorkoutStep[] steps) =>
        Enumerable.Range(0, times).SelectMany(_ => steps);
    /// <summary>
    /// As with Intervals, the rest separates sets and never follows the last one. The set sequence
    /// is enumerated afresh for each set.
    /// </summary>
    private static IEnumerable<WorkoutStep> Sets(int times, IEnumerable<WorkoutStep> set, WorkoutStep rest) =>
        Enumerable.Range(0, times).SelectMany(i => i < times - 1 ? set.Append(rest) : set);
    /// <summary>
    /// The rest goes only between reps, never after the last one. Rides that want a trailing rest
    /// append their own.
    /// </summary>
    private static IEnumerable<WorkoutStep> Intervals(int times, WorkoutStep work, WorkoutStep rest) =>
        Enumerable.Range(0, times).SelectMany(i =>
            i < times - 1 ? new[] { work, rest } : new[] { work });
    /// <summary>
    /// Each rest is half the length of the work before it, at 0.55, and none follows the last rung.
    /// For 5, 10, 15, 10, 5 the rests are 2.5, 5, 7.5 and 5 minutes.
    /// </summary>
    private static IEnumerable<WorkoutStep> Ladder(float share, params int[] minutes) =>
        minutes.SelectMany((m, i) => i < minutes.Length - 1 ? new[] { Work(m * 60, share), Rest(m * 30, 0.55f) } : new[] { Work(m * 60, share) });

    private static Workout W(string name, WorkoutKind kind, string about, IEnumerable<WorkoutStep> steps)
    {
        // Copied into a list so the last step can be replaced. Records are immutable, so a longer
        // copy made with `with` takes its place.
        var list = steps.ToList();
        // a name is a number of minutes, and the rider must get that many: when the total
        // is short of a whole minute, the last hold runs on a few seconds.
        var over = list.Sum(s => s.Seconds) % 60;
        // 30/15s adds up to 600 + 1755 + 360 + 300 = 3015 s, leaving 15 over a whole minute. The
        // last step, the cool-down, grows by 45 s, so the ride totals 3060 s, 51 minutes.
        if (over > 0)
            list[^1] = list[^1] with { Seconds = list[^1].Seconds + 60 - over };
        return new Workout(name, kind, about, list);
    }

    /// <summary>The zone a share of threshold reads: Z2/Z3/SWEET/THR/TOP/OVER.
    /// Blue through to red, with the edges lining up with the source's steps.</summary>
    public static Color ZoneColour(float share) =>
        share < 0.60f ? new(140, 150, 170) :
        share < 0.76f ? new(70, 150, 240) :
        share < 0.90f ? new(60, 200, 110) :
        share < 1.05f ? new(250, 205, 50) :
        share < 1.20f ? new(250, 140, 50) : new(235, 70, 60);

    /// <summary>Target power against time as a strip of blocks, in zone colours, with a
    /// line where the rider is. Bars for magnitude, colour for the zone: a curve is a poor
    /// instrument for comparing absolute watts.</summary>
    public void DrawProfile(UiCanvas ui, float x, float y, float w, float h, float done = -1)
    {
        // one column per pixel, sampled at its middle: true bars, so every interval reads
        int bars = Math.Max(1, (int)w);
        for (int i = 0; i < bars; i++)
        {
            // Column i samples the middle of its slice of the ride. At 300 px over 3600 s, each
            // column covers 12 s and is sampled at 12i + 6.
            var t = (i + 0.5f) / bars * Seconds;
            var share = ShareAt(t);
            // 1.7, the highest share in the catalogue, fills the whole height, so 0.85 draws at
            // half height. The 0.03 floor keeps even a near-zero share visible as a sliver.
            var height = Math.Clamp(share / 1.7f, 0.03f, 1f) * h;
            // A column counts as ridden once the rider has reached its sample time.
            var past = done >= 0 && t <= done;
            // The extra 0.2 px makes neighbouring columns of fractional width overlap. Scaling a
            // MonoGame Color scales alpha as well, so the unridden part is both dimmer and more
            // see-through. With no progress given (done below zero), every column keeps full
            // colour.
            ui.Fill(x + i * w / bars, y + h - height, w / bars + 0.2f, height,
                ZoneColour(share) * (done < 0 || past ? 1f : 0.45f));
        }
        // threshold as the eye of the ladder: the 100% line on every bar
        ui.Fill(x, y + h - h / 1.7f, w, 0.6f, Color.White * 0.35f);
        // The cursor is drawn only when progress is given. Clamping pins it to the right edge once
        // done runs past the ride.
        if (done >= 0)
            ui.Fill(x + Math.Clamp(done / Seconds, 0, 1) * w - 0.5f, y - 1, 1.2f, h + 2, Color.White);
    }

    /// <summary>The built-in workouts, grouped by kind.</summary>
    public static readonly Workout[] All =
    {
        // work is the share of FTP to hold and rest the share between reps
        // ----- recovery: spinning, no work above 60% of threshold
        W("RECOVERY SPIN 20", WorkoutKind.Recovery,
            "TWENTY EASY MINUTES: WHEN THE LEGS ARE TIRED BUT YOU WANT TO MOVE.", [
            Warm(4, 0.40f, 0.50f),
            Steady(13, 0.50f),
            Cool(3, 0.50f, 0.40f),
        ]),
        W("RECOVERY", WorkoutKind.Recovery, "EASY SPINNING TO FLUSH THE LEGS AFTER A HARD DAY.", [
            Warm(5, 0.40f, 0.50f),
            Steady(20, 0.50f),
            Cool(5, 0.50f, 0.40f),
        ]),
        W("RECOVERY 45", WorkoutKind.Recovery,
            "A LONGER EASY SPIN, WITH A FEW LIGHT LIFTS TO KEEP THE LEGS AWAKE.", [
            Warm(5, 0.40f, 0.50f),
            ..Repeat(4, Steady(7, 0.50f), Work(60, 0.60f)),
            Steady(4, 0.50f),
            Cool(4, 0.50f, 0.40f),
        ]),
        // ----- endurance: mostly zone 2, with at most light lifts
        W("ENDURANCE 20", WorkoutKind.Endurance, "TWENTY MINUTES OF ZONE 2: BETTER THAN NOTHING, AND IT ADDS UP.", [
            Warm(4, 0.50f, 0.65f),
            Steady(13, 0.68f),
            Cool(3, 0.65f, 0.45f),
        ]),
        W("ENDURANCE 30", WorkoutKind.Endurance, "HALF AN HOUR OF STEADY ZONE 2: A LITTLE BASE ON A BUSY DAY.", [
            Warm(5, 0.50f, 0.65f),
            Steady(21, 0.68f),
            Cool(4, 0.65f, 0.45f),
        ]),
        W("ENDURANCE", WorkoutKind.Endurance, "THE BASE: STEADY ZONE 2 FOR THE AEROBIC ENGINE.", [
            Warm(5, 0.50f, 0.65f),
            Steady(35, 0.68f),
            Cool(5, 0.65f, 0.45f),
        ]),
        W("ENDURANCE 60", WorkoutKind.Endurance, "AN HOUR OF ZONE 2: FAT BURNING AND AEROBIC BASE.", [
            Warm(8, 0.50f, 0.65f),
            Steady(46, 0.70f),
            Cool(6, 0.65f, 0.45f),
        ]),
        W("ENDURANCE 90", WorkoutKind.Endurance, "NINETY MINUTES OF ZONE 2: A PROPER BASE RIDE INDOORS.", [
            Warm(10, 0.50f, 0.65f),
            Steady(72, 0.70f),
            Cool(8, 0.65f, 0.45f),
        ]),
        W("LONG RIDE 2H", WorkoutKind.Endurance, "TWO HOURS IN ZONE 2: THE WEEKEND LONG RIDE.", [
            Warm(10, 0.50f, 0.65f),
            Steady(100, 0.68f),
            Cool(10, 0.65f, 0.45f),
        ]),
        W("ROLLING HILLS", WorkoutKind.Endurance,
            "ZONE 2 WITH A HILL EVERY FEW MINUTES: THREE MINUTES OF TEMPO, THEN EASY AGAIN.", [
            Warm(8, 0.50f, 0.65f),
            ..Repeat(6, Steady(5, 0.68f), Work(180, 0.83f)), // 5:00 zone 2, then 3:00 that reads as tempo
            Cool(4, 0.65f, 0.45f),
        ]),
        W("ENDURANCE SURGES", WorkoutKind.Endurance,
            "ZONE 2 WITH A 20-SECOND SURGE EVERY FIVE MINUTES, LIKE A GROUP RIDE.", [
            Warm(8, 0.50f, 0.65f),
            ..Repeat(9, Work(280, 0.70f), Work(20, 1.30f)),
            Cool(7, 0.65f, 0.45f),
        ]),
        W("LONG RIDE 2H30", WorkoutKind.Endurance,
            "TWO AND A HALF HOURS OF ZONE 2, WITH A LIFT EVERY HALF HOUR.", [
            Warm(10, 0.50f, 0.65f),
            ..Repeat(4, Steady(27, 0.68f), Work(180, 0.80f)),
            Steady(8, 0.68f),
            Cool(12, 0.65f, 0.45f),
        ]),
        W("ENDURANCE + TEMPO", WorkoutKind.Endurance,
            "AN HOUR OF ZONE 2 THAT FINISHES WITH 15 MINUTES OF TEMPO.", [
            Warm(8, 0.50f, 0.65f),
            Steady(40, 0.68f),
            Steady(15, 0.82f),
            Cool(7, 0.65f, 0.45f),
        ]),

        // ----- tempo: comfortably hard, sustainable for an hour
        W("TEMPO 25", WorkoutKind.Tempo, "A QUICK ONE: FIFTEEN MINUTES OF TEMPO BETWEEN A SHORT WARM-UP AND COOL-DOWN.", [
            Warm(6, 0.50f, 0.75f),
            Steady(15, 0.82f),
            Cool(4, 0.60f, 0.45f),
        ]),
        W("TEMPO 3x10", WorkoutKind.Tempo, "THREE TEN-MINUTE BLOCKS OF TEMPO: COMFORTABLY HARD.", [
            Warm(8, 0.50f, 0.75f),
            ..Intervals(3, Work(600, 0.83f), Rest(180, 0.60f)),
            Rest(180, 0.60f),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("TEMPO 2x20", WorkoutKind.Tempo, "TWICE TWENTY MINUTES OF TEMPO: MUSCULAR ENDURANCE.", [
            Warm(10, 0.50f, 0.75f),
            Work(1200, 0.82f),
            Rest(300, 0.60f),
            Work(1200, 0.82f),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("TEMPO 40", WorkoutKind.Tempo, "FORTY MINUTES UNBROKEN AT TEMPO: SETTLE IN AND HOLD IT.", [
            Warm(10, 0.50f, 0.75f),
            Steady(40, 0.80f),
            Cool(10, 0.60f, 0.45f),
        ]),
        W("TEMPO BURSTS", WorkoutKind.Tempo, "TEMPO WITH A 10-SECOND KICK EVERY TWO MINUTES.", [
            Warm(10, 0.50f, 0.75f),
            ..Sets(3, Repeat(4, Work(110, 0.82f), Work(10, 1.50f)), Rest(240, 0.55f)),
            Cool(6, 0.60f, 0.45f),
        ]),
        W("TEMPO CLIMB", WorkoutKind.Tempo, "A LONG CLIMB: TEMPO RISING SLOWLY FROM 75% TO 90%.", [
            Warm(10, 0.50f, 0.75f),
            Ramp(30, 0.75f, 0.90f),
            Cool(10, 0.60f, 0.45f),
        ]),

        // ----- sweet spot (88–94%): just under threshold, the best time-for-fitness exchange
        W("SWEET SPOT 20", WorkoutKind.SweetSpot, "TWENTY-FIVE MINUTES: TWO SIXES AT SWEET SPOT, IN AND OUT.", [
            Warm(6, 0.50f, 0.75f),
            ..Intervals(2, Work(360, 0.90f), Rest(120, 0.55f)),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("SWEET SPOT 2x10", WorkoutKind.SweetSpot, "A SHORT SWEET-SPOT SESSION: TWO TENS JUST UNDER THRESHOLD.", [
            Warm(8, 0.50f, 0.75f),
            ..Intervals(2, Work(600, 0.90f), Rest(240, 0.55f)),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("SWEET SPOT 3x10", WorkoutKind.SweetSpot, "JUST UNDER THRESHOLD: THE MOST FITNESS FOR THE TIME.", [
            Warm(10, 0.50f, 0.75f),
            ..Intervals(3, Work(600, 0.90f), Rest(300, 0.55f)),
            Rest(300, 0.55f),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("SWEET SPOT 4x8", WorkoutKind.SweetSpot, "FOUR EIGHTS AT SWEET SPOT WITH SHORT RECOVERIES.", [
            Warm(10, 0.50f, 0.75f),
            ..Intervals(4, Work(480, 0.91f), Rest(180, 0.55f)),
            Cool(7, 0.60f, 0.45f),
        ]),
        W("SWEET SPOT 2x15", WorkoutKind.SweetSpot, "TWO FIFTEENS: LONGER BLOCKS AT SWEET SPOT.", [
            Warm(10, 0.50f, 0.75f),
            Work(900, 0.90f),
            Rest(300, 0.55f),
            Work(900, 0.90f),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("SWEET SPOT 3x15", WorkoutKind.SweetSpot, "THREE FIFTEENS: A SOLID HOUR-PLUS OF SWEET SPOT.", [
            Warm(10, 0.50f, 0.75f),
            ..Intervals(3, Work(900, 0.90f), Rest(300, 0.55f)),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("SWEET SPOT 2x20", WorkoutKind.SweetSpot, "TWICE TWENTY MINUTES AT SWEET SPOT: THE BUILDING BLOCK.", [
            Warm(10, 0.50f, 0.75f),
            Work(1200, 0.90f),
            Rest(300, 0.55f),
            Work(1200, 0.90f),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("SWEET SPOT 30", WorkoutKind.SweetSpot, "HALF AN HOUR UNBROKEN AT SWEET SPOT.", [
            Warm(10, 0.50f, 0.75f),
            Work(1800, 0.89f),
            Cool(10, 0.60f, 0.45f),
        ]),
        W("SWEET SPOT PYRAMID", WorkoutKind.SweetSpot, "5, 10, 15, 10 AND 5 MINUTES AT SWEET SPOT.", [
            Warm(10, 0.50f, 0.75f),
            ..Ladder(0.90f, 5, 10, 15, 10, 5),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("SWEET SPOT LONG", WorkoutKind.SweetSpot, "TWO HOURS: ZONE 2 WITH FOUR FIFTEENS OF SWEET SPOT IN IT.", [
            Warm(10, 0.50f, 0.75f),
            ..Repeat(4, Steady(10, 0.68f), Work(900, 0.90f)),
            Steady(5, 0.68f),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("SWEET SPOT 3x20", WorkoutKind.SweetSpot, "THREE TWENTIES: A BIG SWEET-SPOT DAY.", [
            Warm(10, 0.50f, 0.75f),
            ..Intervals(3, Work(1200, 0.90f), Rest(300, 0.55f)),
            Cool(10, 0.60f, 0.45f),
        ]),

        // ----- threshold (95–105%): at FTP itself, held for five to twenty minutes
        W("THRESHOLD QUICK", WorkoutKind.Threshold, "HALF AN HOUR: TWO EIGHTS AT FTP.", [
            Warm(7, 0.50f, 0.75f),
            Work(8 * 60, 1.00f),
            Rest(180, 0.55f),
            Work(8 * 60, 1.00f),
            Cool(4, 0.60f, 0.45f),
        ]),
        W("THRESHOLD 3x8", WorkoutKind.Threshold, "THREE EIGHTS AT FTP: A SHORT THRESHOLD SESSION.", [
            Warm(10, 0.50f, 0.75f),
            ..Intervals(3, Work(480, 1.00f), Rest(240, 0.55f)),
            Cool(6, 0.60f, 0.45f),
        ]),
        W("THRESHOLD 4x8", WorkoutKind.Threshold, "FOUR EIGHTS AT FTP WITH FOUR MINUTES BETWEEN.", [
            Warm(10, 0.50f, 0.75f),
            ..Intervals(4, Work(480, 1.00f), Rest(240, 0.55f)),
            Cool(8, 0.60f, 0.45f),
        ]),
        W("THRESHOLD 3x12", WorkoutKind.Threshold, "THREE TWELVES AT FTP: TIME AT THRESHOLD ADDING UP.", [
            Warm(10, 0.50f, 0.75f),
            ..Intervals(3, Work(720, 0.98f), Rest(300, 0.55f)),
            Cool(6, 0.60f, 0.45f),
        ]),
        W("THRESHOLD 2x15", WorkoutKind.Threshold, "TWO FIFTEENS AT FTP.", [
            Warm(10, 0.50f, 0.75f),
            Work(900, 0.98f),
            Rest(300, 0.55f),
            Work(900, 0.98f),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("THRESHOLD 2x20", WorkoutKind.Threshold, "THE CLASSIC: TWICE TWENTY MINUTES AT YOUR FTP.", [
            Warm(10, 0.50f, 0.75f),
            Work(1200, 0.98f),
            Rest(300, 0.55f),
            Work(1200, 0.98f),
            Cool(10, 0.60f, 0.45f),
        ]),
        W("THRESHOLD LADDER", WorkoutKind.Threshold, "4, 6, 8 AND 10 MINUTES AT FTP: EACH ONE A BIT LONGER.", [
            Warm(10, 0.50f, 0.75f),
            ..Ladder(0.98f, 4, 6, 8, 10),
            Cool(6, 0.60f, 0.45f),
        ]),
        W("OVER-UNDERS", WorkoutKind.Threshold, "JUST UNDER AND JUST OVER FTP IN TURN: LEARN TO RIDE THROUGH IT.", [
            Warm(10, 0.50f, 0.75f),
            ..Sets(3, Repeat(3, Work(120, 0.95f), Work(60, 1.05f)), Rest(240, 0.55f)),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("OVER-UNDERS 4x6", WorkoutKind.Threshold, "FOUR SIX-MINUTE BLOCKS OF 1 MINUTE AT 92% AND 1 AT 108%.", [
            Warm(10, 0.50f, 0.75f),
            ..Sets(4, Repeat(3, Work(60, 0.92f), Work(60, 1.08f)), Rest(240, 0.55f)),
            Cool(6, 0.60f, 0.45f),
        ]),
        W("CRISS-CROSS", WorkoutKind.Threshold, "TWENTY MINUTES AROUND FTP: 30 SECONDS OVER EVERY TWO MINUTES.", [
            Warm(10, 0.50f, 0.75f),
            ..Sets(2, Repeat(10, Work(90, 0.95f), Work(30, 1.15f)), Rest(300, 0.55f)),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("FTP BUILDER 1x30", WorkoutKind.Threshold, "THIRTY MINUTES UNBROKEN JUST UNDER FTP.", [
            Warm(12, 0.50f, 0.75f),
            Work(1800, 0.96f),
            Cool(10, 0.60f, 0.45f),
        ]),

        // ----- VO2 (106–120%): short, hard efforts that raise the top end
        W("VO2 QUICK 5x2", WorkoutKind.Vo2Max, "HALF AN HOUR: FIVE HARD TWO-MINUTE EFFORTS.", [
            Warm(8, 0.50f, 0.80f),
            ..Intervals(5, Work(120, 1.20f), Rest(120, 0.50f)),
            Cool(4, 0.60f, 0.45f),
        ]),
        W("VO2 MAX 6x3", WorkoutKind.Vo2Max, "SIX HARD THREE-MINUTE EFFORTS.", [
            Warm(12, 0.50f, 0.80f),
            ..Intervals(6, Work(180, 1.18f), Rest(180, 0.50f)),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("VO2 MAX 5x4", WorkoutKind.Vo2Max, "HARD FOUR-MINUTE EFFORTS FOR THE TOP END.", [
            Warm(12, 0.50f, 0.80f),
            ..Intervals(5, Work(240, 1.15f), Rest(240, 0.50f)),
            Rest(240, 0.50f),
            Cool(3, 0.60f, 0.45f),
        ]),
        W("VO2 MAX 4x5", WorkoutKind.Vo2Max, "FOUR FIVE-MINUTE EFFORTS: LONG AND HARD.", [
            Warm(12, 0.50f, 0.80f),
            ..Intervals(4, Work(300, 1.12f), Rest(300, 0.50f)),
            Cool(6, 0.60f, 0.45f),
        ]),
        W("30/30s", WorkoutKind.Vo2Max, "THREE SETS OF EIGHT: 30 SECONDS HARD, 30 SECONDS EASY.", [
            Warm(10, 0.50f, 0.80f),
            ..Sets(3, Repeat(8, Work(30, 1.25f), Rest(30, 0.50f)), Rest(300, 0.50f)),
            Cool(7, 0.60f, 0.45f),
        ]),
        W("40/20s", WorkoutKind.Vo2Max, "THREE SETS OF 40 SECONDS HARD, 20 EASY: TEN TIMES EACH.", [
            Warm(10, 0.50f, 0.80f),
            ..Sets(3, Repeat(10, Work(40, 1.20f), Rest(20, 0.50f)), Rest(300, 0.50f)),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("30/15s", WorkoutKind.Vo2Max, "THREE SETS OF THIRTEEN 30/15s: A FAMOUS ONE FROM NORWAY.", [
            Warm(10, 0.50f, 0.80f),
            ..Sets(3, Repeat(13, Work(30, 1.20f), Rest(15, 0.50f)), Rest(180, 0.50f)),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("VO2 PYRAMID", WorkoutKind.Vo2Max, "2, 3, 4, 3 AND 2 MINUTES HARD, THE SAME EASY BETWEEN.", [
            Warm(12, 0.50f, 0.80f),
            ..new[] { 2, 3, 4, 3, 2 }.SelectMany((m, i) =>
                i < 4
                    ? new WorkoutStep[] { Work(m * 60, 1.15f), Rest(m * 60, 0.50f) }
                    : new[] { Work(m * 60, 1.15f) }),
            Cool(7, 0.60f, 0.45f),
        ]),

        // ----- anaerobic (125–180%): sprints and very short high-torque efforts
        W("QUICK SPIN", WorkoutKind.Anaerobic, "TWENTY MINUTES: A WARM-UP, THREE SHORT EFFORTS JUST OVER FTP AND OFF.", [
            Warm(5, 0.50f, 0.70f),
            ..Intervals(3, Work(120, 1.05f), Rest(120, 0.55f)),
            Rest(120, 0.55f),
            Cool(3, 0.60f, 0.45f),
        ]),
        W("SPRINTS QUICK", WorkoutKind.Anaerobic, "TWENTY-FIVE MINUTES: SIX FLAT-OUT 15-SECOND SPRINTS.", [
            Warm(8, 0.50f, 0.75f),
            ..Intervals(6, Work(15, 1.70f), Rest(105, 0.50f)),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("SPRINTS 8x30S", WorkoutKind.Anaerobic, "ALL-OUT HALF MINUTES WITH PLENTY OF REST.", [
            Warm(10, 0.50f, 0.75f),
            ..Intervals(8, Work(30, 1.60f), Rest(150, 0.50f)),
            Rest(150, 0.50f),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("SPRINTS 10x15S", WorkoutKind.Anaerobic, "TEN FLAT-OUT 15-SECOND SPRINTS, FULLY RECOVERED.", [
            Warm(10, 0.50f, 0.75f),
            ..Intervals(10, Work(15, 1.70f), Rest(165, 0.50f)),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("1-MINUTE REPEATS", WorkoutKind.Anaerobic, "EIGHT ONE-MINUTE EFFORTS AT 130%: FOR ATTACKS AND SHORT HILLS.", [
            Warm(10, 0.50f, 0.80f),
            ..Intervals(8, Work(60, 1.30f), Rest(180, 0.50f)),
            Cool(4, 0.60f, 0.45f),
        ]),
        W("TABATA", WorkoutKind.Anaerobic, "TWO SETS OF EIGHT: 20 SECONDS FLAT OUT, 10 SECONDS OFF.", [
            Warm(10, 0.50f, 0.80f),
            ..Sets(2, Repeat(8, Work(20, 1.70f), Rest(10, 0.40f)), Rest(300, 0.50f)),
            Cool(7, 0.60f, 0.45f),
        ]),
        W("MICRO BURSTS", WorkoutKind.Anaerobic, "THREE SETS OF TEN MINUTES: 10 SECONDS HARD, 20 EASY.", [
            Warm(10, 0.50f, 0.75f),
            ..Sets(3, Repeat(20, Work(10, 1.50f), Rest(20, 0.60f)), Rest(240, 0.50f)),
            Cool(4, 0.60f, 0.45f),
        ]),
        W("2-MINUTE REPEATS", WorkoutKind.Anaerobic, "SIX TWO-MINUTE EFFORTS AT 120%: HOLD ON TO THE END.", [
            Warm(10, 0.50f, 0.80f),
            ..Intervals(6, Work(120, 1.20f), Rest(240, 0.50f)),
            Cool(6, 0.60f, 0.45f),
        ]),

        // ----- mixed: progressions across the zones
        W("WAKE-UP", WorkoutKind.Mixed,
            "TWENTY MINUTES TO OPEN THE LEGS: A RAMP AND A FEW SHORT BURSTS.", [
            Warm(5, 0.50f, 0.70f),
            Ramp(5, 0.70f, 0.95f),
            ..Repeat(4, Work(15, 1.30f), Rest(75, 0.60f)),
            Cool(4, 0.60f, 0.45f),
        ]),
        W("RACE SIMULATION", WorkoutKind.Mixed,
            "LIKE A ROAD RACE: TEMPO, ATTACKS, A LONG CLIMB AND A SPRINT FINISH.", [
            Warm(10, 0.50f, 0.75f),
            Steady(8, 0.80f),
            ..Repeat(3, Work(30, 1.40f), Work(150, 0.85f)),
            Steady(5, 0.75f),
            Work(8 * 60, 1.00f),
            Rest(180, 0.55f),
            ..Repeat(4, Work(20, 1.50f), Work(100, 0.80f)),
            Work(15, 1.70f),
            Cool(6, 0.60f, 0.45f),
        ]),
        W("CRIT SIMULATION", WorkoutKind.Mixed,
            "A CRITERIUM: A KICK OUT OF EVERY CORNER, LAP AFTER LAP.", [
            Warm(10, 0.50f, 0.80f),
            ..Sets(3, Repeat(10, Work(10, 1.60f), Work(50, 0.85f)), Rest(180, 0.50f)),
            Cool(4, 0.60f, 0.45f),
        ]),
        W("PYRAMID OF EVERYTHING", WorkoutKind.Mixed,
            "UP THROUGH THE ZONES AND DOWN AGAIN: 3 MINUTES IN EACH.", [
            Warm(8, 0.50f, 0.75f),
            Steady(3, 0.70f),
            Steady(3, 0.80f),
            Steady(3, 0.90f),
            Work(180, 1.00f),
            Work(180, 1.10f),
            Work(180, 1.20f),
            Work(180, 1.10f),
            Work(180, 1.00f),
            Steady(3, 0.90f),
            Steady(3, 0.80f),
            Steady(3, 0.70f),
            Cool(5, 0.60f, 0.45f),
        ]),
        W("BIG GEAR CLIMB", WorkoutKind.Mixed,
            "THREE TEN-MINUTE CLIMBS: SWEET SPOT WITH A 30-SECOND KICK OVER THE TOP.", [
            Warm(10, 0.50f, 0.75f),
            ..Sets(3, new[] { Work(570, 0.90f), Work(30, 1.30f) }, Rest(300, 0.55f)),
            Cool(5, 0.60f, 0.45f),
        ]),
    };
}
