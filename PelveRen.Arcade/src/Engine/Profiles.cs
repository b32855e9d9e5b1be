namespace PelveRen.Arcade.Engine;

using PelveRen.Arcade.Online;

// Several riders on one computer. Each rider is their own SettingsStore file — the main one
// keeps the first path's file, the others sit beside it as "<name>.<id>.json" — and each one
// carries its own rider, online account and group. "profiles.json" only lists them and
// remembers which one was last in use.
//
// One rider, always present ("main").
public sealed class Profiles
{
    public const string First = "main";
    private readonly string _path;
    private readonly SettingsStore _index;
    private const string QueueKey = "online.queue";
    private readonly Dictionary<string, SettingsStore> _open = [];

    /// <summary>
    /// The index always sits in the first file's folder as profiles.json. With no path, the index
    /// and every profile store get a null path.
    /// </summary>
    public Profiles(string? firstPath)
    {
        _path = firstPath;
        _index = new SettingsStore(firstPath is null
            ? null : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(firstPath))!, "profiles.json"));
    }

    /// <summary>
    /// Stored comma-joined. A missing list reads as just "main", and empty entries are dropped.
    /// </summary>
    public IReadOnlyList<string> Ids => _index.GetString("list", First)
        .Split(',', StringSplitOptions.RemoveEmptyEntries);
    /// <summary>
    /// An active ID that is no longer listed, for example after Remove, reads as "main".
    /// </summary>
    public string Active => Ids.Contains(_index.GetString("active", First))
        ? _index.GetString("active", First) : First;
    public bool Several => Ids.Count > 1;

    /// <summary>
    /// One store is cached per ID. With a first path of settings.json, "p2" lives in
    /// settings.p2.json.
    /// </summary>
    public SettingsStore Open(string id) => _open.TryGetValue(id, out var s) ? s : _open[id] = new SettingsStore(
        _path is null ? null : id == First ? _path
        : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_path))!, Path.GetFileNameWithoutExtension(_path) + "." + id + ".json"));

    public string Add()
    {
        // Takes the lowest free number from 2, so "main,p2,p4" gets p3.
        var ids = Ids.ToList(); var n = 2; while (ids.Contains($"p{n}")) n++;
        var id = $"p{n}"; ids.Add(id);
        _index.Set("list", string.Join(',', ids)); _index.Save();
        return id;
    }

    public void Remove(string id)
    {
        if (id == First || !Ids.Contains(id)) return;
        // The store is taken before leaving the cache so its file can still be deleted once the
        // index is saved.
        var s = Open(id); _open.Remove(id);
        _index.Set("list", string.Join(',', Ids.Where(x => x != id)));
        if (_index.GetString("active", First) == id) _index.Set("active", First);
        _index.Save(); s.Delete();
    }

    // A brought-in rider goes to the profile holding the same player, else the first empty one,
    // else a new one.
    public string Bring(IReadOnlyDictionary<string, string> rider)
    {
        var id = Target(rider) ?? Add();
        var s = Open(id);
        var values = new Dictionary<string, string>(rider);
        // For the same player, uploads still waiting in the profile are kept next to the rider's own.
        if (s.GetString("online.playerId", "") == (values.GetValueOrDefault("online.playerId", "")))
        {
            // This also runs when both player IDs are empty.
            var own = s.GetString(QueueKey, "");
            if (!string.IsNullOrEmpty(own))
            {
                var saved = OnlineService.LoadQueue(values.GetValueOrDefault(QueueKey, "")!);
                // The rider's entries come first and profile entries with an Id already present
                // are dropped, so [a,b] plus [b,c] gives [a,b,c].
                saved.AddRange(OnlineService.LoadQueue(own).Where(e => saved.All(q => q.Id != e.Id)));
                values[QueueKey] = OnlineService.SerializeQueue(saved);
            }
        }
        s.ReplaceAll(values);
        return id;
    }

    public string? Target(IReadOnlyDictionary<string, string> rider)
    {
        // A rider with a player ID goes back to the profile holding that ID before any empty one.
        var player = rider.GetValueOrDefault("online.playerId", "");
        // An empty ID never matches, and the first listed match wins.
        var exact = player.Length > 0 ? Ids.FirstOrDefault(id => Open(id).GetString("online.playerId", "") == player) : null;
        // Null when no profile is empty, which makes Bring add one.
        return exact ?? Ids.FirstOrDefault(IsEmpty);
    }
    public bool IsEmpty(string id)
    {
        var s = Open(id);
        if (s.GetString("online.name", "").Length > 0) return false;
        // Only setup keys, the graphics level among them, and what the program writes at every start
        // may be present; any other key means the profile is in use.
        string[] setup = ["ride.", "profile.", "goal.", "online.playerId", "online.secret", "online.name", "online.group", "app.drawn", GraphicsDetail.Key];
        return s.All().Keys.All(key => setup.Any(key.StartsWith));
    }
    public void SetActive(string id) { _index.Set("active", id); _index.Save(); }
}
