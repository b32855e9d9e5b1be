using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Online;

/// One result line for any screen that saves: says if there is a best, and where the
/// score will go
public static class OnlineLine
{
    /// world pixels: right-aligned at the foot of the result screen
    public static void Draw(Canvas c, OnlineService online, SubmittedRound round)
    {
        // A new best shows pink even when the score was not sent or the service is failing.
        // Otherwise those cases dim the line.
        var colour = round.NewBest ? Palette.Pink
            : round.NotSent is not null || online.Failing ? Palette.TextDim
            : Palette.Cool;
        // Fixed world-pixel position at the foot of the result screen.
        c.TextRight(round.StatusText(online), 470, 259, colour, 1);
    }

    /// UI logical units, in UiCanvas's own units: for the Watt Invaders end screen,
    /// which sits inside a menu and so is drawn through UiCanvas too
    public static void DrawUi(UiCanvas ui, OnlineService online, SubmittedRound round, float right = 466, float y = 256)
    {
        // Same priority order as Draw, so both result screens colour a status the same way.
        var colour = round.NewBest ? UiColors.Gold
            : round.NotSent is not null || online.Failing ? UiColors.TextFaint
            : UiColors.Live;
        // The defaults place the line near where Draw puts it, in UI units.
        ui.Text(round.StatusText(online), right, y, 6.5f, colour, UiWeight.Bold, UiAlign.Right);
    }
}
