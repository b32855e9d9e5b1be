using PelveRen.Protocol;

namespace PelveRen.Devices;

/// <summary>
/// Everything the rest of the app does to the radio. Implemented by the
/// Windows WinRT backend, by PelveRen.Ble (linux/phone) and by PelveRen.Mock.
/// </summary>
public interface IBlePlatform {
    /// <summary>
    /// Scan. Invokes <paramref name="onInteresting"/> as soon as a device we care about
    /// appears (trainers and heart-rate monitors) — live output during scans.
    /// </summary>
    Task<Dictionary<string, SeenDevice>> ScanAsync(
        TimeSpan timeout,
        Func<IReadOnlyCollection<SeenDevice>, bool>? done = null,
        Action<SeenDevice>? onInteresting = null);

    // default implementations keep the two companion projects compiling
    public Task<Dictionary<string, SeenDevice>> QuietScanAsync(
        TimeSpan timeout, Func<IReadOnlyCollection<SeenDevice>, bool>? done = null) => ScanAsync(timeout, done);

    /// <summary>
    /// Backends that do not override this report no problem.
    /// </summary>
    public string? Problem => null;

    Task<IGattLink> ConnectAsync(SeenDevice device);
}

public interface IGattLink : IDisposable {
    bool IsConnected { get; }
    IReadOnlyList<Guid> Services { get; }
    Task<IReadOnlyList<IGattCharacteristic>> CharacteristicsAsync(Guid service);

    /// <summary>Why the link dropped, when it dropped on its own (normally the pairing
    /// key going missing on iOS). null when it isn't down, or when we hung up.</summary>
    public string? DropReason => null;
}

public static class GattLinkExtensions {
    /// <summary>
    /// Checks only the advertised service list; nothing is read from the device.
    /// </summary>
    public static bool HasService(this IGattLink link, Guid service) => link.Services.Contains(service);

    /// <summary>
    /// Returns null when the service is absent, without enumerating characteristics, or when no
    /// characteristic has that UUID.
    /// </summary>
    public static async Task<IGattCharacteristic?> CharacteristicAsync(
            this IGattLink link, Guid service, Guid characteristic) =>
        link.HasService(service)
            ? (await link.CharacteristicsAsync(service)).FirstOrDefault(c => c.Uuid == characteristic)
            : null;

    /// <summary>Write-without-response when the characteristic offers it and either
    /// it is preferred or plain write is not available.</summary>
    public static bool UseWriteWithoutResponse(this GattProperties props, bool preferWithoutResponse) =>
        props.HasFlag(GattProperties.WriteWithoutResponse)
        && (preferWithoutResponse || !props.HasFlag(GattProperties.Write));

    public static string DescribeServices(this IGattLink link) =>
        string.Join(", ", link.Services.Select(s => {
            // Unnamed services fall back to the raw GUID so every service still shows up in the
            // list.
            string name = GattUuids.NameOf(s);
            return string.IsNullOrEmpty(name) ? s.ToString() : name;
        }));

    /// <summary>Reads the Device Information values into a dictionary.</summary>
    public static async Task<Dictionary<string, string>> ReadDeviceInfoAsync(this IGattLink link) {
        Dictionary<string, string> info = [];
        // A device without Device Information gives an empty dictionary, not null.
        if (!link.HasService(GattUuids.DeviceInfoService)) return info;
        foreach (IGattCharacteristic c in await link.CharacteristicsAsync(GattUuids.DeviceInfoService)) {
            // Characteristics without Read are skipped, so write- or notify-only ones never fail
            // the whole read.
            if (!c.Properties.HasFlag(GattProperties.Read)) continue;
            byte[]? data = await c.ReadAsync();
            // Failed reads (null) are left out. The key is the friendly name, or the GUID when
            // there is none. Trailing NULs are trimmed so padded strings print and compare
            // cleanly.
            if (data != null)
                info[GattUuids.NameOf(c.Uuid) is not { Length: > 0 } n ? c.Uuid.ToString() : n] =
                    System.Text.Encoding.UTF8.GetString(data).TrimEnd('\0');
        }
        return info;
    }
}

/// <summary>
/// A device caught during a scan. Kept platform-independent so the protocol
/// layer doesn't depend on the WinRT type.
/// </summary>
public sealed class SeenDevice {
    public SeenDevice(string id) {
        Id = id;
        Manufacturer = [];
    }
    public string Id { get; }
    public string? Name { get; set; }
    public short Rssi { get; set; }
    public HashSet<Guid> Services { get; } = [];
    public Dictionary<ushort, byte[]> Manufacturer { get; }

    /// <summary>
    /// First byte of Zwift's manufacturer data (company id 0x094A). null when no Zwift data.
    /// </summary>
    public byte? ZwiftType => Manufacturer.TryGetValue(ZwiftUuids.ManufacturerId, out byte[]? m) && m.Length > 0 ? m[0] : null;
    /// <summary>
    /// The name test catches trainers that advertise neither FTMS nor Cycling Power; it ignores
    /// case.
    /// </summary>
    public bool IsTrainer => Services.Contains(GattUuids.FtmsService)
        || Services.Contains(GattUuids.CyclingPowerService)
        || Name?.Contains("KICKR", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Trainer wins, so a trainer that also advertises Heart Rate is never treated as a monitor.
    /// </summary>
    public bool IsHeartRateMonitor => !IsTrainer && Services.Contains(GattUuids.HeartRateService);
    /// <summary>
    /// A trainer is never a controller, even if it carries Zwift manufacturer data.
    /// </summary>
    public bool IsZwiftController => !IsTrainer
        && (ZwiftType != null || Services.Contains(ZwiftUuids.RideService)
            || Services.Contains(ZwiftUuids.LegacyService));

    public string Describe() {
        List<string> parts = [];
        if (Services.Contains(GattUuids.FtmsService)) parts.Add("FTMS");
        if (Services.Contains(GattUuids.CyclingPowerService)) parts.Add("CyclingPower");
        if (Services.Contains(GattUuids.HeartRateService)) parts.Add("HeartRate");
        if (Services.Contains(ZwiftUuids.RideService)) parts.Add("Zwift FC82");
        if (Services.Contains(ZwiftUuids.LegacyService)) parts.Add("Zwift legacy");
        if (ZwiftType is { } t) parts.Add(ZwiftUuids.DeviceTypeName(t));
        string data = string.Join(", ", Manufacturer.Select(kv => $"0x{kv.Key:x4}:[{Ble.Hex(kv.Value)}]"));
        // RSSI is right-aligned in 4 columns and the name left-aligned in 24, so rows line up in
        // the log.
        return $"{Id}  {Rssi,4} dBm  {Name ?? "(intet navn)",-24} {string.Join(" | ", parts)}"
               + (data.Length > 0 ? "  mfr " + data : "");
    }

    /// <summary>Turns a 12-character MAC into its ulong form (BluetoothAddress).</summary>
    public static ulong? ParseAddress(string s) {
        // Accepts ':' or '-' separators or none. Anything other than exactly 12 hex digits gives
        // null, e.g. "AA:BB:CC:DD:EE:FF" -> 0xAABBCCDDEEFF.
        string hex = s.Replace(":", "").Replace("-", "");
        return hex.Length == 12 && ulong.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out ulong v) ? v : null;
    }

    /// <summary>MAC as XX:XX:... — the form iOS and Windows like.</summary>
    public static string FormatAddress(ulong a) =>
        string.Join(':', Enumerable.Range(0, 6).Reverse().Select(i => ((a >> (i * 8)) & 0xff).ToString("X2")));
}
