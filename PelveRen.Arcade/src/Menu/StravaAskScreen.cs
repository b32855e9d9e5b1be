/*
 * Asks, as an overlay over the screen below, whether to post a ride, with a preview picture and
 * two choices. Both choices and Back pop the overlay; only the first calls Post before popping.
 * The preview texture is decoded in Update once the share's picture bytes exist, and it is
 * disposed when the screen exits.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Menu;

/// <summary>
/// The offer to post a ride to Strava, asked before the <see cref="RideShare"/> posts. It is an
/// overlay, so it draws over the screen still showing behind it. It offers one choice, big
/// enough for a tap, with the highlight instead of arrows.
/// </summary>
public sealed class StravaAskScreen : Screen
{
    private readonly RideShare share;
    private OptionsMenu _menu = null!;
    private Texture2D? _preview;

    public StravaAskScreen(RideShare share) => this.share = share;

    public override bool IsOverlay => true;

    public override void OnEnter()
    {
        _menu = new OptionsMenu(new MenuItem[]
        {
            new("POST TO STRAVA") { Activate = () => { share.Post(); Ctx.Screens.Pop(); } },
            new("NOT THIS TIME") { Activate = () => Ctx.Screens.Pop() }}) { RowHeight = 16, ShowArrows = false };
    }

    public override void OnExit() => _preview?.Dispose();

    public override void Update(float dt)
    {
        // A decode failure leaves _preview null, so the placeholder stays and decoding is tried
        // again on the next frame.
        if (_preview is null && share.Picture is { } bytes)
            try { _preview = Texture2D.FromStream(Ctx.Graphics, new MemoryStream(bytes)); }
            catch (Exception ex) when (ex is InvalidOperationException or ArgumentException or NotSupportedException) { }
        // Back is checked before the menu so the same press cannot also activate a row.
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    public override void Draw(Canvas canvas) { }

    public override void DrawUi(UiCanvas ui)
    {
        ui.Fill(0, 0, Ui.W, Ui.H, Color.Black * 0.65f);
        const float cw = 300, ch = 236;
        float cx = (Ui.W - cw) / 2f, cy = (Ui.H - ch) / 2f;
        ui.Panel(cx, cy, cw, ch, 10);
        ui.Fill(cx + 10, cy, cw - 20, 2.5f, StravaScreen.Orange);
        ui.Text("Post this ride to Strava?", cx + cw / 2, cy + 10, 11, UiColors.Text, UiWeight.Bold, UiAlign.Center);
        ui.Text(ui.Fit(share.Name.ToUpperInvariant(), cw - 30, 6.5f, UiWeight.SemiBold), cx + cw / 2, cy + 27, 6.5f,
            UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);

        // The preview is 16:9 and inset 20 on each side: 300 − 40 = 260 wide, 260 × 9 / 16 =
        // 146.25 high.
        float pw = cw - 40, ph = pw * 9 / 16;
        float px = cx + 20, py = cy + 40;
        if (_preview is not null) ui.Image(_preview, px, py, pw, ph);
        else
        {
            ui.Round(px, py, pw, ph, 6, UiColors.GlassLight);
            // The text is blank when the picture is ready but could not be shown.
            ui.Text(share.PictureReady ? "" : "MAKING THE PICTURE…", px + pw / 2, py + ph / 2 - 4, 7,
                UiColors.TextDim, UiWeight.Bold, UiAlign.Center);
        }

        // The menu sits 12 below the preview and is inset 40 on each side, so it is 220 wide.
        _menu.DrawUi(ui, (int)(cx + 40), (int)(py + ph + 12), (int)(cw - 80), Ctx.Time, 8);
    }
}
