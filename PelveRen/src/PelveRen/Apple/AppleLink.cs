/*
 * Wraps one CoreBluetooth peripheral as a GATT link. ConnectAsync connects through AppleBle, then
 * discovers services and records their GUIDs. Characteristics are discovered lazily per service.
 * Reads, writes and notification requests all pass through Run, which holds a semaphore, records a
 * pending completion source with its request kind and characteristic, then starts the call. The
 * nested delegate completes that source when a matching callback arrives, and routes other values
 * to subscribers keyed by characteristic GUID. Lost fails whatever is waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PelveRen.Devices;
using CoreBluetooth;
using Foundation;

namespace PelveRen.Apple;

/// One link to one peripheral's GATT tree, on macOS. <see cref="CBPeripheral"/> reports its answers
/// through a delegate, so this object runs requests one at a time and matches each answer to the
/// request being waited for.
internal sealed class AppleLink : IGattLink
{
    private readonly AppleBle _ble;
    private readonly CBPeripheral _peripheral;

    private readonly SemaphoreSlim _operation = new(1, 1); // there is only one answer at a time, so only one question
    /// <summary>
    /// One callback per characteristic GUID, so a later AddSubscriber replaces the earlier one; the
    /// dictionary is locked because delegate callbacks read it.
    /// </summary>
    private readonly Dictionary<Guid, Action<byte[]>> _subscribers = new();

    private volatile bool _isConnected;
    private TaskCompletionSource<bool> _discovered;                 // the services of the device we connect to
    private TaskCompletionSource<(bool ok, byte[] value)> _pending; // the answer of the request being waited for
    /// <summary>
    /// Compared by reference in the delegate to decide whether a callback answers the pending
    /// request; null for Discover.
    /// </summary>
    private CBCharacteristic _pendingFor;
    private Request _pendingKind;

    private AppleLink(AppleBle ble, CBPeripheral peripheral)
    {
        _ble        = ble;
        _peripheral = peripheral;
        // The delegate is attached before connecting so that every callback for this peripheral
        // reaches this instance.
        _peripheral.Delegate = new PeripheralDelegate(this);
    }

    public IReadOnlyList<Guid> Services { get; private set; } = Array.Empty<Guid>();

    /// <summary>
    /// Both are needed: Lost clears the flag at once, while the peripheral state reflects
    /// CoreBluetooth.
    /// </summary>
    public bool IsConnected => _isConnected && _peripheral.State == CBPeripheralState.Connected;

    public static async Task<AppleLink> ConnectAsync(AppleBle ble, CBPeripheral peripheral)
    {
        var link = new AppleLink(ble, peripheral);
        try
        {
            // False means either 15 seconds passed or the connect task reported false.
            if (!await WithTimeout(ble.Connect(peripheral, link), seconds: 15))
                throw new InvalidOperationException("Could not connect");
            link._isConnected = true;

            // If anything fails from here on, the link is disposed again.
            link._discovered = new(TaskCreationOptions.RunContinuationsAsynchronously);
            // The completion source exists before DiscoverServices is called, so the
            // DiscoveredService callback always has something to complete.
            peripheral.DiscoverServices();
            if (!await WithTimeout(link._discovered.Task, seconds: 15))
                throw new InvalidOperationException("Could not find the services");
            // If the peripheral has no service list, Services becomes empty rather than null.
            link.Services = peripheral.Services?.Select(s => AppleBle.ToGuid(s.UUID)).ToList() ?? new();
            return link;
        }
        catch
        {
            // Dispose fails any waiting task through Lost and hands the peripheral back to
            // AppleBle before the exception is rethrown.
            link.Dispose();
            throw;
        }
    }
    /// <summary>
    /// The task's own result decides only if it finishes first. A task finishing true gives true,
    /// one finishing false gives false, and the timer winning gives false. The losing task is not
    /// cancelled.
    /// </summary>
    private static async Task<bool> WithTimeout(Task<bool> task, double seconds) =>
        await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(seconds))) == task && task.Result;

    public async Task<IReadOnlyList<IGattCharacteristic>> CharacteristicsAsync(Guid service)
    {
        // An unknown service gives an empty list, not an error.
        CBService s = _peripheral.Services?.FirstOrDefault((CBService x) => AppleBle.ToGuid(x.UUID) == service);
        if (s == null) return Array.Empty<IGattCharacteristic>();

        // Characteristics are discovered only when the service does not know them yet.
        if (s.Characteristics == null) await Run(Request.Discover, null, () => _peripheral.DiscoverCharacteristics(s));
        // If discovery failed or timed out, Characteristics may still be null and the result is
        // empty; each call builds new wrappers.
        return s.Characteristics?.Select((CBCharacteristic c) => (IGattCharacteristic)new AppleCharacteristic(this, c)).ToList() ?? new();
    }

    /// <summary>One question of one at a time. False if the device goes away before answering.</summary>
    internal async Task<(bool ok, byte[] value)> Run(Request kind, CBCharacteristic about, Action start)
    {
        // Waiting here queues every later request behind the current one, because the pending
        // fields hold only one request.
        await _operation.WaitAsync();
        try
        {
            // Checked after the wait, so a request queued while the link was lost fails without
            // starting.
            if (!IsConnected) return (false, null);
            // Asynchronous continuations keep the caller's code from running inline inside the
            // delegate callback that completes this source.
            var answer = new TaskCompletionSource<(bool ok, byte[] value)>(TaskCreationOptions.RunContinuationsAsynchronously);
            // These are set before start() because the answer can arrive from the delegate as soon
            // as the call is made.
            _pending        = answer;
            _pendingFor     = about;
            _pendingKind    = kind;
            start();
            // After 5 seconds with no answer the result is (false, null).
            return await Task.WhenAny(answer.Task, Task.Delay(5000)) == answer.Task
                ? answer.Task.Result
                : (false, null);
        }
        finally
        {
            // Clearing these makes a late callback a no-op, since it finds no pending source or no
            // matching characteristic.
            _pending    = null;
            _pendingFor = null;
            _operation.Release();
        }
    }

    internal enum Request { Discover, Read, Write, Notify }

    internal CBPeripheral Peripheral => _peripheral;

    internal void AddSubscriber(Guid characteristic, Action<byte[]> onValue)
    {
        lock (_subscribers) _subscribers[characteristic] = onValue;
    }

    /// <summary>
    /// TrySetResult leaves an already completed task unchanged, so calling Lost twice is harmless.
    /// </summary>
    internal void Lost()
    {
        _isConnected = false;
        _pending?.TrySetResult((false, null));
        _discovered?.TrySetResult(false);
    }

    public void Dispose()
    {
        Lost();
        _ble.Forget(_peripheral, this);
    }

    internal sealed class PeripheralDelegate : CBPeripheralDelegate
    {
        private AppleLink _link;

        public PeripheralDelegate (AppleLink link)
        {
            this._link = link;
        }

        public override void DiscoveredService (CBPeripheral peripheral, NSError error) => _link._discovered?.TrySetResult (error == null);

        public override void DiscoveredCharacteristics (CBPeripheral peripheral, CBService service, NSError error)
        {
            // Characteristic discovery is matched by kind alone, not by which service answered.
            if (_link._pendingKind == Request.Discover) _link._pending?.TrySetResult ((error == null, null));
        }

        public override void UpdatedCharacterteristicValue (CBPeripheral peripheral, CBCharacteristic characteristic, NSError error)
        {
            // An error gives null, and a missing value gives an empty array.
            byte[] value = error == null ? characteristic.Value?.ToArray() ?? Array.Empty<byte> () : null;
            bool mine    = _link._pendingKind == Request.Read && _link._pendingFor == characteristic;

            if (value != null)
            {
                Action<byte[]> onValue;
                lock (_link._subscribers) _link._subscribers.TryGetValue (AppleBle.ToGuid(characteristic.UUID), out onValue);
                // A value goes to the subscriber when notifying, or when it is not the pending
                // read's answer. A read on a non-notifying characteristic therefore reaches only
                // the caller.
                if (characteristic.IsNotifying || !mine) onValue?.Invoke (value);
            }
            if (mine) _link._pending?.TrySetResult ((value != null, value));
        }

        public override void WroteCharacteristicValue (CBPeripheral peripheral, CBCharacteristic characteristic, NSError error)
        {
            if (_link._pendingKind == Request.Write && _link._pendingFor == characteristic) _link._pending?.TrySetResult((error == null, null));
        }

        public override void UpdatedNotificationState (CBPeripheral peripheral, CBCharacteristic characteristic, NSError error)
        {
            if (_link._pendingKind == Request.Notify && _link._pendingFor == characteristic)
                _link._pending?.TrySetResult((error == null && characteristic.IsNotifying, null));
        }
    }
}

/// <summary>
/// Presents one CoreBluetooth characteristic, sending each of its requests through the owning
/// link's Run.
/// </summary>
internal sealed class AppleCharacteristic : IGattCharacteristic
{
    private AppleLink _link;

    private CBCharacteristic _characteristic;
    public AppleCharacteristic(AppleLink link, CBCharacteristic characteristic)
    {
        _link = link;
        _characteristic = characteristic;
        Uuid = AppleBle.ToGuid(_characteristic.UUID);
    }
    public Guid Uuid { get; }
    public GattProperties Properties
    {
        get
        {
            // Only these five CoreBluetooth flags are carried over; any others are dropped.
            CBCharacteristicProperties p = _characteristic.Properties;
            GattProperties properties = 0;
            if (p.HasFlag(CBCharacteristicProperties.Read)) properties |= GattProperties.Read;
            if (p.HasFlag(CBCharacteristicProperties.WriteWithoutResponse)) properties |= GattProperties.WriteWithoutResponse;
            if (p.HasFlag(CBCharacteristicProperties.Write)) properties |= GattProperties.Write;
            if (p.HasFlag(CBCharacteristicProperties.Notify)) properties |= GattProperties.Notify;
            if (p.HasFlag(CBCharacteristicProperties.Indicate)) properties |= GattProperties.Indicate;
            return properties;
        }
    }
    public async Task<byte[]> ReadAsync()
    {
        var (ok, value) = await _link.Run(AppleLink.Request.Read, _characteristic, () => _link.Peripheral.ReadValue(_characteristic));
        // Failure gives null, while a successful read with no value gives an empty array.
        return ok ? value ?? Array.Empty<byte>(): null;
    }

    public async Task<bool> SubscribeAsync(Action<byte[]> onValue)
    {
        if (!(Properties.HasFlag(GattProperties.Notify) || Properties.HasFlag(GattProperties.Indicate))) return false;
        // Registered before notifications are enabled so the first value is delivered, and it
        // stays registered even if enabling fails.
        _link.AddSubscriber(Uuid, onValue);
        // An already notifying characteristic returns true without a request.
        return _characteristic.IsNotifying || (await _link.Run(AppleLink.Request.Notify, _characteristic, () => _link.Peripheral.SetNotifyValue(true, _characteristic))).ok;
    }
    public async Task<bool> WriteAsync(byte[] data, bool preferWithoutResponse = false)
    {
        if (this.Properties.UseWriteWithoutResponse(preferWithoutResponse))
        {
            _link.Peripheral.WriteValue(NSData.FromArray(data), _characteristic, CBCharacteristicWriteType.WithoutResponse);
            // No answer comes for this write, so the result only says whether the link is still
            // connected.
            return _link.IsConnected;
        }

        return (await _link.Run(AppleLink.Request.Write, _characteristic, () => _link.Peripheral.WriteValue(NSData.FromArray(data), _characteristic, CBCharacteristicWriteType.WithResponse))).ok;
    }
}
