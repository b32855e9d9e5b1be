using System.IO;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using PelveRen.Arcade.Ride;

namespace PelveRen.Arcade.Menu;

/// <summary>Posts a ride to Strava — its .fit file and its picture — from the ride's end or from a ride kept in the
/// rides folder. A share waits for the picture before it posts, and goes on after its screen is left.</summary>
public sealed class RideShare
{
    public string FitFile { get; }
    public string Name { get; }
    public string Description { get; }
    public byte[] Picture { get; private set; }
    /// <summary>The picture's file, in the rides folder beside its .fit one, when there is a folder to put it in.</summary>
    public string PicturePath { get; private set; }
    /// <summary>
    /// True once Tick has taken the picture task, even when it failed and Picture is null. An
    /// earlier ride has no task, so it is ready at once.
    /// </summary>
    public bool PictureReady => _taking == null;
    Task<byte[]> _taking;
    public StravaResult Result { get; private set; }
    /// <summary>
    /// Counts a requested post that Tick hasn't started yet, so Post and Ask can't start a second
    /// one in that gap.
    /// </summary>
    public bool Posting => _wanted || _posting != null;
    Task<StravaResult> _posting;
    bool _wanted;
    Task<bool> _saving;
    bool _wantSaved;

    /// <summary>Called once the ride is on Strava.</summary>
    public Action Posted { get; init; }
    public string PostLabel { get; init; } = "POST ›";
    /// <summary>False where a finished ride is not to be asked about.</summary>
    public bool Asks { get; init; } = true;
    /// <summary>Further files noted as posted together with the ride's own.</summary>
    public IReadOnlyList<string> Covers { get; init; } = [];

    readonly ArcadeContext _ctx;
    readonly StravaLink _strava;

    public RideShare(ArcadeContext ctx, string fitFile, string name, RidePicture picture, bool postNow = false)
    {
        _ctx = ctx;
        _strava = ctx.Strava;
        FitFile = fitFile;
        Name = name;
        Description = Describe(picture);
        _taking = ctx.TakePicture(picture);
        // A ride already posted comes up answered, so opening this again never posts it twice.
        if (fitFile != null && _strava.PostedAt(fitFile) is { } done)
            Result = new StravaResult("done", done.Length > 0 ? done : null);
        // postNow only queues the post, for a fresh ride with a file, a connection and no earlier
        // post. Tick starts the upload once the picture is settled.
        _wanted = postNow && fitFile != null && _strava.Connected && Result == null;
        // Kept in the context's shares, so it keeps ticking after its screen is left.
        ctx.Shares.Add(this);
    }

    /// <summary>
    /// An earlier ride isn't added to the shares here; Post or SaveToPhotos adds it when there is
    /// something to do.
    /// </summary>
    RideShare(ArcadeContext ctx, string fitFile, string name, byte[] picture, string picturePath)
    {
        _ctx = ctx;
        _strava = ctx.Strava;
        FitFile = fitFile;
        Name = name;
        Description = "Ridden indoors in FitRace";
        Picture = picture;
        PicturePath = picturePath;
        // A ride already posted comes up answered.
        if (_strava.PostedAt(fitFile) is { } done)
            Result = new StravaResult("done", done.Length > 0 ? done : null);
    }

    /// <summary>A ride of the rider's own, by its file name and its picture from the rides folder, to post again
    /// without rebuilding the picture.</summary>
    public static RideShare Earlier(ArcadeContext ctx, string fitFile)
    {
        var path = Path.ChangeExtension(fitFile, ".jpg");
        byte[] bytes = null;
        try { if (File.Exists(path)) bytes = File.ReadAllBytes(path); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        // A missing or unreadable picture gives no bytes and no path, and a post then goes without
        // a picture.
        return new RideShare(ctx, fitFile, RideFiles.Title(fitFile), bytes, bytes == null ? null : path);
    }

    /// <summary>Asks where a finished ride should go: skipped while FitRace is set up not to ask, when there is nothing
    /// of the ride to post, or for a ride already posted or one already heading there.</summary>
    public void Ask()
    {
        if (!Asks || FitFile == null || !_strava.Connected || _strava.After != StravaAfter.Ask || Posting || Result != null)
            return;
        _ctx.Screens.Push(new StravaAskScreen(this));
    }

    public static string Describe(RidePicture p)
    {
        // Only trailing '!' and '.' are trimmed from the title; it isn't sentence-cased. "NEW
        // RECORD!" gives "NEW RECORD".
        var text = new System.Text.StringBuilder(p.Title.TrimEnd('!', '.'));
        if (p.Subtitle.Length > 0)
            text.Append(" - ").Append(Sentence(p.Subtitle));
        text.Append('\n');
        if (p.Stats.Count > 0)
            text.Append(string.Join(" · ", p.Stats.Select(s => $"{Sentence(s.Label)} {s.Value}"))).Append('\n');
        // A tournament's results go into the ride's description.
        foreach (var row in p.Rows)
            if (p.Kind == "TOURNAMENT") text.Append(Sentence(row.Left)).Append(": ").Append(row.Right).Append('\n');
        text.Append("Ridden indoors in FitRace");
        return text.ToString();
    }

    /// <summary>The picture's capitals as a sentence: words longer than two letters and without a digit are
    /// lowercased, the first word of each part starts with a capital.</summary>
    public static string Sentence(string text) => string.Join(" · ", text.Split('·', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(part =>
    {
        // E.g. "BEST LAP · 2 KM" gives "Best lap · 2 KM": words of two letters or fewer, and words
        // with a digit, are kept as they are.
        var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.Length > 2 && !w.Any(char.IsDigit) ? w.ToLowerInvariant() : w).ToArray();
        // A first word that wasn't lowercased (such as "2" or "KM") is left as it is.
        if (words.Length > 0 && words[0].Length > 0 && char.IsLower(words[0][0]))
            words[0] = char.ToUpperInvariant(words[0][0]) + words[0][1..];
        return string.Join(' ', words);
    }));

    /// <summary>Whether the picture is saved in the device's photos, to add to the ride in Strava's app.</summary>
    public bool SavedToPhotos { get; private set; }

    public void SaveToPhotos()
    {
        // Once saved, or while a save is running, further taps do nothing.
        if (SavedToPhotos || _saving != null || _ctx.SavePicture == null) return;
        _wantSaved = true;
        // The Contains check keeps a single entry while putting an earlier ride back into the
        // shares until its save ends.
        if (!_ctx.Shares.Contains(this)) _ctx.Shares.Add(this);
    }

    /// <summary>"SAVE TO PHOTOS", where the device can: the menu item and its result line too.</summary>
    public MenuItem SaveItem() => _ctx.SavePicture == null ? null : new MenuItem("SAVE TO PHOTOS")
    {
        Value = () => SavedToPhotos ? "SAVED ✓" : _wantSaved || _saving != null ? "SAVING…" : "›",
        Activate = SaveToPhotos,
        Hint = "THEN IN STRAVA'S APP: THE RIDE › EDIT › ADD PHOTOS",
    };

    public void Post()
    {
        if (Posting || FitFile == null) return;
        // Dropping an earlier failure, so the item reads POSTING… rather than TRY AGAIN.
        Result = null;
        _wanted = true;
        if (!_ctx.Shares.Contains(this)) _ctx.Shares.Add(this);
    }

    /// <summary>Starts the upload once the picture is in hand; true while anything of the share is still pending.</summary>
    public bool Tick()
    {
        // The task is taken once. A failed or cancelled one leaves Picture null, and the save and
        // post go on without it.
        if (_taking is { IsCompleted: true } taking)
        {
            _taking = null;
            Picture = taking.IsCompletedSuccessfully ? taking.Result : null;
            // The picture is kept beside the ride's file in the rides folder.
            if (Picture != null)
                PicturePath = RideFiles.SavePicture(_ctx, FitFile, Name, Picture);
        }
        // The save waits for the picture it saves, as the posting does.
        if (_wantSaved && _taking == null)
        {
            _wantSaved = false;
            // With no picture, the save request is dropped without a notice. The file name is the
            // picture's own, or one with the time.
            if (Picture != null && _ctx.SavePicture is { } save)
                _saving = save(Path.GetFileName(PicturePath ?? $"FitRace {DateTime.Now:yyyy-MM-dd HHmm}.jpg"), Picture);
        }
        if (_saving is { IsCompleted: true } saving)
        {
            _saving = null;
            SavedToPhotos = saving.IsCompletedSuccessfully && saving.Result;
            if (!SavedToPhotos) _ctx.Notices.Show("PICTURE", "COULDN'T SAVE IT IN YOUR PHOTOS");
        }
        if (_wanted && _taking == null)
        {
            _wanted = false;
            // Started only after the picture is settled, so the post carries it when there is one.
            _posting = _strava.PostAsync(FitFile, Name, Description, Picture);
        }
        if (_posting is { IsCompleted: true } posting)
        {
            _posting = null;
            // A faulted upload becomes an error saying "TRY AGAIN", and MayPost then allows
            // another post.
            Result = posting.IsCompletedSuccessfully ? posting.Result : new StravaResult("error", null, "TRY AGAIN");
            // "processing" counts as posted: the file is marked and Posted is called, as for
            // "done".
            var done = Result.Status is "done" or "processing";
            _ctx.Notices.Show("STRAVA", Result.Status switch
            {
                "done" or "processing" when Picture != null && _ctx.SavePicture != null && _strava.SavePicture => "ON STRAVA. ADD ITS PICTURE FROM YOUR PHOTOS",
                "done" => Result.Message ?? "YOUR RIDE IS ON STRAVA",
                "processing" => "YOUR RIDE IS ON ITS WAY TO STRAVA",
                _ => Result.Message ?? "THE RIDE WASN'T POSTED",
            });
            if (done)
            {
                // Covers are marked with the same link, so they come up answered too and are never
                // posted again.
                _strava.MarkPosted([FitFile, ..Covers], Result.Url);
                Posted?.Invoke();
                // The picture goes into the photos, for the rider to add to the ride.
                if (Picture != null && _ctx.SavePicture != null && _strava.SavePicture) SaveToPhotos();
            }
        }
        // False only once the picture, the save and the post have all settled.
        return _taking != null || Posting || _wantSaved || _saving != null;
    }

    public MenuItem StravaItem() => FitFile == null || !_strava.Connected ? null : new MenuItem("STRAVA")
    {
        Value = StravaValue,
        Activate = StravaActivate,
    };

    /// <summary>"SHARE ›", the list it opens: the places the ride's picture can go.</summary>
    public MenuItem ShareItem() => new("SHARE")
    {
        Value = () => "›",
        Activate = () => _ctx.Screens.Push(new ShareScreen(this)),
    };

    public void StravaActivate()
    {
        if (Posting) return;
        if (!_strava.Connected) { _ctx.Screens.Push(new StravaScreen()); return; }
        // A posted ride opens on Strava.
        if (Result is { Status: "done" } posted && posted.Url is { } url) { _ctx.OpenUrl?.Invoke(url); return; }
        // A ride that is processing, or done without a link, does nothing when activated.
        if (MayPost(Result)) Post();
    }

    /// <summary>Whether the ride may go to Strava just now: not once it is posted or processing.</summary>
    public static bool MayPost(StravaResult result) => result is not { Status: "done" or "processing" };

    /// <summary>
    /// The order matters: a running post always reads POSTING…, and a done ride with a link reads
    /// POSTED ✓ where links can't open.
    /// </summary>
    public string StravaValue() => Posting ? "POSTING…" : Result switch
    {
        { Status: "done", Url: not null } => _ctx.OpenUrl == null ? "POSTED ✓" : "VIEW ON STRAVA ›",
        { Status: "done" or "processing" } => "POSTED ✓",
        not null => "TRY AGAIN ›",
        _ => PostLabel,
    };
}
