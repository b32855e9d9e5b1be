// Stand-in for Apple's CoreBluetooth: the central side (CBCentralManager, CBPeripheral and their
// delegates) as AppleBle and AppleLink use it. The radio is on from the start and what it finds are
// the simulated devices of CoreBluetooth.Devices.cs. Every delegate callback comes on the manager's
// queue, in the order the requests were made.
using CoreFoundation;
using Foundation;

namespace CoreBluetooth;

public enum CBManagerState { Unknown, Resetting, Unsupported, Unauthorized, PoweredOff, PoweredOn }

public enum CBPeripheralState { Disconnected, Connecting, Connected, Disconnecting }

[Flags]
public enum CBCharacteristicProperties
{
    Read = 0x02, WriteWithoutResponse = 0x04, Write = 0x08, Notify = 0x10, Indicate = 0x20,
}

public enum CBCharacteristicWriteType { WithResponse, WithoutResponse }

public sealed class PeripheralScanningOptions
{
    /// <summary>Every advertisement is reported, not only a device's first in the scan.</summary>
    public bool AllowDuplicatesKey { get; set; }
}

/// <summary>The keys of a discovered device's advertisement.</summary>
public static class CBAdvertisement
{
    public static NSString DataLocalNameKey { get; } = new("kCBAdvDataLocalName");
    public static NSString DataServiceUUIDsKey { get; } = new("kCBAdvDataServiceUUIDs");
    public static NSString DataManufacturerDataKey { get; } = new("kCBAdvDataManufacturerData");
}

public sealed class CBUUID : NSObject
{
    private CBUUID(string uuid) => Uuid = uuid;

    /// <summary>"180D" for a Bluetooth SIG number, else the full id; upper case.</summary>
    public string Uuid { get; }

    /// <summary>
    /// Only upper-cases the text and accepts any string, unlike CoreBluetooth, which rejects a
    /// malformed id and gives the short form such as "180D" for a full id on the Bluetooth base.
    /// </summary>
    public static CBUUID FromString(string theString) => new(theString.ToUpperInvariant());
}

public sealed class CBCentralManager : NSObject
{
    private readonly CBCentralManagerDelegate _delegate;
    private readonly Dictionary<SimulatedDevice, CBPeripheral> _peripherals = [];
    private volatile int _scan;
    private int _scans;

    public CBCentralManager(CBCentralManagerDelegate centralDelegate, DispatchQueue queue)
    {
        _delegate = centralDelegate;
        Queue = queue;
        // The state always becomes PoweredOn in this stub, whereas on a device it follows the
        // radio and whether the app is allowed to use Bluetooth, and it can change later.
        Queue.DispatchAsync(() =>
        {
            State = CBManagerState.PoweredOn;
            _delegate.UpdatedState(this);
        });
    }

    internal DispatchQueue Queue { get; }

    public CBManagerState State { get; private set; }

    /// <summary>Reports the devices that advertise (a connected device doesn't) at once and then every second
    /// until the scan stops; without AllowDuplicatesKey each device once.</summary>
    public void ScanForPeripherals(CBUUID[]? peripheralUuids, PeripheralScanningOptions? options)
    {
        int scan = _scan = Interlocked.Increment(ref _scans);
        var heard = new HashSet<SimulatedDevice>();
        _ = Task.Run(async () =>
        {
            while (_scan == scan)
            {
                Queue.DispatchAsync(() =>
                {
                    foreach (var device in SimulatedDevices.All)
                        if (_scan == scan && !device.Connected
                            && (peripheralUuids is null || peripheralUuids.Any(u => device.Advertises(u.Uuid)))
                            && (heard.Add(device) || options?.AllowDuplicatesKey == true))
                            _delegate.DiscoveredPeripheral(this, Peripheral(device), device.Advertisement(), new NSNumber(device.Rssi));
                });
                // Reports come on a fixed one-second cycle, not as each advertisement arrives, so
                // the RSSI of a device stays at its simulated value.
                await Task.Delay(1000);
            }
        });
    }

    public void StopScan() => _scan = 0;

    /// <summary>
    /// The connection is made on the next turn of the queue and never fails, so
    /// FailedToConnectPeripheral is never called here, unlike on a device, where a connection can
    /// fail and is made only once the device is in range.
    /// </summary>
    public void ConnectPeripheral(CBPeripheral peripheral, NSDictionary? options) => Queue.DispatchAsync(() =>
    {
        if (peripheral.State == CBPeripheralState.Connected) return;
        peripheral.State = CBPeripheralState.Connected;
        peripheral.Device.Connect(peripheral);
        _delegate.ConnectedPeripheral(this, peripheral);
    });

    public void CancelPeripheralConnection(CBPeripheral peripheral) => Queue.DispatchAsync(() =>
    {
        if (peripheral.State != CBPeripheralState.Connected) return;
        peripheral.State = CBPeripheralState.Disconnected;
        peripheral.Device.Disconnect(peripheral);
        // What was discovered is gone with the connection.
        peripheral.Services = null;
        _delegate.DisconnectedPeripheral(this, peripheral, null);
    });

    /// <summary>The known devices among the identifiers.</summary>
    public CBPeripheral[] RetrievePeripheralsWithIdentifiers(params NSUuid[] identifiers) =>
        SimulatedDevices.All.Where(d => identifiers.Any(i => i.AsString() == d.Identifier.AsString())).Select(Peripheral).ToArray();

    /// <summary>One peripheral object per device for this manager.</summary>
    private CBPeripheral Peripheral(SimulatedDevice device)
    {
        lock (_peripherals)
        {
            if (!_peripherals.TryGetValue(device, out var peripheral))
                _peripherals[device] = peripheral = new CBPeripheral(this, device);
            return peripheral;
        }
    }
}

public abstract class CBCentralManagerDelegate : NSObject
{
    public abstract void UpdatedState(CBCentralManager central);
    public virtual void DiscoveredPeripheral(CBCentralManager central, CBPeripheral peripheral, NSDictionary advertisementData, NSNumber RSSI) { }
    public virtual void ConnectedPeripheral(CBCentralManager central, CBPeripheral peripheral) { }
    public virtual void FailedToConnectPeripheral(CBCentralManager central, CBPeripheral peripheral, NSError? error) { }
    public virtual void DisconnectedPeripheral(CBCentralManager central, CBPeripheral peripheral, NSError? error) { }
}

public abstract class CBPeripheralDelegate : NSObject
{
    public virtual void DiscoveredService(CBPeripheral peripheral, NSError? error) { }
    public virtual void DiscoveredCharacteristics(CBPeripheral peripheral, CBService service, NSError? error) { }
    public virtual void UpdatedCharacterteristicValue(CBPeripheral peripheral, CBCharacteristic characteristic, NSError? error) { }
    public virtual void WroteCharacteristicValue(CBPeripheral peripheral, CBCharacteristic characteristic, NSError? error) { }
    public virtual void UpdatedNotificationState(CBPeripheral peripheral, CBCharacteristic characteristic, NSError? error) { }
}

/// <summary>A device as one manager sees it. Its requests are answered through <see cref="Delegate"/> on the
/// manager's queue; while it is not connected they go unanswered.</summary>
public sealed class CBPeripheral : NSObject
{
    private readonly CBCentralManager _central;

    internal CBPeripheral(CBCentralManager central, SimulatedDevice device)
    {
        _central = central;
        Device = device;
    }

    internal SimulatedDevice Device { get; }

    public NSUuid Identifier => Device.Identifier;
    public string? Name => Device.Name;
    public CBPeripheralDelegate? Delegate { get; set; }
    public CBPeripheralState State { get; internal set; }
    public CBService[]? Services { get; internal set; }

    private void WhileConnected(Action action) => _central.Queue.DispatchAsync(() =>
    {
        if (State == CBPeripheralState.Connected) action();
    });

    public void DiscoverServices() => WhileConnected(() =>
    {
        Services = Device.Services.Select(s => new CBService(s)).ToArray();
        Delegate?.DiscoveredService(this, null);
    });

    public void DiscoverCharacteristics(CBService forService) => WhileConnected(() =>
    {
        forService.Characteristics = forService.Definition.Characteristics.Select(c => new CBCharacteristic(c)).ToArray();
        Delegate?.DiscoveredCharacteristics(this, forService, null);
    });

    public void ReadValue(CBCharacteristic characteristic) => WhileConnected(() =>
    {
        bool allowed = characteristic.Properties.HasFlag(CBCharacteristicProperties.Read);
        if (allowed) characteristic.Value = new NSData(characteristic.Definition.Read!());
        Delegate?.UpdatedCharacterteristicValue(this, characteristic, allowed ? null : new NSError("Reading is not permitted."));
    });

    /// <summary>A write with response is answered through WroteCharacteristicValue, one without isn't answered.</summary>
    public void WriteValue(NSData data, CBCharacteristic characteristic, CBCharacteristicWriteType type) => WhileConnected(() =>
    {
        bool allowed = characteristic.Properties.HasFlag(type == CBCharacteristicWriteType.WithResponse
            ? CBCharacteristicProperties.Write : CBCharacteristicProperties.WriteWithoutResponse);
        if (allowed) characteristic.Definition.Written?.Invoke(data.ToArray());
        if (type == CBCharacteristicWriteType.WithResponse)
            Delegate?.WroteCharacteristicValue(this, characteristic, allowed ? null : new NSError("Writing is not permitted."));
    });

    public void SetNotifyValue(bool enabled, CBCharacteristic characteristic) => WhileConnected(() =>
    {
        bool allowed = (characteristic.Properties & (CBCharacteristicProperties.Notify | CBCharacteristicProperties.Indicate)) != 0;
        if (allowed) characteristic.IsNotifying = enabled;
        Delegate?.UpdatedNotificationState(this, characteristic, allowed ? null : new NSError("The characteristic does not support notifications."));
    });

    /// <summary>A value the device notifies, passed on when this peripheral listens to that characteristic.</summary>
    internal void Notified(string uuid, byte[] value) => WhileConnected(() =>
    {
        if (Services?.SelectMany(s => s.Characteristics ?? []).FirstOrDefault(c => c.UUID.Uuid == uuid && c.IsNotifying) is not { } characteristic) return;
        characteristic.Value = new NSData(value);
        Delegate?.UpdatedCharacterteristicValue(this, characteristic, null);
    });
}

public sealed class CBService : NSObject
{
    internal CBService(GattService definition)
    {
        Definition = definition;
        UUID = CBUUID.FromString(definition.Uuid);
    }

    internal GattService Definition { get; }

    public CBUUID UUID { get; }
    /// <summary>Null until discovered.</summary>
    public CBCharacteristic[]? Characteristics { get; internal set; }
}

public sealed class CBCharacteristic : NSObject
{
    internal CBCharacteristic(GattCharacteristic definition)
    {
        Definition = definition;
        UUID = CBUUID.FromString(definition.Uuid);
    }

    internal GattCharacteristic Definition { get; }

    public CBUUID UUID { get; }
    public CBCharacteristicProperties Properties => Definition.Properties;
    /// <summary>The last value read or notified.</summary>
    public NSData? Value { get; internal set; }
    public bool IsNotifying { get; internal set; }
}
