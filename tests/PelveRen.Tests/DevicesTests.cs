/*
 * Drives a real BikeHub over the fake radio from FakeBle: a trainer whose FTMS control point
 * acknowledges every write, and a Zwift Ride controller whose button notifications must come out
 * as pad events. The hub's state changes after Start returns, so tests wait through Until and then
 * count the writes each fake characteristic recorded.
 */
using PelveRen.Core;
using PelveRen.Devices;
using PelveRen.Protocol;

namespace PelveRen.Tests;

public class DevicesTests
{
    /// <summary>
    /// Polls every 20 ms until the condition holds or about ms milliseconds of delays have passed,
    /// then asserts it, so a timeout fails the test instead of hanging it.
    /// </summary>
    internal static async Task Until(Func<bool> done, int ms = 8000)
    {
        for (var t = 0; !done() && t < ms; t += 20) await Task.Delay(20);
        Assert.True(done());
    }

    /// <summary>An FTMS trainer whose control point answers every request with Success.</summary>
    static (SeenDevice, FakeLink, FakeCharacteristic) Trainer()
    {
        // Every write is answered with ResponseOp, the written opcode and Success, which the fake
        // sends back as a notification.
        var controlPoint = new FakeCharacteristic(GattUuids.FtmsControlPoint, GattProperties.Write | GattProperties.Indicate)
        { OnWrite = w => [FtmsControl.ResponseOp, w[0], (byte)ControlPointResult.Success] };
        var device = new SeenDevice("trainer") { Name = "Trainer" };
        device.Services.Add(GattUuids.FtmsService);
        return (device, new FakeLink(new() { [GattUuids.FtmsService] = [controlPoint] }), controlPoint);
    }

    /// <summary>
    /// Locks Written because the fake appends to it from the hub's writes while the test reads.
    /// </summary>
    static int Sent(FakeCharacteristic cp, byte op) { lock (cp.Written) return cp.Written.Count(w => w[0] == op); }

    [Fact]
    public async Task SimulationLoopSendsEachChangeOnce()
    {
        var (device, link, cp) = Trainer();
        using var hub = new BikeHub(new FakeBle((device, link)));
        hub.Start();
        await Until(() => hub.TrainerControllable);

        // Thirty frames asking for the same 2.36 % must reach the trainer as a single
        // SetSimulation carrying the encoding of 2.4.
        for (int frame = 0; frame < 30; frame++) { hub.SetSimulation(2.36); await Task.Delay(20); }
        await Until(() => Sent(cp, FtmsControl.SetSimulationOp) == 1);
        lock (cp.Written) Assert.Equal(FtmsControl.SetSimulation(2.4), cp.Written.Last(w => w[0] == FtmsControl.SetSimulationOp));

        hub.SetErg(200);
        await Until(() => Sent(cp, FtmsControl.SetTargetPowerOp) == 1);
        // This waits long enough for any repeated or late command to show up before the counts are
        // checked.
        await Task.Delay(900);
        Assert.Equal((1, 1), (Sent(cp, FtmsControl.SetSimulationOp), Sent(cp, FtmsControl.SetTargetPowerOp)));

        // Back to the slope: the same grade is sent again, since ERG replaced it on the trainer.
        hub.SetSimulation(2.4);
        await Until(() => Sent(cp, FtmsControl.SetSimulationOp) == 2);
    }

    [Fact]
    public async Task ControllerButtonsBecomePadEvents()
    {
        var async = new FakeCharacteristic(ZwiftUuids.Async, GattProperties.Notify);
        var syncRx = new FakeCharacteristic(ZwiftUuids.SyncRx, GattProperties.Write);
        // Any write to SyncRx makes Async notify RideOn, so the hub gets that reply to its first
        // write there.
        syncRx.OnWrite = w => { async.Notify(ZwiftRideProtocol.RideOn); return null; };
        var device = new SeenDevice("ride") { Name = "Zwift Ride" };
        device.Manufacturer[ZwiftUuids.ManufacturerId] = [ZwiftUuids.RideLeft];
        device.Services.Add(ZwiftUuids.RideService);
        var link = new FakeLink(new()
        {
            [ZwiftUuids.RideService] = [async, syncRx, new FakeCharacteristic(ZwiftUuids.SyncTx, GattProperties.Notify)],
        });
        using var hub = new BikeHub(new FakeBle((device, link)));
        hub.Start();
        await Until(() => hub.ControllerConnected);

        // The first notification holds A and ON/OFF down, and the second holds only ON/OFF. The
        // hub turns that into Power pressed, then X pressed and released, in that order.
        async.Notify([ZwiftRideProtocol.KeyPadOp, .. ProtocolTests.Keys(RideButtons.A | RideButtons.OnOffLeft)]);
        async.Notify([ZwiftRideProtocol.KeyPadOp, .. ProtocolTests.Keys(RideButtons.OnOffLeft)]);
        List<PadEvent> events = [];
        await Until(() => { while (hub.TryReadPadEvent(out var e)) events.Add(e); return events.Count == 3; });
        Assert.Equal([new(PadButton.Power, true), new(PadButton.X, true), new(PadButton.X, false)], events);
        Assert.Equal(PadButton.BigLeft, PadButton.X);   // A selects
        Assert.Equal(PadButton.Pause, PadButton.Power); // ON/OFF pauses
    }
}
