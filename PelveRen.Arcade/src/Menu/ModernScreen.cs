using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Menu;

/// <summary>
/// An arcade game menu: the animated road drawn in full resolution behind a translucent panel.
/// Shared by every game's own menus.
/// </summary>
public abstract class ModernScreen : Screen
{
    /// <summary>A menu with no world behind it - a screen that draws its own backdrop.</summary>
    protected virtual bool ShowWorld => true;

    /// <summary>
    /// The high-res layer is only asked for while the road is shown. Screens with their own
    /// backdrop draw it in Draw instead.
    /// </summary>
    public override bool HasHighResLayer => ShowWorld;

    public override void DrawHighRes(GraphicsDevice device, Rectangle area)
    {
        if (ShowWorld)
        {
            MenuWorld.Get(device).Draw(area);
        }
    }

    /// <summary>Advance the road and any world riders. Call from <see cref="Update"/>.</summary>
    protected virtual void UpdateWorld(float dt)
    {
        MenuWorld.Get(Ctx.Graphics).Update(Ctx.Time, dt);
    }

    public override void Draw(Canvas canvas)
    {
        if (!ShowWorld)
        {
            DrawBackdrop(canvas);
        }
    }

    /// <summary>For menus that don't use the road: their own backdrop.</summary>
    protected virtual void DrawBackdrop(Canvas canvas)
    {
    }

    /// <summary>
    /// The veil that lets the road show through and keeps the text readable. Fills the canvas by
    /// itself, so it works on every device. <paramref name="amount"/> scales how dark it is.
    /// </summary>
    protected static void Shade(UiCanvas ui, float amount = 1f)
    {
        // A dark band under the title, a darkening toward the foot from y 120, and a flat tint
        // over all. With amount 1.1, that is 0.77, 0.935 and 0.165 black.
        ui.Gradient(0, 0, Ui.W, 70, Color.Black * (0.7f * amount), Color.Transparent);
        ui.Gradient(0, 120, Ui.W, 150, Color.Transparent, Color.Black * (0.85f * amount));
        ui.Fill(0, 0, Ui.W, Ui.H, Color.Black * (0.15f * amount));
    }

    /// <summary>
    /// Whether the title draws a back button. Menus that take over the back gesture themselves
    /// leave it out.
    /// </summary>
    public virtual bool CanGoBack => true;

    /// <summary>
    /// Whether a title has drawn the back button.
    /// </summary>
    public static bool TitleShown { get; set; }

    /// <summary>
    /// Where the back button's target lies: the rectangle mapped to Esc, a little larger than the
    /// drawn button so it's easier to hit.
    /// </summary>
    public static readonly Microsoft.Xna.Framework.Rectangle BackArea = new(0, 0, 28, 44);

    /// <summary>Whether the pointer is over the back button.</summary>
    public static bool BackHover { get; set; }

    /// <summary>
    /// A title and, beneath it, a description of what the screen does - with a back button at
    /// its left, unless the screen takes that over itself.
    /// </summary>
    protected void Title(UiCanvas ui, string title, string? subtitle = null)
    {
        // Without a back button the title starts at x 18. With one, it starts 5 past the button's
        // right edge.
        var textX = 18f;
        if (CanGoBack)
        {
            textX = BackButton(ui) + 5;
            // Only ever set to true here.
            TitleShown = true;
        }

        ui.TextShadow(title, textX, 12, 17, UiColors.Text, UiWeight.Bold);
        if (subtitle != null)
        {
            ui.Text(subtitle, textX + 1, 33, 7.5f, UiColors.TextDim, UiWeight.SemiBold);
        }
    }

    /// <summary>
    /// The back button: a circle at the title's left edge, lit when pointed at. Returns the x the
    /// title's text starts to its right.
    /// </summary>
    public static float BackButton(UiCanvas ui)
    {
        // The circle is sized to the 17-point title row and centred on it, so it lines up with the
        // title's top at y 12. If ui.Size(17) is 17, the radius is 8.16 and the centre is at x
        // 12.16. The title then starts at 20.32 + 5.
        var rowH = ui.Size(17);
        var radius = rowH * 0.48f;
        var left = 4 + radius;
        var cy = 12 + rowH * 0.5f;
        // A shadow 0.7 below the button, drawn first so the button covers all but its lower rim.
        ui.Circle(left, cy + 0.7f, radius, Color.Black * 0.3f);
        ui.Circle(left, cy, radius, BackHover ? UiColors.Accent : UiColors.GlassLight);

        var size = radius * 1.7f;
        ui.Text("‹", left - (radius * 0.06f), cy - (size * 0.53f), size - 10 * ui.TextBoost, Color.White, UiWeight.Bold, UiAlign.Center);

        return left + radius;
    }

    /// <summary>A line of instructions at the bottom right.</summary>
    protected void Hint(UiCanvas ui, string text)
    {
        ui.Text(text, 466, 257, 6.5f, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Right);
    }
}

/// <summary>
/// A screen of the party game room - the leaderboard, one game's top-ten, the ride's - with the
/// room's own backdrop behind it instead of the road.
/// </summary>
public abstract class PartyScreen : ModernScreen
{
    protected override bool ShowWorld => false;

    protected override void DrawBackdrop(Canvas c)
    {
        Hud.Synthwave.DrawBackdrop(c, Ctx.Time, 150);
        c.Fill(0, 0, UiCanvas.OverlayW, UiCanvas.OverlayH, Color.Black * 0.45f);
    }

    /// <summary>
    /// A readable panel of plain lines - for the screens that used to print theirs straight onto
    /// the backdrop. Lines starting with '!' are drawn accented.
    /// </summary>
    protected static float TextPanel(UiCanvas ui, float x, float y, float w, IEnumerable<string> lines, string? heading = null)
    {
        // Taken into a list once, because the lines are both counted for the height and drawn.
        var all = lines.ToList();
        // 12 of padding, 13 for a heading, 10 per line. A heading and 3 lines make 55. The height
        // is returned so callers can stack panels below.
        var h = 12 + (heading == null ? 0 : 13) + (all.Count * 10);
        Hud.HudUi.Panel(ui, x, y, w, h, 8);

        var l = y + 7;
        if (heading != null)
        {
            ui.Text(heading, x + 10, l, 7, UiColors.Accent, UiWeight.Bold);
            l += 13;
        }

        foreach (var line in all)
        {
            var accent = line.StartsWith('!');
            // The '!' marks a line as accented and is not drawn.
            var text = accent ? line[1..] : line;
            // Each line is cut to fit the panel with 10 of margin on each side.
            ui.Text(ui.Fit(text, w - 20, 6.5f, UiWeight.SemiBold), x + 10, l, 6.5f, accent ? UiColors.Accent : UiColors.TextDim, UiWeight.SemiBold);
            l += 10;
        }

        return h;
    }

    /// <summary>
    /// A results screen in the Open Road menus' own language: the result as a line under the
    /// title, the numbers in a panel, then the power graph with its average, the menu along the
    /// foot. <paramref name="online"/> is what the upload said: where the rider
    /// placed, or why not - which the player is told plainly, because a round that doesn't take
    /// is the most disappointing round of all.
    /// </summary>
    protected void DrawResults(UiCanvas ui, OptionsMenu menu, Online.SubmittedRound? online, string title, string line, Color lineColour,
        IReadOnlyList<(string Label, string Value)> left, IReadOnlyList<(string Label, string Value)> right,
        IReadOnlyList<float> history, double average, (double Low, double High)? band = null)
    {
        Shade(ui, 0.6f);
        Title(ui, title);
        ui.Text(line, 19, 33, 9, lineColour, UiWeight.Bold);

        // The numbers, in two columns.
        const int px = 16;
        const int py = 50;
        const int pw = Ui.W - (px * 2);
        // The taller column sets the height, and the shorter one leaves blank rows. With 3 entries
        // on the left and 5 on the right there are 5 rows, so the panel is 74 high.
        var rows = Math.Max(left.Count, right.Count);
        var h = 14 + (rows * 12);
        Hud.HudUi.Panel(ui, px, py, pw, h, 10);
        // Half the panel, less the 12 inset and room before the other column.
        var column = (pw / 2) - 24;
        for (var i = 0; i < rows; i++)
        {
            if (i < left.Count)
            {
                Hud.HudUi.Stat(ui, px + 12, py + 8 + (i * 12), column, left[i].Label, left[i].Value);
            }

            if (i < right.Count)
            {
                Hud.HudUi.Stat(ui, px + (pw / 2) + 12, py + 8 + (i * 12), column, right[i].Label, right[i].Value);
            }
        }

        // The graph, with its average and, where given, the band around it.
        var gy = py + h + 6;
        Hud.HudUi.Panel(ui, px, gy, pw, 66, 10);
        ui.Text("POWER", px + 12, gy + 6, 6.5f, UiColors.TextDim, UiWeight.Bold);
        ui.Text($"AVG {average:0} W", px + pw - 12, gy + 6, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);

        Hud.PowerGraph.DrawUi(ui, px + 12, gy + 16, pw - 24, 44, history, average, band);

        // The menu, low: the budget gives the results the middle of the screen.
        var menuTop = Ui.H - (menu.Items.Count * menu.RowHeight) - 14;
        Hud.HudUi.Menu(ui, menu, 30, menuTop, 160, Ctx.Time, 8);

        // What the upload said, along the bottom - only when it said something: where the rider
        // placed, or why not. Right-aligned so it shares the foot with the menu's column.
        if (online != null) Online.OnlineLine.DrawUi(ui, Ctx.Online, online, Ui.W - 14, Ui.H - 14);
    }
}

/// <summary>
/// Take a photo, pick one, or drop a file onto the window - and that's the picture the rider's
/// profile has from then on. On a device that can do neither, the screen says so.
/// </summary>
public sealed class PictureScreen : ModernScreen
{
    private Online.PlayerProfile Profile => Ctx.Online.Profile;

    private OptionsMenu _menu = null!;
    /// <summary>
    /// Below zero means no countdown is running.
    /// </summary>
    private double _countdown = -1;
    private const double CountdownSeconds = 3;
    private Task<byte[]?>? _getting;
    private string? _message;
    private bool _messageBad;

    public override void OnEnter() => Build();

    /// <summary>
    /// Rebuilt after every picture change, so REMOVE PICTURE shows only while there is a picture.
    /// DONE is always added, so the list is never empty.
    /// </summary>
    private void Build()
    {
        var items = new List<MenuItem>();
        if (Ctx.Pictures.ContainsKey(PictureSource.Camera))
        {
            items.Add(new MenuItem("TAKE A PHOTO") { Activate = TakePhoto, Hint = Ctx.TouchFirst ? "THE CAMERA OPENS" : "LOOK AT THE CAMERA: IT TAKES THE PHOTO AFTER 3 - 2 - 1" });
        }

        if (Ctx.Pictures.ContainsKey(PictureSource.File))
        {
            items.Add(new MenuItem("UPLOAD A PICTURE") { Activate = () => Get(PictureSource.File), Hint = Ctx.TouchFirst ? "PICK ONE FROM YOUR PICTURES" : "PICK A PICTURE FILE, OR DROP ONE ON THE WINDOW" });
        }

        if (Profile.Avatar.Length > 0)
        {
            items.Add(new MenuItem("REMOVE PICTURE") { Activate = Remove });
        }

        items.Add(new MenuItem("DONE") { Activate = () => Ctx.Screens.Pop() });

        _menu = new OptionsMenu(items) { RowHeight = 17 };
    }

    private void TakePhoto()
    {
        // Touch devices open the camera at once. Elsewhere the photo is taken after a 3-second
        // countdown drawn over the preview.
        if (Ctx.TouchFirst)
        {
            Get(PictureSource.Camera);
        }
        else
        {
            _countdown = CountdownSeconds;
        }
    }

    // One at a time: a Get while one's still open is ignored.
    private void Get(PictureSource source)
    {
        if (_getting != null || !Ctx.Pictures.TryGetValue(source, out var fetch))
        {
            return;
        }

        _message = source == PictureSource.Camera ? "SMILE…" : "CHOOSING A PICTURE…";
        _messageBad = false;
        // A fetch can fail by throwing here or by returning a faulted task. Both end in the same
        // message, and a throw leaves no open fetch.
        try
        {
            _getting = fetch();
        }
        catch (Exception)
        {
            _getting = null;
            Say("THAT DIDN'T WORK", true);
        }
    }

    private void Use(byte[] image)
    {
        if (Online.Avatars.FromImage(Ctx.Graphics, image) is { } picture)
        {
            Profile.Avatar = picture;
            Say(Ctx.Online.Enabled ? "SAVED - OTHERS SEE IT BY YOUR NAME" : "SAVED", false);
            Build();
        }
        else
        {
            Say("THE GAME CAN'T READ THAT PICTURE - TRY A JPG OR PNG", true);
        }
    }

    private void Remove()
    {
        Profile.Avatar = "";
        Say("PICTURE REMOVED", false);
        Build();
    }

    private void Say(string message, bool bad)
    {
        _message = message;
        _messageBad = bad;
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);

        // While counting down, nothing else runs. Input is ignored, and dropped files wait in the
        // queue.
        if (_countdown >= 0)
        {
            _countdown -= dt;
            if (_countdown < 0)
            {
                Get(PictureSource.Camera);
            }

            return;
        }

        if (_getting is { IsCompleted: true } done)
        {
            _getting = null;
            // An empty or null result counts as a cancel. It clears the message instead of showing
            // an error.
            if (done.IsCompletedSuccessfully && done.Result is { Length: > 0 } image)
            {
                Use(image);
            }
            else if (done.IsCompletedSuccessfully)
            {
                _message = null; // they changed their mind, or the camera has none
            }
            else
            {
                // Exception is an AggregateException, so the camera's access error sits in
                // InnerException. A cancelled task has no Exception and lands on the general
                // message.
                Say(done.Exception?.InnerException is UnauthorizedAccessException
                    ? "NO ACCESS TO THE CAMERA (CHECK THE PRIVACY SETTINGS)"
                    : "THAT DIDN'T WORK", true);
            }
        }

        // Every dropped file is applied in turn, even while a fetch is open. The last readable one
        // ends up as the picture.
        while (Ctx.DroppedFiles.TryDequeue(out var path))
        {
            try
            {
                Use(File.ReadAllBytes(path));
            }
            catch (IOException)
            {
                Say("COULDN'T READ THAT FILE", true);
            }
            catch (UnauthorizedAccessException)
            {
                Say("COULDN'T READ THAT FILE", true);
            }
        }

        // While a fetch is open, the screen can't be left and the menu doesn't move, so the result
        // always arrives here.
        if (_getting != null)
        {
            return;
        }

        if (Ctx.Input.Pressed(InputAction.Back))
        {
            Ctx.Screens.Pop();
            return;
        }

        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.2f);
        Title(ui, "Your picture", "OTHERS SEE IT BY YOUR NAME IN LIVE RACES AND ON THE HIGH SCORES");

        const int x = 30;
        const int y = 74;
        const int width = 190;

        ui.Panel(x - 14, y - 14, width + 28, (_menu.Items.Count * _menu.RowHeight) + 22, 8);
        _menu.DrawUi(ui, x, y, width, Ctx.Time);

        // The message takes the hint's place under the menu. The hint shows only when there is no
        // message.
        if (_menu.Items[_menu.Selected].Hint is { } hint && _message == null)
        {
            ui.Text(ui.Fit(hint, width + 20, 6.5f, UiWeight.SemiBold), x - 4, y + (_menu.Items.Count * _menu.RowHeight) + 14, 6.5f, UiColors.TextDim, UiWeight.SemiBold);
        }

        if (_message != null)
        {
            ui.Text(ui.Fit(_message, width + 20, 7, UiWeight.Bold), x - 4, y + (_menu.Items.Count * _menu.RowHeight) + 14, 7, _messageBad ? UiColors.Bad : UiColors.Good, UiWeight.Bold);
        }

        // What it looks like: drawn the same way the leaderboards draw it.
        const float cx = (Ui.W / 2f) + 100;
        const float cy = 130f;
        const float size = 110f;
        ui.Panel(cx - 80, cy - 76, 160, 168, 10, UiColors.GlassLight);
        Online.AvatarDrawing.Avatar(ui, Ctx.Online.Avatars.Texture(Ctx.Graphics, Profile.Avatar), cx - (size / 2), cy - (size / 2) - 8, size, UiColors.Accent, Profile.HasName ? Profile.Name : "?");
        ui.Text(Profile.HasName ? Profile.Name : "NO NAME YET", cx, cy + (size / 2) - 2, 9, UiColors.Text, UiWeight.Bold, UiAlign.Center);

        if (_countdown >= 0)
        {
            ui.Circle(cx, cy - 8, 30, Color.Black * 0.6f);
            // Counts down in whole seconds rounded up: 2.4 s left reads 3.
            ui.Text($"{(int)Math.Ceiling(_countdown)}", cx, cy - 26, 30, Color.White, UiWeight.Bold, UiAlign.Center);
        }

        // Neither source exists here. The menu then has only DONE, plus REMOVE PICTURE if there is
        // a picture.
        if (Ctx.Pictures.Count == 0)
        {
            ui.Text("THIS DEVICE CAN'T TAKE OR PICK PICTURES", Ui.W / 2f, 228, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);
        }

        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ENTER SELECT   ESC BACK");
    }
}
