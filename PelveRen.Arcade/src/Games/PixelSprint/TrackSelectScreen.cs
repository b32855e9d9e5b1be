/*
 * Shows RANDOM plus every track as a grid of tiles and reports the choice through a callback. The
 * selection is stored shifted by one, so slot 0 is RANDOM, and converted back when reporting. That
 * means the callback receives -1 for random or a track index, the same encoding
 * SprintSettings.TrackIndex uses. Thumbnails come from a TrackPreviews cache created in OnEnter
 * and disposed in OnExit.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>
/// All tracks as thumbnail tiles with RANDOM first. The current track starts selected: arrows
/// move, Enter picks, back goes back.
/// </summary>
public sealed class TrackSelectScreen : PartyScreen
{
    private const int Columns = 4, CellW = 116, CellH = 75;
    private const int ThumbW = 104, ThumbH = 46;

    private readonly Action<int> _onPick;
    private TrackPreviews _thumbs = null!;
    private int _selected; // 0 = random, i + 1 = track

    /// <summary>
    /// current uses the -1 = random encoding, so adding 1 turns -1 into slot 0.
    /// </summary>
    public TrackSelectScreen(int current, Action<int> onPick)
    {
        _onPick = onPick;
        _selected = current + 1;
    }

    public override void OnEnter()
    {
        _thumbs = new TrackPreviews(Ctx.Graphics, ThumbW, ThumbH, upscale: 4);
    }

    public override void OnExit() => _thumbs.Dispose();

    public override void Update(float dt)
    {
        var input = Ctx.Input;
        // There is one more slot than there are tracks because RANDOM takes slot 0.
        int count = Tracks.All.Count + 1, old = _selected;
        if (input.PressedOrRepeat(InputAction.Left)) _selected--;
        if (input.PressedOrRepeat(InputAction.Right)) _selected++;
        // Up and Down move one row of 4. Moving past either end is clamped, not wrapped: with 9
        // tracks (10 slots), Down from slot 8 gives 12 and clamps to 9.
        if (input.PressedOrRepeat(InputAction.Up)) _selected -= Columns;
        if (input.PressedOrRepeat(InputAction.Down)) _selected += Columns;
        _selected = Math.Clamp(_selected, 0, count - 1);
        // The move sound only plays when the clamped slot really changed, so pushing against an
        // edge stays silent.
        if (_selected != old) Ctx.Sfx.Play("move");

        if (input.Pressed(InputAction.Confirm))
        {
            Ctx.Sfx.Play("select");
            // Subtracting 1 undoes the shift, so RANDOM reports -1.
            _onPick(_selected - 1);
            Ctx.Screens.Pop();
        }
        else if (input.Pressed(InputAction.Back))
        {
            // Back closes the screen without calling the callback, so the previous choice stays.
            Ctx.Screens.Pop();
        }
    }

    public override void DrawUi(UiCanvas ui)
    {
        ModernScreen.Shade(ui, 0.5f);
        Title(ui, "Choose track", null);
        const float x0 = 8, y0 = 40;
        for (int i = 0; i <= Tracks.All.Count; i++)
        {
            // Tiles fill row by row: slot i sits in column i%4, row i/4, each cell 116x75 with a
            // 3-unit margin.
            float x = x0 + (i % Columns) * CellW + 3, y = y0 + (i / Columns) * CellH;
            const float cellW = CellW - 6, cellH = CellH - 3;
            // The selected tile is an accent-coloured rounded rectangle 1.5 units larger on each
            // side, with a dark fill on top, which leaves a border.
            if (i == _selected)
            {
                ui.Round(x - 1.5f, y - 1.5f, cellW + 3, cellH + 3, 8, UiColors.Accent);
                ui.Round(x, y, cellW, cellH, 7, new Color(24, 28, 46));
            }
            else
            {
                HudUi.Panel(ui, x, y, cellW, cellH, 7);
            }
            // The 104-wide thumbnail is centred in the 110-wide cell.
            float tx = x + ((cellW - ThumbW) / 2), ty = y + 4;

            if (i == 0)
            {
                ui.Round(tx, ty, ThumbW, ThumbH, 3, Color.Black * 0.35f);
                ui.Text("?", tx + (ThumbW / 2), ty + 8, 30, UiColors.Accent, UiWeight.Bold, UiAlign.Center);
                ui.Text("RANDOM", tx, ty + ThumbH + 4, 7.5f, UiColors.Text, UiWeight.Bold, UiAlign.Left);
                ui.Text("SURPRISE ME", tx, ty + ThumbH + 13, 6f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
            }
            else
            {
                // Tile i shows track i-1 because slot 0 is RANDOM.
                var track = Tracks.All[i - 1];
                ui.Image(_thumbs.Get(i - 1), tx, ty, ThumbW, ThumbH, default);
                ui.Text(track.Name, tx, ty + ThumbH + 4, 7.5f, UiColors.Text, UiWeight.Bold, UiAlign.Left);
                ui.Text($"{track.Length:0} M  ·  MAX {track.MaxGrade:0}%",
                    tx, ty + ThumbH + 13, 6f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
            }
        }
    }
}
