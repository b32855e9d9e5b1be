/*
 * Connects to a bike trainer, uses FTMS when the device offers it and otherwise falls back to
 * Cycling Power, and also subscribes to Heart Rate when present. Notifications update the latest
 * values, and partial FTMS bike-data packets are merged into one snapshot. Control commands go
 * through SendAsync. It records the pending request in _pending and _pendingOp, then waits up to
 * two seconds for OnControlPoint to complete it with a response that has the same op code. The
 * only way to get an instance is ConnectAsync, and commands are possible only after SetupFtmsAsync
 * has subscribed to the control point.
 */
using PelveRen.Protocol;

namespace PelveRen.Devices;

/// <summary>Cykeltræner over FTMS + Cycling Power + Heart Rate.</summary>
public sealed class Trainer : IDisposable
{
    private readonly IGattLink _link;
    private IGattCharacteristic? _controlPoint;
    /// <summary>
    /// Holds the one outstanding request; each SendAsync replaces it, so only the most recent
    /// command can receive its response.
    /// </summary>
    private TaskCompletionSource<ControlPointResponse>? _pending;
    /// <summary>
    /// The first byte of the command sent; responses whose RequestOpCode differs are ignored.
    /// </summary>
    private byte _pendingOp;
    /// <summary>
    /// Null means the encoding is not yet known, true means SInt16 was accepted, false means UInt8
    /// was accepted.
    /// </summary>
    private bool? _resistanceAsSInt16;  // SInt16 eller UInt8 — vi prøver begge

    public string Name { get; }
    public IndoorBikeData? Data { get; private set; }
    public int? CyclingPowerW { get; private set; }
    /// <summary>
    /// Written from the heart-rate notification callback; 0 means no reading.
    /// </summary>
    private volatile int _heartRate;
    public FtmsFeatures? Features { get; private set; }
    public bool CanControl => _controlPoint != null;
    public string? Protocol { get; private set; }

    /// <summary>
    /// These defaults stay in use unless the device reports a supported range that parses.
    /// </summary>
    public RawRange ResistanceRange { get; private set; } = new RawRange(0, 100, 1);
    public RawRange PowerRange { get; private set; } = new RawRange(0, 1500, 1);

    /// <summary>
    /// Prefers power from Indoor Bike Data and falls back to the Cycling Power measurement.
    /// </summary>
    public int? PowerW => Data?.PowerW ?? CyclingPowerW;
    /// <summary>
    /// A bike-data heart rate counts only when positive; otherwise the separate Heart Rate service
    /// value is used, e.g. bike data 0 with a strap reading of 132 gives 132.
    /// </summary>
    public int? HeartRateBpm => (Data?.HeartRateBpm is > 0 ? Data.HeartRateBpm : null)
                                ?? (_heartRate > 0 ? _heartRate : (int?)null);
    public DateTime LastDataUtc { get; private set; }
    public bool IsConnected => _link.IsConnected;

    private Trainer(IGattLink link, string name) { _link = link; Name = name; }

    // ---------- Tilslutning ----------

    public static async Task<Trainer> ConnectAsync(IBlePlatform ble, SeenDevice device)
    {
        var name = device.Name ?? device.Id;
        DeviceLog.Info($"Forbinder til træner {name} ...");
        var link = await ble.ConnectAsync(device);
        var trainer = new Trainer(link, name);

        foreach (var (key, value) in await link.ReadDeviceInfoAsync())
            DeviceLog.Info($"  {key}: {value}");
        DeviceLog.Info($"  Services: {link.DescribeServices()}");

        // FTMS takes precedence, so Cycling Power is subscribed only when the FTMS service is
        // absent.
        if (link.HasService(GattUuids.FtmsService))
        {
            trainer.Protocol = "FTMS";
            await trainer.SetupFtmsAsync();
        }
        else if (await link.CharacteristicAsync(GattUuids.CyclingPowerService,
                     GattUuids.CyclingPowerMeasurement) is { } cp)
        {
            trainer.Protocol = "CYCLING POWER";
            DeviceLog.Info("  Ingen FTMS — bruger Cycling Power (kun watt, ingen modstandsstyring).");
            await cp.SubscribeAsync(trainer.OnCyclingPower);
        }
        else
            DeviceLog.Info("  Hverken FTMS eller Cycling Power fundet!");

        if (await link.CharacteristicAsync(GattUuids.HeartRateService,
                GattUuids.HeartRateMeasurement) is { } hr)
        {
            // A reading that does not parse is stored as 0, which HeartRateBpm reports as null.
            await hr.SubscribeAsync(v => trainer._heartRate = HeartRateData.Parse(v) ?? 0);
        }
        return trainer;
    }

    private async Task SetupFtmsAsync()
    {
        var chars = await _link.CharacteristicsAsync(GattUuids.FtmsService);
        // Returns the first characteristic of the FTMS service with the given UUID, or null.
        IGattCharacteristic? Find(Guid id) => chars.FirstOrDefault(c => c.Uuid == id);

        // Feature-tjek
        if (Find(GattUuids.FtmsFeature) is { } f && await f.ReadAsync() is { } fp)
        {
            DeviceLog.Raw("trainer feature", fp);
            Features = FtmsFeatures.Parse(fp);
            if (Features is { } feats)
            {
                DeviceLog.Info($"  Måler: {string.Join(", ", feats.MachineNames)}");
                DeviceLog.Info($"  Kan styres via: {string.Join(", ", feats.TargetNames)}");
            }
        }

        // Modstandsområde
        if (Find(GattUuids.SupportedResistanceRange) is { } rr && await rr.ReadAsync() is { } rrb
            && RawRange.Parse(rrb) is { } resistanceRange)
        {
            // Replaced only when both the read and the parse succeed.
            ResistanceRange = resistanceRange;
            DeviceLog.Info($"  Modstandsområde: {resistanceRange.Min}..{resistanceRange.Max} (trin {resistanceRange.Increment})");
        }

        if (Find(GattUuids.SupportedPowerRange) is { } pr && await pr.ReadAsync() is { } prb
            && RawRange.Parse(prb) is { } powerRange)
        {
            PowerRange = powerRange;
            DeviceLog.Info($"  Watt-område (ERG): {powerRange.Min}..{powerRange.Max} W (trin {powerRange.Increment})");
        }

        if (Find(GattUuids.IndoorBikeData) is { } bike)
        {
            var ok = await bike.SubscribeAsync(OnIndoorBikeData);
            DeviceLog.Info($"  Abonnerer på Indoor Bike Data: {(ok ? "ok" : "FEJL")}");
        }
        if (Find(GattUuids.FtmsStatus) is { } status)
            await status.SubscribeAsync(b => DeviceLog.Raw("trainer status", b));
        if (Find(GattUuids.TrainingStatus) is { } tstat)
            await tstat.SubscribeAsync(b => DeviceLog.Raw("trainer training status", b));

        // Responses arrive as notifications, so the subscription must succeed before any command;
        // only then is _controlPoint set, which enables CanControl and SendAsync.
        if (Find(GattUuids.FtmsControlPoint) is { } cp && await cp.SubscribeAsync(OnControlPoint))
        {
            // Start/Resume is sent only after Request Control returns Success.
            _controlPoint = cp;
            // Overtag styringen og start/genoptag træningen
            if (await SendAsync(FtmsControl.RequestControl(), "Request Control")
                == ControlPointResult.Success)
                await SendAsync(FtmsControl.StartOrResume(), "Start/Resume");
        }
        else
            DeviceLog.Info("  Control Point ikke tilgængelig — kan ikke styre modstand.");
    }

    // ---------- Data ud ----------

    private void OnIndoorBikeData(byte[] b)
    {
        DeviceLog.Raw("trainer bike data", b);
        // Merge delvise pakker med hvad vi allerede har
        if (IndoorBikeData.Parse(b) is { } parsed)
        {
            // Updated only for packets that parse, so a stream of unparseable packets leaves the
            // timestamp stale.
            LastDataUtc = DateTime.UtcNow;
            // Fields missing from this packet keep their previous value, e.g. a packet carrying
            // only cadence 90 leaves the earlier power of 200 W in place.
            Data = Data is null ? parsed : new IndoorBikeData
            {
                SpeedKmh = parsed.SpeedKmh ?? Data.SpeedKmh,
                CadenceRpm = parsed.CadenceRpm ?? Data.CadenceRpm,
                DistanceM = parsed.DistanceM ?? Data.DistanceM,
                ResistanceLevel = parsed.ResistanceLevel ?? Data.ResistanceLevel,
                PowerW = parsed.PowerW ?? Data.PowerW,
                HeartRateBpm = parsed.HeartRateBpm ?? Data.HeartRateBpm,
                ElapsedS = parsed.ElapsedS ?? Data.ElapsedS,
            };
        }
    }

    private void OnCyclingPower(byte[] b)
    {
        DeviceLog.Raw("trainer cycling power", b);
        CyclingPowerW = CyclingPowerMeasurement.ParsePower(b);
        LastDataUtc = DateTime.UtcNow;
    }

    private void OnControlPoint(byte[] b)
    {
        DeviceLog.Raw("trainer control point", b);
        // Only a response whose request op code matches the pending command completes it;
        // TrySetResult makes a duplicate or late response harmless.
        if (FtmsControl.ParseResponse(b) is { } r
            && _pending is { } tcs && r.RequestOpCode == _pendingOp)
            tcs.TrySetResult(r);
    }

    // ---------- Styring ----------

    /// <summary>Sender og venter op til 2 sek. på træner-svar.</summary>
    public async Task<ControlPointResult?> SendAsync(byte[] command, string label)
    {
        // Null is also returned on write failure and on timeout, so callers cannot tell these
        // cases apart.
        if (_controlPoint is null) return null;
        // Asynchronous continuations keep the awaiting code from running inline on the
        // notification callback.
        var tcs = new TaskCompletionSource<ControlPointResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Set before writing so a response that arrives quickly still finds its pending request.
        _pending = tcs;
        _pendingOp = command[0];
        DeviceLog.Raw($"trainer control point <- {label}", command);
        if (!await _controlPoint.WriteAsync(command))
        {
            DeviceLog.Info($"  {label}: skrivefejl");
            return null;
        }
        // After a 2000 ms timeout the source stays pending until the next send replaces it.
        if (await Task.WhenAny(tcs.Task, Task.Delay(2000)) != tcs.Task)
        {
            DeviceLog.Info($"  {label}: intet svar (timeout)");
            return null;
        }
        // The task has already completed here, so Result does not block.
        var result = tcs.Task.Result.Result;
        DeviceLog.Info($"  {label}: {result}" +
                       (result == ControlPointResult.ControlNotPermitted
                            ? " — har en anden app (Zwift?) kontrollen? Luk den og prøv igen."
                            : ""));
        return result;
    }

    /// <summary>
    /// Modstand som SInt16 eller UInt8. Prøv SInt16 først; lykkes den ikke,
    /// og er SInt16 ikke bekræftet tidligere, prøves UInt8.
    /// </summary>
    public async Task<ControlPointResult?> SetResistanceAsync(int tenths)
    {
        var label = $"Modstand {tenths}";
        // Trace: when the encoding is unknown, SInt16 is tried first and Success locks it in. A
        // failure falls through to UInt8 unless SInt16 was confirmed earlier, in which case that
        // failure is returned. Once UInt8 is confirmed, SInt16 is skipped.
        if (_resistanceAsSInt16 != false)
        {
            var result = await SendAsync(FtmsControl.SetTargetResistanceSInt16((short)tenths), label + " (sint16)");
            if (result == ControlPointResult.Success) _resistanceAsSInt16 = true;
            if (result == ControlPointResult.Success || _resistanceAsSInt16 == true) return result;
        }
        // UInt8 → clamp til 0..255
        var r2 = await SendAsync(FtmsControl.SetTargetResistanceUInt8((byte)Math.Clamp(tenths, 0, 255)), label + " (uint8)");
        // The UInt8 value is clamped, e.g. 300 becomes 255 and -5 becomes 0; success here makes
        // later calls skip SInt16.
        if (r2 == ControlPointResult.Success) _resistanceAsSInt16 = false;
        return r2;
    }

    /// <summary>
    /// Watts are not checked against PowerRange before sending.
    /// </summary>
    public Task<ControlPointResult?> SetPowerAsync(int watts) =>
        SendAsync(FtmsControl.SetTargetPower((short)watts), $"ERG {watts} W");

    /// <summary>
    /// Sends the grade with wind speed 0, a rolling coefficient of 0.004 and a wind coefficient of
    /// 0.51.
    /// </summary>
    public Task<ControlPointResult?> SetGradeAsync(double percent) =>
        SendAsync(FtmsControl.SetSimulation(percent, 0d, 0.004, 0.51), $"Stigning {percent:0.0}%");

    /// <summary>Simulation med stigning, rullemodstand (Crr) og vindmodstand.</summary>
    public Task<ControlPointResult?> SetSimulationAsync(double gradePercent, double crr, double windCoefficient) =>
        SendAsync(FtmsControl.SetSimulation(gradePercent, 0d, crr, windCoefficient),
            $"Simulation {gradePercent:0.0}% crr {crr:0.0000} cw {windCoefficient:0.00}");

    /// <summary>
    /// Sends Reset only when control was established, and ignores its result.
    /// </summary>
    public async Task ReleaseAsync()
    {
        if (_controlPoint != null)
            await SendAsync(FtmsControl.Reset(), "Reset");
    }

    /// <summary>
    /// Only closes the link and sends no Reset, so call ReleaseAsync first to hand control back to
    /// the trainer.
    /// </summary>
    public void Dispose() => _link.Dispose();
}
