/*
 * Runs the macOS program's BikeHub over AppleBle and the static SimulatedDevices trainer and
 * controller. It checks power reading, control-point writes, a button becoming the Confirm input,
 * and launch arguments reaching the document and link handlers. The simulated devices are shared
 * across tests, so command counts are compared against a snapshot.
 */
using CoreBluetooth;
using Foundation;
using PelveRen.Apple;
using PelveRen.Core;
using PelveRen.Devices;
using PelveRen.Mac;
using PelveRen.Protocol;

namespace PelveRen.Tests;

/// <summary>The macOS program's own parts over the stand-in of Apple's frameworks and its simulated devices.</summary>
public class MacTests
{
    static BikeHub Hub()
    {
        var hub = new BikeHub(new AppleBle());
        hub.Start();
        return hub;
    }

    [Fact]
    public async Task HubFindsTheTrainerAndReadsItsPower()
    {
        using var hub = Hub();
        await DevicesTests.Until(() => hub.PowerW > 0, 15000);
        // The hub must name the trainer's protocol FTMS and report exactly the simulated trainer's
        // own power.
        Assert.Equal(("FTMS", SimulatedDevices.Trainer.PowerW), (hub.TrainerProtocol, hub.PowerW));
    }

    [Fact]
    public async Task ErgAndSimulationReachTheControlPointOncePerChange()
    {
        int Sent(byte op) => SimulatedDevices.Trainer.Commands.Count(c => c[0] == op);
        using var hub = Hub();
        await DevicesTests.Until(() => hub.TrainerControllable, 15000);
        // Commands from earlier tests stay in the shared Commands list, so only the change from
        // these counts is asserted.
        var before = (Sent(FtmsControl.SetTargetPowerOp), Sent(FtmsControl.SetSimulationOp));

        hub.SetErg(220);
        await DevicesTests.Until(() => hub.PowerW == 220);
        for (int frame = 0; frame < 20; frame++) { hub.SetSimulation(4); await Task.Delay(20); }
        // Off ERG, the rider's 150 W and 15 W for each percent up.
        await DevicesTests.Until(() => hub.PowerW == 210);
        // Twenty frames of the same 4 % must add one SetSimulation, and the single ERG request
        // must add one SetTargetPower.
        Assert.Equal((before.Item1 + 1, before.Item2 + 1), (Sent(FtmsControl.SetTargetPowerOp), Sent(FtmsControl.SetSimulationOp)));
    }

    [Fact]
    public async Task APushedControllerButtonComesOutOfTheHub()
    {
        using var hub = Hub();
        await DevicesTests.Until(() => hub.ControllerConnected && hub.ControllerBatteryPercent != null, 15000);
        Assert.Equal((80, "1.2.0"), (hub.ControllerBatteryPercent, hub.ControllerFirmware));

        // The ride's A selects, as the controls screen says.
        SimulatedDevices.Controller.Push((uint)RideButtons.A);
        var input = new PelveRen.Arcade.Engine.InputState();
        var confirmed = false;
        // The |= keeps the result true once any frame reported Confirm, so a later frame without
        // it can't undo the pass.
        await DevicesTests.Until(() => confirmed |= Frame(input, hub));
    }

    static bool Frame(PelveRen.Arcade.Engine.InputState input, BikeHub hub)
    {
        input.Update(hub, 1 / 60f, false);
        return input.Pressed(PelveRen.Arcade.Engine.InputAction.Confirm);
    }

    [Fact]
    public void TheCommandLinesFileAndLinkReachTheirHandlers()
    {
        var file = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.fitrace");
        // The file gets one byte so that the path names a file that exists on disk.
        File.WriteAllBytes(file, [1]);
        NSAppleEventManager.LaunchArguments = ["--no-bluetooth", file, "fitrace://join/ABC"];
        List<string> opened = [], links = [];
        // The handlers must receive the file path and the link only, and never the --no-bluetooth
        // flag. Disposing at the end removes the installed handlers.
        using var documents = OpenDocuments.Install(opened.Add, links.Add);
        Assert.Equal([file], opened);
        Assert.Equal(["fitrace://join/ABC"], links);
    }
}
