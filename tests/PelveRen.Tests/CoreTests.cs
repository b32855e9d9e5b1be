/*
 * Checks core ride data: a recorded ride written as a FIT file and read back, two laps joined in
 * one file, the power tracker's running figures, and which firmware versions count as locked.
 */
using PelveRen.Core;

namespace PelveRen.Tests;

public class CoreTests
{
    [Fact]
    public void RideRecordedWrittenAsFitAndReadBack()
    {
        var ride = new RideRecorder();
        for (int i = 0; i < 6; i++)
            ride.Add(0.5, 200 + i * 10, 90, i == 0 ? null : 140, 8, 4 * (i + 1), 100 + i);
        // Six half-second adds make three one-second samples. Watts 200/210, 220/230 and 240/250
        // pair into the means 205, 225 and 245, and each sample keeps the later add's distance of
        // 8, 16 or 24.
        Assert.Equal(3, ride.Samples.Count);

        var laps = FitFile.Read(FitFile.Write(ride))!;
        var lap = Assert.Single(laps);
        // FIT stores whole seconds since its own epoch, so the read start is compared with the
        // start as rounded through that encoding.
        Assert.Equal(FitFile.Epoch.AddSeconds(FitFile.Timestamp(ride.Start)), lap.Start);
        Assert.Equal([205f, 225f, 245f], lap.Samples.Select(s => s.Watts));
        Assert.Equal([1, 2, 3], lap.Samples.Select(s => s.Second));
        Assert.Equal([8.0, 16.0, 24.0], lap.Samples.Select(s => s.Distance));
        Assert.Equal([140, 140, 140], lap.Samples.Select(s => s.HeartRate));
        Assert.Equal(105f, lap.Samples[^1].Altitude);
        Assert.Null(FitFile.Read([1, 2, 3]));
    }

    [Fact]
    public void JoinedLapsKeepTheirOwnDistances()
    {
        var start = new DateTime(2026, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        FitLap Lap(int minutes) => new(start.AddMinutes(minutes),
            [.. Enumerable.Range(1, 30).Select(s => new RideSample(s, 250, 95, null, 10, s * 10.0, 0))]);
        var laps = FitFile.Read(FitFile.Write([Lap(0), Lap(10)]))!;
        Assert.Equal([start, start.AddMinutes(10)], laps.Select(l => l.Start));
        // Each lap ends at 300 m (30 samples of 10 m) after the round trip, not 600, so the second
        // lap's distances aren't added onto the first's.
        Assert.All(laps, l => Assert.Equal(300.0, l.Samples[^1].Distance));
    }

    [Fact]
    public void PowerTrackerFigures()
    {
        var power = new PowerTracker();
        power.Add(0.5, 100);
        power.Add(0.5, 300);
        power.Add(1, -50, demo: true);
        power.Add(2, 200);
        // 600 J over 4 s: 50 and 150 from the half-seconds, none from the demo second, and 400
        // from the last two seconds. The demo second counts in time but adds no energy.
        Assert.Equal(150, power.Average);
        Assert.Equal(0.6, power.KiloJoules, 6);
        Assert.Equal(300, power.Max);
        Assert.Equal(1, power.DemoSeconds);
        Assert.Equal([200f, 0f, 200f], power.History);
        Assert.Equal(200 * 2 / 3.0, power.ShortAverage, 6);  // the last 3 s: 0 W for 1 s, 200 W for 2 s
    }

    [Fact]
    public void LockedFirmwareFromVersion()
    {
        Assert.True(ZwiftFirmware.LockedFirmware("v1.3"));
        Assert.False(ZwiftFirmware.LockedFirmware("1.2.9"));
        Assert.False(ZwiftFirmware.LockedFirmware(null));
    }
}
