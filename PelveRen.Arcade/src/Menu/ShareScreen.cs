/*
 * Offers the places a finished ride's picture can go, built from what the device supports and from
 * the RideShare it is given. OnEnter builds the menu once: the system share sheet where there is
 * one, otherwise showing the file; then saving to photos, Strava, or a Strava connect item when
 * not connected, and the .fit file. Update turns the picture bytes into a preview texture as soon
 * as they arrive, polls a pending share, and hands input to the menu. A failure message in _line
 * takes the place of the selected item's hint.
 */
using System.IO;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Menu;

/// <summary>"SHARE YOUR RIDE": a picture, and a place for it to go. On a phone, the system's sheet (a friend, a group,
/// Instagram, Photos) and Strava; on a computer, the picture in the rides folder, beside its .fit file.</summary>
public sealed class ShareScreen(RideShare share) : ModernScreen
{
    OptionsMenu _menu;
    Texture2D _preview;
    /// <summary>
    /// The system share still pending; null when none is.
    /// </summary>
    Task<bool> _sharing;
    /// <summary>
    /// Failure message shown in red where the hint goes; nothing in this class clears it once set.
    /// </summary>
    string _line;

    public override void OnEnter()
    {
        var items = new List<MenuItem>();
        // The share sheet wins; a computer without one gets "SHOW PICTURE" instead, never both.
        if (Ctx.SharePicture != null)
            items.Add(new MenuItem("SHARE PICTURE") { Activate = SharePicture, Hint = "SEND IT TO A FRIEND, INSTAGRAM OR YOUR PHOTOS" });
        else if (Ctx.ShowFile != null)
            items.Add(new MenuItem("SHOW PICTURE") { Activate = ShowPicture, Hint = "THE PICTURE IN THE RIDES FOLDER, BESIDE ITS .FIT FILE" });
        // SaveItem and StravaItem return null when the device cannot save pictures or Strava is
        // not connected, so those rows just don't appear.
        if (share.SaveItem() is { } save) items.Add(save);
        // When Strava isn't connected but a link can be opened, a CONNECT row stands in for the
        // Strava one.
        if (share.StravaItem() is { } strava) items.Add(strava);
        else if (share.FitFile != null && Ctx.OpenUrl != null)
            items.Add(new MenuItem("STRAVA") { Value = () => "CONNECT ›", Activate = () => Ctx.Screens.Push(new StravaScreen()), Hint = "POST YOUR RIDES TO STRAVA WITH ONE TAP" });
        if (share.FitFile is { } fit && Ctx.ShowFile is { } show)
            items.Add(new MenuItem("SHOW .FIT FILE") { Activate = () => show(fit), Hint = "FOR GARMIN CONNECT, TRAININGPEAKS AND THE LIKE" });
        items.Add(new MenuItem("BACK") { Activate = () => Ctx.Screens.Pop() });
        _menu = new OptionsMenu(items) { RowHeight = 16 };
    }

    /// <summary>
    /// The preview texture is made in Update and belongs to this screen, so it is disposed when the
    /// screen is left.
    /// </summary>
    public override void OnExit() => _preview?.Dispose();

    void SharePicture()
    {
        // Nothing happens until the picture exists, or while a share is still pending, so only one
        // share runs at a time.
        if (share.Picture is not { } picture || Ctx.SharePicture == null || _sharing != null) return;
        // Uses the saved picture's file name, or "FitRace.jpg" when the picture has no file.
        _sharing = Ctx.SharePicture(Path.GetFileName(share.PicturePath ?? "FitRace.jpg"), picture);
    }

    void ShowPicture()
    {
        // Needs a picture file that is still on disk; otherwise the failure shows in the hint
        // line.
        if (share.PicturePath is { } path && File.Exists(path)) Ctx.ShowFile?.Invoke(path);
        else _line = "THE PICTURE COULDN'T BE SAVED";
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        // A picture lands after a frame or two.
        if (_preview == null && share.Picture is { } bytes)
            try { _preview = Texture2D.FromStream(Ctx.Graphics, new MemoryStream(bytes)); }
            catch (Exception e) when (e is InvalidOperationException or ArgumentException or NotSupportedException) { }
        // A share that threw or returned false leaves a message; a successful one just clears the
        // pending task.
        if (_sharing is { IsCompleted: true } sharing)
        {
            _sharing = null;
            if (!sharing.IsCompletedSuccessfully || !sharing.Result) _line = "COULDN'T SHARE THE PICTURE";
        }
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.3f);
        Title(ui, "Share your ride", "THE PICTURE GOES WITH THE RIDE TO STRAVA");
        var cx = 30f;
        var top = 70f;
        var width = 150f;
        const float rh = 16f;
        // List height is rows × 16 plus 18, so five items give 98.
        var listH = _menu.Items.Count * rh + 18;
        ui.Panel(cx - 14, top - 12, width + 28, listH, 8f);
        _menu.DrawUi(ui, cx, top, width, Ctx.Time, size: 8f);
        // The status where the item's hint sits, so a message is read without losing what the item does.
        var line = _line ?? _menu.Items[_menu.Selected].Hint;
        if (line != null)
            ui.Paragraph(line, cx - 10, top - 12 + listH + 10, width + 20, 6.5f, _line == null ? UiColors.TextDim : UiColors.Bad, UiWeight.SemiBold, maxLines: 3);
        const float pw = 256f;
        // Preview is 16:9: 256 wide makes it 144 high.
        var ph = pw * 9f / 16f;
        var px = 208f;
        var py = 56f;
        ui.Shadow(px, py, pw, ph, 6f);
        if (_preview != null)
            ui.Image(_preview, px, py, pw, ph);
        else
        {
            ui.Panel(px, py, pw, ph, 6f);
            // PictureReady tells a picture still being made apart from one that ended without
            // bytes.
            ui.Text(share.PictureReady ? "NO PICTURE ON THIS DEVICE" : "MAKING THE PICTURE…", px + pw / 2f, py + ph / 2f - 4f, 7f, UiColors.TextDim, UiWeight.Bold, UiAlign.Center);
        }
        // The note on adding the picture in Strava's app differs by whether this device can save
        // pictures to its photos.
        ui.Paragraph(Ctx.SavePicture == null
            ? "ON STRAVA THE RIDE LINKS TO THIS PICTURE ON RIDES.EXAMPLE. TO SHOW IT IN THE RIDE ITSELF, ADD IT IN STRAVA'S APP (EDIT › ADD PHOTOS)."
            : "ON STRAVA THE RIDE LINKS TO THIS PICTURE. TO SHOW IT IN THE RIDE ITSELF: SAVE TO PHOTOS, THEN IN STRAVA'S APP THE RIDE › EDIT › ADD PHOTOS.",
            px, py + ph + 10f, pw, 6f, UiColors.TextDim, UiWeight.SemiBold, maxLines: 3);
        // Touch devices get an empty key hint, as on the other screens.
        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ENTER SELECT   ESC BACK");
    }
}
