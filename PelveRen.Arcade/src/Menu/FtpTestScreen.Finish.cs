using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Menu;

public sealed partial class FtpTestScreen
{
    /// <summary>The end of the ramp, given up or stopped: the result from the best minute, saved as the FTP unless
    /// demo watts rode any of it, and the trainer let go (no ERG, a flat road).</summary>
    void Finish()
    {
        _phase = Phase.Done;
        _result = Result(_power.History);
        _saved = _result is { } ftp && _power.DemoSeconds <= 0;
        if (_saved) Ctx.Ftp.TestResult(_result!.Value);
        // A slope request also clears the ERG target.
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);
        _menu = new OptionsMenu([new MenuItem("DONE") { Activate = Leave }]) { RowHeight = 16 };
    }
}
