using System.Globalization;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.Velodrome;
using PelveRen.Arcade.Online;
using PelveRen.Arcade.Ride;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Menu;

/// <summary>
/// Every ride in the rides folder, newest first, each one a screen away from Strava.
/// Physics-free, so modern rather than retro. Only the player's own rides are listed;
/// one saved under another rider's name is not theirs to post.
/// </summary>
public sealed class StravaRidesScreen : ModernScreen
{
    public const int MaxShown = 100;

    /// <summary>
    /// One row of the list: an earlier discipline ride (its saved file), or a tournament
    /// sitting — one Strava activity for all of its rides.
    /// </summary>
    public sealed record Entry(DateTime When, string Label, string? File, TournamentSitting? Sitting)
    {
        /// <summary>What a share is remembered under while the screen is open.</summary>
        public string Key => File ?? "tour:" + Sitting!.Rides[0].File;
    }

    /// <summary>
    /// What the list holds: every saved ride that is not part of a tournament sitting
    /// (so sittings are not listed twice), then every sitting with at least one ride.
    /// Pure, so it is tested.
    /// </summary>
    public static List<Entry> Entries(string folder, string rider, IReadOnlyList<TournamentSitting> sittings)
    {
        // Sitting rides are matched by file name only, ignoring case, so a ride is left out even
        // when its stored path names another folder.
        var inSittings = sittings.SelectMany(t => t.Rides).Select(r => Path.GetFileName(r.File))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The name test also drops tournament rides that belong to no sitting. The list is ordered
        // before Take, so the newest MaxShown survive.
        return Rides(folder, rider)
            .Where(f => !inSittings.Contains(Path.GetFileName(f)) && !Path.GetFileName(f).Contains(" FitRace Track tournament ", StringComparison.Ordinal))
            .Select(f => new Entry(RideFiles.When(f), RideFiles.Title(f), f, null))
            .Concat(sittings.Where(t => t.Rides.Count > 0).Select(t => new Entry(t.Rides[0].Ended.ToLocalTime(), Label(t), null, t)))
            .OrderByDescending(e => e.When).Take(MaxShown).ToList();
    }

    /// <summary>The sitting's event and round range, then the result if it has one.</summary>
    public static string Label(TournamentSitting t) =>
        "FitRace Track tournament " + TrackSettings.EventNames[(int)t.Event] + " · " + TournamentRides.Range(t.Rides)
        + (t.Outcome switch { TrackTournament.Result.Champion => " · CHAMPION", TrackTournament.Result.RunOver => " · OUT", _ => "" });

    /// <summary>
    /// The folder's rides of the rider still here, newest first. Pure file listing, kept
    /// apart from the screen so a device with thousands of rides is measured directly.
    /// </summary>
    public static List<string> Rides(string folder, string rider)
    {
        try
        {
            return Directory.GetFiles(folder, "*.fit")
                .Where(f => { string r = RideFiles.Rider(f); return r.Length == 0 || string.Equals(r, rider, StringComparison.OrdinalIgnoreCase); })
                .OrderByDescending(RideFiles.When).ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return []; }
    }

    private OptionsMenu _menu = null!;
    private readonly Dictionary<string, RideShare> _shares = [];
    private Texture2D? _preview;
    private int _previewFor = -1;

    public override void OnEnter()
    {
        _entries = Entries(Ctx.RidesFolder, Ctx.Online.Profile.Name,
            TournamentRides.Sittings(Ctx.Settings));
        var items = _entries.Select(entry => new MenuItem(Shorten(entry.Label))
        {
            Value = () => Status(entry),
            Activate = () => Post(entry)
        }).ToList();
        // With no entries, a lone BACK row keeps the menu non-empty. Selected can then be 0 while
        // _entries is empty, which is why Update checks against _entries.Count.
        if (items.Count == 0) items.Add(new MenuItem("BACK") { Activate = () => Ctx.Screens.Pop() });
        _menu = new OptionsMenu(items) { RowHeight = 14 };
        _menu.VisibleRows = Math.Min(items.Count, 11);
    }

    private List<Entry> _entries = [];
    public override void OnExit() => _preview?.Dispose();

    /// <summary>A label short enough for one row, with the common words cut down.</summary>
    private static string Shorten(string label)
    {
        string s = label.ToUpperInvariant();
        if (s.StartsWith("FITRACE ", StringComparison.Ordinal)) s = s.Substring(8);
        s = s.Replace("TRACK TOURNAMENT ", "TOURNAMENT ").Replace("ROUNDS ", "R").Replace("ROUND ", "R");
        // A row is at most 34 characters: 33 kept plus the ellipsis.
        return s.Length <= 34 ? s : s.Substring(0, 33) + "…";
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
        // The preview is reloaded only when the selection moves, and the old texture is freed
        // first.
        if (_menu.Selected != _previewFor && _menu.Selected < _entries.Count)
        {
            _previewFor = _menu.Selected;
            _preview?.Dispose();
            _preview = null;
            // The saved .jpg is the picture the post uses; before the screen has been
            // opened on this device there is none, and the picture stays "not ready".
            if (_entries[_previewFor].File is { } file)
            {
                string jpeg = Path.ChangeExtension(file, ".jpg");
                try { if (File.Exists(jpeg)) _preview = Texture2D.FromStream(Ctx.Graphics, new MemoryStream(File.ReadAllBytes(jpeg))); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException or NotSupportedException) { }
            }
        }
        // Rows with no saved .jpg take the picture from a share made during this visit, once it
        // has one.
        if (_preview is null && _menu.Selected < _entries.Count
            && _shares.GetValueOrDefault(_entries[_menu.Selected].Key) is { } first
            && first.Picture is { } bytes)
            try { _preview = Texture2D.FromStream(Ctx.Graphics, new MemoryStream(bytes)); }
            catch (Exception ex) when (ex is InvalidOperationException or ArgumentException or NotSupportedException) { }
    }

    /// <summary>What a row's click says or does, which depends on whether Strava has taken it yet.</summary>
    private string Status(Entry entry)
    {
        // A key remembered with a null share stays that way; Post's share?. then does nothing for
        // that row.
        if (_shares.TryGetValue(entry.Key, out var share)) return share?.StravaValue() ?? "ITS FILES ARE GONE";
        // A sitting with SOME rounds on Strava already — the races posted round by
        // round, then the test, then a decision-stage tap — offers exactly the rest
        // rather than saying POST to a tap that would only then find nothing to do.
        if (entry.Sitting is { } t && t.Rides.Where(r => Ctx.Strava.PostedAt(r.File) is null).ToList() is { Count: > 0 } rest
            && rest.Count < t.Rides.Count)
            return $"POST {TournamentRides.Range(rest).Replace("ROUNDS ", "R").Replace("ROUND ", "R")} ›";
        // A sitting counts as on Strava only once every ride is. Its activity id is the one
        // recorded for the last ride. An empty id, or no way to open links, gives the plain tick.
        if ((entry.File != null ? Ctx.Strava.PostedAt(entry.File)
                : entry.Sitting!.Rides.All(r => Ctx.Strava.PostedAt(r.File) is not null)
                    ? Ctx.Strava.PostedAt(entry.Sitting.Rides[^1].File) : null)
            is { } id)
            return id.Length > 0 && Ctx.OpenUrl is not null ? "VIEW ON STRAVA ›" : "ON STRAVA ✓";
        return "POST ›";
    }

    /// <summary>
    /// A ride not yet on Strava gets a share made for it, which then takes the tap.
    /// A sitting already all on Strava opens its activity, if there is one to open.
    /// </summary>
    private void Post(Entry entry)
    {
        if (!_shares.TryGetValue(entry.Key, out var share))
        {
            // This uses the same all-posted rule as Status. A tap opens the activity instead of
            // making a new share, and an empty id does nothing.
            if (entry.Sitting is { } t
                && t.Rides.All(r => Ctx.Strava.PostedAt(r.File) is not null)
                && Ctx.Strava.PostedAt(t.Rides[^1].File) is { } id)
            {
                if (id.Length > 0) Ctx.OpenUrl?.Invoke(id);
                return;
            }
            share = entry.File is { } file
                ? RideShare.Earlier(Ctx, file)
                : TournamentRides.Share(Ctx, entry.Sitting!.Event, entry.Sitting.Rides, entry.Sitting.Outcome,
                    TrackSettings.Load(Ctx.Settings).Weight, false, false);
            // The result is stored even when null, so it is not rebuilt while the screen stays
            // open.
            _shares[entry.Key] = share;
        }
        share?.StravaActivate();
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.3f);
        Title(ui, "Earlier rides", _entries.Count > 0 ? "SEND ANY OF THEM TO STRAVA" : "NO RIDES ON THIS DEVICE YET");
        int x = 30, y = 62, w = 236;
        // Only what is actually listed gets a panel under it.
        int shown = _menu.VisibleRows > 0 ? _menu.VisibleRows : _menu.Items.Count;
        // For example, 11 rows × 14 + 18 = 172, plus 8 when the list scrolls.
        ui.Panel(x - 14, y - 12, w + 28, shown * _menu.RowHeight + 18 + (_menu.Items.Count > shown ? 8 : 0));
        _menu.DrawUi(ui, x, y, w, Ctx.Time);
        if (_entries.Count == 0)
        {
            ui.Paragraph("A RIDE WITH REAL WATTS OF A MINUTE OR MORE IS SAVED HERE AS IT ENDS.",
                x - 10, y + 40, w + 20, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 3);
            return;
        }

        const float px = 292, py = 50;
        // ih = 172 × 9 / 16 = 96.75.
        const float iw = 172, ih = iw * 9 / 16;
        var entry = _entries[Math.Min(_menu.Selected, _entries.Count - 1)];
        if (_preview is not null) ui.Image(_preview, px, py, iw, ih);
        else
        {
            ui.Panel(px, py, iw, ih, 6);
            // There is no picture yet: a tournament sitting is not saved until asked
            // for, and a discipline ride before its screen has been opened — so show
            // the run it will picture rather than a blank wait.
            if (entry.Sitting is { } t)
            {
                ui.Text("ROUNDS", px + 10, py + 8, 6, UiColors.Accent, UiWeight.Bold);
                int row = 0;
                // Seven rows 9.5 apart, starting 19 down, end inside the 96.75-high box.
                foreach (var r in t.Rides.TakeLast(7))
                {
                    float ry = py + 19 + row++ * 9.5f;
                    ui.Text($"{r.Round}  {TrackTournament.RoundName(r.Round)}", px + 10, ry, 6, UiColors.Text, UiWeight.SemiBold);
                    ui.Text((r.Won ? "WON" : "LOST") + " " + r.Result, px + iw - 10, ry, 6,
                        r.Won ? UiColors.Good : UiColors.Bad, UiWeight.Bold, UiAlign.Right);
                }
            }
            else ui.Text("NO PICTURE", px + iw / 2, py + ih / 2 - 4, 7, UiColors.TextFaint, UiWeight.Bold, UiAlign.Center);
        }
        // The invariant culture keeps month names the same on every device.
        ui.Text(entry.When.ToString("d MMM yyyy  ·  HH:mm", CultureInfo.InvariantCulture).ToUpperInvariant(),
            px, py + ih + 8, 7, UiColors.Text, UiWeight.Bold);
        ui.Paragraph(entry.Label.ToUpperInvariant() + (entry.Sitting is not null ? ": ALL ITS ROUNDS GO AS ONE RIDE" : ""),
            px, py + ih + 20, iw, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 3);
        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ENTER POST   ESC BACK");
    }
}
