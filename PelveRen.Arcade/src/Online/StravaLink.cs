using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Online;

/// Talks to the PelveRen server about Strava, using whatever the bike gave it.
///
/// This class is deliberately dumb about HTTP details it doesn't need to know:
/// it never opens a browser (the server hands it back an address and the screen
/// opens that), it never stores a Strava token (it doesn't have one), and every
/// failure comes back as a value rather than an exception, because a network
/// that's down must change messages, never the screen you're on.
public sealed class StravaLink
{
    private readonly SettingsStore _settings;

    public const string KeyPrefix = "strava.";
    private const string LinkKey  = "strava.link";
    private const string AthleteKey = "strava.athlete";
    private const string AutoKey    = "strava.auto";
    // What happens once the SD card finishes a ride - the old bool (auto)
    // becomes one of these. Off is off, Ask asks on the End screen, Post posts.
    private const string AfterKey   = "strava.after";
    // Which ride files have been posted, and to what - file name -> the
    // activity's address, or "" while Strava is still chewing on it. Kept so a
    // ride that went to Strava through the ask never goes twice, and so its
    // End screen can say so. Pruned to the last 500.
    private const string PostedKey = "strava.posted";
    // The cover photo. On by default.
    private const string SavePictureKey = "strava.savePicture";

    // One client for the whole game - sockets are expensive.
    private static readonly HttpClient Shared = new() { Timeout = Timeout.InfiniteTimeSpan };
    private readonly HttpClient        _http;
    private readonly string            _server;

    // The largest cover photo that is sent along with a ride.
    public const int MaxPicture = 1 << 20;

    public StravaLink(SettingsStore settings, string server, HttpMessageHandler? handler = null)
    {
        _settings = settings;
        // Same infinite timeout as the shared client, so a test handler sees the same per-call
        // limits.
        _http = handler is null ? Shared : new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        _server = OnlineConfig.Clean(server);
    }

    /// Who the last ride went up to, or null when nobody has connected.
    public string? Athlete
    {
        get
        {
            var a = _settings.GetString(AthleteKey);
            return !string.IsNullOrEmpty(a) ? a : null;
        }
    }

    public bool Connected => Athlete != null;

    /// What happens once the SD card finishes a ride, on every recorder.
    ///
    /// Falls back on the old strava.auto bool (1 was on) when nothing else was
    /// set; writing this clears the old one, so a card written before this
    /// existed can't quietly keep both answers.
    public StravaAfter After
    {
        // An old strava.auto of true reads as 1 and false as 0. Whatever is stored is clamped to
        // 0..2, so a stray 7 reads as 2 and a -3 as 0.
        get => (StravaAfter)Math.Clamp(_settings.GetInt(AfterKey, _settings.GetBool(AutoKey) ? 1 : 0), 0, 2);
        // Clearing the old key means the strava.auto fallback is never read again once a choice
        // has been written.
        set { _settings.Set(AfterKey, (int)value); _settings.Remove(AutoKey); _settings.Save(); }
    }

    /// The cover photo option.
    public bool SavePicture
    {
        get => _settings.GetBool(SavePictureKey, true);
        set { _settings.Set(SavePictureKey, value); _settings.Save(); }
    }

    /// Posts after each ride, unless someone said no.
    public bool Auto
    {
        get => After == StravaAfter.Post;
        // False always writes Off, even when the setting was Ask, so unticking Auto also removes
        // the ask.
        set => After = value ? StravaAfter.Post : StravaAfter.Never;
    }

    /// Where the ride a file holds went on Strava, or "" when it's there but
    /// Strava hadn't handed back an address yet, or null when it never went.
    public string? PostedAt(string file) =>
        Posted().GetValueOrDefault(Path.GetFileName(file));

    /// Remembers a file's destination. An empty url means Strava accepted it
    /// and is still processing it.
    public void MarkPosted(IEnumerable<string> files, string? url)
    {
        var posted = Posted();
        // A null url is stored as "", which PostedAt reports as accepted but not yet given an
        // address. Entries are keyed by file name only, so the same name in two folders shares one
        // entry.
        foreach (var file in files) posted[Path.GetFileName(file)] = url ?? "";
        _settings.Set(PostedKey, JsonSerializer.Serialize(
            posted.TakeLast(500).ToDictionary(kv => kv.Key, kv => kv.Value)));
        _settings.Save();
    }

    private Dictionary<string, string> Posted()
    {
        try
        {
            // Unreadable or "null" stored JSON counts as nothing posted, and the next MarkPosted
            // overwrites it.
            return JsonSerializer.Deserialize<Dictionary<string, string>>(_settings.GetString(PostedKey, "{}")) ?? new();
        }
        catch (JsonException) { return new(); }
    }

    private string Link
    {
        get
        {
            var link = _settings.GetString(LinkKey);
            // 32 random bytes make 64 hex characters. Any other stored value is replaced, and the
            // server then sees a new link. It is saved before first use so every later request
            // carries the same one.
            if (link is { Length: 64 }) return link;
            link = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
            _settings.Set(LinkKey, link);
            _settings.Save();
            return link;
        }
    }

    /// <summary>
    /// The link is the only credential this bike sends to the server.
    /// </summary>
    private HttpRequestMessage Request(HttpMethod method, string path, HttpContent? content = null) =>
        new(method, _server + path)
        {
            Content = content,
            Headers = { Authorization = new AuthenticationHeaderValue("Bearer", Link) },
        };

    /// <summary>
    /// Linked, so either the caller's token or the deadline cancels. The HttpClient has no timeout
    /// of its own, so this is the only limit on a call.
    /// </summary>
    private static CancellationTokenSource Within(int seconds, CancellationToken cancel = default)
    {
        var cts = CancellationTokenSource.CreateLinkedTokenSource(cancel);
        cts.CancelAfter(TimeSpan.FromSeconds(seconds));
        return cts;
    }

    /// One question, cheap enough to ask every time you enter the Hub: is Strava
    /// offered at all, and is this bike's person connected to it.
    public async Task<StravaStatus?> StatusAsync()
    {
        try
        {
            using var cts = Within(10);
            using var answer = await _http.SendAsync(Request(HttpMethod.Get, "/api/strava/status"), cts.Token);
            if (!answer.IsSuccessStatusCode) return null;
            using var doc = JsonDocument.Parse(await answer.Content.ReadAsStringAsync(cts.Token));
            // A missing enabled or connected field throws KeyNotFoundException, and a non-boolean
            // one throws InvalidOperationException. Both end as null below. A missing athlete is
            // allowed.
            return new(doc.RootElement.GetProperty("enabled").GetBoolean(),
                doc.RootElement.GetProperty("connected").GetBoolean(),
                doc.RootElement.TryGetProperty("athlete", out var who) && who.ValueKind == JsonValueKind.String
                    ? who.GetString() : null);
        }
        // A cancelled or unanswered probe is not a fault: it just means no status.
        catch (Exception e) when (e is HttpRequestException or OperationCanceledException
            or JsonException or KeyNotFoundException or InvalidOperationException)
        { return null; }
    }

    /// Keeps a status seen, so the screens can show who is connected.
    public void Remember(StravaStatus status)
    {
        // When the server has Strava switched off, the stored athlete is left as it was.
        if (!status.Enabled) return;
        // Stored upper-case, the way the screens show it.
        if (status.Connected) _settings.Set(AthleteKey,
            status.Athlete is { Length: > 0 } a ? a.ToUpperInvariant() : "STRAVA");
        else _settings.Remove(AthleteKey);
        _settings.Save();
    }

    /// The address the server wants this bike's browser sent to, or null (no
    /// network, Strava switched off there) - the screen says so rather than
    /// opening a page that can't load.
    public async Task<string?> ConnectUrlAsync(string rider = "")
    {
        try
        {
            using var cts = Within(10);
            // An empty rider still sends "rider=".
            using var answer = await _http.SendAsync(
                Request(HttpMethod.Post, "/api/strava/start?rider=" + Uri.EscapeDataString(rider)),
                cts.Token);
            if (!answer.IsSuccessStatusCode) return null;
            using var doc = JsonDocument.Parse(await answer.Content.ReadAsStringAsync(cts.Token));
            return doc.RootElement.TryGetProperty("url", out var url) && url.ValueKind == JsonValueKind.String
                ? url.GetString() : null;
        }
        catch (Exception e) when (e is HttpRequestException or OperationCanceledException or JsonException)
        { return null; }
    }

    public Task DisconnectAsync()
    {
        // The server is told; the local half (who to greet, and whether
        // rides should still be offered) clears whether or not it answers - a
        // sticky "still connected" after a dead network is a worse place to end
        // up than one failed disconnect.
        var request = Request(HttpMethod.Post, "/api/strava/disconnect");
        // The request above already holds the old link in its header. Removing the link before
        // building it would make Request mint a new one and tell the server about the wrong link.
        _settings.Remove(AthleteKey);
        // And the link, so the next connect starts with a fresh one.
        _settings.Remove(LinkKey);
        // And whatever was agreed last time - a new account on the same bike
        // shouldn't start out inheriting the old person's habit.
        _settings.Remove(AutoKey);
        _settings.Remove(AfterKey);
        // All local clearing happens before the first await, so it is done even if the returned
        // task is never awaited.
        _settings.Save();
        // The returned task completes without throwing on network failure or timeout, and the
        // request is disposed either way.
        return SendAndForget();

        async Task SendAndForget()
        {
            try
            {
                using var cts = Within(15);
                using var answer = await _http.SendAsync(request, cts.Token);
            }
            catch (Exception e) when (e is HttpRequestException or OperationCanceledException) { }
            finally { request.Dispose(); }
        }
    }

    /// Sends a ride to Strava through the server: the ride's file, with its
    /// title, description and optional cover photo in the same request. Never
    /// throws: a network that's down is a state to show, not a crash.
    public async Task<StravaResult> PostAsync(string file, string name, string description,
        byte[]? picture = null, CancellationToken cancel = default)
    {
        try
        {
            // The whole file is read into memory. Read failures land in the IOException and
            // UnauthorizedAccessException catches below.
            var bytes = File.ReadAllBytes(file);
            using var content = new MultipartFormDataContent
            {
                { new ByteArrayContent(bytes), "file", Path.GetFileName(file) },
                { new StringContent(name), "name" },
                { new StringContent(description), "description" },
                // Same name, same ride - so a ride that needed a second try doesn't
                // become two activities on Strava.
                { new StringContent(Path.GetFileNameWithoutExtension(file)), "external_id" },
                // The Hub's sign-in name.
                { new StringContent(_settings.GetString("online.name")), "rider" },
            };
            // An empty photo, or one over 1 << 20 = 1,048,576 bytes, is dropped without a word,
            // and the ride still goes.
            if (picture is { Length: > 0 and <= MaxPicture })
                content.Add(new ByteArrayContent(picture)
                {
                    Headers = { ContentType = new MediaTypeHeaderValue("image/jpeg") },
                }, "picture", "ride.jpg");
            // A cancel from the caller also ends up as "NO CONNECTION" below, not as a separate
            // result.
            using var cts = Within(60, cancel);
            using var answer = await _http.SendAsync(Request(HttpMethod.Post, "/api/strava/upload", content), cts.Token);
            // The body of a failed answer is not read; only the status code reaches the screen.
            if (!answer.IsSuccessStatusCode)
                return new("error", null, $"THE SERVER SAID {(int)answer.StatusCode}");
            using var doc = JsonDocument.Parse(await answer.Content.ReadAsStringAsync(cts.Token));
            // A missing or non-string field reads as "", so an odd reply can give an empty status.
            string Had(string key) => doc.RootElement.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String
                ? v.GetString()! : "";
            var url = Had("url");
            // An empty url or message becomes null.
            return new(Had("status"), url.Length > 0 ? url : null, Had("message") is { Length: > 0 } m ? m : null);
        }
        catch (IOException) { return new("error", null, "COULDN'T READ THE RIDE'S FILE"); }
        catch (UnauthorizedAccessException) { return new("error", null, "COULDN'T READ THE RIDE'S FILE"); }
        catch (Exception e) when (e is HttpRequestException or OperationCanceledException or JsonException)
        { return new("error", null, "NO CONNECTION TO THE SERVER - TRY AGAIN"); }
    }
}
