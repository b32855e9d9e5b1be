using PelveRen.Protocol;

namespace PelveRen.Tests;

public class ProtocolTests
{
    [Fact]
    public void TrainerReadingsParse()
    {
        // Indoor Bike Data: speed present (bit 0 clear), cadence and power flagged.
        var bike = IndoorBikeData.Parse([0x44, 0x00, 0xF6, 0x09, 0xB5, 0x00, 0xFA, 0x00])!;
        Assert.Equal((25.5, 90.5, 250), (bike.SpeedKmh, bike.CadenceRpm, bike.PowerW));
        // "More data" set: no speed field, so the power comes straight after the flags.
        var more = IndoorBikeData.Parse([0x41, 0x00, 0xB4, 0x00])!;
        Assert.Equal((null, 180), (more.SpeedKmh, more.PowerW));

        Assert.Equal(new CyclingPowerMeasurement(300, 592, 1024), CyclingPowerMeasurement.Parse([0x20, 0x00, 0x2C, 0x01, 0x50, 0x02, 0x00, 0x04]));
        // Pedal balance flagged but cut short: the crank data can't be found, the power stands.
        Assert.Equal(new CyclingPowerMeasurement(-5, null, null), CyclingPowerMeasurement.Parse([0x21, 0x00, 0xFB, 0xFF]));

        Assert.Equal(72, HeartRateData.Parse([0x00, 72]));
        Assert.Equal(150, HeartRateData.Parse([0x01, 150, 0]));
        Assert.Null(HeartRateData.Parse([0x00, 0]));
    }

    [Fact]
    public void ControlPointRequestAndResponse()
    {
        Assert.Equal([0x05, 0xFA, 0x00], FtmsControl.SetTargetPower(250));
        Assert.Equal([0x11, 0x00, 0x00, 0x38, 0xFF, 40, 51], FtmsControl.SetSimulation(-2));
        Assert.Equal(new ControlPointResponse(0x05, ControlPointResult.Success), FtmsControl.ParseResponse([0x80, 0x05, 0x01]));
        Assert.Null(FtmsControl.ParseResponse([0x05, 0x05, 0x01]));
    }

    [Fact]
    public void ControllerMessagesParse()
    {
        Assert.Equal(RideMessageKind.RideOnAck, ZwiftRideProtocol.Parse("RideOn"u8).Kind);
        Assert.Equal(RideMessageKind.Idle, ZwiftRideProtocol.Parse([ZwiftRideProtocol.IdleOp]).Kind);
        var battery = ZwiftRideProtocol.Parse([ZwiftRideProtocol.BatteryOp, 0x08, 77]);
        Assert.Equal((RideMessageKind.Battery, 77), (battery.Kind, battery.BatteryPercent));
        // Buttons come inverted: a cleared bit is pressed.
        var keys = ZwiftRideProtocol.Parse([ZwiftRideProtocol.KeyPadOp, .. Keys(RideButtons.A | RideButtons.ShiftUpRight)]);
        Assert.Equal((RideMessageKind.KeyPad, RideButtons.A | RideButtons.ShiftUpRight), (keys.Kind, keys.Pressed));
    }

    /// <summary>Field 1 of a keypad report: the inverted button bits as a varint.</summary>
    internal static byte[] Keys(RideButtons pressed)
    {
        List<byte> bytes = [0x08];
        for (ulong v = ~(uint)pressed; ; v >>= 7)
        {
            if (v < 0x80) { bytes.Add((byte)v); return [.. bytes]; }
            bytes.Add((byte)(v | 0x80));
        }
    }
}
