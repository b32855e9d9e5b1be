/*
 * Models a GATT characteristic by UUID and combinable property flags, with async read, value
 * subscription and writes that report success.
 */
namespace PelveRen.Devices;

[Flags]
public enum GattProperties
{
    None = 0, Read = 1, Write = 2, WriteWithoutResponse = 4, Notify = 8, Indicate = 16,
}

public interface IGattCharacteristic
{
    Guid Uuid { get; }
    GattProperties Properties { get; }
    Task<byte[]?> ReadAsync();
    Task<bool> SubscribeAsync(Action<byte[]> onValue);
    Task<bool> WriteAsync(byte[] data, bool preferWithoutResponse = false);
}
