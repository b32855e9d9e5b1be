/*
 * Sets up a turn-taking co-op round. A menu built over settings loaded on entry edits the player
 * count, each player's name and FTP, the swap timing and the demo watts. START saves the settings
 * and pushes the game screen made by the start factory; Back saves and pops. A name is edited
 * either through the AskText prompt, whose reply comes back on a continuation and is handed to
 * Update through a volatile field, or inline, where Update takes typed keys while _editing holds
 * that player's index.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using Microsoft.Xna.Framework.Input;

namespace PelveRen.Arcade.Games.Coop;

/// <summary>
/// Setup for a turn-taking co-op game: how many players, their names and FTPs, how
/// often they swap, and the demo watts used without a trainer. A single player gets
/// a CPU partner.
/// </summary>
public sealed class CoopSetupScreen(
    string title, string[] howTo, Func<CoopSettings, Screen> start) : PartyScreen
{
    private CoopSettings _settings = null!;
    private OptionsMenu _menu = null!;
    private int _editing = -1;

    // Name entry comes in late: the typed reply arrives on another thread.
    private volatile Answer? _asked;

    public override void OnEnter()
    {
        _settings = CoopSettings.Load(Ctx.Settings);
        // Each frame's menu comes from BuildMenu; the PLAYERS row rebuilds it so the name and FTP
        // rows follow the new count, keeping the selection on row 1.
        _menu = BuildMenu(0);
    }

    private OptionsMenu BuildMenu(int selected)
    {
        CoopSettings s = _settings;
        var items = new List<MenuItem>
        {
            new("START") { Activate = Start },
            new("PLAYERS")
            {
                Value = () => s.PlayerCount == 1 ? "1 (CPU PARTNER)" : s.PlayerCount.ToString(),
                Change = d => { s.PlayerCount = Math.Clamp(s.PlayerCount + d, 1, CoopSettings.MaxPlayers); _menu = BuildMenu(1); }
            }
        };

        for (int i = 0; i < s.PlayerCount; i++)
        {
            // The loop index is copied so each row's lambdas bind their own player rather than the
            // last value of i.
            int p = i;
            items.Add(new MenuItem($"P{p + 1} NAME")
            {
                Value = () => _editing == p ? s.Names[p] + ((int)(Ctx.Time * 3) % 2 == 0 ? "_" : " ") : s.Names[p],
                Activate = () => EditName(p)
            });
            // FTP moves 5 W per step within 50 to 500, so one step up from 250 gives 255.
            items.Add(new MenuItem($"P{p + 1} FTP")
            {
                Value = () => $"{s.Ftps[p]} W",
                Change = d => s.Ftps[p] = Math.Clamp(s.Ftps[p] + d * 5, 50, 500)
            });
        }

        items.Add(MenuItem.Choice("SWAP",
            CoopSettings.SwapOptions.Select(o => o.Label).ToArray(),
            () => s.Swap,
            v => s.Swap = v));
        items.Add(new MenuItem("DEMO WATTS")
        {
            Value = () => $"{s.DemoWatts} W",
            Change = d => s.DemoWatts = Math.Clamp(s.DemoWatts + d * 10, 0, 900)
        });
        // The selection is capped at the last row.
        return new OptionsMenu(items)
        {
            Selected = Math.Min(selected, items.Count - 1),
            RowHeight = 11
        };
    }

    private void EditName(int player)
    {
        // Without a text prompt, editing is inline: _editing marks the player and Update appends
        // typed keys.
        if (Ctx.AskText is null)
        {
            _editing = player;   // typed on the keyboard below
            return;
        }
        // The continuation runs off the update loop, so it only stores the reply for Update to
        // apply; a failed prompt or a null result leaves the name as it was.
        Ctx.AskText($"PLAYER {player + 1} NAME", _settings.Names[player]).ContinueWith(t =>
        {
            // An empty submit clears what was there — it must fall back to the
            // generated name, not survive as "".
            if (t.IsCompletedSuccessfully && t.Result is { } name)
                _asked = new Answer(player, name);
        });
    }

    private void Start()
    {
        _settings.Save(Ctx.Settings);
        Ctx.Screens.Push(start(_settings));
    }

    private void Back()
    {
        _settings.Save(Ctx.Settings);
        Ctx.Screens.Pop();
    }

    public override void Update(float dt)
    {
        InputState input = Ctx.Input;

        if (_asked is { } asked)
        {
            _asked = null;
            (int player, string name) = asked;
            // The reply is uppercased, kept to ASCII letters, digits and spaces, then trimmed, so
            // "ann-2 " becomes "ANN2"; an empty result falls back to PLAYER n.
            string shown = new string(name.ToUpperInvariant()
                .Where(ch => (char.IsLetterOrDigit(ch) || ch == ' ') && ch < 128).ToArray()).Trim();
            _settings.Names[player] = shown.Length == 0 ? $"PLAYER {player + 1}" : shown[..Math.Min(shown.Length, CoopSettings.MaxNameLength)];
        }

        if (_editing >= 0)
        {
            // The ref alias writes each edit straight into the settings' Names array.
            ref string name = ref _settings.Names[_editing];
            foreach (char ch in input.Typed.ToUpperInvariant())
                if ((char.IsLetterOrDigit(ch) || ch == ' ') && name.Length < CoopSettings.MaxNameLength && ch < 128)
                    name += ch;
            if (input.KeyPressed(Keys.Back) && name.Length > 0) name = name[..^1];
            // Enter, Escape or A all finish editing, and a blank name reverts to PLAYER n.
            if (input.KeyPressed(Keys.Enter) || input.KeyPressed(Keys.Escape) || input.GamePadPressed(Buttons.A))
            {
                if (string.IsNullOrWhiteSpace(name)) name = $"PLAYER {_editing + 1}";
                _editing = -1;
            }
            // Returning here keeps the keys used for typing from also driving Back or the menu.
            return;
        }

        if (input.Pressed(InputAction.Back))
        { Back(); return; }

        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        ModernScreen.Shade(ui, 0.5f);
        Title(ui, CoopText.TitleCase(title), "TEAM GAME - TAKE TURNS ON THE BIKE");
        HudUi.Menu(ui, _menu, 30, 56, 220, Ctx.Time, 7.5f);

        float panelX = 284;
        float panelW = 180;
        float y = 46;
        y += TextPanel(ui, panelX, y, panelW, howTo.Select((line, i) => i == 0 ? "!" + line : line), "HOW TO PLAY") + 8;
        // The last hint line follows the edit mode and whether a text prompt is available.
        TextPanel(ui, panelX, y, panelW,
        [
            "FINGER OR MOUSE ON THE SCREEN,",
            Ctx.TouchFirst ? "OR AN XBOX PAD" : "KEYS (WASD/ARROWS) OR XBOX PAD",
            Ctx.Input.GamePadConnected ? "!XBOX CONTROLLER FOUND!" : "NO XBOX CONTROLLER",
            _editing >= 0 ? "!TYPE A NAME, ENTER TO FINISH" :
                Ctx.AskText is null ? "ENTER ON A NAME TO EDIT IT" : "TAP A NAME TO EDIT IT"
        ], "PARTNER CONTROLS");

        HudUi.Devices(ui, Ctx.Hub, 24, 244);
    }

    /// <summary>
    /// Pairs the player index with the raw typed reply.
    /// </summary>
    private sealed record Answer(int Player, string Name);
}
