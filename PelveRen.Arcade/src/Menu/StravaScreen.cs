/*
 * Screen that links this device's rider to a Strava account and holds the settings for what
 * happens to a ride afterwards. A Phase value drives both Update and DrawUi: Check starts a status
 * request, and Update polls that task each frame and rebuilds the menu through Show for the phase
 * the answer implies. Connect asks for an authorization address, opens it in a browser and enters
 * Waiting, where status is asked again every 2 seconds until it reports connected or 600 seconds
 * pass. The tasks in _status and _opening are polled instead of awaited, and each is set to null
 * once read so its result is handled exactly once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Menu;

/// <summary>
/// Connect Strava to FitRace, and decide what's posted by itself.
/// </summary>
public sealed class StravaScreen : ModernScreen
{
    public static readonly Color Orange = new(252, 76, 2);
    /// <summary>
    /// Index order matters: the chosen index is cast straight to StravaAfter and (int)_strava.After
    /// selects the row, so the order must match that enum's values.
    /// </summary>
    private static readonly string[] AfterNames = ["ASK ME", "POST IT", "DON'T ASK"];

    private Phase _phase;
    private StravaLink _strava;
    private OptionsMenu _menu;
    private Task<StravaStatus> _status; // what the server says, logged in or not - the screen's truth
    private Task<string> _opening;     // the Strava page's address
    private string _problem;
    private double _askAt;             // while waiting: how often the server is asked whether it got there
    private double _waitingSince;       // and for how long
    private bool _sure;                // DISCONNECT has been pressed once

    /// <summary>
    /// Checking and Opening draw only a waiting panel and take no menu input; every other phase
    /// draws and updates _menu.
    /// </summary>
    private enum Phase { Checking, Offline, Off, NotConnected, Opening, Waiting, Connected }

    public override void OnEnter()
    {
        // Must be set before Check, which reads it.
        _strava = Ctx.Strava;
        Check();
    }

    /// <summary>Knows first (whoever connected on this device before), then asks the truth.</summary>
    private void Check()
    {
        // A connection this device already remembers shows the connected menu at once while the
        // server is still asked; otherwise Checking shows no menu until the answer arrives.
        _phase = _strava.Connected ? Phase.Connected : Phase.Checking;
        if (_phase == Phase.Connected)
            Connected();
        _status = _strava.StatusAsync();
    }

    /// <summary>
    /// Every rebuild clears _sure and _problem, so a problem message must be set after Show, not
    /// before.
    /// </summary>
    private void Show(Phase phase, params MenuItem[] items)
    {
        _phase = phase;
        _sure = false;
        _problem = null;
        // The exit row is always last: DONE when connected, BACK otherwise, and both pop this
        // screen.
        _menu = new OptionsMenu([.. items, new MenuItem(phase == Phase.Connected ? "DONE" : "BACK")
        {
            Activate = () => Ctx.Screens.Pop()
        }])
        {
            RowHeight = 16
        };
    }

    private void Connected()
    {
        // The choice reads and writes _strava.After through the row index.
        var items = new List<MenuItem>
        {
            MenuItem.Choice("AFTER A RIDE", AfterNames, () => (int)_strava.After,
                i => _strava.After = (StravaAfter)i,
                hint: "ASK ME: CHOOSE EACH TIME. POST IT: EVERY RIDE GOES BY ITSELF. "
                      + "DON'T ASK: POST FROM THE RESULTS' STRAVA")
        };
        // Only offered where the device can save pictures
        if (Ctx.SavePicture != null)
            items.Add(MenuItem.Choice("PICTURE TO PHOTOS", ["YES", "NO"], () => _strava.SavePicture ? 0 : 1,
                i => _strava.SavePicture = i == 0, hint: "A POSTED RIDE'S PICTURE GOES TO YOUR PHOTOS TOO: "
                +"ADD IT IN STRAVA'S APP (THE RIDE › EDIT › ADD PHOTOS)"));
        items.Add(new MenuItem("EARLIER RIDES")
        {
            Value = () => "›", Hint = "YOUR RIDES ON THIS DEVICE: SEND ANY OF THEM TO STRAVA",
            Activate = () => Ctx.Screens.Push(new StravaRidesScreen())
        });
        // Takes two presses: the first only arms it, and Value then shows the confirmation prompt.
        items.Add(new MenuItem("DISCONNECT")
        {
            Value = () => _sure ? (Ctx.TouchFirst ? "SURE? TAP AGAIN" : "SURE? PRESS AGAIN") : "",
            Hint = "FITRACE LETS GO OF YOUR STRAVA. THE RIDES ALREADY THERE STAY",
            Activate = Disconnect
        });
        Show(Phase.Connected, items.ToArray());
    }

    private void NotConnected()
    {
        Show(Phase.NotConnected,
            new MenuItem("CONNECT WITH STRAVA")
            {
                Hint = "STRAVA'S OWN PAGE OPENS: LOG IN THERE AND ALLOW FITRACE",
                Activate = Connect
            });
    }

    /// <summary>
    /// Also used by OPEN STRAVA AGAIN while waiting; with no browser it only sets a problem and
    /// stays in the current phase.
    /// </summary>
    private void Connect()
    {
        if (Ctx.OpenUrl == null)
        {
            _problem = "THIS DEVICE CAN'T OPEN A BROWSER";
            return;
        }
        _problem = null;
        // Set directly rather than through Show: the old menu stays but is neither drawn nor
        // updated while Opening.
        _phase = Phase.Opening;
        _opening = _strava.ConnectUrlAsync(Ctx.Online.Profile.Name); // says whose rides come here, for themselves too
    }

    private void Disconnect()
    {
        // The armed flag is cleared again by Show or by moving the selection.
        if (!_sure)
        {
            _sure = true;
            return;
        }
        // Not awaited: the notice and the NotConnected menu appear whatever the server later
        // answers.
        _strava.DisconnectAsync();
        Ctx.Notices.Show("STRAVA", "DISCONNECTED");
        NotConnected();
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);

        if (_status is { IsCompleted: true })
        {
            // A faulted or cancelled request counts as no answer (null).
            var status = _status.IsCompletedSuccessfully ? _status.Result : null;
            _status = null;
            if (status != null)
                _strava.Remember(status);

            // While waiting, any answer other than connected keeps waiting until 600 seconds have
            // passed since the page opened; opened at 100, a not-connected answer at 701 falls
            // back to NotConnected.
            if (_phase == Phase.Waiting)
            {
                if (status is { Connected: true })
                {
                    Ctx.Notices.Show("STRAVA", "CONNECTED: " + _strava.Athlete);
                    Connected();
                }
                else if (Ctx.Time - _waitingSince > 600)
                {
                    NotConnected();
                }
            }
            else if (status == null)
            {
                if (_phase != Phase.Connected) // a Connected the device already knows stays
                    Show(Phase.Offline, new MenuItem("TRY AGAIN") { Activate = Check });
            }
            else if (!status.Enabled)
            {
                // Off carries only the BACK row.
                Show(Phase.Off);
            }
            else if (status.Connected)
            {
                // Skips the rebuild when already connected, which would reset the selection and
                // _sure.
                if (_phase != Phase.Connected) Connected();
            }
            else
            {
                NotConnected();
            }
        }

        // At most one request in flight: a new one starts only after the previous answer was
        // handled and the 2-second mark has passed, so asks land at 102, 104… at the earliest.
        if (_phase == Phase.Waiting && _status == null && Ctx.Time >= _askAt)
        {
            _askAt = Ctx.Time + 2;
            _status = _strava.StatusAsync();
        }

        if (_opening is { IsCompleted: true })
        {
            // On failure NotConnected runs first and the problem is set after it, because Show
            // clears _problem.
            var address = _opening.IsCompletedSuccessfully ? _opening.Result : null;
            _opening = null;
            if (address != null)
            {
                Ctx.OpenUrl?.Invoke(address);
                // Starts the 600-second timeout clock and schedules the first poll 2 seconds
                // later.
                _waitingSince = Ctx.Time;
                _askAt = Ctx.Time + 2;
                Show(Phase.Waiting, new MenuItem("OPEN STRAVA AGAIN") { Activate = Connect });
            }
            else
            {
                NotConnected();
                _problem = "NO CONNECTION TO FITRACE'S SERVER - TRY AGAIN";
            }
        }

        // Back leaves even while asking, without caring what comes back
        if (_phase is Phase.Checking or Phase.Opening)
        {
            // No menu update here; in Checking _menu may not exist yet.
            if (Ctx.Input.Pressed(InputAction.Back)) Ctx.Screens.Pop();
            return;
        }

        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        // Moving to another row disarms DISCONNECT.
        var before = _menu.Selected;
        _menu.Update(Ctx);
        if (_menu.Selected != before)
            _sure = false;
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.2f);
        Title(ui, "Strava", _phase == Phase.Connected && _strava.Athlete != null ? "CONNECTED AS " + _strava.Athlete
                                                      : "POST YOUR RIDES TO STRAVA");
        const float X = 30, Y = 70;
        const float Width = 180;

        if (_phase is Phase.Checking or Phase.Opening)
        {
            ui.Panel(X - 14, Y - 12, Width + 28, 34, 8);
            ui.Text(_phase == Phase.Opening ? "OPENING STRAVA…" : "ASKING FITRACE'S SERVER…",
                X, Y - 1, 7.5f, UiColors.Text, UiWeight.Bold, UiAlign.Left);
        }
        else
        {
            // Panel height follows the rows: 4 items give 4 × 16 + 18 = 82, and the note then
            // starts at Y - 12 + 82 + 10 = 140.
            float height = _menu.Items.Count * _menu.RowHeight + 18;
            var textY = Y - 12 + height + 10;
            ui.Panel(X - 14, Y - 12, Width + 28, height, 8);
            _menu.DrawUi(ui, X, Y, Width, Ctx.Time, 8);
            // A problem overrides the phase message; phases without their own message show the
            // selected row's hint.
            var note = _problem ?? _phase switch
            {
                Phase.Offline => "NO CONNECTION TO FITRACE'S SERVER",
                Phase.Off => "STRAVA ISN'T SWITCHED ON FOR FITRACE YET",
                Phase.Waiting => "LOG IN ON STRAVA'S PAGE AND PRESS AUTHORIZE, THEN COME BACK HERE",
                _ => _menu.Items[_menu.Selected].Hint
            };
            // Problems are drawn in the Bad color, the waiting instruction in normal text, and
            // hints dimmed.
            if (note != null)
                ui.Paragraph(note, X - 10, textY, Width + 20, 6.5f,
                    _problem != null ? UiColors.Bad : _phase == Phase.Waiting ? UiColors.Text : UiColors.TextDim,
                    UiWeight.SemiBold, 3);
        }
        DrawAbout(ui);
        // Touch-first devices get no key hint.
        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ENTER SELECT   ESC BACK");
    }

    /// <summary>
    /// Fixed side panel whose first paragraph switches between the connected and not-connected
    /// explanation.
    /// </summary>
    private void DrawAbout(UiCanvas ui)
    {
        const float X = 250, Y = 50, W = 212, H = 130;
        ui.Panel(X, Y, W, H, 8);
        ui.Text("STRAVA", X + 12, Y + 10, 12, Orange, UiWeight.Bold, UiAlign.Left);
        ui.Fill(X + 12, Y + 30, W - 24, 0.6f, UiColors.Line);
        ui.Paragraph(_phase == Phase.Connected
                ? "AFTER EACH RIDE WITH REAL WATTS FITRACE ASKS IF IT GOES TO STRAVA (OR POSTS IT BY ITSELF). "
                  + "EARLIER RIDES CAN BE SENT TOO. THEY'RE MARKED AS INDOOR RIDES."
                : "CONNECT ONCE, ON STRAVA'S OWN PAGE: YOUR STRAVA PASSWORD NEVER PASSES THROUGH FITRACE. "
                  + "AFTER THAT A RIDE GOES TO STRAVA WITH ONE TAP FROM ITS RESULTS, OR BY ITSELF.",
            X + 12, Y + 40, W - 24, 7, UiColors.Text, UiWeight.SemiBold, 8);
        // Drawn in every phase, below the first paragraph.
        ui.Paragraph("FITRACE'S SERVER KEEPS YOUR STRAVA KEYS, LOCKED, UNTIL YOU DISCONNECT. "
                     + "YOU CAN ALSO REMOVE FITRACE AT STRAVA.COM/SETTINGS/APPS.",
            X + 12, Y + 94, W - 24, 6, UiColors.TextDim, UiWeight.SemiBold, 4);
    }
}
