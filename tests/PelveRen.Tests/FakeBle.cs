/*
 * Fakes the Bluetooth layer and the hub for tests. FakeBle hands a BikeHub fixed devices, each
 * paired with a FakeLink whose services hold FakeCharacteristics. A characteristic records every
 * write, may answer it through OnWrite as a later notification, and lets a test notify its one
 * subscriber directly. TestHub stands in for the hub itself: it records the grades and ERG watts
 * asked of it and hands out pad events a test pushed.
 */
using PelveRen.Core;
using PelveRen.Devices;

namespace PelveRen.Tests;

/// <summary>A radio for the tests: the devices it is given, found on every scan.</summary>
sealed class FakeBle(params (SeenDevice Device, FakeLink Link)[] devices) : IBlePlatform
{
    /// <summary>
    /// Ignores the timeout and both callbacks, and returns every given device at once, keyed by Id.
    /// Two devices with the same Id make ToDictionary throw.
    /// </summary>
    public Task<Dictionary<string, SeenDevice>> ScanAsync(TimeSpan timeout,
        Func<IReadOnlyCollection<SeenDevice>, bool>? done = null, Action<SeenDevice>? onInteresting = null) =>
        Task.FromResult(devices.ToDictionary(d => d.Device.Id, d => d.Device));

    /// <summary>
    /// The device is matched with ==, and a device that wasn't given makes First throw.
    /// </summary>
    public Task<IGattLink> ConnectAsync(SeenDevice device) =>
        Task.FromResult<IGattLink>(devices.First(d => d.Device == device).Link);
}

sealed class FakeLink(Dictionary<Guid, FakeCharacteristic[]> services) : IGattLink
{
    public bool IsConnected => true;
    public IReadOnlyList<Guid> Services => [.. services.Keys];
    public Task<IReadOnlyList<IGattCharacteristic>> CharacteristicsAsync(Guid service) =>
        Task.FromResult<IReadOnlyList<IGattCharacteristic>>(services.GetValueOrDefault(service) ?? []);
    public void Dispose() { }
}

/// <summary>Answers writes through <see cref="OnWrite"/> and notifies through <see cref="Notify"/>.</summary>
sealed class FakeCharacteristic(Guid uuid, GattProperties properties, byte[]? value = null) : IGattCharacteristic
{
    /// <summary>
    /// Holds only one subscriber: a later SubscribeAsync replaces it, and a Notify before any
    /// subscription is dropped.
    /// </summary>
    Action<byte[]>? _subscriber;
    public Guid Uuid => uuid;
    public GattProperties Properties => properties;
    public Func<byte[], byte[]?>? OnWrite { get; set; }
    public List<byte[]> Written { get; } = [];
    public Task<byte[]?> ReadAsync() => Task.FromResult(value);
    public Task<bool> SubscribeAsync(Action<byte[]> onValue) { _subscriber = onValue; return Task.FromResult(true); }
    public void Notify(byte[] data) => _subscriber?.Invoke(data);
    public Task<bool> WriteAsync(byte[] data, bool preferWithoutResponse = false)
    {
        lock (Written) Written.Add(data);
        // The answer is notified from Task.Run, so it reaches the subscriber on another thread,
        // possibly after WriteAsync has returned. A null answer notifies nothing.
        if (OnWrite?.Invoke(data) is { } answer) Task.Run(() => Notify(answer));
        return Task.FromResult(true);
    }
}

/// <summary>The arcade's hub in the tests: no trainer's power (so the demo watts ride), every
/// resistance the games ask for, and the controller's buttons a test pushes.</summary>
sealed class TestHub : IBikeHub
{
    readonly Queue<PadEvent> _events = new();
    public List<double> Grades { get; } = [];
    public List<int> Ergs { get; } = [];
    public void Push(params PadEvent[] events) { foreach (var e in events) _events.Enqueue(e); }
    public bool TryReadPadEvent(out PadEvent e) => _events.TryDequeue(out e);
    public string TrainerStatus => "";
    public string ControllerStatus => "";
    public bool TrainerConnected => false;
    public bool ControllerConnected => false;
    public int? ControllerBatteryPercent => null;
    public string? ControllerFirmware => null;
    public int? PowerW => null;
    public double? CadenceRpm => null;
    public int? HeartRateBpm => null;
    public string? HeartRateMonitor => null;
    public bool ControllerSteersWithPaddles => false;
    public IReadOnlyList<string> Events => [];
    public int EventsNoted => 0;
    public string? TrainerProtocol => null;
    /// <summary>
    /// Reports itself controllable while TrainerConnected stays false, so games send resistance
    /// without a trainer.
    /// </summary>
    public bool TrainerControllable => true;
    public float PaddleLeft => 0;
    public float PaddleRight => 0;
    public void SearchAgain() { }
    /// <summary>
    /// Only the grade is recorded: crr and windCoefficient are ignored.
    /// </summary>
    public void SetSimulation(double gradePercent, double crr = 0.004, double windCoefficient = 0.51) => Grades.Add(gradePercent);
    public void SetErg(int watts) => Ergs.Add(watts);
}
