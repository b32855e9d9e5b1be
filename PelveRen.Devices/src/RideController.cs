using PelveRen.Protocol;

namespace PelveRen.Devices;

/// <summary>A Zwift Ride / Zwift Play controller. Fires ButtonsChanged
/// when the pressed buttons change.</summary>
public sealed class RideController : IDisposable {
    private readonly IGattLink _link;
    private IGattCharacteristic? _syncRx;
    private RideButtons _pressed;
    private volatile int _analogLeft;
    private volatile int _analogRight;
    /// <summary>
    /// Kept as int so it can be volatile and use -1 for "unknown"; Type maps negatives to null.
    /// </summary>
    private volatile int _type;

    public string Name { get; }
    /// <summary>Zwift type byte, or null when unknown.</summary>
    public byte? Type => _type >= 0 ? (byte)_type : null;

    /// <summary>A Zwift Play — told apart from a Ride by its type byte or by
    /// its advertised name.</summary>
    public bool IsPlay => ZwiftUuids.IsPlay(Type) || IsPlayName(_advertisedName);

    /// <summary>A Play advertises both "Zwift" and "Play" in its local name.
    /// One test, used everywhere, so the display and the button logic agree.</summary>
    public static bool IsPlayName(string? name) =>
        name?.Contains("Play", StringComparison.OrdinalIgnoreCase) == true
        && name.Contains("Zwift", StringComparison.OrdinalIgnoreCase);
    public string Id { get; }
    public int? BatteryPercent { get; private set; }
    public string? Firmware { get; private set; }
    /// <summary>
    /// Becomes true when the first ack arrives, even if that is after ConnectAsync's 3 s wait.
    /// </summary>
    public bool HandshakeOk => _handshake.Task.IsCompleted;
    public bool IsConnected => _link.IsConnected;
    public string? DropReason => _link.DropReason;

    /// <summary>Last values of the left and right analogue paddles.</summary>
    public int AnalogLeft => _analogLeft;
    public int AnalogRight => _analogRight;

    /// <summary>
    /// Continuations run asynchronously so awaiters never run inline on the BLE notification thread
    /// that calls TrySetResult.
    /// </summary>
    private readonly TaskCompletionSource _handshake = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly Dictionary<int, int> _analog = [];

    public event Action<RideButtons, RideButtons>? ButtonsChanged;

    /// <summary>When the last message arrived — for diagnostics.</summary>
    public DateTime LastMessageUtc { get; private set; } = DateTime.UtcNow;
    /// <summary>
    /// One counter per possible first byte (0-255), so data[0] indexes it directly.
    /// </summary>
    private readonly int[] _counts = new int[256];

    private int _unchanged; // heartbeats and repeated packets seen so far
    private RideController(IGattLink link, string name, byte? type, string id, string? advertisedName) {
        _link = link;
        Name = name;
        _type = type ?? -1;
        Id = id;
        _advertisedName = advertisedName;
    }

    private readonly string? _advertisedName;

    /// <summary>Connects, reads the Device Information service and (when the
    /// firmware opens it) handshakes. Returns null if the controller lacks the
    /// Zwift service.</summary>
    public static async Task<RideController?> ConnectAsync(IBlePlatform ble, SeenDevice device) {
        // Display name: Zwift type name first, then the advertised name, then the id.
        string name = device.ZwiftType is { } t ? ZwiftUuids.DeviceTypeName(t) : device.Name ?? device.Id;
        DeviceLog.Info($"Forbinder til {name} ({device.Id}) ...");
        IGattLink link = await ble.ConnectAsync(device);
        var ride = new RideController(link, name, device.ZwiftType, device.Id, device.Name);

        if (device.ZwiftType is { } typ && !ZwiftUuids.IsKnown(typ))
            DeviceLog.Info($"  Ukendt Zwift-type 0x{typ:x2} ({device.Name}): typen læses af knapperne, når der trykkes.");

        // Device Information
        Dictionary<string, string> info = await link.ReadDeviceInfoAsync();
        foreach ((string key, string value) in info) DeviceLog.Info($"  {key}: {value}");
        // A blank firmware revision is stored as null.
        ride.Firmware = info.TryGetValue("Firmware Revision", out string? fw) && fw.Trim().Length > 0
            ? fw.Trim() : null;
        DeviceLog.Info("  Services: " + link.DescribeServices());

        // The Ride service when present, otherwise the legacy one.
        Guid? service = link.HasService(ZwiftUuids.RideService) ? ZwiftUuids.RideService
            : link.HasService(ZwiftUuids.LegacyService) ? ZwiftUuids.LegacyService
            : null;
        if (service is not { } serviceUuid) {
            info.TryGetValue("Firmware Revision", out string? fwv);
            DeviceLog.Info($"  !! Zwift-servicen er ikke synlig (firmware " +
                $"{fwv ?? "ukendt"}). Fra firmware 1.3.0 skjuler Zwift Ride servicen " +
                "indtil Zwift-appen har låst den op — se README.");
            link.Dispose();
            return null;
        }

        // Zwift control service
        IReadOnlyList<IGattCharacteristic> chars = await link.CharacteristicsAsync(serviceUuid);
        IGattCharacteristic? asyncC = chars.FirstOrDefault(c => c.Uuid == ZwiftUuids.Async);
        IGattCharacteristic? syncTx = chars.FirstOrDefault(c => c.Uuid == ZwiftUuids.SyncTx);
        IGattCharacteristic? syncRx = chars.FirstOrDefault(c => c.Uuid == ZwiftUuids.SyncRx);
        // All three characteristics are required. Without any of them the link is disposed and
        // null returned.
        if (asyncC == null || syncTx == null || syncRx == null) {
            DeviceLog.Info("  !! Mangler Zwift-karakteristikker. Fundet: " +
                string.Join(", ", chars.Select(c => c.Uuid)));
            link.Dispose();
            return null;
        }
        // Kept so NudgeAsync can resend the handshake later.
        ride._syncRx = syncRx;

        // Subscribe before writing RideOn so the ack cannot arrive unheard.
        await asyncC.SubscribeAsync(b => ride.OnMessage("async", b));
        await syncTx.SubscribeAsync(b => ride.OnMessage("syncTx", b));

        bool ok = await syncRx.WriteAsync(ZwiftRideProtocol.RideOn, preferWithoutResponse: false);
        DeviceLog.Info("  Sendte \"RideOn\" handshake: " + (ok ? "ok" : "FEJL"));
        // Waits at most 3 s. On timeout the controller is still returned, and a late ack still
        // completes _handshake.
        Task done = await Task.WhenAny(ride._handshake.Task, Task.Delay(3000));
        DeviceLog.Info(done == ride._handshake.Task
            ? "  Handshake ok — tryk på knapperne!"
            : "  Intet RideOn-svar endnu (vi lytter alligevel — tryk på en knap).");
        return ride;
    }

    private void OnMessage(string source, byte[] data) {
        // Empty packets are not counted.
        if (data.Length > 0) Interlocked.Increment(ref _counts[data[0]]);
        RideMessage msg = ZwiftRideProtocol.Parse(data);
        // Handshake acks neither refresh LastMessageUtc nor count towards streaming.
        if (msg.Kind != RideMessageKind.RideOnAck) {
            LastMessageUtc = DateTime.UtcNow;
            // state update: streaming = heartbeats or identical consecutive packets
            if (msg.Kind == RideMessageKind.Idle
                || (_last != null && ((ReadOnlySpan<byte>)data).SequenceEqual(_last))) _unchanged++;
            _last = data;
        }
        // Heartbeats are kept out of the raw log to limit its volume.
        if (msg.Kind != RideMessageKind.Idle) DeviceLog.Raw("ride " + source, data);
        switch (msg.Kind) {
            // no logging on the hot notification path
            case RideMessageKind.RideOnAck:
                // TrySetResult, so a second ack (e.g. after NudgeAsync) does nothing instead of
                // throwing.
                _handshake.TrySetResult();
                break;
            case RideMessageKind.Battery:
                if (msg.BatteryPercent is { } p && p != BatteryPercent) {
                    BatteryPercent = p;
                    DeviceLog.Info($"Ride batteri: {p}%");
                }
                break;
            case RideMessageKind.KeyPad:
                OnKeyPad(msg);
                break;
            case RideMessageKind.Idle:
                break; // normal while streaming — only the last heard counts
            case RideMessageKind.Other:
                DeviceLog.Info($"Ride besked 0x{msg.OpCode:x2}: {Ble.Hex(data)}");
                break;
        }
    }

    private byte[]? _last;

    private void OnKeyPad(RideMessage msg) {
        // A 0x07 keypad message while the half is not known yet: the location of the
        // first paddle tells the side.
        if (msg.OpCode == ZwiftRideProtocol.PlayKeyPadOp && !ZwiftUuids.IsHalf(Type)) {
            // location 1 is what the RIGHT one sends
            bool right = msg.Analog is [{ Location: 1 }, ..];
            // Set from the first paddle: 2 when it reports location 1, otherwise 3.
            _type = right ? ZwiftUuids.PlayRight : ZwiftUuids.PlayLeft;
            DeviceLog.Info($"{Name}: en Zwift Play, {(right ? "højre" : "venstre")} side (af knapperne)");
        }
        // A Play's buttons come in negotiated: 0x23 carries the pressed bit NUMBERS. Only
        // the Play uses this code.
        RideButtons pressed = IsPlay && msg.OpCode == ZwiftRideProtocol.KeyPadOp
            ? ZwiftRideProtocol.PlayShifting(msg.Pressed) : msg.Pressed;
        // Edge detection against the previous state: held A|B, now B|C -> pressedNow C,
        // releasedNow A.
        RideButtons pressedNow = pressed & ~_pressed;
        RideButtons releasedNow = _pressed & ~pressed;
        _pressed = pressed;
        if (msg.UnknownPressedBits != 0)
            DeviceLog.Info($"Ukendt knap-bit: 0x{msg.UnknownPressedBits:x8}");

        // A paddle missing from this message reads as 0, so one that stops reporting counts as
        // released.
        Dictionary<int, int> now = [];
        foreach (AnalogPaddle paddle in msg.Analog ?? []) now[paddle.Location] = paddle.Value;
        foreach (int location in now.Keys.Union(_analog.Keys).ToList()) {
            now.TryGetValue(location, out int v);
            _analog.TryGetValue(location, out int old);
            // Changes under 10 are ignored unless they cross to or from zero: 40 -> 45 is skipped,
            // 5 -> 0 is reported.
            if (Math.Abs(v - old) < 10 && (v == 0) == (old == 0)) continue;
            _analog[location] = v;
            // Only locations 0 and 1 are exposed. Others are only tracked and logged.
            if (location == 0) _analogLeft = v; else if (location == 1) _analogRight = v;
            DeviceLog.Info($"Paddle {(location == 1 ? "højre" : location == 0 ? "venstre" : location.ToString())}: {v}");
        }
        // Raised only on a change, on the notification thread.
        if (pressedNow != 0 || releasedNow != 0) ButtonsChanged?.Invoke(pressedNow, releasedNow);
    }

    /// <summary>Returns opcode counts for diagnostics and resets them.</summary>
    public string TakeCounts() {
        List<string> parts = [];
        for (int i = 0; i < 256; i++) {
            // Exchange reads and zeroes in one step, so increments racing with this call are not
            // lost.
            int c = Interlocked.Exchange(ref _counts[i], 0);
            if (c > 0) parts.Add($"0x{i:x2} x{c}");
        }
        return (parts.Count == 0 ? "nothing" : string.Join(", ", parts)) + $"; held {_pressed}";
    }

    /// <summary>Sends the RideOn handshake again, written with response.
    /// False when the control characteristic was never found.</summary>
    public Task<bool> NudgeAsync() =>
        _syncRx is { } rx ? rx.WriteAsync(ZwiftRideProtocol.RideOn, preferWithoutResponse: false) : Task.FromResult(false);

    /// <summary>
    /// True once ten heartbeats or repeated packets have arrived — the controller is streaming.
    /// </summary>
    public bool Streams => _unchanged >= 10;

    public bool GivenUp { get; private set; }
    public void GiveUp() => GivenUp = true;

    public void Dispose() => _link.Dispose();
}
