using System.Globalization;
using System.Text.Json;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// Small key/value store for game and platform settings and all-time scores, saved as JSON.
/// Values are kept as strings.
/// </summary>
public sealed class SettingsStore
{
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    /// <remarks>
    /// Writes run one after another on a background chain, because every write to a
    /// path uses the same ".new" temporary name.
    /// </remarks>
    private static Task _writing = Task.CompletedTask;
    private static readonly object WriteGate = new();

    private readonly string? _path;
    private Dictionary<string, string> _values;

    public SettingsStore(string? path)
    {
        _path = path;
        _values = new Dictionary<string, string>();
        if (path == null) return;
        // Waits at most 5 seconds, then reads whatever the file holds.
        FlushAll();   // a write still queued lands before the file is read
        if (!File.Exists(path)) return;
        try
        {
            // Every value must be a string. One number or boolean fails the whole file, leaving
            // the store empty; a literal null also gives an empty store.
            _values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new();
        }
        catch (JsonException)
        {
            // Corrupt settings resolve to defaults rather than a crash at startup.
        }
    }

    public int GetInt(string key, int fallback = 0) =>
        _values.TryGetValue(key, out var v) && int.TryParse(v, CultureInfo.InvariantCulture, out var n) ? n : fallback;

    public bool GetBool(string key, bool fallback = false) =>
        _values.TryGetValue(key, out var v) && bool.TryParse(v, out var b) ? b : fallback;

    public string GetString(string key, string fallback = "") => _values.TryGetValue(key, out var v) ? v : fallback;

    /// <summary>
    /// Set only changes memory; nothing reaches disk until Save.
    /// </summary>
    public void Set(string key, string value) => _values[key] = value;
    public void Set(string key, int value) => _values[key] = value.ToString(CultureInfo.InvariantCulture);
    public void Set(string key, bool value) => _values[key] = value.ToString();
    public void Remove(string key) => _values.Remove(key);

    /// <summary>Every key, for exporting a rider between machines.</summary>
    public Dictionary<string, string> All() => new(_values);

    /// <summary>Replaces everything and writes through, for importing a rider.</summary>
    public void ReplaceAll(IReadOnlyDictionary<string, string> values)
    {
        // Keys missing from the imported values are removed, not kept.
        _values.Clear();
        foreach (var (key, value) in values) _values[key] = value;
        Save();
    }

    public void Save()
    {
        // Never a crash or a hang over persistence: a failed read yields the default, a failed write is retried next change.
        if (_path == null) return;
        var path = _path;
        // Serialised now, on the caller's thread, so later Set calls cannot change what the queued
        // write saves.
        var json = JsonSerializer.Serialize(_values, Indented);
        // Under the lock no two callers can chain onto the same task and drop a write.
        lock (WriteGate)
            _writing = _writing.ContinueWith(_ =>
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
                    var temp = path + ".new";
                    File.WriteAllText(temp, json);
                    // Replaces the file in one move, so a reader sees either the old or the new
                    // settings.
                    File.Move(temp, path, overwrite: true);   // atomic: a crash mid-write cannot corrupt the settings
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // Best effort: settings are not game-critical and will be rewritten on the next change.
                }
            }, TaskScheduler.Default);
    }

    public void Delete()
    {
        // Memory is emptied at once. The file goes only after every write queued before this call.
        _values.Clear();
        if (_path == null) return;
        var path = _path;
        lock (WriteGate)
            _writing = _writing.ContinueWith(_ =>
            {
                try { File.Delete(path); File.Delete(path + ".new"); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // Best effort, as with Save.
                }
            }, TaskScheduler.Default);
    }

    /// <summary>Waits for every queued write. For shutdown and anywhere else that
    /// needs the file to be what the store now claims; bounded, because a stalled
    /// file system must not turn quitting the game into a hang.</summary>
    public static void FlushAll()
    {
        Task pending;
        lock (WriteGate) pending = _writing;
        // A timeout returns without cancelling; the queued writes keep running in the background.
        try { pending.Wait(TimeSpan.FromSeconds(5)); }
        catch (AggregateException) { }
    }
}
