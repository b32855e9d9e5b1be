/*
 * Wraps a CoreBluetooth central manager to scan for advertising peripherals and to open
 * connections to them. The manager's callbacks arrive on a private dispatch queue through the
 * nested delegate, which hands them to handlers here. Discovery goes to whichever scan handler is
 * installed at that moment. Connect, failure and disconnect events settle the pending connect task
 * for that peripheral's identifier. Each scan records the peripherals it sees so a later connect
 * can find them by id, and every public operation first waits for the radio to be powered on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CoreBluetooth;
using CoreFoundation;
using Foundation;
using PelveRen.Devices;


namespace PelveRen.Apple;

/// <summary>
/// Bluetooth for Apple machines, straight through CoreBluetooth.
/// Nothing is connected until it's asked for.
/// </summary>
public sealed class AppleBle : IBlePlatform
{
    readonly CBCentralManager _central;
    readonly CentralDelegate _delegate;
    readonly DispatchQueue _queue = new("dk.renrolia.fitrace.ble");

    /// <summary>
    /// Every peripheral seen by any scan, keyed by identifier string; ConnectAsync looks here
    /// before asking the system.
    /// </summary>
    readonly Dictionary<string, CBPeripheral> _peripherals = [];
    /// <summary>
    /// Completed by the delegate the first time the state reaches PoweredOn, and it stays completed
    /// after that.
    /// </summary>
    readonly TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// One pending connect per peripheral id; a later Connect for the same id replaces the entry.
    /// This map and _links share this dictionary's lock.
    /// </summary>
    readonly Dictionary<string, TaskCompletionSource<bool>> _connecting = [];
    readonly Dictionary<string, AppleLink> _links = [];

    /// <summary>
    /// Installed only while ScanAsync runs; the delegate calls it for each advertisement.
    /// </summary>
    Action<CBPeripheral, NSDictionary, NSNumber>? _onDiscovered;

    public AppleBle()
    {
        _delegate = new CentralDelegate(this);
        // The delegate has to exist before the manager that is given it, and callbacks run on
        // _queue rather than the caller's thread, which is why the shared dictionaries are locked.
        _central = new CBCentralManager(_delegate, _queue);
    }

    /// <summary>
    /// States not listed here, such as Unknown or Resetting, read as still starting.
    /// </summary>
    public string? Problem => _central.State switch
    {
        CBManagerState.Unauthorized => "Allow Bluetooth",
        CBManagerState.Unsupported => "No Bluetooth",
        CBManagerState.PoweredOff => "Bluetooth is off",
        CBManagerState.PoweredOn => null,
        _ => "Starting Bluetooth"
    };


    async Task WaitReady()
    {
        if (_central.State == CBManagerState.PoweredOn) return;

        // Waits at most three seconds for the power-on signal, then checks the real state again
        // either way.
        await Task.WhenAny(_ready.Task, Task.Delay(3000));

        if (_central.State != CBManagerState.PoweredOn)
            throw new InvalidOperationException(Problem ?? "Bluetooth is off");
    }

    // Names come in bits - one packet names the device, the next lists its
    // services - so every packet is merged into what's already known: a later
    // packet fills in a name one left out, and nothing already known is lost.
    public async Task<Dictionary<string, SeenDevice>> ScanAsync(TimeSpan timeout, Func<IReadOnlyCollection<SeenDevice>, bool>? done = null, Action<SeenDevice>? onInteresting = null)
    {
        await WaitReady();

        Dictionary<string, SeenDevice> seen = [];
        var reported = new HashSet<string>();
        var finished = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        Action<CBPeripheral, NSDictionary, NSNumber> discovered = (peripheral, advertisement, rssi) =>
        {
            var id = peripheral.Identifier.AsString();

            lock (seen)
            {
                lock (_peripherals) _peripherals[id] = peripheral;

                if (!seen.TryGetValue(id, out var device))
                    seen[id] = device = new SeenDevice(id);

                device.Rssi = rssi.Int16Value;

                // An advertised local name always wins, while the peripheral's cached name only
                // fills a name that is still empty.
                if (advertisement[CBAdvertisement.DataLocalNameKey] is NSString name && name.ToString().Length > 0)
                    device.Name = name.ToString();
                else if (string.IsNullOrEmpty(device.Name) && !string.IsNullOrEmpty(peripheral.Name))
                    device.Name = peripheral.Name;

                if (advertisement[CBAdvertisement.DataServiceUUIDsKey] is NSArray uuids)
                    for (nuint i = 0; i < uuids.Count; i++)
                        if (uuids.GetItem<CBUUID>(i) is { } uuid)
                            device.Services.Add(ToGuid(uuid));

                if (advertisement[CBAdvertisement.DataManufacturerDataKey] is NSData man && man.Length >= 2)
                {
                    var record = man.ToArray();
                    // The first two bytes form a little-endian company id and the rest is payload;
                    // bytes 0x34 0x12 0xAA give key 0x1234 with value [0xAA]. A later record with
                    // the same id replaces the earlier one.
                    device.Manufacturer[(ushort)(record[0] | (record[1] << 8))] = record[2..];
                }

                // The reported set makes onInteresting fire at most once per device in a scan.
                if ((device.IsTrainer || device.IsZwiftController || device.IsHeartRateMonitor) && reported.Add(id))
                    onInteresting?.Invoke(device);

                // Evaluated after every advertisement, under the lock, against the live collection
                // of devices.
                if (done?.Invoke(seen.Values) == true)
                    finished.TrySetResult();
            }
        };

        _onDiscovered = discovered;
        // A null filter scans for all services, and duplicates are allowed so repeated packets
        // keep refreshing RSSI and filling in names.
        _central.ScanForPeripherals(null, new PeripheralScanningOptions { AllowDuplicatesKey = true });

        try
        {
            await Task.WhenAny(finished.Task, Task.Delay(timeout));
        }
        finally
        {
            // Stops the radio only if this scan's handler is still installed; if another scan
            // replaced it, that scan clears and stops it itself.
            if (Interlocked.CompareExchange(ref _onDiscovered, null, discovered) == discovered)
                _central.StopScan();
        }

        // Copied under the lock because a callback already in flight may still be writing to the
        // map.
        lock (seen) return new Dictionary<string, SeenDevice>(seen);
    }


    public async Task<IGattLink> ConnectAsync(SeenDevice device)
    {
        await WaitReady();

        CBPeripheral? peripheral;
        lock (_peripherals) _peripherals.TryGetValue(device.Id, out peripheral);
        // Ids are NSUuid strings, so a peripheral not seen in this session can still be retrieved
        // from the system.
        if (peripheral is null && Guid.TryParse(device.Id, out _))
            peripheral = _central.RetrievePeripheralsWithIdentifiers(new NSUuid(device.Id)).FirstOrDefault();

        if (peripheral is null) throw new InvalidOperationException("Device not found");

        return await AppleLink.ConnectAsync(this, peripheral);
    }


    internal CBCentralManager Central => _central;

    internal Task<bool> Connect(CBPeripheral peripheral, AppleLink link)
    {
        // The link is registered before ConnectPeripheral so that the callbacks can find it; the
        // task gives true on connect and false on failure or disconnect.
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var key = peripheral.Identifier.AsString();
        lock (_connecting)
        {
            _connecting[key] = completion;
            _links[key] = link;
        }
        _central.ConnectPeripheral(peripheral, null);
        return completion.Task;
    }


    internal void Forget(CBPeripheral peripheral, AppleLink link)
    {
        var key = peripheral.Identifier.AsString();
        lock (_connecting)
        {
            // Only the link registered now may cancel, so a stale link from an earlier connection
            // to the same peripheral changes nothing.
            if (!_links.TryGetValue(key, out var current) || current != link) return;
            _links.Remove(key);
        }
        try { _central.CancelPeripheralConnection(peripheral); } catch (Exception) { }
    }

    void Connected(CBPeripheral peripheral, bool ok)
    {
        TaskCompletionSource<bool>? completion;
        // Removing the entry lets each pending task settle once; later callbacks for the id find
        // nothing.
        lock (_connecting) _connecting.Remove(peripheral.Identifier.AsString(), out completion);
        completion?.TrySetResult(ok);
    }

    void Disconnected(CBPeripheral peripheral)
    {
        AppleLink? link;
        lock (_connecting) _links.TryGetValue(peripheral.Identifier.AsString(), out link);
        link?.Lost();
        // A disconnect during connecting also settles the pending connect as false.
        Connected(peripheral, false);
    }

    // GATT uses short 16-bit service numbers for the Bluetooth SIG's own services; everything
    // else is a full 128-bit id.
    public static Guid ToGuid(CBUUID uuid)
    {
        var text = uuid.Uuid;
        // "180D" becomes 0000180D-0000-1000-8000-00805f9b34fb; eight characters are a 32-bit id,
        // and anything else is parsed as given.
        var full = text.Length switch
        {
            4 => "0000" + text + "-0000-1000-8000-00805f9b34fb",
            8 => text + "-0000-1000-8000-00805f9b34fb",
            _ => text
        };
        return Guid.Parse(full);
    }

    /// <summary>
    /// Guid.ToString uses the hyphenated form, which CBUUID.FromString accepts.
    /// </summary>
    public static CBUUID ToUuid(Guid guid) => CBUUID.FromString(guid.ToString());


    internal sealed class CentralDelegate(AppleBle ble) : CBCentralManagerDelegate
    {
        public override void UpdatedState(CBCentralManager central)
        {
            DeviceLog.Info($"Bluetooth: {central.State}");
            // TrySetResult because the state can return to PoweredOn more than once.
            if (central.State == CBManagerState.PoweredOn) ble._ready.TrySetResult();
        }

        public override void DiscoveredPeripheral(CBCentralManager central, CBPeripheral peripheral, NSDictionary advertisementData, NSNumber RSSI)
            => ble._onDiscovered?.Invoke(peripheral, advertisementData, RSSI);

        public override void ConnectedPeripheral(CBCentralManager central, CBPeripheral peripheral)
            => ble.Connected(peripheral, true);

        public override void FailedToConnectPeripheral(CBCentralManager central, CBPeripheral peripheral, NSError? error)
            => ble.Connected(peripheral, false);

        public override void DisconnectedPeripheral(CBCentralManager central, CBPeripheral peripheral, NSError? error)
            => ble.Disconnected(peripheral);
    }
}
