/*
 * Connects the device layer's BLE interface to WinRT Bluetooth. Scanning merges advertisements
 * into one SeenDevice per formatted address. Connecting parses that address back, opens the device
 * and tries to keep a GATT session alive, then lists services uncached with up to three attempts.
 * The resulting WinRtLink owns the device, its services and the session, wraps characteristics per
 * service on request, and releases all three in Dispose.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using PelveRen.Devices;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace PelveRen.Bluetooth;

/// <summary>Den reelle BLE-bro, via WinRT-typerne som er i rammen.</summary>
public sealed class WinRtBle : IBlePlatform
{
  public async Task<Dictionary<string, SeenDevice>> ScanAsync(TimeSpan timeout,
      Func<IReadOnlyCollection<SeenDevice>, bool>? done = null,
      Action<SeenDevice>? onInteresting = null)
  {
    var seen = new Dictionary<string, SeenDevice>();
    var reported = new HashSet<string>();
    // Continuations run asynchronously, so TrySetResult inside the lock never resumes the awaiting
    // scan while the lock is held.
    var finished = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

    var watcher = new BluetoothLEAdvertisementWatcher { ScanningMode = BluetoothLEScanningMode.Active };
    watcher.Received += (_, e) =>
    {
      // Advertisement events can arrive on other threads, so every access to seen and reported,
      // including the final copy, takes this lock.
      lock (seen)
      {
        var address = SeenDevice.FormatAddress(e.BluetoothAddress);
        // Repeated advertisements update one record: the name is kept when a later one omits it,
        // and RSSI always holds the latest value.
        if (!seen.TryGetValue(address, out var d)) seen[address] = d = new SeenDevice(address);
        if (!string.IsNullOrEmpty(e.Advertisement.LocalName)) d.Name = e.Advertisement.LocalName;
        d.Rssi = e.RawSignalStrengthInDBm;
        foreach (var uuid in e.Advertisement.ServiceUuids) d.Services.Add(uuid);
        foreach (var m in e.Advertisement.ManufacturerData) d.Manufacturer[m.CompanyId] = Bytes.Of(m.Data);
        // The reported set makes onInteresting fire at most once per device, even across many
        // advertisements.
        if ((d.IsTrainer || d.IsZwiftController) && reported.Add(d.Id)) onInteresting?.Invoke(d);
        // Once done returns true, the scan ends early; later TrySetResult calls do nothing.
        if (done?.Invoke(seen.Values) == true) finished.TrySetResult();
      }
    };
    watcher.Start();
    // The scan ends at whichever comes first, the done condition or the timeout.
    await Task.WhenAny(finished.Task, Task.Delay(timeout));
    watcher.Stop();
    lock (seen) return new Dictionary<string, SeenDevice>(seen);
  }

  public async Task<IGattLink> ConnectAsync(SeenDevice device)
  {
    // ParseAddress yields null for an Id it cannot read, which is rejected here.
    ulong? address = SeenDevice.ParseAddress(device.Id);
    if (address is null) throw new ArgumentException($"Ugyldig adresse {device.Id}");

    var ble = await BluetoothLEDevice.FromBluetoothAddressAsync(address.Value)
        ?? throw new InvalidOperationException($"Kunne ikke åbne {device.Id}");

    // GATT-økten holder forbindelsen i live.
    GattSession? session = null;
    // A session failure is only logged, and the link is built with a null session.
    try
    {
      session = await GattSession.FromDeviceIdAsync(ble.BluetoothDeviceId);
      session.MaintainConnection = true;
    }
    catch (Exception e)
    {
      DeviceLog.Info($"GattSession: {e.Message}");
    }

    /* Tjenestene listes etter at forbindelsen holdes, med opptil tre
     * forsøk og ett sekund mellom hvert. */
    for (var attempt = 1; ; attempt++)
    {
      // Uncached mode asks the device itself rather than the system cache.
      var services = await ble.GetGattServicesAsync(BluetoothCacheMode.Uncached);
      if (services.Status == GattCommunicationStatus.Success)
        return new WinRtLink(ble, services.Services, session);
      // After the third failure the session and device are disposed before throwing, so nothing
      // stays open.
      if (attempt == 3)
      {
        session?.Dispose();
        ble.Dispose();
        throw new InvalidOperationException($"GATT-forbindelse fejlede: {services.Status}");
      }
      await Task.Delay(1000);
    }
  }
}

/// <summary>En åben forbindelse mot én enhet.</summary>
internal sealed class WinRtLink : IGattLink, IDisposable
{
  private BluetoothLEDevice device;
  private IReadOnlyList<GattDeviceService> services;
  private GattSession? session;
  internal readonly List<GattCharacteristic> Subscribed = new();

  public WinRtLink(BluetoothLEDevice device, IReadOnlyList<GattDeviceService> services, GattSession? session)
  {
    this.device = device;
    this.services = services;
    this.session = session;
    Services = services.Select(s => s.Uuid).ToList();
  }

  public bool IsConnected => device.ConnectionStatus == BluetoothConnectionStatus.Connected;
  public IReadOnlyList<Guid> Services { get; }

  public async Task<IReadOnlyList<IGattCharacteristic>> CharacteristicsAsync(Guid service)
  {
    var s = services.FirstOrDefault(s => s.Uuid == service);
    // An unknown service and a failed read both return an empty list.
    if (s is null) return Array.Empty<IGattCharacteristic>();

    var result = await s.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
    return result.Status == GattCommunicationStatus.Success
        ? result.Characteristics.Select(c => (IGattCharacteristic)new WinRtCharacteristic(this, c)).ToList()
        : new List<IGattCharacteristic>();
  }

  public void Dispose()
  {
    /* Først tjenestene, så økten, som slutter å holde forbindelsen før
     * den frigjøres, og til sist enheten. */
    foreach (var s in services) s.Dispose();
    // Errors from releasing MaintainConnection are ignored so the session and device are still
    // disposed.
    if (session is not null) { try { session.MaintainConnection = false; } catch { } session.Dispose(); }
    device.Dispose();
  }
}
