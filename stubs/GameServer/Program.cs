// Stands in for the game's online server, which can't be had: the score database, the realtime socket and the app's web API, on 127.0.0.1.
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PelveRen.GameServer;

/// <summary>
/// A plain stand-in: rows are kept in memory and every answer is worked out from what was sent.
/// Files live in one data folder (--data, else this project's data/): a release in releases/,
/// banners in ads/, and the rides sent to Strava land in strava/.
/// </summary>
public static partial class Program
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>The server for the given arguments (--urls, --data), built but not started.</summary>
    public static WebApplication Build(params string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        // Only the port is taken from --urls: the stand-in listens on the loopback address alone.
        var port = new Uri((builder.Configuration["urls"] ?? "http://127.0.0.1:5080").Split(';')[0].Replace("*", "localhost").Replace("+", "localhost")).Port;
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var data = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(typeof(Program).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ProjectDir").Value!, "data"));

        var app = builder.Build();
        app.UseWebSockets();
        var db = new Db();
        var realtime = new Realtime();
        app.Map("/realtime/v1/websocket", realtime.Serve);
        app.MapPost("/rest/v1/rpc/{function}", (string function, HttpRequest request) => Rest.Call(db, request, function));
        app.MapPost("/rest/v1/{table}", (string table, HttpRequest request) => Rest.Insert(db, request, table));

        // --- Updates: the newest <platform>-<version>.<ext> of each platform in releases/, notes beside it as .txt.
        var releases = Path.Combine(data, "releases");
        app.MapGet("/api/version", () => Results.Json(Releases(releases).ToDictionary(r => r.Platform, r => (object)new
        {
            version = r.Version, url = "/releases/" + Path.GetFileName(r.File), size = new FileInfo(r.File).Length,
            sha256 = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(r.File))),
            notes = File.Exists(r.Notes) ? File.ReadAllText(r.Notes).Trim() : "",
        })));
        app.MapGet("/releases/{file}", (string file) => Served(releases, file));
        // The download page the game opens where it can't install by itself.
        app.MapGet("/", () => Results.Content("<h1>Downloads</h1>" + string.Concat(Releases(releases).Select(r =>
            $"<p><a href=\"/releases/{WebUtility.HtmlEncode(Path.GetFileName(r.File))}\">{r.Platform} {r.Version}</a></p>"))
            + (Releases(releases).Any() ? "" : "<p>No release is held here.</p>"), "text/html"));

        // --- Ads: every picture in ads/ is a banner, on the track and the road alike.
        var ads = Path.Combine(data, "ads");
        app.MapGet("/api/ads", () => Results.Json(new
        {
            ads = (Directory.Exists(ads) ? Directory.GetFiles(ads) : [])
                .Select(Path.GetFileName).Where(f => Picture().IsMatch(f!)).Order()
                .Select(f => new { id = Path.GetFileNameWithoutExtension(f), image = "/img/" + f, track = true, road = true, weight = 1, name = Path.GetFileNameWithoutExtension(f)!.Replace('_', ' ').Replace('-', ' ').ToUpperInvariant() }),
        }));
        app.MapGet("/img/{file}", (string file) => Served(ads, file));
        app.MapGet("/media/{file}", (string file) => Served(ads, file));
        app.MapPost("/api/ads/seen", async (HttpRequest request) =>
        {
            using var seen = await JsonDocument.ParseAsync(request.Body);
            lock (db.Gate)
                foreach (var id in seen.RootElement.GetProperty("banners").EnumerateArray())
                    db.AdsSeen[id.GetString()!] = db.AdsSeen.GetValueOrDefault(id.GetString()!) + 1;
            return Results.NoContent();
        });

        // --- Strava: the link (the Bearer token) counts as approved as soon as it is started.
        var strava = Path.Combine(data, "strava");
        app.MapGet("/api/strava/status", (HttpRequest request) =>
        {
            lock (db.Gate)
                return Link(request) is not { } link ? Results.Unauthorized()
                    : Results.Json(new { enabled = true, connected = db.Strava.ContainsKey(link), athlete = db.Strava.GetValueOrDefault(link) });
        });
        app.MapPost("/api/strava/start", (HttpRequest request, string? rider) =>
        {
            if (Link(request) is not { } link) return Results.Unauthorized();
            lock (db.Gate) db.Strava[link] = string.IsNullOrWhiteSpace(rider) ? "RIDER" : rider.Trim();
            return Results.Json(new { url = $"{Base(request)}/strava/connected?rider={Uri.EscapeDataString(rider ?? "")}" });
        });
        app.MapGet("/strava/connected", (string? rider) => Results.Content(
            $"<h1>Strava is connected</h1><p>The rides of {WebUtility.HtmlEncode(rider)} go to Strava now. Go back to the game.</p>", "text/html"));
        app.MapPost("/api/strava/disconnect", (HttpRequest request) =>
        {
            if (Link(request) is not { } link) return Results.Unauthorized();
            lock (db.Gate) db.Strava.Remove(link);
            return Results.NoContent();
        });
        app.MapPost("/api/strava/upload", async (HttpRequest request) =>
        {
            bool connected;
            lock (db.Gate) connected = Link(request) is { } link && db.Strava.ContainsKey(link);
            if (!connected) return Results.Unauthorized();
            var form = await request.ReadFormAsync();
            if (form.Files["file"] is not { Length: > 0 } fit) return Results.BadRequest(new { status = "error", message = "NO RIDE FILE" });
            // The external id names the ride, so a second try of the same ride lands on the same file.
            var name = Regex.Replace(form["external_id"].FirstOrDefault() is { Length: > 0 } id ? id : Path.GetFileNameWithoutExtension(fit.FileName), "[^A-Za-z0-9_-]", "_") + ".fit";
            Directory.CreateDirectory(strava);
            await using (var file = File.Create(Path.Combine(strava, name))) await fit.CopyToAsync(file);
            return Results.Json(new { status = "done", url = $"{Base(request)}/strava/rides/{name}" });
        });
        app.MapGet("/strava/rides/{file}", (string file) => Served(strava, file));

        // --- Invites: the page a shared link opens.
        app.MapGet("/join/{code}", (string code, string? from) =>
        {
            code = code.ToUpperInvariant();
            if (!Regex.IsMatch(code, "^[A-Z0-9]{1,16}$")) return Results.NotFound();
            int here;
            lock (db.Gate) here = db.PartyMembers(code, DateTimeOffset.UtcNow).Count;
            return Results.Content($"<h1>Ride with {(from is { Length: > 0 } ? WebUtility.HtmlEncode(from) : "your friends")}</h1>" +
                $"<p>Group code <b>{code}</b>: in the game open RIDE WITH FRIENDS, SET GROUP CODE and type {code}.</p>" +
                $"<p>{here} in the lobby now.</p>", "text/html");
        });
        return app;
    }

    /// <summary>The Strava link this device sends as its Bearer token.</summary>
    static string? Link(HttpRequest request) =>
        request.Headers.Authorization.ToString() is var auth && auth.StartsWith("Bearer ", StringComparison.Ordinal) && auth.Length > 7 ? auth[7..] : null;

    static string Base(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    /// <summary>A file out of one folder, by its bare name.</summary>
    static IResult Served(string folder, string file) =>
        file == Path.GetFileName(file) && File.Exists(Path.Combine(folder, file))
            ? Results.File(Path.Combine(folder, file), file.EndsWith(".png") ? "image/png" : file.EndsWith(".jpg") ? "image/jpeg" : "application/octet-stream")
            : Results.NotFound();

    /// <summary>The newest release of each platform in the folder.</summary>
    static IEnumerable<(string Platform, string Version, string File, string Notes)> Releases(string folder) =>
        (Directory.Exists(folder) ? Directory.GetFiles(folder) : [])
            .Select(f => (File: f, Match: Release().Match(Path.GetFileName(f))))
            .Where(f => f.Match.Success && !f.File.EndsWith(".txt"))
            .GroupBy(f => f.Match.Groups[1].Value)
            .Select(g => g.MaxBy(f => Version.Parse(f.Match.Groups[2].Value)))
            .Select(f => (f.Match.Groups[1].Value, f.Match.Groups[2].Value, f.File,
                Path.Combine(folder, $"{f.Match.Groups[1].Value}-{f.Match.Groups[2].Value}.txt")));

    [GeneratedRegex(@"^([a-z]+)-(\d+\.\d+(?:\.\d+){0,2})\.")]
    private static partial Regex Release();

    [GeneratedRegex(@"^[A-Za-z0-9_\-]{1,40}\.(jpg|png)$")]
    private static partial Regex Picture();
}
