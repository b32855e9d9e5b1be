using PelveRen.Protocol;

namespace PelveRen.Devices;

/// <summary>
/// Where device-level logging goes. Any output surface — console, GUI
/// log view — subscribes by handler.
/// </summary>
public static class DeviceLog {
    public static event Action<string>? Message;

    /// <summary>
    /// Everything that came over the air: raw TrainerMessages, strokes, button
    /// presses, battery. The session recorder subscribes.
    /// Raised from arbitrary threads; event order is arrival order.
    /// </summary>
    public static event Action<string, byte[]>? RawData;

    /// <summary>
    /// With no subscribers the message is dropped.
    /// </summary>
    public static void Info(string message) => Message?.Invoke(message);

    public static void Raw(string source, ReadOnlySpan<byte> data) {
        // Copied to a local so an unsubscribe between the check and the call cannot leave a null
        // handler.
        Action<string, byte[]>? h = RawData;
        // The span is copied only when someone listens. Subscribers get an array they may keep
        // after the callback returns.
        if (h != null) h(source, data.ToArray());
    }
}

/// <summary>
/// A heart-rate monitor. Kept apart from the trainer on purpose: incoming
/// messages add ZERO load here, otherwise the FTMS parser runs inside the BLE
/// callback and halts the Task.Run laps.
/// </summary>
public sealed class HeartRateMonitor : IDisposable {
    private readonly IGattLink _link;
    private volatile int _bpm;

    private HeartRateMonitor(IGattLink link, string name) {
        _link = link;
        Name = name;
    }

    public string Name { get; }
    /// <summary>
    /// 0 means no valid reading yet, reported as null.
    /// </summary>
    public int? Bpm => _bpm > 0 ? _bpm : null;
    public DateTime LastDataUtc { get; private set; }
    public bool IsConnected => _link.IsConnected;

    /// <summary>Connects and subscribes. Returns null if the HRM lacks it.</summary>
    public static async Task<HeartRateMonitor?> ConnectAsync(IBlePlatform ble, SeenDevice device) {
        string name = device.Name ?? device.Id;
        DeviceLog.Info("Forbinder til pulsmåler " + name + " ...");
        IGattLink link = await ble.ConnectAsync(device);
        var monitor = new HeartRateMonitor(link, name);
        IGattCharacteristic? hr = await link.CharacteristicAsync(GattUuids.HeartRateService, GattUuids.HeartRateMeasurement);
        // On a missing characteristic or a failed subscribe the link is disposed, so no half-open
        // connection is left behind.
        if (hr == null || !await hr.SubscribeAsync(monitor.OnValue)) {
            DeviceLog.Info("  !! Ingen pulsmåling fundet.");
            link.Dispose();
            return null;
        }
        return monitor;
    }

    private void OnValue(byte[] value) {
        // no per-packet logging — just store, the log loop reads it
        if (HeartRateData.Parse(value) is not { } bpm) return;
        _bpm = bpm;
        LastDataUtc = DateTime.UtcNow;
    }

    public void Dispose() => _link.Dispose();
}
