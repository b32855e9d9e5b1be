/*
 * Runs the Watt Invaders setup screen. OnEnter loads the settings and builds an options menu whose
 * closures edit that one settings object in place. It also creates four sprite textures for the
 * score table, and OnExit disposes them. Start and Back both save the settings before pushing the
 * game or popping back, so edits are kept whichever way the player leaves. DrawUi draws the menu,
 * the score table with the saved high score, a how-to-play panel and the connected devices.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;

namespace PelveRen.Arcade.Games.WattInvaders;

/// <summary>Watt Invaders setup - options, score table and how to play.</summary>
public sealed class InvaderSetupScreen : PartyScreen
{
    /// <summary>
    /// Set in OnEnter; the menu closures, Start and Back all work on this same object.
    /// </summary>
    private InvaderSettings _settings = null!;
    private OptionsMenu _menu = null!;
    /// <summary>
    /// The order in which OnEnter adds textures matters: the score table picks them by index, with
    /// 0 to 2 the invader rows and 3 the UFO.
    /// </summary>
    private readonly List<Texture2D> _tex = [];

    public override void OnEnter()
    {
        _settings = InvaderSettings.Load(Ctx.Settings);
        var s = _settings;
        _menu = new OptionsMenu(
        [
            new MenuItem("START") { Activate = Start },
            new MenuItem("YOUR FTP") { Value = () => Ctx.Ftp.Auto ? $"{s.Ftp} W  AUTO" : $"{s.Ftp} W",
                Change = d => { if (!Ctx.Ftp.Auto) s.Ftp = Math.Clamp(s.Ftp + d * 5, 80, 500); } },
            MenuItem.Choice("LIVES",
                InvaderSettings.LivesOptions.Select(l => l == 0 ? "ENDLESS" : l.ToString()).ToArray(),
                () => s.Lives, i => s.Lives = i),
            new MenuItem("AUTO-PILOT") { Value = () => s.AutoPilot ? "ON" : "OFF",
                Change = _ => s.AutoPilot = !s.AutoPilot },
            new MenuItem("DEMO WATTS") { Value = () => $"{s.DemoWatts} W",
                Change = d => s.DemoWatts = Math.Clamp(s.DemoWatts + d * 10, 0, 900) },
        ]);
        _tex.Add(PixelArt.CreateLarge(Ctx.Graphics, InvaderSprites.Cog1,
            InvaderSprites.Palette(InvaderSprites.RowColors[0]), 8));
        _tex.Add(PixelArt.CreateLarge(Ctx.Graphics, InvaderSprites.Wheel1,
            InvaderSprites.Palette(InvaderSprites.RowColors[1]), 8));
        _tex.Add(PixelArt.CreateLarge(Ctx.Graphics, InvaderSprites.Helmet1,
            InvaderSprites.Palette(InvaderSprites.RowColors[3]), 8));
        _tex.Add(PixelArt.CreateLarge(Ctx.Graphics, InvaderSprites.Ufo,
            InvaderSprites.Palette(new Color(255, 70, 70)), 8));
    }

    public override void OnExit() { foreach (var t in _tex) t.Dispose(); }

    private void Start()
    {
        _settings.Save(Ctx.Settings);
        Ctx.Screens.Push(new InvadersScreen(_settings));
    }

    private void Back()
    {
        _settings.Save(Ctx.Settings);
        Ctx.Screens.Pop();
    }

    public override void Update(float dt)
    {
        if (Ctx.Input.Pressed(InputAction.Back)) { Back(); return; }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        ModernScreen.Shade(ui, 0.5f);
        Title(ui, "Watt Invaders", "THE HARDER YOU PEDAL, THE FASTER YOU SHOOT");
        HudUi.Menu(ui, _menu, 30, 62, 220, Ctx.Time, 8f);

        float px = 290, py = 52, pw = 174, ph = 112;
        HudUi.Panel(ui, px, py, pw, ph);
        ui.Text("SCORE TABLE", px + 10, py + 7, 7f, UiColors.Accent);
        // Each kind is an index into _tex, so kind 3 draws the UFO texture.
        var rows = new (int kind, string label)[]
        {
            (3, "= ? MYSTERY"),
            (0, "= 30 POINTS"),
            (1, "= 20 POINTS"),
            (2, "= 10 POINTS"),
        };
        for (int i = 0; i < rows.Length; i++)
        {
            var tex = _tex[rows[i].kind];
            // Scales each sprite to 9 px tall and keeps its aspect ratio, then centres it in a 30
            // px column: a 16x8 texture becomes 18 px wide, offset (30-18)/2 = 6 px.
            float dh = 9f, dw = dh * tex.Width / tex.Height;
            ui.Image(tex, px + 12f + (30f - dw) / 2f, py + 22f + i * 15f, dw, dh);
            // Rows are 15 px apart, and each label starts to the right of the 30 px icon column.
            ui.Text(rows[i].label, px + 48, py + 23 + i * 15, 7.5f, UiColors.Text, UiWeight.SemiBold);
        }
        ui.Text($"HIGH SCORE {InvaderSettings.HighScore(Ctx.Settings)}", px + 10, py + 96, 7.5f, UiColors.Gold);

        TextPanel(ui, 18, 176, 446,
        [
            "THE CANNON FIRES BY ITSELF - YOU ONLY STEER.",
            "FIRE RATE FOLLOWS YOUR WATTS: 4/S AT FTP, UP TO 8/S.",
            "!OVER 120% FTP FOR 6 S = OVERDRIVE: TRIPLE SHOTS!",
            "STEER: ON-SCREEN BUTTONS, BARS OR SHIFTERS. GEARS: D-PAD.",
        ]);
        HudUi.Devices(ui, Ctx.Hub, 24, 244);
    }
}
