/*
 * Copies bytes between WinRT IBuffer and managed arrays using DataReader and DataWriter,
 * transferring the buffer's full length in each direction.
 */
using Windows.Storage.Streams;

namespace PelveRen.Bluetooth;

public static class Bytes
{
    public static byte[] Of(IBuffer buffer)
    {
        var bytes = new byte[buffer.Length];
        using var reader = DataReader.FromBuffer(buffer);
        reader.ReadBytes(bytes);
        return bytes;
    }

    public static IBuffer ToBuffer(byte[] data)
    {
        using var writer = new DataWriter();
        writer.WriteBytes(data);
        return writer.DetachBuffer();
    }
}
