/*
 * Adapts a WinRT GATT characteristic to IGattCharacteristic, translating its property flags into
 * GattProperties and exposing read, subscribe and write operations. Payloads pass through Bytes in
 * both directions. Subscribing records the characteristic in the link's Subscribed collection
 * before enabling notifications on the device.
 */
using System;
using System.Threading.Tasks;
using PelveRen.Devices;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace PelveRen.Bluetooth;

internal sealed class WinRtCharacteristic(WinRtLink link, GattCharacteristic c) : IGattCharacteristic
{
    public Guid Uuid => c.Uuid;

    public GattProperties Properties
    {
        get
        {
            var w = c.CharacteristicProperties;
            // Starts with no flags; only the five flags tested below are carried over, and any
            // other WinRT property bits are dropped.
            GattProperties p = 0;
            if (w.HasFlag(GattCharacteristicProperties.Read)) p |= GattProperties.Read;
            if (w.HasFlag(GattCharacteristicProperties.Write)) p |= GattProperties.Write;
            if (w.HasFlag(GattCharacteristicProperties.WriteWithoutResponse)) p |= GattProperties.WriteWithoutResponse;
            if (w.HasFlag(GattCharacteristicProperties.Notify)) p |= GattProperties.Notify;
            if (w.HasFlag(GattCharacteristicProperties.Indicate)) p |= GattProperties.Indicate;
            return p;
        }
    }

    public async Task<byte[]?> ReadAsync()
    {
        // Uncached makes the read go to the device rather than the system cache; any non-success
        // status yields null.
        var r = await c.ReadValueAsync(BluetoothCacheMode.Uncached);
        return r.Status == GattCommunicationStatus.Success ? Bytes.Of(r.Value) : null;
    }

    public async Task<bool> SubscribeAsync(Action<byte[]> onValue)
    {
        // Notify is chosen when both are supported; with neither, the method returns false before
        // attaching any handler.
        var cccd = Properties.HasFlag(GattProperties.Notify) ? GattClientCharacteristicConfigurationDescriptorValue.Notify
            : Properties.HasFlag(GattProperties.Indicate) ? GattClientCharacteristicConfigurationDescriptorValue.Indicate
            : GattClientCharacteristicConfigurationDescriptorValue.None;
        if (cccd == GattClientCharacteristicConfigurationDescriptorValue.None) return false;

        // The handler and link registration stay in place even if the descriptor write below
        // fails, and each successful call adds another handler.
        c.ValueChanged += (_, e) => onValue(Bytes.Of(e.CharacteristicValue));
        link.Subscribed.Add(c);
        var status = await c.WriteClientCharacteristicConfigurationDescriptorAsync(cccd);
        return status == GattCommunicationStatus.Success;
    }

    public async Task<bool> WriteAsync(byte[] data, bool preferWithoutResponse = false)
    {
        var r = await c.WriteValueWithResultAsync(Bytes.ToBuffer(data),
            Properties.UseWriteWithoutResponse(preferWithoutResponse)
                ? GattWriteOption.WriteWithoutResponse : GattWriteOption.WriteWithResponse);
        return r.Status == GattCommunicationStatus.Success;
    }
}
