/*
 * `[[PelveRen.Arcade/src/Games/GearTower/TowerSettings.cs]]`
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.GearTower;

public sealed class TowerSetupScreen : PartyScreen
{
    private TowerSettings _settings = null!;
    private OptionsMenu _menu = null!;
    private TowerTextures _tex = null!;
    private const int PosterX = 372;

    public override void OnEnter()
    {
        _settings = TowerSettings.Load(Ctx.Settings);
        _tex = new TowerTextures(Ctx.Graphics);
        // Short alias captured by the menu lambdas, which all change this instance in place.
        TowerSettings s = _settings;
        // The menu works with zero-based indices while StartLevel is one-based, so StartLevel 3
        // maps to index 2. START LEVEL is the only choice here that wraps around its ends. In auto
        // mode FTP is shown with AUTO and changes are ignored; otherwise each step moves 5 W
        // within 80..500, so 498 plus one step gives 500. AUTO-JUMP toggles whichever direction is
        // pressed. DEMO WATTS steps 10 W within 0..800.
        _menu = new OptionsMenu(
            new MenuItem("START") { Activate = Start },
            MenuItem.Choice("START LEVEL", LevelDefs.All.Select((l, i) => $"{i + 1} {l.Name}").ToArray(),
                () => s.StartLevel - 1, i => s.StartLevel = i + 1, wrap: true),
            new MenuItem("YOUR FTP") { Value = () => Ctx.Ftp.Auto ? $"{s.Ftp} W  AUTO" : $"{s.Ftp} W", Change = d => { if (!Ctx.Ftp.Auto) s.Ftp = Math.Clamp(s.Ftp + d * 5, 80, 500); } },
            MenuItem.Choice("CLIMB EFFORT", TowerSettings.EffortGrades.Select(e => $"{e.Name} {e.Grade:0}%").ToArray(),
                () => s.ClimbEffort, i => s.ClimbEffort = i),
            MenuItem.Choice("TIRES", TowerSettings.TireNames, () => s.Tires, i => s.Tires = i),
            MenuItem.Choice("LIVES", TowerSettings.LivesOptions.Select(l => l == 0 ? "ENDLESS" : l.ToString()).ToArray(),
                () => s.Lives, i => s.Lives = i),
            new MenuItem("AUTO-JUMP") { Value = () => s.AutoJump ? "ON" : "OFF", Change = _ => s.AutoJump = !s.AutoJump },
            new MenuItem("DEMO WATTS") { Value = () => $"{s.DemoWatts} W", Change = d => s.DemoWatts = Math.Clamp(s.DemoWatts + d * 10, 0, 800) });
    }

    public override void OnExit() => _tex.Dispose();

    /// <summary>
    /// Both paths save first, so menu edits persist whether the rider starts or backs out.
    /// </summary>
    private void Start() { _settings.Save(Ctx.Settings); Ctx.Screens.Push(new TowerScreen(_settings)); }
    private void Back() { _settings.Save(Ctx.Settings); Ctx.Screens.Pop(); }

    public override void Update(float dt)
    {
        if (Ctx.Input.Pressed(InputAction.Back)) { Back(); return; }
        _menu.Update(Ctx);
    }

    protected override void DrawBackdrop(Canvas c)
    {
        base.DrawBackdrop(c);
        // Poster scene: the robot, a rolling tire and a jumping rider.
        int x = PosterX;
        c.Fill(x - 88, 150, 176, 4, new Color(210, 40, 90));
        Draw(_tex.Robot, x + 50, 64, 3);
        float spin = (float)(Ctx.Time * 4);
        // The tire starts at the right end of the 176 px floor strip and slides left 30 px per
        // second over 150 px, then jumps back. At 2 s the offset is 60, so it sits at x+28. The
        // rotation is negated so it turns the way a wheel rolling left does.
        Draw(_tex.Tire, x + 88 - (float)(Ctx.Time * 30 % 150), 138, 3, -spin);
        // The absolute sine keeps the rider between y 118 and 108, one hop every pi/3 s.
        Draw(_tex.Jump, x - 60, 118 + MathF.Abs(MathF.Sin((float)Ctx.Time * 3f)) * -10f, 3);

        // Shadows the outer x and draws each texture centred on the given point, so the
        // coordinates above are sprite centres.
        void Draw(Texture2D t, float x, float y, int scale, float rotation = 0f) =>
            c.Batch.Draw(t, new Vector2(x, y), null, Color.White, rotation,
                new Vector2(t.Width / 2f, t.Height / 2f), scale, SpriteEffects.None, 0f);
    }

    public override void DrawUi(UiCanvas ui)
    {
        ModernScreen.Shade(ui, 0.5f);
        Title(ui, "Gear Tower", "PEDAL UP THE TOWER - ONE BUTTON: JUMP");
        Hud.HudUi.Menu(ui, _menu, 30f, 58f, 220f, Ctx.Time);
        string best = $"HIGH SCORE {TowerSettings.HighScore(Ctx.Settings)}";
        const float BestScale = 7.5f;
        // Measured text width plus 16 px padding; subtracting half of it centres the pill under
        // the poster.
        float bestW = ui.Measure(best, BestScale, UiWeight.Bold) + 16f;
        Hud.HudUi.Pill(ui, PosterX - bestW / 2f, 158f, best, UiColors.Gold, BestScale);
        // The trainer grade is read on every draw, so it follows the effort chosen in the menu.
        PartyScreen.TextPanel(ui, 18f, 176f, 446f, [
            "!10 LEVELS: TIRES, CONES, GAPS, SPARKS, BELTS, WIND.",
            "PEDAL TO MOVE FORWARD - YOU CAN'T GO BACK. LADDERS, BELTS AND WIND: PUSH HARD!",
            "ANY BUTTON, SPACE OR TAP = JUMP. SHIFTERS = GEARS.",
            $"TRAINER: 1% RIDING, {_settings.ClimbTrainerGrade:0}% CLIMBING. SPEED IS SCALED TO YOUR FTP."]);
        Hud.HudUi.Devices(ui, Ctx.Hub, 24, 244);
    }
}

public sealed class TowerSettings
{
    public int Ftp = 200;
    public int ClimbEffort = 1;
    public int Tires = 1;
    public int Lives = 0;         // index 0 = 3, with "endless" last
    public bool AutoJump;
    public int DemoWatts = 200;
    /// Trainer slope while climbing: the grade of the chosen effort.
    public double ClimbTrainerGrade => EffortGrades[ClimbEffort].Grade;
    public int StartLevel = 1;   // 1-based, shown to the rider

    public static readonly (string Name, double Grade)[] EffortGrades =
        [("LIGHT", 3), ("MEDIUM", 5), ("HARD", 7), ("BRUTAL", 10)];
    public static readonly string[] TireNames = ["FEW", "NORMAL", "MANY"];
    public static readonly float[] TireRate = [0.75f, 1.0f, 1.35f];
    /// <summary>
    /// Lives stores an index into this array; the value 0 stands for endless, which the menu shows
    /// as ENDLESS and StartLives returns as 0.
    /// </summary>
    public static readonly int[] LivesOptions = [3, 5, 0];

    public int StartLives => LivesOptions[Lives];

    /// <summary>
    /// Each index is clamped to its array so a stale stored value cannot index out of range: a
    /// stored tires value of 7 loads as 2, "MANY". StartLevel is kept within 1..level count, and
    /// DemoWatts is taken as stored.
    /// </summary>
    public static TowerSettings Load(SettingsStore s) => new()
    {
        Ftp = Math.Clamp(PlayerProfile.LoadFtp(s), 80, 500),
        ClimbEffort = Math.Clamp(s.GetInt("tower.effort", 1), 0, EffortGrades.Length - 1),
        Tires = Math.Clamp(s.GetInt("tower.tires", 1), 0, TireNames.Length - 1),
        Lives = Math.Clamp(s.GetInt("tower.lives", 0), 0, LivesOptions.Length - 1),
        AutoJump = s.GetBool("tower.autoJump", false),
        DemoWatts = s.GetInt("tower.demoWatts", 200),
        StartLevel = Math.Clamp(s.GetInt("tower.startLevel", 1), 1, LevelDefs.All.Count),
    };

    public void Save(SettingsStore s)
    {
        // FTP is written only when the FTP book is not automatic, so auto mode leaves the stored
        // FTP untouched.
        if (!new FtpBook(s).Auto) s.Set(PlayerProfile.FtpKey, Ftp);
        s.Set("tower.effort", ClimbEffort);
        s.Set("tower.tires", Tires);
        s.Set("tower.lives", Lives);
        s.Set("tower.autoJump", AutoJump);
        s.Set("tower.demoWatts", DemoWatts);
        s.Set("tower.startLevel", StartLevel);
        s.Save();
    }

    public static int HighScore(SettingsStore s) => s.GetInt("tower.highScore", 0);
    public static void SaveHighScore(SettingsStore s, int score) { s.Set("tower.highScore", score); s.Save(); }
}

/// <summary>
/// Power covers the whole run, while Ride and Climb are separate trackers shown as the riding and
/// climbing figures.
/// </summary>
public sealed record TowerResult(int Score, int LevelsCleared, int Jumps, int Bottles,
    PowerTracker Power, PowerTracker Ride, PowerTracker Climb, bool OutOfLives);
