/*
 * Lets a rider be moved to this device or saved from it, without an account. Each menu action
 * starts one task (send for a code, fetch by code, pick a file, save, share) and keeps it in its
 * own field. Update checks those fields every frame, clears any task that has finished and reports
 * the outcome through Say. Incoming bytes reach Arrived from four places: a fetch, a picked file,
 * a dropped file or the constructor. Arrived parses them and then either brings the rider at once
 * or turns the menu into a yes/no question. Build must run again whenever _bringing or _confirming
 * changes, because the menu items depend on both.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Menu;

/// <summary>
/// Puts the rider on another device without an account. Two ways: a short code (Move to another device)
/// for when both devices are at hand, or a file (Save / Send / Open) for everything else: a USB stick, e-mail,
/// the cloud. Either way the rider carries name, picture, FTP, history, ghosts, badges and weeks.
/// A rider brought in from another device either joins the riders here or replaces the same rider.
/// Opened by a double-click on a rider file: asks first, because most of the time that double-click meant
/// "open this race", so a stranger's rider never lands without a word.
/// </summary>
public sealed class BackupScreen : ModernScreen
{
    /// <summary>
    /// Replaced by Build whenever the mode changes. The null! placeholder holds until OnEnter calls
    /// Build, so Update and DrawUi depend on OnEnter having run first.
    /// </summary>
    private OptionsMenu _menu = null!;
    /// <summary>
    /// Written by the Progress callbacks of the send and fetch tasks and read in Update. A value of
    /// 0 means no report has arrived yet, so no percentage is shown.
    /// </summary>
    private volatile float _progress;
    private string? _code;
    /// <summary>
    /// Game time, in Ctx.Time seconds, after which the shown code is dropped.
    /// </summary>
    private double _codeUntil;
    private Task<TransferTicket>? _sending;
    private bool _typing;
    private string _typed = "";
    /// <summary>
    /// Set by the continuation of the native text box, which may finish outside the game loop.
    /// Update takes the value and clears it.
    /// </summary>
    private volatile string? _asked;
    private Task<byte[]?>? _fetching;
    private Task<byte[]?>? _opening;
    private Task<string?>? _saving;
    private Task<bool>? _sharing;
    /// <summary>
    /// Bytes from the constructor. They are held until OnEnter so that Arrived runs after the menu
    /// exists.
    /// </summary>
    private byte[]? _arrived;
    /// <summary>
    /// The parsed incoming rider. While this is non-null, a bring is pending, and the drop queue is
    /// left alone.
    /// </summary>
    private Dictionary<string, string>? _bringing;
    private string? _replacing;
    private bool _confirming;
    /// <summary>
    /// Files that come from outside always ask before bringing, even when nothing here would be
    /// replaced.
    /// </summary>
    private bool _fromOutside;
    private string? _message;
    private bool _messageBad;

    /// <summary>
    /// New actions check this, and while it is true the menu takes no input.
    /// </summary>
    bool Busy => _sending != null || _fetching != null || _opening != null || _saving != null || _sharing != null;

    public BackupScreen() { }

    /// <summary>Opened with a rider file's bytes already in hand (a file type, or a drop).</summary>
    public BackupScreen(byte[] file)
    {
        _arrived = file;
        // Makes Arrived ask first, whatever the rider would replace.
        _fromOutside = true;
    }

    public override void OnEnter()
    {
        Build();

        if (_arrived is { } file)
        {
            // Cleared before Arrived, so entering this screen a second time does not bring the
            // same file again.
            _arrived = null;
            Arrived(file);
        }
    }

    void Build()
    {
        var items = new List<MenuItem>();

        // The confirmation replaces the whole menu with two rows, yes and no.
        if (_bringing is { } incoming && _confirming)
        {
            var name = RiderFile.NameOf(incoming);
            items.Add(new MenuItem($"YES, BRING {name}") { Activate = Bring, Hint = Replaces
                ? $"{name} ON THIS DEVICE IS REPLACED BY THE ONE YOU'RE BRINGING"
                : $"{name} IS ADDED TO THIS DEVICE - THE RIDERS HERE STAY" });
            items.Add(new MenuItem(Replaces ? "NO, KEEP THIS ONE" : "NO THANKS") { Activate = Cancel });

            _menu = new OptionsMenu(items) { RowHeight = 17 };
            return;
        }

        if (Ctx.Online.Enabled)
        {
            items.Add(new MenuItem("MOVE TO ANOTHER DEVICE")
            {
                Activate = SendCode,
                Hint = "GET A CODE, THEN TYPE IT ON THE OTHER DEVICE. YOUR RIDER STAYS HERE TOO",
            });
        }

        if (Ctx.ShareFile != null)
        {
            items.Add(new MenuItem("SEND A BACKUP FILE")
            {
                Activate = Share,
                Hint = "BY MAIL, MESSAGE OR TO DRIVE: OPEN IT ON THE OTHER DEVICE AND FITRACE BRINGS YOUR RIDER",
            });
        }

        // Where there is no file dialog, the file still lands in the game's Backups folder.
        items.Add(new MenuItem("SAVE A BACKUP FILE")
        {
            Activate = Save,
            Hint = Ctx.SaveFile == null
                ? "A FILE IN THE GAME'S BACKUPS FOLDER"
                : "KEEP YOUR RIDER SAFE IN A FILE: OPEN IT AGAIN ON ANY DEVICE",
        });

        if (Ctx.Online.Enabled)
        {
            items.Add(new MenuItem("GET A RIDER WITH A CODE")
            {
                Value = () => _typing ? _typed + (((int)(Ctx.Time * 3)) % 2 == 0 ? "|" : " ") : "",
                Activate = AskCode,
                Hint = "THE CODE YOUR OTHER DEVICE SHOWS UNDER MOVE TO ANOTHER DEVICE",
            });
        }

        if (Ctx.OpenFile != null)
        {
            items.Add(new MenuItem("OPEN A BACKUP FILE")
            {
                Activate = Open,
                Hint = Ctx.TouchFirst ? "PICK A .FITRACE FILE" : "PICK A .FITRACE FILE, OR DROP ONE ON THE WINDOW",
            });
        }

        // The chosen row survives rebuilds, clamped to the new list. For example, row 1 in the
        // two-row confirmation stays row 1 afterwards. If the list shrank to three rows, a chosen
        // row 4 becomes row 2. The save row is always added, so Count - 1 is never negative.
        var chosen = _menu?.Selected ?? 0;
        _menu = new OptionsMenu(items) { RowHeight = 17, Selected = Math.Min(chosen, items.Count - 1) };
    }

    /// <summary>
    /// Only the code transfer packs the export; the save and share actions hand over
    /// RiderFile.Export as it is.
    /// </summary>
    byte[] Packed() => RiderFile.Pack(RiderFile.Export(Ctx.Settings));

    /// <summary>Uploads the rider and gets a code; the other device fetches it.</summary>
    void SendCode()
    {
        if (Busy) return;

        var data = Packed();
        // Anything over 8,000,000 bytes is refused before any upload starts.
        if (data.Length > 8_000_000)
        {
            Say("TOO BIG TO MOVE - SAVE A BACKUP FILE INSTEAD", true);
            return;
        }

        // Dropping the old code takes it off the side panel while the new one is being fetched.
        _code = null;
        Say("GETTING A CODE…", false);
        _progress = 0;
        _sending = Ctx.Online.SendRider(data, new Progress<float>(p => _progress = p));
    }

    /// <summary>The rider as a .fitrace file: the game's Backups folder, or a pick-where dialog if a frame
    /// offers one.</summary>
    void Save()
    {
        if (Busy) return;

        var data = RiderFile.Export(Ctx.Settings);
        var name = RiderFile.FileName(Ctx.Settings);

        if (Ctx.SaveFile is { } save)
        {
            Say("SAVING…", false);
            // The save task's result is the saved path, or null when the dialog is cancelled;
            // Update handles both. Only a throw from starting the save is caught here.
            try { _saving = save(name, data); }
            catch { Say("COULDN'T SAVE THE FILE", true); }
            return;
        }

        try
        {
            // CreateDirectory does nothing if the folder exists. WriteAllBytes overwrites a file
            // with the same name.
            Directory.CreateDirectory(Ctx.BackupsFolder);
            var path = Path.Combine(Ctx.BackupsFolder, name);
            File.WriteAllBytes(path, data);
            Saved(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Say("COULDN'T SAVE THE FILE", true);
        }
    }

    /// <summary>Hands the rider file to the OS share sheet: mail, messages, Drive, a USB stick.</summary>
    void Share()
    {
        if (Busy || Ctx.ShareFile is not { } share) return;

        // The share task's result is a bool, and Update treats false as a failure.
        try { _sharing = share(RiderFile.FileName(Ctx.Settings), RiderFile.Export(Ctx.Settings)); }
        catch { Say("COULDN'T SEND THE FILE", true); }
    }

    /// <summary>A saved file tells you the name, and offers the folder where one can be shown.</summary>
    void Saved(string where)
    {
        Say($"SAVED: {Path.GetFileName(where).ToUpperInvariant()}", false);
        // The folder is revealed only when the path is a file that exists here.
        if (File.Exists(where)) Ctx.ShowFile?.Invoke(where);
    }

    /// <summary>The code, typed where the keyboard is: a native box where one exists, the in-game keys
    /// everywhere else.</summary>
    void AskCode()
    {
        if (Busy) return;

        if (Ctx.AskText is { } ask)
        {
            // The continuation writes only the volatile _asked. A cancelled box (null result) or a
            // fault leaves it unset, so nothing is fetched.
            ask("THE CODE FROM YOUR OTHER DEVICE", "").ContinueWith(t =>
            {
                if (t.IsCompletedSuccessfully && t.Result is { } code) _asked = code;
            });
            return;
        }

        // Keys typed from here on are collected in Update.
        _typing = true;
        _typed = "";
    }

    void Fetch(string typed)
    {
        // Input is normalised before checking: "abc-123" becomes "ABC123", which is accepted. An
        // input left empty after filtering is ignored silently.
        var code = new string(typed.ToUpperInvariant().Where(char.IsAsciiLetterOrDigit).ToArray());
        if (code.Length == 0) return;
        if (code.Length != 6)
        {
            Say("A CODE HAS 6 LETTERS AND DIGITS", true);
            return;
        }

        Say("FETCHING YOUR RIDER…", false);
        _progress = 0;
        // A null result means no rider is stored under that code; Update reports it as such.
        _fetching = Ctx.Online.FetchRider(code, new Progress<float>(p => _progress = p));
    }

    void Open()
    {
        if (Busy || Ctx.OpenFile is not { } pick) return;

        Say("CHOOSING A FILE…", false);
        // A null result from the picker means it was cancelled.
        try { _opening = pick(); } catch { Say("COULDN'T OPEN THE FILE", true); }
    }

    /// <summary>Looks at the rider before anything is changed: name, and whether it would replace one here.</summary>
    void Arrived(byte[] data)
    {
        try
        {
            // Unreadable bytes throw FormatException, and its message is shown as it is.
            _bringing = RiderFile.Read(data);
        }
        catch (FormatException e)
        {
            Say(e.Message, true);
            return;
        }

        // Target names the profile the incoming rider would go into.
        _replacing = Ctx.Profiles.Target(_bringing);
        // The rider is brought without asking only when it would not overwrite a profile that has
        // content and did not come from outside.
        _confirming = Replaces || _fromOutside;

        if (!_confirming)
        {
            Bring();
            return;
        }

        // Clearing the message lets the hint of the selected row show under the menu.
        _message = null;
        Build();
    }

    /// <summary>
    /// A target profile that is empty is overwritten without asking.
    /// </summary>
    bool Replaces => _replacing is { } name && !Ctx.Profiles.IsEmpty(name);

    void Bring()
    {
        if (_bringing is not { } data) return;

        string who;
        // Bring returns the name of the profile to switch to.
        try { who = Ctx.Profiles.Bring(data); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Say("COULDN'T SAVE THE RIDER ON THIS DEVICE", true);
            // After a failed write the screen goes back to the normal menu, and the error message
            // stays.
            _bringing = null;
            _confirming = false;
            Build();
            return;
        }

        // Ride it now: the next activity saves into the rider just brought.
        Ctx.SwitchProfile(who);

        Ctx.Notices.Show("WELCOME BACK", $"{RiderFile.NameOf(data)} IS READY TO RIDE");
        // The screen stack is reset with a new HomeScreen.
        Ctx.Screens.Reset(new HomeScreen());
    }

    void Cancel()
    {
        _bringing = null;
        _replacing = null;
        _confirming = false;
        Say("NOTHING CHANGED", false);
        Build();
    }

    void Say(string message, bool bad)
    {
        _message = message;
        _messageBad = bad;
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        var input = Ctx.Input;

        // The percentage text appears only after the first progress report greater than 0.
        if (_sending is { IsCompleted: false } && _progress > 0)
            Say($"SENDING YOUR RIDER… {_progress * 100:0} %", false);
        if (_fetching is { IsCompleted: false } && _progress > 0)
            Say($"FETCHING YOUR RIDER… {_progress * 100:0} %", false);

        if (_sending is { IsCompleted: true } sent)
        {
            _sending = null;
            if (sent.IsCompletedSuccessfully)
            {
                _code = sent.Result.Code;
                // The server's expiry is clamped to between 60 and 900 seconds from now and moved
                // into game time. For example, 870 s stays 870; 30 minutes becomes 900; an expiry
                // already past becomes 60.
                _codeUntil = Ctx.Time + Math.Clamp((sent.Result.ExpiresAt - DateTimeOffset.UtcNow).TotalSeconds, 60, 900);
                _message = null;
            }
            else
                Say(OnlineService.TransferProblem(sent.Exception), true);
        }

        if (_fetching is { IsCompleted: true } fetched)
        {
            _fetching = null;
            // A failed fetch suggests a new code, since a code works once only.
            if (!fetched.IsCompletedSuccessfully)
                Say(OnlineService.TransferProblem(fetched.Exception) + ". IF IT KEEPS FAILING, MAKE A NEW CODE", true);
            else if (fetched.Result is { } data)
                Arrived(data);
            else
                Say("NO RIDER WITH THAT CODE - IT'S USED ONCE, FOR 15 MINUTES", true);
        }

        if (_opening is { IsCompleted: true } opened)
        {
            _opening = null;
            if (!opened.IsCompletedSuccessfully)
                Say("COULDN'T OPEN THE FILE", true);
            else if (opened.Result is { } data)
                Arrived(data);
            else
                _message = null; // Cancelled the picker: nothing happened.
        }

        if (_saving is { IsCompleted: true } saved)
        {
            _saving = null;
            if (!saved.IsCompletedSuccessfully)
                Say("COULDN'T SAVE THE FILE", true);
            else if (saved.Result is { } path)
                Saved(path);
            else
                _message = null; // Cancelled the dialog: nothing happened.
        }

        if (_sharing is { IsCompleted: true } shared)
        {
            _sharing = null;
            // A false result counts as a failure; a successful share shows nothing.
            if (!shared.IsCompletedSuccessfully || !shared.Result)
                Say("COULDN'T SEND THE FILE", true);
        }

        // A code from the native box is fetched here, on the game loop.
        if (_asked is { } asked)
        {
            _asked = null;
            Fetch(asked);
        }

        // Another screen pushed on top: this one waits where it was left.
        if (!ReferenceEquals(Ctx.Screens.Top, this)) return;

        // Past its time the code is dropped, and the side panel goes back to the profile.
        if (_code != null && Ctx.Time > _codeUntil) _code = null;

        // A rider file dropped on the window, or handed over by the OS: asked about first.
        while (_bringing is null && !Busy && Ctx.DroppedFiles.TryDequeue(out var dropped))
        {
            try { Arrived(File.ReadAllBytes(dropped)); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                Say("COULDN'T READ THAT FILE", true);
            }
        }

        // Checked again because Arrived may bring a rider, which resets the screen stack.
        if (!ReferenceEquals(Ctx.Screens.Top, this)) return;

        // While typing, at most six letters or digits are collected. Returning early keeps the
        // same keys away from Back and the menu.
        if (_typing)
        {
            foreach (var ch in input.Typed.ToUpperInvariant())
                if (char.IsAsciiLetterOrDigit(ch) && _typed.Length < 6) _typed += ch;
            if (input.KeyPressed(Microsoft.Xna.Framework.Input.Keys.Back) && _typed.Length > 0)
                _typed = _typed[..^1];
            if (input.KeyPressed(Microsoft.Xna.Framework.Input.Keys.Enter)
                || input.GamePadPressed(Microsoft.Xna.Framework.Input.Buttons.A))
            {
                _typing = false;
                Fetch(_typed);
            }
            else if (input.KeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape))
                _typing = false;
            return;
        }

        // Back is ignored while a file picker, save or share is pending. During a confirmation it
        // cancels instead of leaving the screen.
        if (input.Pressed(InputAction.Back) && _opening == null && _saving == null && _sharing == null)
        {
            if (_bringing != null) Cancel();
            else Ctx.Screens.Pop();
            return;
        }

        if (Busy) return;
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.2f);
        Title(ui, "Backup & move", "NO ACCOUNT NEEDED: YOUR RIDER IN A FILE, OR MOVED WITH A SHORT CODE");

        const float x = 30f;
        const float y = 74f;
        const float w = 200f;

        // The panel height follows the item count: five rows × 17 + 22 gives 107.
        ui.Panel(x - 14f, y - 14f, w + 28f, _menu.Items.Count * _menu.RowHeight + 22f, 8f);
        _menu.DrawUi(ui, x, y, w, Ctx.Time, 8.5f);

        var bottom = y + _menu.Items.Count * _menu.RowHeight + 14f;

        // Text under the menu, in order of priority: the typing prompt, then a message, then the
        // hint of the selected row.
        if (_typing)
            ui.Text("TYPE THE CODE, THEN ENTER (ESC CANCELS)", x - 4, bottom, 6.5f, UiColors.Accent, UiWeight.SemiBold);
        else if (_message != null)
            ui.Paragraph(_message, x - 4, bottom, w + 20, 7f, _messageBad ? UiColors.Bad : UiColors.Good, UiWeight.Bold, 2);
        else if (_menu.Items[_menu.Selected].Hint is { } hint)
            ui.Paragraph(hint, x - 4, bottom, w + 20, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 2);

        DrawSide(ui, 262, 60, 200);

        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ENTER SELECT   ESC BACK");
    }

    void DrawSide(UiCanvas ui, float x, float y, float w)
    {
        ui.Panel(x, y, w, 150, 10f, UiColors.GlassLight);
        var cx = x + w / 2;

        // Side panel, in order of priority: the pending rider, then the shown code, then the
        // current profile.
        if (_bringing is { } incoming)
        {
            ui.Text(Replaces ? "REPLACE THE RIDER HERE?" : "BRING THIS RIDER?", cx, y + 14, 8.5f, UiColors.Text, UiWeight.Bold, UiAlign.Center);
            ui.Text(RiderFile.NameOf(incoming), cx, y + 40, 18f, UiColors.Accent, UiWeight.Bold, UiAlign.Center);
            ui.Paragraph(Replaces
                ? "THE SAME RIDER IS ON THIS DEVICE ALREADY: THE ONE YOU BRING TAKES ITS PLACE, WITH ITS OWN RECORDS, BADGES AND FTP."
                : "FROM A BACKUP FILE: THEIR NAME, FTP, RECORDS, BADGES AND GHOSTS. THEN YOU RIDE AS THEM.",
                x + 12, y + 76, w - 24, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 5);
        }
        else if (_code is { } code)
        {
            ui.Text("YOUR CODE", cx, y + 12, 7f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);
            // Drawn as the first three characters, a space, then the rest.
            ui.Text($"{code[..3]} {code[3..]}", cx, y + 26, 26f, UiColors.Accent, UiWeight.Bold, UiAlign.Center);

            // The remaining time is clamped at zero. For example, 125.4 s shows as "2:05".
            var left = TimeSpan.FromSeconds(Math.Max(0, _codeUntil - Ctx.Time));
            ui.Text($"WORKS FOR {left.Minutes}:{left.Seconds:00} - ONCE", cx, y + 64, 7f, UiColors.Text, UiWeight.SemiBold, UiAlign.Center);

            ui.Fill(x + 12, y + 80, w - 24, .6f, UiColors.Line);
            ui.Paragraph(
                "ON THE OTHER DEVICE: YOUR PROFILE › BACKUP & MOVE › GET A RIDER WITH A CODE. YOUR RIDER STAYS HERE TOO.",
                x + 12, y + 88, w - 24, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 5);
        }
        else
        {
            // A profile without a name shows "?" on the avatar.
            var me = Ctx.Online.Profile;
            AvatarDrawing.Avatar(ui, Ctx.Online.Avatars.Texture(Ctx.Graphics, me.Avatar),
                cx - 18, y + 10, 36, UiColors.Accent, me.HasName ? me.Name : "?");
            ui.Text(me.HasName ? me.Name : "NO NAME YET", cx, y + 50, 10f, UiColors.Text, UiWeight.Bold, UiAlign.Center);
            ui.Fill(x + 12, y + 66, w - 24, .6f, UiColors.Line);
            ui.Paragraph(
                "EVERYTHING GOES WITH YOU: NAME, PICTURE, FTP AND ITS HISTORY, RECORDS, BADGES, GHOSTS, TOURNAMENTS AND WEEKS.",
                x + 12, y + 74, w - 24, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 4);
            ui.Paragraph(
                "A CODE KEEPS YOUR RIDER ON THE SERVER FOR 15 MINUTES AT MOST, GONE ONCE FETCHED.",
                x + 12, y + 112, w - 24, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 3);
        }
    }
}
