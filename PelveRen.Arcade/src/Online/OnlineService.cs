using System.Collections.Concurrent;
using System.Threading.Tasks;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;

namespace PelveRen.Arcade.Online;

/// <summary>
/// Talks to PelveRen online. Submissions are fire-and-forget and go into a queue that is saved in
/// your settings, so a power cut or a network problem loses nothing. Everything here is asynchronous
/// and all accounting only happens back on the game loop thread.
/// </summary>
public sealed class OnlineService
{
    private const string QueueKey = "online.queue";
    private const int MaxQueue = 200;

    private readonly SettingsStore _settings;
    private readonly SupabaseClient? _client;
    private readonly List<QueuedEntry> _queue;
    private Task? _sending;
    private QueuedEntry? _sendingEntry;
    private double _retryAt;
    private int _failures;
    private double _now;
    private bool _claimedToTell;
    private const string CountrySentKey = "profile.countrySent";
    private Task? _countryCall;
    private double _countryRetry;
    private const string AvatarSentKey = "profile.avatarSent";
    private Task? _avatarCall;
    private string? _avatarMarked;
    private double _avatarRetry;
    public const int MaxRiderToMove = 8000000;

    public PlayerProfile Profile { get; }
    public Avatars Avatars { get; } = new();
    public bool Enabled => _client != null;
    public bool Failing => _failures > 0;
    /// <summary>True when the server has switched this name to a different device. Everything stays
    /// read-only until you either claim it back (same secret) or pick another name.</summary>
    public bool Claimed { get; private set; }

    /// <summary>Sends from a rider that is claimed on another device fail without a word, so this
    /// says it once, at the moment it becomes clear.</summary>
    public string? TakeClaimedNotice()
    {
        if (!_claimedToTell) return null;
        _claimedToTell = false;
        return "THIS RIDER IS ON ANOTHER DEVICE. MOVE IT HERE WITH A CODE FROM THERE, OR START A NEW RIDER (PROFILE › RIDERS)";
    }

    private void NoteClaimed()
    {
        // The notice is raised only when Claimed first turns true, so it is shown once per
        // session.
        if (!Claimed) _claimedToTell = true;
        Claimed = true;
    }
    public int Queued => _queue.Count;
    public string Server { get; }

    /// <summary>The named server (dev or prod) if it is configured, otherwise the shipped default.</summary>
    public OnlineService(SettingsStore settings, SupabaseClient? client = null, string? server = null)
    {
        _settings = settings;
        Server = OnlineConfig.ServerFor(server);
        // Realtime runs on the same project as the API, so it starts from the same address.
        RealtimeUrl = Server;
        // Without an anonymous key no client is made, so Enabled is false and every call below
        // returns empty or null.
        _client = client ?? (OnlineConfig.AnonKey.Length > 0
            ? new SupabaseClient(Server, OnlineConfig.AnonKey)
            : null);
        Profile = new PlayerProfile(settings);
        // The secret is set before any call, so every request carries it.
        if (_client != null) _client.PlayerSecret = Profile.Secret;
        _queue = LoadQueue(settings.GetString(QueueKey, ""));
    }

    /// <summary>
    /// Order matters: claimed outranks failing, and failing outranks the pending count.
    /// </summary>
    public string Status => !Enabled ? "ONLINE OFF"
        : Profile.HasName ? Claimed ? "RIDER CLAIMED ON ANOTHER DEVICE"
        : Failing ? $"OFFLINE ({_queue.Count} WAITING)"
        : _queue.Count > 0 ? $"SENDING {_queue.Count}..."
        : $"ONLINE AS {Profile.Name}"
        : "ONLINE: SET YOUR NAME";

    /// <summary>Queues a finished round for sending and returns the object the scores screen watches.</summary>
    public SubmittedRound Submit(RoundReport report)
    {
        // Rounds refused here are never queued, and their message is final.
        if (!Enabled) return new SubmittedRound { Report = report, NotSent = "ONLINE OFF" };
        if (!OnlineRules.RealWatts(report.Riders))
            return new SubmittedRound { Report = report, NotSent = "DEMO WATTS - NOT SENT ONLINE" };

        QueuedEntry? score = null;
        if (report.Category is { } category && Leaderboards.Find(report.Game)?.Category(category) is { } board)
        {
            score = new QueuedEntry
            {
                Kind = QueuedEntry.ScoreKind, Game = report.Game, Category = category, Score = report.Score,
                LowerIsBetter = board.LowerIsBetter, AvgWatts = report.AverageWatts, Ftp = report.Ftp,
                PctFtp = RoundReports.PctFtp(report), Team = report.Team, PlayedAt = report.PlayedAt,
            };
            Enqueue(score);
        }

        // Rides shorter than 60 seconds are not queued at all.
        bool counted = report.Ride is { Elapsed: >= OnlineRules.MinRideSeconds };
        if (counted)
            Enqueue(new QueuedEntry
            {
                Kind = QueuedEntry.RideKind, Game = report.Game, PlayedAt = report.PlayedAt,
                Seconds = (int)Math.Round(report.Ride!.Elapsed), Kj = (int)Math.Round(report.Ride.KiloJoules),
                AvgWatts = (int)Math.Round(report.Ride.Average),
            });

        SaveQueue();
        // A fresh submission cancels any backoff wait and is tried at the next Update. The failure
        // count is kept, so Failing stays true until a send succeeds.
        _retryAt = 0;

        var round = new SubmittedRound
        {
            Report = report,
            ScoreId = score?.Id,
            NotSent = score != null ? null : report.NotRanked ?? (counted ? null : "NOT RANKED"),
        };
        _watching.Add(round);
        return round;
    }

    private void Enqueue(QueuedEntry entry)
    {
        _queue.Add(entry);
        // Past 200 entries the oldest is dropped for good, so a long time offline keeps only the
        // newest rounds and rides.
        if (_queue.Count > MaxQueue) _queue.RemoveAt(0);
    }

    private readonly List<SubmittedRound> _watching = [];

    public void Update(double now)
    {
        _now = now;
        if (_client == null) return;

        var sending = _sending;
        if (sending != null && sending.IsCompleted)
        {
            // The entry is captured before the fields are cleared below.
            var entry = _sendingEntry!;
            if (sending.Exception?.InnerException is OnlineException claimed && claimed.Claimed) NoteClaimed();

            // A permanent rejection (name taken at that moment, etc.) is dropped rather than retried
            // forever; the server deduplicates the inserts that did go through, so retrying is safe too.
            bool done = sending.IsCompletedSuccessfully
                || sending.Exception?.InnerException is OnlineException { Rejected: true }
                || sending.Exception?.InnerException is OnlineException { Claimed: true };
            if (done)
            {
                // Removal goes by Id, not by position, because Enqueue may have dropped the oldest
                // entries while this one was in flight. If it was itself dropped, this finds
                // nothing and the queue is left as it is.
                _queue.RemoveAll(e => e.Id == entry.Id);
                SaveQueue();
                // Only a real success resets the failure count. A rejected or claimed entry is
                // dropped, but the backoff it built up stays.
                if (sending.IsCompletedSuccessfully) _failures = 0;
                foreach (var watched in _watching.Where(r => r.ScoreId == entry.Id))
                {
                    watched.Sent = true;
                    // Rank is only worth asking for when the score is really there.
                    if (sending.IsCompletedSuccessfully && entry.Category is { } category)
                        watched.Ranks = FetchRanks(entry.Game, category);
                }
                // Rounds with no score entry have no Id to match, so they count as sent only once
                // the whole queue is empty.
                if (_queue.Count == 0)
                    foreach (var watched in _watching.Where(r => r.ScoreId == null))
                        watched.Sent = true;
            }
            else
            {
                _failures++;
                // The wait doubles with each failure in a row and stops at five minutes: 10, 20,
                // 40, 80 and 160 seconds, then 300 from the sixth failure on, since 320 is over
                // the cap.
                _retryAt = now + Math.Min(300, 10 * Math.Pow(2, _failures - 1));
            }
            _sending = null;
            _sendingEntry = null;
        }

        // A watched round is released once it is sent and its rank lookup, if any, has finished,
        // so the scores screen can still read the ranks.
        _watching.RemoveAll(r => r.Sent && (r.Ranks == null || r.Ranks.IsCompleted));

        SyncCountry(now);
        SyncAvatar(now);
        Avatars.Update(now, FetchAvatars);

        // Sends run strictly one at a time so the queue keeps its order.
        if (_sending == null && _queue.Count > 0 && Profile.HasName && now >= _retryAt)
        {
            _sendingEntry = _queue[0];
            _sending = Send(_sendingEntry, Profile.PlayerId, Profile.Name, Profile.HasGroup ? Profile.Group : null);
        }
    }

    private void SyncCountry(double now)
    {
        var call = _countryCall;
        if (call != null && call.IsCompleted)
        {
            _countryCall = null;
            if (call.IsCompletedSuccessfully)
            {
                // This records the country that was sent, so one changed during the call is sent
                // again afterwards.
                _settings.Set(CountrySentKey, _countrySending);
                _settings.Save();
            }
            else if (call.Exception?.InnerException is OnlineException { Claimed: true })
            {
                // A claimed name stays claimed; asking again every few minutes says the same thing
                // and looks like the game is stuck. It is retried after an hour.
                NoteClaimed();
                // A claimed rider waits an hour before trying again. Any other failure waits two
                // minutes.
                _countryRetry = now + 3600;
            }
            else _countryRetry = now + 120;
        }

        var wanted = Profile.Country;
        if (_countryCall == null && now >= _countryRetry && wanted != _settings.GetString(CountrySentKey, ""))
        {
            _countrySending = wanted;
            _countryCall = _client.RpcAsync("set_country",
                new Dictionary<string, object?> { ["p_player"] = Profile.PlayerId, ["p_country"] = wanted });
        }
    }

    private string _countrySending = "";

    private void SyncAvatar(double now)
    {
        var call = _avatarCall;
        if (call != null && call.IsCompleted)
        {
            _avatarCall = null;
            if (call.IsCompletedSuccessfully)
            {
                // This records the mark that was sent, not the current one. An avatar picked
                // during the call differs from it and goes out on the next Update.
                _settings.Set(AvatarSentKey, _avatarSending);
                _settings.Save();
            }
            else if (call.Exception?.InnerException is OnlineException { Claimed: true })
            {
                NoteClaimed();
                _avatarRetry = now + 3600;
            }
            else _avatarRetry = now + 120;
        }

        // Only a short mark of the avatar is kept and compared; hashing a 64 KB string every second
        // is wasteful, and it only changes when an avatar is picked.
        var picked = Profile.Avatar;
        // This compares string instances, not text. A new string with the same avatar is hashed
        // again and gives the same mark, so it costs one hash and no call.
        if (!ReferenceEquals(picked, _avatarMarked))
        {
            _avatarMarked = picked;
            // The mark is the length plus a 32-bit hash in eight hex digits, such as
            // "5120:0a1b2c3d". Two avatars that differ but share both would not be sent again.
            _avatarMark = picked.Length == 0 ? "" : $"{picked.Length}:{Fnv(picked):x8}";
        }
        var wanted = _avatarMark;
        if (_avatarCall == null && now >= _avatarRetry && wanted != _settings.GetString(AvatarSentKey, ""))
        {
            _avatarSending = wanted;
            _avatarCall = _client.RpcAsync("set_avatar",
                new Dictionary<string, object?> { ["p_player"] = Profile.PlayerId, ["p_avatar"] = picked });
        }
    }

    private string _avatarSending = "";
    private string _avatarMark = "";

    private static uint Fnv(string text)
    {
        // These are the 32-bit FNV-1a offset basis and prime. The hash runs over UTF-16 chars, not
        // bytes, and the multiply wraps modulo 2^32 in the default unchecked context.
        uint hash = 2166136261;
        foreach (var c in text) hash = (hash ^ c) * 16777619u;
        return hash;
    }

    private Task<List<AvatarRow>> FetchAvatars(IReadOnlyList<Guid> players) => _client!
        .RpcAsync<AvatarRow>("avatars", new Dictionary<string, object?> { ["p_players"] = players.ToArray() });

    private Task Send(QueuedEntry e, Guid player, string name, string? group) => e.Kind == QueuedEntry.RideKind
        ? _client!.InsertAsync("rides", new RideRow(e.Id, player, name, group, e.Game, e.Seconds, e.Kj, e.AvgWatts, e.PlayedAt))
        : _client!.InsertAsync("scores", new ScoreRow(e.Id, e.Game, e.Category!, player, name, group, e.Score,
            e.LowerIsBetter, e.AvgWatts, e.Ftp, e.PctFtp, e.Team, OnlineConfig.AppVersion, e.PlayedAt));

    private async Task<(RankInfo? day, RankInfo? all)> FetchRanks(string game, string category)
    {
        // Both rank calls start before either is awaited, so they run side by side.
        var day = PlayerRank(game, category, Period.Day, null);
        var all = PlayerRank(game, category, Period.All, null);
        return (await day.ConfigureAwait(false), await all.ConfigureAwait(false));
    }

    // ---------------------------------------------------------------
    // Leaderboards
    // ---------------------------------------------------------------

    public Task<List<LeaderboardRow>> Leaderboard(string game, string category, Period period, string? group, int limit = 10) =>
        _client == null ? Task.FromResult(new List<LeaderboardRow>()) : _client.RpcAsync<LeaderboardRow>("leaderboard", new Dictionary<string, object?>
        {
            ["p_game"] = game, ["p_category"] = category, ["p_period"] = OnlineJson.PeriodName(period),
            ["p_group"] = group, ["p_limit"] = limit,
        });

    public async Task<RankInfo?> PlayerRank(string game, string category, Period period, string? group) =>
        _client == null ? null : (await _client.RpcAsync<RankInfo>("player_rank", new Dictionary<string, object?>
        {
            ["p_game"] = game, ["p_category"] = category, ["p_period"] = OnlineJson.PeriodName(period),
            ["p_group"] = group, ["p_player"] = Profile.PlayerId,
        }).ConfigureAwait(false)).FirstOrDefault();

    // ---------------------------------------------------------------
    // Training
    // ---------------------------------------------------------------

    public Task<List<TrainingRow>> Training(TrainingMetric metric, Period period, string? group, int limit = 10) =>
        _client == null ? Task.FromResult(new List<TrainingRow>()) : _client.RpcAsync<TrainingRow>("training_leaderboard", new Dictionary<string, object?>
        {
            ["p_metric"] = OnlineJson.MetricName(metric), ["p_period"] = OnlineJson.PeriodName(period),
            ["p_group"] = group, ["p_limit"] = limit,
        });

    // ---------------------------------------------------------------
    // Live ride
    // ---------------------------------------------------------------

    /// <summary>The week's boards for the picker: which ones are open, who is forming each one.</summary>
    public Task<List<LiveSlot>> LiveSchedule() =>
        _client == null ? Task.FromResult(new List<LiveSlot>()) : _client.RpcAsync<LiveSlot>("live_schedule", new Dictionary<string, object?>
        {
            ["p_player"] = Profile.PlayerId, ["p_terrains"] = RideSettings.TerrainNames.Length,
        });

    /// <summary>Joins the board at a given start, forming it if this is the first to pick it.</summary>
    public Task<LiveRaceState?> LiveJoin(DateTimeOffset start, int ftp) => LiveCall("live_join", new Dictionary<string, object?>
    {
        ["p_start"] = start, ["p_player"] = Profile.PlayerId, ["p_name"] = Profile.Name, ["p_ftp"] = ftp,
    });

    /// <summary>Still here. Returns the race as it stands, which also tells you if you have been squeezed out.</summary>
    public Task<LiveRaceState?> LiveHeartbeat(long race) => LiveCall("live_heartbeat", new Dictionary<string, object?>
    {
        ["p_race"] = race, ["p_player"] = Profile.PlayerId,
    });

    /// <summary>Gives the spot up properly instead of leaving the place for three minutes collecting riders who will not finish.</summary>
    public Task LiveLeave(long race) => _client == null 
        ? Task.CompletedTask 
        : _client.RpcAsync("live_leave", new Dictionary<string, object?> { ["p_race"] = race, ["p_player"] = Profile.PlayerId });

    private async Task<LiveRaceState?> LiveCall(string function, Dictionary<string, object?> arguments) =>
        _client == null ? null : (await _client.RpcAsync<LiveRaceState>(function, arguments).ConfigureAwait(false)).FirstOrDefault();

    // ---------------------------------------------------------------
    // Moving riders
    // ---------------------------------------------------------------

    /// <summary>Hands a rider over to another device with a code. The bytes go up in parts and the
    /// server answers with the ticket to give to the other device.
    /// <c>progress</c> is 0..1 across the bytes you have already sent.</summary>
    public async Task<TransferTicket?> SendRider(byte[] packed, IProgress<float>? progress = null)
    {
        if (_client == null) throw new OnlineException(null, "Online is off", null);
        TransferUpload? upload;
        try
        {
            var slots = await _client.RpcAsync<TransferUpload>("transfer_start",
                new Dictionary<string, object?> { ["p_size"] = packed.Length }, TransferTimeout).ConfigureAwait(false);
            // An empty answer is treated as an error, not as no upload.
            upload = slots.FirstOrDefault() ?? throw new OnlineException(null, "Unexpected answer from the server", null);
        }
        // The new path needs the columns and functions from the newest transfers migration. A server
        // running the older migration has neither, and has never met a rider bigger than the ceiling,
        // so the one-call path is what it speaks.
        catch (OnlineException e) when (e.MissingFunction && packed.Length <= MaxOneCall)
        {
            return (await _client.RpcAsync<TransferTicket>("transfer_put", new Dictionary<string, object?>
            {
                ["p_data"] = Convert.ToBase64String(packed),
            }, TransferTimeout).ConfigureAwait(false)).FirstOrDefault()
                ?? throw new OnlineException(null, "Unexpected answer from the server", null);
        }
        // The server picks the part size; it is kept between 1 KB and the largest part this client sends.
        var part = Math.Clamp(upload.PartSize, 1024, MaxPart);
        var sentParts = 0;
        // A 70000-byte rider with 32768-byte parts goes as parts 0, 1 and 2 of 32768, 32768 and
        // 4464 bytes.
        for (var from = 0; from < packed.Length; from += part)
        {
            var arguments = new Dictionary<string, object?>
            {
                ["p_upload"] = upload.Id, ["p_index"] = sentParts,
                ["p_data"] = Convert.ToBase64String(packed, from, Math.Min(part, packed.Length - from)),
            };
            // A blip on one part is tried once more rather than ending the whole send.
            await Again(() => _client.RpcAsync("transfer_part", arguments, TransferTimeout)).ConfigureAwait(false);
            // The last part runs past the end, for example (65536 + 32768) / 70000, so the value
            // is held at 1.
            progress?.Report(Math.Min(1f, (float)(from + part) / packed.Length));
            sentParts++;
        }
        return (await Again(() => _client.RpcAsync<TransferTicket>("transfer_finish",
                new Dictionary<string, object?> { ["p_upload"] = upload.Id }, TransferTimeout)).ConfigureAwait(false)).FirstOrDefault()
            ?? throw new OnlineException(null, "Unexpected answer from the server", null);
    }

    private static readonly TimeSpan TransferTimeout = TimeSpan.FromSeconds(60);

    /// <summary>A blip does not end a send; the server can take a moment to come back after it has
    /// gone quiet. Rejections go straight through.</summary>
    private static async Task<T> Again<T>(Func<Task<T>> call)
    {
        try { return await call().ConfigureAwait(false); }
        catch (OnlineException e) when (e.Status is not (System.Net.HttpStatusCode.BadRequest or System.Net.HttpStatusCode.Forbidden))
        {
            await Task.Delay(700).ConfigureAwait(false);
            return await call().ConfigureAwait(false);
        }
    }

    private static Task Again(Func<Task> call) => Again(async () => { await call().ConfigureAwait(false); return true; });

    /// <summary>The rider with a code, or null if the code is not one (or has been taken).</summary>
    public async Task<byte[]?> FetchRider(string code, IProgress<float>? progress = null)
    {
        if (_client == null) throw new OnlineException(null, "Online is off", null);
        var head = (await _client.RpcAsync<TransferRow>("transfer_get",
            new Dictionary<string, object?> { ["p_code"] = code, ["p_part"] = 0 }, TransferTimeout).ConfigureAwait(false)).FirstOrDefault();
        if (head == null) return null;
        try
        {
            // The stream starts at the first part's size and grows as later parts are appended.
            using var rider = new MemoryStream(Convert.FromBase64String(head.Data).Length);
            rider.Write(Convert.FromBase64String(head.Data));
            // A head without a part count is taken as the whole rider in one part.
            var parts = head.Parts ?? 1;
            for (var part = 1; part < parts; part++)
            {
                // Progress is reported before each part is fetched, so this loop reaches (parts -
                // 1) / parts and never 1.
                progress?.Report((float)part / parts);
                var index = part;
                var next = (await Again(() => _client.RpcAsync<TransferRow>("transfer_get",
                    new Dictionary<string, object?> { ["p_code"] = code, ["p_part"] = index },
                    TransferTimeout)).ConfigureAwait(false)).FirstOrDefault()
                    ?? throw new OnlineException(null, "The rider was lost on the way", null);
                rider.Write(Convert.FromBase64String(next.Data));
            }
            return rider.ToArray();
        }
        catch (FormatException e) { throw new OnlineException(null, "Unexpected answer from the server", e); }
    }

    /// <summary>Turns a failed move into a line the player can act on.</summary>
    public static string TransferProblem(Exception e)
    {
        // The inner exception is checked too, for faults that arrive wrapped. Anything that is not
        // an OnlineException falls through to the last arm. MissingFunction is matched first, so
        // it wins whatever the status.
        var online = e as OnlineException ?? e?.InnerException as OnlineException;
        return online switch
        {
            { MissingFunction: true } => "THE SERVER CAN'T MOVE RIDERS YET",
            { Status: System.Net.HttpStatusCode.TooManyRequests } => "TOO MANY TRIES - WAIT A FEW MINUTES",
            { Status: System.Net.HttpStatusCode.RequestEntityTooLarge } => "TOO BIG TO MOVE - SAVE A BACKUP FILE INSTEAD",
            { Status: System.Net.HttpStatusCode.NotFound } => "TOO BIG TO MOVE - SAVE A BACKUP FILE INSTEAD",
            { Status: System.Net.HttpStatusCode.ServiceUnavailable } => "THE SERVER IS BUSY - TRY AGAIN SOON",
            { Status: null } => "NO CONNECTION - CHECK THE INTERNET",
            _ => "THAT DIDN'T WORK - TRY AGAIN",
        };
    }
    private const int MaxOneCall = 1900000;
    private const int MaxPart = 32768;

    /// <summary>Still here. Returns the party as the server sees it.</summary>
    public async Task<PartyState?> PartyPing(string? group, int ftp) =>
        _client == null ? null : (await _client.RpcAsync<PartyState>("party_ping", new Dictionary<string, object?>
        {
            ["p_player"] = Profile.PlayerId, ["p_name"] = Profile.Name, ["p_ftp"] = ftp, ["p_group"] = group,
            ["p_terrains"] = RideSettings.TerrainNames.Length,
        }).ConfigureAwait(false)).FirstOrDefault();

    public async Task<PartyState?> PartyStart(string? group, int ftp, bool track, int km, int terrain, int trackEvent) =>
        _client == null ? null : (await _client.RpcAsync<PartyState>("party_start", new Dictionary<string, object?>
        {
            ["p_player"] = Profile.PlayerId, ["p_name"] = Profile.Name, ["p_ftp"] = ftp, ["p_group"] = group,
            ["p_track"] = track ? 1 : 0, ["p_km"] = km, ["p_terrain"] = terrain, ["p_event"] = trackEvent,
            ["p_terrains"] = RideSettings.TerrainNames.Length,
        }).ConfigureAwait(false)).FirstOrDefault();

    public async Task<TrackMatchState?> PartyTrackState(long match) =>
        _client == null ? null : (await _client.RpcAsync<TrackMatchState>("party_track_state", new Dictionary<string, object?>
        {
            ["p_match"] = match, ["p_player"] = Profile.PlayerId,
        }).ConfigureAwait(false)).FirstOrDefault();

    /// <summary>Tries to get into a track match on that event and length, within a group if one is given.</summary>
    public async Task<TrackMatchState?> TrackFind(int trackEvent, int km, int ftp, string? group = null)
    {
        if (_client == null) return null;
        var args = new Dictionary<string, object?>
        {
            ["p_player"] = Profile.PlayerId, ["p_name"] = Profile.Name, ["p_ftp"] = ftp,
            ["p_event"] = trackEvent, ["p_km"] = km,
        };
        // With no group the key is left out entirely rather than sent as null.
        if (!string.IsNullOrEmpty(group)) args["p_group"] = group;
        return (await _client.RpcAsync<TrackMatchState>("track_find", args).ConfigureAwait(false)).FirstOrDefault();
    }

    public Task<List<TrackSlot>> TrackSchedule() =>
        _client == null ? Task.FromResult(new List<TrackSlot>()) : _client.RpcAsync<TrackSlot>("track_schedule", new Dictionary<string, object?>
        {
            ["p_player"] = Profile.PlayerId,
        });

    /// <summary>Signs you up to a scheduled slot.</summary>
    public async Task<TrackMatchState?> TrackSignup(DateTimeOffset start, int ftp) =>
        _client == null ? null : (await _client.RpcAsync<TrackMatchState>("track_signup", new Dictionary<string, object?>
        {
            ["p_start"] = start, ["p_player"] = Profile.PlayerId, ["p_name"] = Profile.Name, ["p_ftp"] = ftp,
        }).ConfigureAwait(false)).FirstOrDefault();

    public Task TrackLeave() => _client == null ? Task.CompletedTask
        : _client.RpcAsync("track_leave", new Dictionary<string, object?> { ["p_player"] = Profile.PlayerId });

    // ---------------------------------------------------------------
    // Realtime connections, for groups, races, and spectating
    // ---------------------------------------------------------------

    public string? RealtimeUrl { get; set; }

    public RealtimeChannel? OpenChannel(string name) => Enabled
        ? new RealtimeChannel(RealtimeUrl!, OnlineConfig.AnonKey, name, true)
        : null;

    /// <summary>
    /// Reads and writes the queue of rounds that have not reached the server yet. Rounds are kept
    /// across restarts and the send is retried then.
    /// </summary>
    public static List<QueuedEntry> LoadQueue(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return [];
        try
        {
            // A file holding the JSON literal null deserializes to null, which also gives an empty
            // queue.
            return System.Text.Json.JsonSerializer.Deserialize<List<QueuedEntry>>(json, OnlineJson.Queue) ?? [];
        }
        catch (System.Text.Json.JsonException)
        {
            // A queue that will not read must not block a working game; it is dropped.
            return [];
        }
    }

    public static string SerializeQueue(IReadOnlyList<QueuedEntry> queue) =>
        System.Text.Json.JsonSerializer.Serialize(queue, OnlineJson.Queue);

    private void SaveQueue()
    {
        _settings.Set(QueueKey, SerializeQueue(_queue));
        _settings.Save();
    }
}
