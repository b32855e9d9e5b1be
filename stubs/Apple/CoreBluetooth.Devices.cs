// Stand-in for the Bluetooth devices within a Mac's reach, which the CoreBluetooth stand-in finds:
// a smart trainer (Fitness Machine and Cycling Power), a heart-rate strap and a Zwift Ride style
// controller. Each speaks its standard GATT services as the devices themselves do and builds its own
// bytes. A test reaches them through SimulatedDevices.
using System.Text;
using Foundation;

namespace CoreBluetooth;

/// <summary>The simulated devices, and the clock that makes them send their readings every second.</summary>
public static class SimulatedDevices
{
    public static SimulatedTrainer Trainer { get; } = new();
    public static SimulatedHeartStrap HeartStrap { get; } = new();
    public static SimulatedController Controller { get; } = new();

    internal static SimulatedDevice[] All { get; } = [Trainer, HeartStrap, Controller];

    private static readonly Timer Clock = new(_ => { foreach (var device in All) device.Tick(); }, null, 1000, 1000);
}

/// <summary>One characteristic of a device: what it allows, what reading it gives, what a write does.</summary>
internal sealed record GattCharacteristic(string Uuid, CBCharacteristicProperties Properties, Func<byte[]>? Read = null, Action<byte[]>? Written = null);

internal sealed record GattService(string Uuid, GattCharacteristic[] Characteristics);

public abstract class SimulatedDevice
{
    private readonly string[] _advertised;
    private readonly byte[]? _manufacturer;
    private readonly List<CBPeripheral> _links = [];

    private protected SimulatedDevice(string id, string name, short rssi, string[] advertised, byte[]? manufacturer = null)
    {
        Identifier = new NSUuid(id);
        Name = name;
        Rssi = rssi;
        _advertised = advertised;
        _manufacturer = manufacturer;
    }

    internal NSUuid Identifier { get; }
    internal string Name { get; }
    internal short Rssi { get; }
    internal abstract GattService[] Services { get; }

    internal bool Connected { get { lock (_links) return _links.Count > 0; } }
    internal void Connect(CBPeripheral link) { lock (_links) _links.Add(link); }
    internal void Disconnect(CBPeripheral link) { lock (_links) _links.Remove(link); }

    internal bool Advertises(string uuid) => _advertised.Contains(uuid);

    /// <summary>Name, services and manufacturer data (company id first, little-endian).</summary>
    internal NSDictionary Advertisement()
    {
        var entries = new Dictionary<NSObject, NSObject>
        {
            [CBAdvertisement.DataLocalNameKey] = new NSString(Name),
            [CBAdvertisement.DataServiceUUIDsKey] = new NSArray(_advertised.Select(CBUUID.FromString).ToArray<NSObject>()),
        };
        if (_manufacturer != null) entries[CBAdvertisement.DataManufacturerDataKey] = new NSData(_manufacturer);
        return new NSDictionary(entries);
    }

    /// <summary>Called every second.</summary>
    internal virtual void Tick() { }

    /// <summary>Sends the value to every connected central that listens to the characteristic.</summary>
    private protected void Notify(string uuid, byte[] value)
    {
        CBPeripheral[] links;
        lock (_links) links = [.. _links];
        foreach (var link in links) link.Notified(uuid, value);
    }

    private protected static GattService DeviceInformation(string manufacturer, string firmware) => new("180A",
    [
        new("2A29", CBCharacteristicProperties.Read, () => Encoding.UTF8.GetBytes(manufacturer)),
        new("2A26", CBCharacteristicProperties.Read, () => Encoding.UTF8.GetBytes(firmware)),
    ]);
}

/// <summary>
/// A smart trainer. Its Fitness Machine control point answers each command with an indication, Success
/// where it is done. Its power is what it was last told: the ERG target when one is set, else a steady
/// rider's 150 W changed by the simulated grade (15 W more for each percent up, less down). Indoor Bike
/// Data and Cycling Power Measurement carry it every second, with the cadence.
/// </summary>
public sealed class SimulatedTrainer : SimulatedDevice
{
    private const string ControlPoint = "2AD9", IndoorBikeData = "2AD2", PowerMeasurement = "2A63";
    private const byte Success = 0x01, OpCodeNotSupported = 0x02, InvalidParameter = 0x03, ControlNotPermitted = 0x05;
    private const int Cadence = 85;

    private readonly object _lock = new();
    private readonly List<byte[]> _commands = [];
    private bool _controlled;
    private int? _ergWatts;
    private double _gradePercent;

    internal SimulatedTrainer() : base("5E1A7C42-0B1D-4C3E-9F6A-2D8B1E4F7A01", "Smart Trainer", -55, ["1826", "1818"]) { }

    /// <summary>Every command written to the control point, in order.</summary>
    public byte[][] Commands { get { lock (_lock) return [.. _commands]; } }

    public int PowerW { get { lock (_lock) return _ergWatts ?? (int)Math.Max(0, Math.Round(150 + 15 * _gradePercent)); } }

    internal override GattService[] Services =>
    [
        DeviceInformation("Simulated", "1.0.0"),
        new("1826",
        [
            // Fitness Machine Feature: cadence and power measured; power and indoor bike simulation targets.
            new("2ACC", CBCharacteristicProperties.Read, () => [0x02, 0x40, 0x00, 0x00, 0x08, 0x20, 0x00, 0x00]),
            new(IndoorBikeData, CBCharacteristicProperties.Notify),
            new(ControlPoint, CBCharacteristicProperties.Write | CBCharacteristicProperties.Indicate, Written: Command),
        ]),
        new("1818", [new(PowerMeasurement, CBCharacteristicProperties.Notify)]),
    ];

    internal override void Tick()
    {
        var watts = PowerW;
        // Indoor Bike Data: flags (More Data set, so no speed field; cadence and power present), cadence in
        // half turns a minute, power.
        Notify(IndoorBikeData, [0x45, 0x00, Cadence * 2, 0x00, (byte)watts, (byte)(watts >> 8)]);
        // Cycling Power Measurement: no flags, power.
        Notify(PowerMeasurement, [0x00, 0x00, (byte)watts, (byte)(watts >> 8)]);
    }

    /// <summary>A control point command, answered with the response op 0x80, the command's op and the result.
    /// Only Request Control is taken before control is given.</summary>
    private void Command(byte[] command)
    {
        if (command.Length == 0) return;
        byte result = Success;
        lock (_lock)
        {
            _commands.Add(command);
            if (command[0] == 0x00) _controlled = true;                                   // Request Control
            if (!_controlled) result = ControlNotPermitted;
            else switch (command[0])
            {
                case 0x00 or 0x07: break;                                                 // (Request Control,) Start or Resume
                case 0x01: (_controlled, _ergWatts, _gradePercent) = (false, null, 0); break; // Reset
                case 0x05 when command.Length >= 3:                                        // Set Target Power
                    _ergWatts = (short)(command[1] | command[2] << 8); break;
                case 0x11 when command.Length >= 7:                                        // Indoor Bike Simulation
                    (_ergWatts, _gradePercent) = (null, (short)(command[3] | command[4] << 8) / 100.0); break;
                case 0x05 or 0x11: result = InvalidParameter; break;
                default: result = OpCodeNotSupported; break;
            }
        }
        Notify(ControlPoint, [0x80, command[0], result]);
    }
}

/// <summary>A heart-rate strap: Heart Rate Measurement every second, the pulse following the trainer's power.</summary>
public sealed class SimulatedHeartStrap : SimulatedDevice
{
    private const string Measurement = "2A37";

    internal SimulatedHeartStrap() : base("5E1A7C42-0B1D-4C3E-9F6A-2D8B1E4F7A02", "Heart Rate Strap", -65, ["180D"]) { }

    internal override GattService[] Services => [new("180D", [new(Measurement, CBCharacteristicProperties.Notify)])];

    // Flags 0: the pulse as one byte.
    internal override void Tick() => Notify(Measurement, [0x00, (byte)(90 + SimulatedDevices.Trainer.PowerW / 5)]);
}

/// <summary>
/// A Zwift Ride style controller (manufacturer data: Zwift's company id and type 8, the left side). Its
/// firmware is in Device Information. Written "RideOn" on the sync channel, it answers "RideOn" there and
/// reports its battery; keypad messages come only when <see cref="Push"/> is called.
/// </summary>
public sealed class SimulatedController : SimulatedDevice
{
    private const string Async = "00000002-19CA-4651-86E5-FA29DCDD09D1";
    private const string SyncRx = "00000003-19CA-4651-86E5-FA29DCDD09D1";
    private const string SyncTx = "00000004-19CA-4651-86E5-FA29DCDD09D1";
    private static readonly byte[] RideOn = "RideOn"u8.ToArray();

    internal SimulatedController() : base("5E1A7C42-0B1D-4C3E-9F6A-2D8B1E4F7A03", "Zwift Ride", -60, ["FC82"], [0x4A, 0x09, 0x08]) { }

    private const byte BatteryPercent = 80;

    internal override GattService[] Services =>
    [
        DeviceInformation("Zwift", "1.2.0"),
        new("FC82",
        [
            new(Async, CBCharacteristicProperties.Notify),
            new(SyncRx, CBCharacteristicProperties.Write | CBCharacteristicProperties.WriteWithoutResponse, Written: Sync),
            new(SyncTx, CBCharacteristicProperties.Indicate),
        ]),
    ];

    private void Sync(byte[] message)
    {
        if (!message.AsSpan().SequenceEqual(RideOn)) return;
        Notify(SyncTx, RideOn);
        // Battery message (0x19): field 1, the percent.
        Notify(Async, [0x19, 0x08, BatteryPercent]);
    }

    /// <summary>Presses the buttons and lets go: two keypad messages (0x23) whose field 1 holds the button bits,
    /// a cleared bit for a button that is down.</summary>
    public void Push(uint buttons)
    {
        Notify(Async, KeyPad(~buttons));
        Notify(Async, KeyPad(uint.MaxValue));
    }

    private static byte[] KeyPad(uint keys)
    {
        List<byte> message = [0x23, 0x08];
        // The bits as a protobuf varint: seven at a time, low first, the top bit saying more follow.
        for (; keys >= 0x80; keys >>= 7) message.Add((byte)(keys | 0x80));
        message.Add((byte)keys);
        return [.. message];
    }
}
