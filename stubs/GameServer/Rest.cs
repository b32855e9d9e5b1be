// Stands in for the game's score database: PostgREST-style inserts and RPCs under /rest/v1 (scores, rides, riders, rider transfers).
using System.Security.Cryptography;
using System.Text.Json;

namespace PelveRen.GameServer;

/// <summary>A refusal in PostgREST's shape: a status, a code and a message.</summary>
sealed class Refused(int status, string code, string message) : Exception(message)
{
    public IResult Answer => Results.Json(new { code, message = Message, details = (string?)null, hint = (string?)null }, statusCode: status);
}

/// <summary>The arguments of one RPC, named as the client sends them (p_…).</summary>
sealed class Args(JsonElement root)
{
    JsonElement? Get(string name) =>
        root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out var v) && v.ValueKind != JsonValueKind.Null ? v : null;
    JsonElement Need(string name) => Get(name) ?? throw new Refused(400, "22023", $"{name} is required");
    /// <summary>An absent, null or empty text is null.</summary>
    public string? Text(string name) => Get(name)?.GetString() is { Length: > 0 } text ? text : null;
    public string Str(string name) => Need(name).GetString()!;
    public int Int(string name) => Need(name).GetInt32();
    public long Long(string name) => Need(name).GetInt64();
    public Guid Id(string name) => Need(name).GetGuid();
    public DateTimeOffset When(string name) => Need(name).GetDateTimeOffset();
    public List<Guid> Ids(string name) => Need(name).EnumerateArray().Select(e => e.GetGuid()).ToList();
}

/// <summary>A score as the client inserts it.</summary>
record ScoreRow(Guid Id, string Game, string Category, Guid PlayerId, string Name, string? GroupCode, int Score,
    bool LowerIsBetter, int? AvgWatts, int? Ftp, int? PctFtp, string? Team, string? AppVersion, DateTimeOffset CreatedAt);

/// <summary>A ride as the client inserts it.</summary>
record RideRow(Guid Id, Guid PlayerId, string Name, string? GroupCode, string Game, int Seconds, int Kj, int? AvgWatts, DateTimeOffset CreatedAt);

static class Rest
{
    /// <summary>Replies are arrays of snake_case rows.</summary>
    public static readonly JsonSerializerOptions Snake = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    /// <summary>Checks the key, reads the body and turns a refusal or a mistyped value into PostgREST's answer.</summary>
    static async Task<IResult> Guarded(HttpRequest request, Func<JsonElement, string?, IResult> work)
    {
        // The anon key rides in apikey; a Bearer, where one comes, is that same key.
        if (request.Headers["apikey"].ToString() is not { Length: > 0 } key)
            return new Refused(401, "PGRST301", "No API key found in request").Answer;
        // A Bearer is accepted only when it is literally "Bearer " followed by the apikey string.
        // PostgREST instead verifies the Bearer as a signed JWT, so a token PostgREST would accept
        // can be refused here.
        if (request.Headers.Authorization.ToString() is { Length: > 0 } auth && auth != "Bearer " + key)
            return new Refused(401, "PGRST301", "JWT invalid").Answer;
        try
        {
            using var body = await JsonDocument.ParseAsync(request.Body);
            var secret = request.Headers["X-Player-Secret"].ToString();
            return work(body.RootElement, secret.Length > 0 ? secret : null);
        }
        catch (Refused refused) { return refused.Answer; }
        catch (Exception e) when (e is JsonException or InvalidOperationException or FormatException)
        {
            return new Refused(400, "22P02", e.Message).Answer;
        }
    }

    /// <summary>
    /// The Prefer header is never read, so every insert answers 201 with no body, whereas PostgREST
    /// returns the inserted rows under return=representation. The body must be one JSON object. An
    /// array, which PostgREST inserts as several rows, fails deserialization here and comes back
    /// 400 with 22P02.
    /// </summary>
    public static Task<IResult> Insert(Db db, HttpRequest request, string table) => Guarded(request, (row, secret) =>
    {
        lock (db.Gate)
            switch (table)
            {
                case "scores":
                    // System.Text.Json silently drops properties that match no record member,
                    // whereas PostgREST refuses a column the table does not have.
                    var score = row.Deserialize<ScoreRow>(Snake)!;
                    if (score.Id == Guid.Empty || score.PlayerId == Guid.Empty || score.Game is null || score.Category is null || score.Name is null)
                        throw new Refused(400, "23502", "null value in a column of \"scores\" that must have one");
                    db.Claim(score.PlayerId, secret);
                    if (!db.Scores.TryAdd(score.Id, score.CreatedAt == default ? score with { CreatedAt = DateTimeOffset.UtcNow } : score))
                        throw new Refused(409, "23505", "duplicate key value violates unique constraint \"scores_pkey\"");
                    break;
                case "rides":
                    var ride = row.Deserialize<RideRow>(Snake)!;
                    if (ride.Id == Guid.Empty || ride.PlayerId == Guid.Empty || ride.Game is null || ride.Name is null)
                        throw new Refused(400, "23502", "null value in a column of \"rides\" that must have one");
                    db.Claim(ride.PlayerId, secret);
                    if (!db.Rides.TryAdd(ride.Id, ride.CreatedAt == default ? ride with { CreatedAt = DateTimeOffset.UtcNow } : ride))
                        throw new Refused(409, "23505", "duplicate key value violates unique constraint \"rides_pkey\"");
                    break;
                default:
                    throw new Refused(404, "PGRST205", $"Could not find the table 'public.{table}' in the schema cache");
            }
        // return=minimal: no row comes back.
        return Results.StatusCode(201);
    });

    public static Task<IResult> Call(Db db, HttpRequest request, string function) => Guarded(request, (body, secret) =>
    {
        var a = new Args(body);
        var now = DateTimeOffset.UtcNow;
        object? answer;
        lock (db.Gate)
            answer = function switch
            {
                "set_country" => db.SetCountry(a, secret),
                "set_avatar" => db.SetAvatar(a, secret),
                "avatars" => db.AvatarsOf(a),
                "leaderboard" => db.Leaderboard(a, now),
                "player_rank" => db.PlayerRank(a, now),
                "training_leaderboard" => db.Training(a, now),
                "transfer_start" => db.TransferStart(a, now),
                "transfer_part" => db.TransferPart(a),
                "transfer_finish" => db.TransferFinish(a, now),
                "transfer_put" => db.TransferPut(a, now),
                "transfer_get" => db.TransferGet(a, now),
                "live_schedule" => db.LiveSchedule(a, now),
                "live_join" => db.LiveJoin(a, now),
                "live_heartbeat" => db.LiveHeartbeat(a, now),
                "live_leave" => db.LiveLeave(a, now),
                "party_ping" => db.PartyPing(a, now),
                "party_start" => db.PartyStart(a, now),
                "party_track_state" => db.PartyTrackState(a, now),
                "track_schedule" => db.TrackSchedule(a, now),
                "track_signup" => db.TrackSignup(a, now),
                "track_find" => db.TrackFind(a, now),
                "track_leave" => db.TrackLeave(a),
                _ => throw new Refused(404, "PGRST202", $"Could not find the function public.{function} in the schema cache"),
            };
        // A function that returns nothing answers 204, as PostgREST does for void.
        return answer is null ? Results.NoContent() : Results.Json(answer, Snake);
    });
}

/// <summary>Everything the stand-in holds, in memory; every member is used under <see cref="Gate"/>.</summary>
sealed partial class Db
{
    public readonly object Gate = new();
    public readonly Dictionary<Guid, ScoreRow> Scores = [];
    public readonly Dictionary<Guid, RideRow> Rides = [];
    /// <summary>The secret each rider first wrote with: another one is another device.</summary>
    readonly Dictionary<Guid, string> _secrets = [];
    readonly Dictionary<Guid, string> _countries = [], _avatars = [];
    public readonly Dictionary<string, int> AdsSeen = [];
    /// <summary>Strava links (the device's Bearer token) and the athlete each is connected as.</summary>
    public readonly Dictionary<string, string> Strava = [];

    public void Claim(Guid player, string? secret)
    {
        if (secret is null) throw new Refused(401, "42501", "a rider's writes carry its secret");
        if (_secrets.TryAdd(player, secret) || _secrets[player] == secret) return;
        throw new Refused(403, "42501", "this rider is claimed on another device");
    }

    public string? Country(Guid player) => _countries.GetValueOrDefault(player);

    public object? SetCountry(Args a, string? secret)
    {
        var player = a.Id("p_player");
        Claim(player, secret);
        if (a.Text("p_country") is { } country) _countries[player] = country; else _countries.Remove(player);
        return null;
    }

    public object? SetAvatar(Args a, string? secret)
    {
        var player = a.Id("p_player");
        Claim(player, secret);
        if (a.Text("p_avatar") is { } avatar) _avatars[player] = avatar; else _avatars.Remove(player);
        return null;
    }

    public object AvatarsOf(Args a) => a.Ids("p_players").Distinct().Where(_avatars.ContainsKey)
        .Select(p => new { PlayerId = p, Avatar = _avatars[p] }).ToList();

    // ---------------------------------------------------------------
    // Boards
    // ---------------------------------------------------------------

    /// <summary>The start of a period, in UTC: today, this week from Monday, or ever.</summary>
    static DateTimeOffset Since(string? period, DateTimeOffset now) => period switch
    {
        "day" => new DateTimeOffset(now.UtcDateTime.Date, TimeSpan.Zero),
        "week" => new DateTimeOffset(now.UtcDateTime.Date.AddDays(-(((int)now.UtcDateTime.DayOfWeek + 6) % 7)), TimeSpan.Zero),
        _ => DateTimeOffset.MinValue,
    };

    /// <summary>Each rider's best score on the board in the period, best first.</summary>
    List<ScoreRow> Bests(Args a, DateTimeOffset now)
    {
        var (game, category, since, group) = (a.Str("p_game"), a.Str("p_category"), Since(a.Text("p_period"), now), a.Text("p_group"));
        var rows = Scores.Values.Where(s => s.Game == game && s.Category == category && s.CreatedAt >= since
            && (group is null || s.GroupCode == group)).ToList();
        return rows.GroupBy(s => s.PlayerId).Select(g => g.OrderBy(Key).ThenBy(s => s.CreatedAt).First())
            .OrderBy(Key).ThenBy(s => s.CreatedAt).ToList();
    }

    /// <summary>Smaller is better: times as they are, points negated.</summary>
    static long Key(ScoreRow s) => s.LowerIsBetter ? s.Score : -(long)s.Score;

    public object Leaderboard(Args a, DateTimeOffset now)
    {
        var bests = Bests(a, now);
        return bests.Take(Math.Max(0, a.Int("p_limit"))).Select(s => new
        {
            // Equal scores share a rank.
            Rank = 1 + bests.Count(o => Key(o) < Key(s)), s.PlayerId, s.Name, s.GroupCode, s.Score, s.LowerIsBetter,
            s.AvgWatts, s.Ftp, s.PctFtp, s.Team, s.CreatedAt, Country = Country(s.PlayerId),
        }).ToList();
    }

    /// <summary>The rider's place among everyone's bests, and the rider's own best and entries in the period.</summary>
    public object PlayerRank(Args a, DateTimeOffset now)
    {
        var player = a.Id("p_player");
        var bests = Bests(a, now);
        var (game, category, since, group) = (a.Str("p_game"), a.Str("p_category"), Since(a.Text("p_period"), now), a.Text("p_group"));
        var mine = Scores.Values.Where(s => s.PlayerId == player && s.Game == game && s.Category == category
            && s.CreatedAt >= since && (group is null || s.GroupCode == group)).ToList();
        var best = bests.FirstOrDefault(s => s.PlayerId == player);
        return new[]
        {
            new
            {
                Rank = best is null ? (int?)null : 1 + bests.Count(o => Key(o) < Key(best)), Total = bests.Count,
                Best = best?.Score, Entries = mine.Count, BestEntries = best is null ? 0 : mine.Count(s => s.Score == best.Score),
            },
        };
    }

    /// <summary>Kilojoules, minutes or the run of days ridden up to today, summed from the rides.</summary>
    public object Training(Args a, DateTimeOffset now)
    {
        var (metric, since, group) = (a.Str("p_metric"), Since(a.Text("p_period"), now), a.Text("p_group"));
        var rows = Rides.Values.Where(r => r.CreatedAt >= since && (group is null || r.GroupCode == group))
            .GroupBy(r => r.PlayerId)
            .Select(g => (Player: g.Key, Name: g.MaxBy(r => r.CreatedAt)!.Name, Value: metric switch
            {
                "kj" => g.Sum(r => (long)r.Kj),
                "minutes" => g.Sum(r => (long)r.Seconds) / 60,
                _ => Streak(g.Select(r => DateOnly.FromDateTime(r.CreatedAt.UtcDateTime)).ToHashSet(), DateOnly.FromDateTime(now.UtcDateTime)),
            }))
            .Where(r => r.Value > 0).OrderByDescending(r => r.Value).ThenBy(r => r.Name).ToList();
        return rows.Take(Math.Max(0, a.Int("p_limit"))).Select(r => new
        {
            Rank = 1 + rows.Count(o => o.Value > r.Value), PlayerId = r.Player, r.Name, r.Value, Country = Country(r.Player),
        }).ToList();
    }

    /// <summary>Days in a row with a ride, counted back from today, or from yesterday while today has none yet.</summary>
    static long Streak(HashSet<DateOnly> days, DateOnly today)
    {
        var day = days.Contains(today) ? today : today.AddDays(-1);
        long run = 0;
        while (days.Contains(day)) { run++; day = day.AddDays(-1); }
        return run;
    }

    // ---------------------------------------------------------------
    // Moving riders: uploaded in parts, fetched by a six-character code
    // ---------------------------------------------------------------

    const int PartSize = 32 * 1024, MaxRider = 8_000_000, MaxOneCall = 1_900_000;
    static readonly TimeSpan CodeLasts = TimeSpan.FromMinutes(15);
    const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    sealed record Upload(int Size, DateTimeOffset Until, SortedDictionary<int, byte[]> Parts);
    sealed record Parcel(byte[] Data, DateTimeOffset Until);
    readonly Dictionary<string, Upload> _uploads = [];
    readonly Dictionary<string, Parcel> _parcels = [];

    public object TransferStart(Args a, DateTimeOffset now)
    {
        var size = a.Int("p_size");
        if (size is <= 0 or > MaxRider) throw new Refused(413, "54000", "a rider is 1 to 8000000 bytes");
        foreach (var old in _uploads.Where(u => u.Value.Until < now).Select(u => u.Key).ToList()) _uploads.Remove(old);
        var id = Guid.NewGuid().ToString("N");
        _uploads[id] = new Upload(size, now + CodeLasts, []);
        return new[] { new { Id = id, PartSize } };
    }

    public object? TransferPart(Args a)
    {
        var upload = _uploads.GetValueOrDefault(a.Str("p_upload")) ?? throw new Refused(400, "P0002", "no such upload");
        var index = a.Int("p_index");
        var data = Convert.FromBase64String(a.Str("p_data"));
        // Every part but the last is a whole part, and none runs past the size given at the start.
        if (index < 0 || data.Length > PartSize || (long)index * PartSize + data.Length > upload.Size)
            throw new Refused(400, "22023", "that part doesn't fit the upload");
        upload.Parts[index] = data;
        return null;
    }

    public object TransferFinish(Args a, DateTimeOffset now)
    {
        var id = a.Str("p_upload");
        var upload = _uploads.GetValueOrDefault(id) ?? throw new Refused(400, "P0002", "no such upload");
        var data = upload.Parts.Values.SelectMany(p => p).ToArray();
        if (data.Length != upload.Size || upload.Parts.Keys.Last() != upload.Parts.Count - 1)
            throw new Refused(400, "22023", "parts are missing");
        _uploads.Remove(id);
        return Ticket(data, now);
    }

    public object TransferPut(Args a, DateTimeOffset now)
    {
        var data = Convert.FromBase64String(a.Str("p_data"));
        if (data.Length > MaxOneCall) throw new Refused(413, "54000", "too big for one call");
        return Ticket(data, now);
    }

    object Ticket(byte[] data, DateTimeOffset now)
    {
        foreach (var old in _parcels.Where(p => p.Value.Until < now).Select(p => p.Key).ToList()) _parcels.Remove(old);
        string code;
        do code = string.Concat(Enumerable.Range(0, 6).Select(_ => Letters[RandomNumberGenerator.GetInt32(Letters.Length)]));
        while (_parcels.ContainsKey(code));
        _parcels[code] = new Parcel(data, now + CodeLasts);
        return new[] { new { Code = code, ExpiresAt = now + CodeLasts } };
    }

    /// <summary>One part of the rider behind a code; handing out the last part takes the code.</summary>
    public object TransferGet(Args a, DateTimeOffset now)
    {
        var code = a.Str("p_code").ToUpperInvariant();
        var part = a.Int("p_part");
        if (_parcels.GetValueOrDefault(code) is not { } parcel || parcel.Until < now) return Array.Empty<object>();
        var parts = Math.Max(1, (parcel.Data.Length + PartSize - 1) / PartSize);
        if (part < 0 || part >= parts) return Array.Empty<object>();
        if (part == parts - 1) _parcels.Remove(code);
        var from = part * PartSize;
        return new[] { new { Data = Convert.ToBase64String(parcel.Data, from, Math.Min(PartSize, parcel.Data.Length - from)), Parts = parts } };
    }
}
