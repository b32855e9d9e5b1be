using PelveRen.Devices;

namespace PelveRen.Tests;

/// <summary>A radio for the tests: the devices it is given, found on every scan.</summary>
sealed class FakeBle(params (SeenDevice Device, FakeLink Link)[] devices) : IBlePlatform
{
    public Task<Dictionary<string, SeenDevice>> ScanAsync(TimeSpan timeout,
        Func<IReadOnlyCollection<SeenDevice>, bool>? done = null, Action<SeenDevice>? onInteresting = null) =>
        Task.FromResult(devices.ToDictionary(d => d.Device.Id, d => d.Device));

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
        if (OnWrite?.Invoke(data) is { } answer) Task.Run(() => Notify(answer));
        return Task.FromResult(true);
    }
}
