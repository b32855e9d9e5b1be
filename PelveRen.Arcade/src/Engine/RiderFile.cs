using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// Moves a rider between machines as one small file.
/// </summary>
/// <remarks>
/// The file carries every setting of the rider except the Strava keys.
/// <para>The file can be gzipped with <see cref="Pack"/>. Reading accepts both packed
/// and plain JSON, with or without a byte-order mark.</para>
/// </remarks>
public static class RiderFile
{
    public const string Extension = ".fitrace";
    public const string PlayerKey = "online.playerId";
    public const string NameKey = "online.name";

    private const string App = "FitRace";
    private const int Version = 1;
    // Bounds a forged gzip, which can expand by about a thousand times.
    private const int MaxUnpacked = 32 << 20;

    /// <summary>Writes a plain-JSON copy; pack it for sharing.</summary>
    public static byte[] Export(SettingsStore rider) => JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object?>
    {
        ["app"] = App,
        ["version"] = Version,
        ["exported"] = DateTimeOffset.UtcNow.ToString("O"),
        // The Strava key belongs to the machine that signed in.
        ["rider"] = rider.All().Where(kv => !kv.Key.StartsWith("strava.", StringComparison.Ordinal)).ToDictionary(),
    }, new JsonSerializerOptions { WriteIndented = true });

    /// <summary>A filesystem-safe default name for the export dialog.</summary>
    public static string FileName(SettingsStore rider)
    {
        // Keeps only ASCII letters and digits, so "Rider 7!" becomes "Rider7". A name with none of
        // these falls back to "rider". The date is local, not UTC.
        var name = new string((rider.GetString(NameKey, "")).Where(char.IsAsciiLetterOrDigit).ToArray());
        return $"FitRace-{(name.Length > 0 ? name : "rider")}-{DateTime.Now:yyyy-MM-dd}{Extension}";
    }

    /// <summary>Reads either a packed file or plain JSON, and refuses anything that is not a rider with a player id.</summary>
    public static Dictionary<string, string> Read(byte[] data)
    {
        // Gzip files start with the bytes 0x1f 0x8b. They are unpacked first, so the
        // byte-order-mark check below sees the unpacked JSON.
        if (data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b) data = Unpack(data);
        ReadOnlyMemory<byte> json = data;
        // Skips a UTF-8 byte-order mark so a file saved with one still parses.
        if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) json = json[3..];

        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // The "app" field must be exactly the string "FitRace" and "rider" must be an object.
            // Anything else is refused with the same message as malformed JSON.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("app", out var app) || app.ValueKind != JsonValueKind.String || app.GetString() != App
                || !root.TryGetProperty("rider", out var rider) || rider.ValueKind != JsonValueKind.Object)
                throw new FormatException("THAT ISN'T A FITRACE RIDER");

            var values = new Dictionary<string, string>();
            // Only string values are kept: numbers, booleans and nested objects in "rider" are
            // dropped without error.
            foreach (var prop in rider.EnumerateObject())
                if (prop.Value.ValueKind == JsonValueKind.String) values[prop.Name] = prop.Value.GetString()!;
            // An otherwise valid file without a player id is still refused.
            if (!values.ContainsKey(PlayerKey)) throw new FormatException("THAT RIDER HAS NO PLAYER ID");
            return values;
        }
        catch (JsonException) { throw new FormatException("THAT ISN'T A FITRACE RIDER"); }
    }

    /// <summary>Gzip of <paramref name="file"/>.</summary>
    public static byte[] Pack(byte[] file)
    {
        using var output = new MemoryStream();
        // The inner using closes the gzip stream before ToArray, which writes the gzip footer.
        // Reading the buffer inside that block would give a truncated file.
        using (var gzip = new GZipStream(output, CompressionLevel.SmallestSize)) gzip.Write(file);
        return output.ToArray();
    }

    private static byte[] Unpack(byte[] packed)
    {
        try
        {
            using var gzip = new GZipStream(new MemoryStream(packed), CompressionMode.Decompress);
            using var output = new MemoryStream();
            var buffer = new byte[81920];
            for (int read; (read = gzip.Read(buffer)) > 0;)
            {
                // Checked before each write, so the output never grows past 32 MiB (33,554,432
                // bytes).
                if (output.Length + read > MaxUnpacked)
                    throw new FormatException("THAT ISN'T A FITRACE RIDER");
                output.Write(buffer, 0, read);
            }
            return output.ToArray();
        }
        catch (InvalidDataException) { throw new FormatException("THAT ISN'T A FITRACE RIDER"); }
    }

    /// <summary>The display name, falling back to a generic one.</summary>
    public static string NameOf(IReadOnlyDictionary<string, string> rider) =>
        rider.GetValueOrDefault(NameKey) is { Length: > 0 } name ? name : "RIDER";
}
