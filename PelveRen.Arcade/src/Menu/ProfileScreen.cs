/*
 * Lets the rider edit the active profile and a few shared settings in a scrolling options menu,
 * with a summary card drawn beside it. OnEnter builds the rows, and their lambdas read and write
 * Ctx.Online.Profile and Ctx.Settings directly or push other screens. Name and group code are
 * typed in one of two ways. Ctx.AskText returns its answer on another thread through _askedField
 * and _asked, and the next Update stores it. Otherwise the in-game typing uses _editing and
 * _typing. While in-game typing is open, Update handles only that typing. DrawUi places the panel,
 * the hint and the card from the menu's row height and visible-row count.
 */
using System;
using System.Linq;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Menu;

/// <summary>The rider's profile: a name and a country, shared by every
/// game and every online service, set once (here or from Open Road) and
/// kept.</summary>
public sealed class ProfileScreen : ModernScreen
{
    /// <summary>
    /// Created in OnEnter, so Update and DrawUi rely on OnEnter having run first.
    /// </summary>
    OptionsMenu _menu = null!;
    /// <summary>Set from the prompting thread, read here.</summary>
    volatile string? _asked;
    /// <summary>
    /// Written before the volatile _asked in the continuation, so once Update reads a non-null
    /// _asked, the matching field number is visible too.
    /// </summary>
    int _askedField;
    /// <summary>
    /// The y of the first row. The panel and the hint text below the list are placed from it as
    /// well.
    /// </summary>
    const int Top = 64;

    /// <summary>
    /// Index 0 means no country, so menu index i above 0 maps to Flags.All[i - 1].
    /// </summary>
    static readonly string[] Countries =
        ["NONE", .. Flags.All.Select(c => c.Name)];

    /// <summary>
    /// Read through Ctx on every use rather than cached in a field.
    /// </summary>
    PlayerProfile Profile => Ctx.Online.Profile;
    /// <summary>
    /// -1 when not typing, 0 for the name, 1 for the group code. Field, Edit and Store use the same
    /// numbers.
    /// </summary>
    int _editing = -1;
    string _typing = "";

    /// <summary>
    /// The one ride.miles setting also chooses how the weight is shown.
    /// </summary>
    bool Pounds => Ctx.Settings.GetBool("ride.miles", false);

    public override void OnEnter()
    {
        _menu = new OptionsMenu(
        [
            new MenuItem("NAME")
            {
                // While this field is being typed, Field shows the typing buffer with a caret
                // instead of the saved name.
                Value    = () => Field(0, Profile.Name, "NOT SET"),
                Activate = () => Edit(0),
                Hint     = "SHOWN ON THE HIGH SCORES AND IN LIVE RACES",
            },
            new MenuItem("PICTURE")
            {
                Value = () => Profile.Avatar.Length > 0 ? "SET" : "NONE",
                Activate = () => Ctx.Screens.Push(new PictureScreen()),
                Hint = "TAKE A PHOTO OR UPLOAD A PICTURE: OTHERS SEE IT BY YOUR NAME"
            },
            MenuItem.Choice("COUNTRY", Countries,
                () => Array.FindIndex(Flags.All, c => c.Code == Profile.Country) + 1,
                i => Profile.Country = i == 0 ? "" : Flags.All[i - 1].Code, true,
                null,
                Ctx.TouchFirst ? "YOUR FLAG BY YOUR NAME ONLINE" : "YOUR FLAG BY YOUR NAME ONLINE. ENTER: THE LIST, ← → OR TYPE A LETTER"),
            new MenuItem("FTP")
            {
                Value    = () => $"{Profile.Ftp} W" + (Ctx.Ftp.Auto ? "  AUTO" : ""),
                Change   = d => Profile.Ftp += d * 5,
                Activate = () => Ctx.Screens.Push(new FtpTestScreen()),
                Hint     = !Ctx.Ftp.Auto
                    ? $"YOUR BEST HOUR'S POWER, UNTIL {FtpBook.RidesToLearn} RIDES OR AN FTP TEST ({(Ctx.TouchFirst ? "TAP" : "ENTER")}) WORK IT OUT"
                    : Ctx.TouchFirst ? "WORKED OUT FROM YOUR RIDES. TAP: TAKE THE FTP TEST"
                    : "WORKED OUT FROM YOUR RIDES. ENTER: TAKE THE FTP TEST",
            },
            new MenuItem("WEIGHT")
            {
                Value  = () => $"{PlayerProfile.ShowWeight(Profile.Weight, Pounds)}  ·  {PlayerProfile.PerKilo(Profile.Ftp, Profile.Weight)} W/KG",
                Change = d => Profile.Weight += d,
                Hint   = "YOURS (THE BIKE IS ADDED): ON THE CLIMBS WATTS PER KILO COUNT. THE ROBOTS WEIGH THE SAME",
            },
            new MenuItem("GROUP CODE")
            {
                Value    = () => Field(1, Profile.Group, "NONE"),
                Activate = () => Edit(1),
                Hint     = "A CLUB OR FAMILY CODE: SEE EACH OTHER UNDER MY GROUP",
            },
            new MenuItem("UNITS")
            {
                Value  = () => Ctx.Settings.GetBool("ride.miles", false) ? "MILES" : "KILOMETRES",
                Change = _ =>
                {
                    // Any left or right press flips the setting, whatever the direction, and it is
                    // saved at once.
                    Ctx.Settings.Set("ride.miles", !Ctx.Settings.GetBool("ride.miles", false));
                    Ctx.Settings.Save();
                },
                Hint = "FOR OPEN ROAD'S DISTANCES AND SPEEDS",
            },
            MenuItem.Choice("STEERING", Steering.Names,
                () => (int)Steering.Load(Ctx.Settings),
                i => Steering.Save(Ctx.Settings, (Engine.SteeringMode)i), true,
                null, "OPEN ROAD AND THE TRACK'S BUNCH RACES. AUTO: JUST RIDE, THE SHIFTERS CHANGE GEAR. AUTO + STEER: STEER TO TAKE OVER. MANUAL: YOU STEER"),
            MenuItem.Choice("GRAPHICS", GraphicsDetail.Names,
                () => GraphicsDetail.MenuIndex,
                i => GraphicsDetail.Save(Ctx.Settings, GraphicsDetail.FromMenu(i)), false,
                null, "LOWER IT IF THE RIDE STUTTERS: THE WORLD IS DRAWN SMALLER AND SCALED UP. LOW WITHOUT SHADOWS AND WITH FEWER TREES, LOWEST ALSO 30 FRAMES A SECOND AND LITTLE BY THE ROAD"),
            new MenuItem("STRAVA")
            {
                Value    = () => Ctx.Strava.Athlete ?? "CONNECT ›",
                Activate = () => Ctx.Screens.Push(new StravaScreen()),
                Hint     = "POST YOUR RIDES TO STRAVA WITH ONE TAP, OR BY THEMSELVES",
            },
            new MenuItem("BACKUP & MOVE")
            {
                Value    = () => Profile.HasName ? "" : "BRING YOURS",
                Activate = () => Ctx.Screens.Push(new BackupScreen()),
                Hint     = Profile.HasName
                    ? "SAVE YOUR RIDER IN A FILE, OR MOVE IT TO ANOTHER DEVICE WITH A CODE: NO ACCOUNT NEEDED"
                    : "RIDE FITRACE ON ANOTHER DEVICE? BRING YOUR RIDER HERE WITH A CODE OR A BACKUP FILE",
            },
            new MenuItem("SWITCH RIDER")
            {
                Value    = () => Ctx.Profiles.Several ? $"{Ctx.Profiles.Ids.Count} RIDERS" : "",
                Activate = () => Ctx.Screens.Push(new ProfilesScreen()),
                Hint     = "SHARE THIS DEVICE: EACH RIDER WITH THEIR OWN FTP, RECORDS AND BADGES",
            },
            new MenuItem("DONE") { Activate = () => Ctx.Screens.Pop() }
        ])
        { RowHeight = 16 };
        // 160 / 16 = 10 visible rows for the 13 items, so the list scrolls and a two-line hint fits under it.
        _menu.VisibleRows = 160 / _menu.RowHeight;

        // First run: straight into typing the name.
        if (!Profile.HasName && Ctx.AskText is null) Edit(0);
    }

    /// <summary>
    /// The caret shows while the whole part of Time * 3 is even, so it toggles every third of a
    /// second: at Time 0.2 that gives 0 and "|", at 0.5 it gives 1 and a space.
    /// </summary>
    string Field(int field, string value, string empty)
        => _editing == field
            ? _typing + ((int)(Ctx.Time * 3) % 2 == 0 ? "|" : " ")  // the caret, blinking
            : value.Length > 0 ? value : empty;

    /// <summary>Type it: the system's text box where there is one, the
    /// in-game typing otherwise.</summary>
    void Edit(int field)
    {
        // The current text is the starting value for either way of typing.
        var value = field == 0 ? Profile.Name : Profile.Group;
        // Moves the selection to the row being edited. If the label is not found, FindIndex gives
        // -1 and Math.Max turns it into row 0.
        _menu.Selected = Math.Max(0, _menu.Items.ToList().FindIndex(i => i.Label == (field == 0 ? "NAME" : "GROUP CODE")));
        // The continuation may run on another thread, so it only hands the result over. A
        // cancelled, failed or null answer leaves the profile unchanged.
        if (Ctx.AskText is { } ask)
        {
            ask(field == 0 ? "YOUR NAME" : "GROUP CODE (CLUB, FAMILY - OR EMPTY)", value)
                .ContinueWith(t => { if (t.IsCompletedSuccessfully && t.Result is { } r) { _askedField = field; _asked = r; } });
        }
        else { _editing = field; _typing = value; }
    }

    /// <summary>
    /// Profile.Save takes both values, so the field not being edited is passed back unchanged.
    /// </summary>
    void Store(int field, string text)
    {
        if (field == 0) Profile.Save(text, Profile.Group);
        else Profile.Save(Profile.Name, text);
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        var input = Ctx.Input;
        // Clearing _asked before storing means each answer is applied once, here on the update
        // thread.
        if (_asked is { } answer)
        {
            _asked = null;
            Store(_askedField, answer);
        }

        if (_editing >= 0)
        {
            // Names hold up to 12 characters and may contain spaces; group codes hold up to 16
            // letters or digits. Characters beyond the limit are dropped.
            var max = _editing == 0 ? 12 : 16;
            foreach (char c in input.Typed.ToUpperInvariant())
                if (char.IsLetterOrDigit(c) || (c == ' ' && _editing == 0))
                    if (_typing.Length < max) _typing += c;
            // Backspace removes one character per press and does nothing on an empty buffer.
            if (input.KeyPressed(Microsoft.Xna.Framework.Input.Keys.Back) && _typing.Length > 0)
                _typing = _typing[..^1];
            if (input.KeyPressed(Microsoft.Xna.Framework.Input.Keys.Enter)
                || input.GamePadPressed(Microsoft.Xna.Framework.Input.Buttons.A))
            {
                // Enter or the A button stores the text even when empty, which clears the field.
                // Escape closes the typing without storing.
                Store(_editing, _typing);
                _editing = -1;
            }
            else if (input.KeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape)) _editing = -1;
            // Returning here keeps Escape and the typed letters away from the Back check and the
            // menu while typing.
            return;
        }

        // Back leaves the screen before the menu sees the press.
        if (input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }

        // A country row picks by typed letters too.
        if (_menu.Items[_menu.Selected].Label == "COUNTRY")
            foreach (var c in input.Typed.ToUpperInvariant().Where(char.IsAsciiLetterUpper))
            {
                // Repeating a letter cycles through the countries starting with it. If the current
                // country is not among them, at is -1 and (-1 + 1) % n picks the first match. With
                // 3 matches and the current one at 2, (2 + 1) % 3 gives 0.
                var matches = Flags.All.Where(f => f.Name[0] == c).ToList();
                if (matches.Count > 0)
                {
                    var at = matches.FindIndex(f => f.Code == Profile.Country);
                    Profile.Country = matches[(at + 1) % matches.Count].Code;
                }
            }

        // The menu gets its update after the letter jumps, so the country row shows the new value.
        _menu.Update(Ctx);
    }

    public override void DrawUi(Engine.UiCanvas ui)
    {
        Shade(ui, 1.2f);
        Title(ui, "Your profile", "ONE PROFILE FOR EVERY GAME");

        // The rows, then the card to the side: the avatar, the name,
        // the country's flag and the live group the FTP puts the rider in.
        const int left = 30;
        const int list = 230;
        // With 13 items and 10 visible rows this is true.
        var scrolling = _menu.Items.Count > _menu.VisibleRows;

        // The panel and the hint are sized for the rows actually shown, at most VisibleRows.
        var rows = Math.Min(_menu.Items.Count, _menu.VisibleRows);
        // The extra 8 pixels when scrolling leave room under the rows. With 10 rows that is 160 +
        // 28 = 188.
        ui.Panel(left - 14, Top - 14, list + 28, rows * _menu.RowHeight + (scrolling ? 28 : 20),
            8, null);
        // The list is drawn inside the panel, 14 pixels in from its left and top edges.
        _menu.DrawUi(ui, left, Top, list, Ctx.Time, 8.5f);

        // What's under the choice: the typing prompt or the row's hint.
        var below = Top + rows * _menu.RowHeight + (scrolling ? 20 : 12);
        // While typing, the typing prompt takes the place of the row hint. Before a name exists it
        // also says that Escape leads to bringing a rider over.
        if (_editing >= 0)
            ui.Text(Profile.HasName ? "TYPE, THEN ENTER TO SAVE (ESC CANCELS)" : "TYPE YOUR NAME, THEN ENTER (ESC: BRING YOUR RIDER FROM ELSEWHERE)", left, below, 6.5f, UiColors.Accent, UiWeight.SemiBold,  align: UiAlign.Left);
        else if (_menu.Items[_menu.Selected].Hint is { } hint)
            ui.Paragraph(hint, left - 4, below, list + 20, 6.5f, Engine.UiColors.TextDim, UiWeight.SemiBold, 2);
        
        // The card sits right of the list, which ends at 30 + 230 = 260.
        DrawCard(ui, 300f, 56f, 162f);

        // On touch-first devices the key legend is left empty.
        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ← → CHANGE   ENTER EDIT   ESC BACK");
    }

    void DrawCard(Engine.UiCanvas ui, float x, float y, float w)
    {
        // The card is 128 high. The rows below are laid out within that height.
        ui.Panel(x, y, w, 128, 10, UiColors.GlassLight);
        // A 34-high bar with all corners rounded is drawn first. The fill below it squares its
        // lower corners, so only the top ones stay round.
        ui.Round(x, y, w, 34, 10, UiColors.Accent);
        // keep the rounded part of the bar only at the top
        ui.Fill(x, y + 24, w, 10, UiColors.Accent);

        var name = Profile.HasName ? Profile.Name : "NO NAME YET";
        // The flag is drawn first. Its returned value is subtracted from the width the name may
        // use, together with 48 for the avatar and margins.
        var flag = Flags.Flag(ui, Profile.Country, x + w - 10 - 21, y + 9, 14);
        ui.Avatar(Ctx.Online.Avatars.Texture(Ctx.Graphics, Profile.Avatar), x + 8, y + 5, 24, Microsoft.Xna.Framework.Color.White * 0.3f, name);
        ui.Text(ui.Fit(name, w - 48 - flag, 12, UiWeight.Bold), x + 38, y + 9, 12,
            Microsoft.Xna.Framework.Color.White, UiWeight.Bold, align: UiAlign.Left);

        // The same level index picks the badge colour, the badge name and the range text shown
        // further down.
        var live = LiveLevels.LevelFor(Profile.Ftp);
        ui.Text("FTP", x + 10, y + 44, 6.5f, UiColors.TextDim, UiWeight.SemiBold, align: UiAlign.Left);
        ui.Text($"{Profile.Ftp}", x + 10, y + 52, 20, UiColors.Text, UiWeight.Bold,  align: UiAlign.Left);
        // The unit goes right after the measured width of the FTP number, so it follows the digits
        // however many there are.
        ui.Text("W", x + 12 + ui.Measure($"{Profile.Ftp}", 20, UiWeight.Bold), y + 61, 9, UiColors.TextDim, UiWeight.SemiBold, align: UiAlign.Left);

        ui.Text("LIVE GROUP",x + w - 10, y + 44, 6.5f, UiColors.TextDim, UiWeight.SemiBold, align: UiAlign.Right);
        // The badge is a circle of radius 13, centred 24 in from the card's right edge.
        ui.Circle(x + w - 24, y + 66, 13, LiveLevels.Colors[live]);
        ui.Text(LiveLevels.Names[live], x + w - 24, y + 57, 15,
            Microsoft.Xna.Framework.Color.Black * 0.8f, UiWeight.Bold, align: UiAlign.Center);

        // A thin line separates the FTP and group numbers from the range and group code text
        // below.
        ui.Fill(x + 10, y + 88, w - 20, 0.6f, UiColors.Line);
        ui.Text(LiveLevels.Ranges[live], x + 10, y + 94, 7, UiColors.TextDim, UiWeight.SemiBold, align: UiAlign.Left);
        // HasGroup chooses between the group code and a plain placeholder.
        ui.Text(Profile.HasGroup ? "GROUP " + Profile.Group : "NO GROUP CODE",
            x + 10, y + 106, 7, UiColors.TextDim, UiWeight.SemiBold, align: UiAlign.Left);
    }
}
