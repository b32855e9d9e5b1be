/*
 * Shows the latest app release and takes it through download and install with a small phase
 * machine. Ready builds the menu. Download starts a task that reports progress into _progress; if
 * the installer needs permission first, the screen moves to Permission while that task keeps
 * running. Update polls the download and install tasks each frame and hands a finished download to
 * Downloaded, which keeps the package path and installs unless permission is still pending. An
 * install ends back in Ready with a problem, in Restarting (which exits the app after a delay), or
 * in Waiting. DrawUi draws one panel per phase next to the release notes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Menu;

/// Inside the app: the release, what is new in it and one button. Android asks for its
/// permission once, VALROLOR keeps downloading while you answer and then the installer comes
/// forward. Platforms without an installer of their own take you to the right place instead.
public sealed class UpdateScreen : ModernScreen
{
    /// <summary>
    /// Ready and Waiting share the default branches of Update and DrawUi, so both get a menu that
    /// reacts to input.
    /// </summary>
    private enum Phase { Ready, Permission, Downloading, Installing, Waiting, Restarting }

    private Phase _phase;
    private OptionsMenu _menu;
    private float _progress;
    private string _problem;
    /// <summary>
    /// The token is passed to DownloadAsync and cancelled on exit, on Back and on the permission
    /// menu's LATER.
    /// </summary>
    private CancellationTokenSource _cancel;
    private Task<string> _download;
    private Task<string> _install;
    /// <summary>
    /// This is the path returned by a successful download. It survives a return to Ready, so a
    /// retry can install the existing file instead of downloading it again.
    /// </summary>
    private string _package;
    private double _restartAt;
    /// <summary>
    /// Update waits until 0.5 s after this time before checking the permission again.
    /// </summary>
    private double _askedAt;

    private AppUpdates Updates => Ctx.Updates;
    private AppRelease Release => Updates.Latest;
    /// <summary>
    /// Both a capable installer and a release checksum are required; without either, the screen
    /// offers only the download page and LATER.
    /// </summary>
    private bool CanInstall => Updates.Installer is { CanInstall: true } && Release?.Sha256 != null;

    public override void OnEnter() => Ready();
    public override void OnExit() => _cancel?.Cancel();

    private void Ready(string problem = null)
    {
        _phase = Phase.Ready;
        _problem = problem;
        List<MenuItem> items = [];
        if (CanInstall)
            items.Add(new(problem == null ? "DOWNLOAD & INSTALL" : "TRY AGAIN") { Activate = _package != null && File.Exists(_package) ? Install : Download });
        items.Add(new(Updates.Installer?.Platform == "ios" ? "OPEN TESTFLIGHT" : "OPEN DOWNLOAD PAGE") { Activate = () => Updates.Installer?.Open(Updates.Page) });
        items.Add(new("LATER") { Activate = () => Ctx.Screens.Pop() });
        _menu = new(items) { RowHeight = 16 };
    }

    private void Download()
    {
        if (Release is not { } release) return;
        _progress = 0;
        _cancel = new();
        // The callback stores only the latest fraction, which DrawUi reads each frame; for
        // example, 0.42 is drawn as "DOWNLOADING  42 %".
        _download = Updates.DownloadAsync(release, new Progress<float>(p => _progress = p), _cancel.Token);
        // The download starts before permission is asked, so the transfer and the user's answer
        // proceed in parallel.
        if (Updates.Installer is { NeedsPermission: true } installer) AskPermission(installer);
        else _phase = Phase.Downloading;
    }

    /// Android's "install unknown apps" setting is per source: the installer opens it, and the
    /// download carries on meanwhile.
    private void AskPermission(IAppInstaller installer)
    {
        _phase = Phase.Permission;
        _askedAt = Ctx.Time;
        installer.AskPermission();
        // This menu replaces the Ready one. Its LATER cancels the download as well as leaving,
        // unlike the LATER built in Ready.
        _menu = new([
            new("OPEN THE SETTING AGAIN") { Activate = () => installer.AskPermission() },
            new("LATER") { Activate = () => { _cancel?.Cancel(); Ctx.Screens.Pop(); } },
        ]) { RowHeight = 16 };
    }

    private void Install()
    {
        if (Release is null || _package is null || Updates.Installer is not { } installer) return;
        // If the installer still needs permission, the screen returns to Permission instead of
        // starting the install.
        if (installer.NeedsPermission) { AskPermission(installer); return; }
        _phase = Phase.Installing;
        _install = installer.InstallAsync(_package, Release);
    }

    private void Downloaded(Task<string> download)
    {
        _download = null;
        // During Permission the package path is kept but the install is deferred to Update's
        // permission check. An UpdateException message is shown as it is, and any other fault gets
        // a generic message. A cancelled download changes nothing, because whoever cancelled it
        // has already moved to Ready or popped the screen.
        if (download.IsCompletedSuccessfully)
        {
            _package = download.Result;
            if (_phase != Phase.Permission) Install();
        }
        else if (download.Exception?.InnerException is UpdateException problem) Ready(problem.Message);
        else if (!download.IsCanceled) Ready("THE DOWNLOAD FAILED - TRY AGAIN");
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        InputState input = Ctx.Input;

        switch (_phase)
        {
            case Phase.Downloading:
                if (input.Pressed(InputAction.Back)) { _cancel?.Cancel(); Ready(); break; }
                if (_download is { IsCompleted: true } done) Downloaded(done);
                break;
            case Phase.Permission:
                // Coming back from Android's setting: the toggle is flipped and the download
                // may already have finished, so install immediately with no tap. Asked only
                // after a short while, because some devices only refresh the answer once the
                // app has focus again.
                if (_download is { IsCompleted: true } ready) Downloaded(ready);
                // Downloaded may already have started an install or returned to Ready, and then
                // the permission handling below must not run.
                if (_phase != Phase.Permission) break;
                // Once permission is granted, the screen installs at once if the package is
                // already here. Otherwise it goes back to Downloading, and that branch picks up
                // the task when it finishes.
                if (Ctx.Time - _askedAt > 0.5 && Updates.Installer is { NeedsPermission: false })
                {
                    if (_package != null) { Install(); break; }
                    _phase = Phase.Downloading;
                    break;
                }
                if (input.Pressed(InputAction.Back)) { _cancel?.Cancel(); Ctx.Screens.Pop(); break; }
                _menu.Update(Ctx);
                break;
            case Phase.Installing:
                if (_install is { IsCompleted: true } installed)
                {
                    _install = null;
                    // The task's result is a problem message, so a null result means success; a
                    // faulted task gets a fixed message.
                    string problem = installed.IsCompletedSuccessfully ? installed.Result : "THE UPDATE COULDN'T BE INSTALLED";
                    // After a successful install, an installer that exits the app leads to
                    // Restarting, and the restart message is drawn for 0.8 s before Ctx.Exit.
                    if (problem != null) Ready(problem);
                    else if (Updates.Installer!.ExitsApp) { _phase = Phase.Restarting; _restartAt = Ctx.Time + 0.8; }
                    else
                    {
                        _phase = Phase.Waiting;  // Android: the system installer drives the rest
                        // INSTALL AGAIN reuses the kept _package and does not download again.
                        _menu = new([
                            new("INSTALL AGAIN") { Activate = Install },
                            new("LATER") { Activate = () => Ctx.Screens.Pop() },
                        ]) { RowHeight = 16 };
                    }
                }
                break;
            case Phase.Restarting:
                if (Ctx.Time >= _restartAt) Ctx.Exit();
                break;
            // This branch covers Ready and Waiting.
            default:
                if (input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); break; }
                _menu.Update(Ctx);
                break;
        }
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.2f);
        Title(ui, "Update", "YOU HAVE VALROLOR " + AppUpdates.Current);

        const float ox = 30, oy = 70, width = 180;

        switch (_phase)
        {
            case Phase.Downloading:
                ui.Panel(ox - 14, oy - 12, width + 28, 52);
                ui.Text($"DOWNLOADING  {_progress * 100:0} %", ox, oy - 2, 8, UiColors.Text, UiWeight.Bold);
                // The downloaded amount is estimated from the fraction; for example, Size 52428800
                // at progress 0.5 shows "25.0 OF 50.0 MB".
                if (Release is { Size: > 0 } release)
                    ui.Text($"{release.Size * _progress / 1048576f:0.0} OF {release.Size / 1048576.0:0.0} MB", ox + width, oy - 1, 6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
                ui.Round(ox, oy + 14, width, 6, 3, UiColors.Line);
                // The filled bar never gets narrower than its 6 height, so at 0 % it still draws
                // as a small rounded cap.
                ui.Round(ox, oy + 14, Math.Max(6, width * _progress), 6, 3, UiColors.Accent);
                ui.Text(Ctx.TouchFirst ? "" : "ESC CANCELS", ox, oy + 26, 6, UiColors.TextFaint, UiWeight.SemiBold);
                break;
            case Phase.Permission:
                // The panel height follows the menu; for example, 2 rows of 16 plus 18 give 50,
                // and the note then starts at 70 - 12 + 50 + 10 = 118.
                float panel = _menu.Items.Count * _menu.RowHeight + 18, note = oy - 12 + panel + 10;
                ui.Panel(ox - 14, oy - 12, width + 28, panel);
                _menu.DrawUi(ui, ox, oy, width, Ctx.Time);
                ui.Text("ANDROID ASKS ONCE", ox - 10, note, 7, UiColors.Accent, UiWeight.Bold);
                ui.Paragraph("TURN ON \"ALLOW FROM THIS SOURCE\" FOR VALROLOR AND COME BACK: THE UPDATE CARRIES ON BY ITSELF.", ox - 10, note + 11, width + 20, 6.5f, UiColors.Text, UiWeight.SemiBold, 4);
                // The line switches to the ready text once Downloaded has stored the package path.
                ui.Text(_package != null ? "DOWNLOADED - READY TO INSTALL" : $"DOWNLOADING MEANWHILE  {_progress * 100:0} %",
                    ox - 10, note + 46, 6, UiColors.TextDim, UiWeight.SemiBold);
                break;
            case Phase.Installing:
            case Phase.Restarting:
                ui.Panel(ox - 14, oy - 12, width + 28, 40);
                ui.Text(_phase == Phase.Restarting ? "VALROLOR RESTARTS AS THE NEW VERSION…" : "INSTALLING…", ox, oy - 2, 7.5f, UiColors.Text, UiWeight.Bold);
                ui.Text("YOUR RIDERS AND RIDES ARE KEPT", ox, oy + 12, 6, UiColors.TextDim, UiWeight.SemiBold);
                break;
            default:
                float len = _menu.Items.Count * _menu.RowHeight + 18, notice = oy - 12 + len + 10;
                ui.Panel(ox - 14, oy - 12, width + 28, len);
                _menu.DrawUi(ui, ox, oy, width, Ctx.Time);
                // Only one notice is drawn, in this order of priority: the Waiting instructions,
                // then a problem, then the page-only note for installers that can't install (the
                // ios platform excepted).
                if (_phase == Phase.Waiting)
                    ui.Paragraph("FOLLOW ANDROID'S INSTALLER. VALROLOR CLOSES WHILE IT UPDATES; OPEN IT AGAIN AFTERWARDS.", ox - 10, notice, width + 20, 6.5f, UiColors.Text, UiWeight.SemiBold, 3);
                else if (_problem is { } problem)
                    ui.Paragraph(problem, ox - 10, notice, width + 20, 6.5f, UiColors.Bad, UiWeight.Bold, 6);
                else if (!CanInstall && Updates.Installer?.Platform != "ios")
                    ui.Paragraph("VALROLOR CAN'T REPLACE ITS OWN FILES WHERE IT'S INSTALLED: GET THE NEW VERSION FROM THE DOWNLOAD PAGE.", ox - 10, notice, width + 20, 6, UiColors.TextDim, UiWeight.SemiBold, 3);
                break;
        }

        // The release panel is drawn in every phase.
        DrawRelease(ui);

        // Key hints appear only in phases where the menu takes input.
        if (_phase is Phase.Ready or Phase.Permission or Phase.Waiting)
            Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ENTER SELECT   ESC BACK");
    }

    private void DrawRelease(UiCanvas ui)
    {
        if (Release is not { } release) return;
        const float left = 250, top = 50, w = 212;
        ui.Panel(left, top, w, 170);
        ui.Text("NEW VERSION", left + 12, top + 10, 6.5f, UiColors.Accent, UiWeight.Bold);
        // The returned width places the file size just after the version, whatever the version's
        // length.
        float versionEnd = ui.Text(release.Version, left + 12, top + 19, 20, UiColors.Text, UiWeight.Bold);
        if (release.Size > 0) ui.Text($"{release.Size / 1024.0 / 1024:0.0} MB", left + 18 + versionEnd, top + 29, 7, UiColors.TextDim, UiWeight.SemiBold);
        ui.Fill(left + 12, top + 48, w - 24, 0.6f, UiColors.Line);
        ui.Text("WHAT'S NEW", left + 12, top + 56, 6.5f, UiColors.TextDim, UiWeight.Bold);
        string notes = PlainNotes(release.Notes);
        // Notes that come out empty after stripping fall back to a fixed line.
        ui.Paragraph(notes.Length > 0 ? notes : "SMALL FIXES AND IMPROVEMENTS.", left + 12, top + 68, w - 24, 7, UiColors.Text, UiWeight.SemiBold, 9);
    }

    /// The notes are author-written markdown; in-game they print plainly without it.
    public static string PlainNotes(string markdown)
        => string.Join("  ·  ", (markdown ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(l => l.TrimStart('#', '-', '*', ' '))).Replace("**", "").Replace("`", "").ToUpperInvariant();
}
