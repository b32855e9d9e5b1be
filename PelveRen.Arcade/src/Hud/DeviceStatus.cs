using PelveRen.Arcade.Engine;
using PelveRen.Core;

namespace PelveRen.Arcade.Hud;

/// Trainer and controller status in the small font screens use for status text: two lines the
/// screen renders inside a block it already draws.
public static class DeviceStatus
{
    public static void Draw(Canvas c, IBikeHub hub, int x, int y)
    {
        c.Text("TRAINER:", x, y, Palette.TextDim);
        c.Text(Shorten(hub.TrainerStatus, 24), x + 54, y,
            hub.TrainerConnected ? Palette.Good : Palette.TextDim);

        c.Text("BARS:", x, y + 9, Palette.TextDim);
        // The battery is appended only when it is reported. Shortening happens afterwards, so a
        // long status can cut off the percentage.
        string controller = hub.ControllerStatus + (hub.ControllerBatteryPercent is { } b ? $" {b}%" : "");
        c.Text(Shorten(controller, 24), x + 54, y + 9,
            hub.ControllerConnected ? Palette.Good : Palette.TextDim);
    }

    /// <summary>
    /// The result is never longer than max: "TRAINER", 4 becomes "TRA.".
    /// </summary>
    public static string Shorten(string text, int max) => text.Length > max ? text[..(max - 1)] + "." : text;
}
