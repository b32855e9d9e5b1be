using System.Text;
using System.Text.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Online;

/// <summary>
/// Riders on the same ride can say one thing to one another - six phrases on the
/// same channel the ghosts already use - because together is the whole point of it.
/// No free text: only the phrase number travels.
/// </summary>
public sealed class QuickChat
{
    public const string Event = "say";
    /// <summary>
    /// Only the index crosses the wire, so every rider must hold this same list in the same order.
    /// </summary>
    public static readonly string[] Phrases = ["GO GO GO!", "NICE PULL!", "HELLO!", "GOOD RACE!", "ON YOUR WHEEL", "EASY NOW"];
    private static readonly Keys[] NumberKeys =
        [Keys.D1, Keys.D2, Keys.D3, Keys.D4, Keys.D5, Keys.D6];

    public const double ShowSeconds = 8, MinGapSeconds = 2.5;

    /// <summary>
    /// TickCount64 counts from system start, so changing the wall clock doesn't disturb the send
    /// gap or the fading.
    /// </summary>
    private static double Now => Environment.TickCount64 / 1000.0;
    private readonly List<Line> _lines = [];
    /// <summary>
    /// MinValue makes the first Say always pass the 2.5 s gap check.
    /// </summary>
    private double _lastSent = double.MinValue;
    private bool _open;

    public IReadOnlyList<Line> Lines => _lines;

    public bool Say(RealtimeChannel channel, Guid me, string name, int phrase)
    {
        // An out-of-range phrase or a send within 2.5 s of the last is neither broadcast nor
        // shown.
        if (phrase < 0 || phrase >= Phrases.Length || Now - _lastSent < MinGapSeconds) return false;
        _lastSent = Now;
        channel.Broadcast(Event, new Dictionary<string, object?>
        {
            ["p"] = me.ToString(), ["n"] = name, ["m"] = phrase,
        });
        // Heard drops messages carrying our own id, so our own line is added here instead.
        Add(new Line("YOU", Phrases[phrase], Mine: true, Now));
        return true;
    }

    public void Heard(JsonElement payload, Guid me)
    {
        try
        {
            if (!Guid.TryParse(payload.GetProperty("p").GetString(), out var who) || who == me) return;
            int m = payload.GetProperty("m").GetInt32();
            // The phrase number comes from another rider, so it is range-checked before it indexes
            // Phrases.
            if (m < 0 || m >= Phrases.Length) return;
            // Remote names go through the same cleaning as our own. A name that cleans to empty
            // shows as "RIDER".
            var n = PlayerProfile.CleanName(payload.GetProperty("n").GetString() ?? "");
            Add(new Line(n.Length > 0 ? n : "RIDER", Phrases[m], Mine: false, Now));
        }
        catch (Exception ex) when (ex is KeyNotFoundException or InvalidOperationException or FormatException) { }
    }

    private void Add(Line line)
    {
        _lines.Add(line);
        // At most twelve lines are kept, oldest first out. Drawing shows at most four of them.
        if (_lines.Count > 12) _lines.RemoveAt(0);
    }

    // The touch button and the menu under it.
    private static Rectangle SayButton => new(10, 86, 34, 14);
    /// <summary>
    /// Rows sit 15 px apart, starting level with the button: six rows span y 86 to 174.
    /// </summary>
    private static Rectangle Choice(int i) => new(48, 86 + i * 15, 88, 13);

    /// <summary>Numbers always work; on a touch device a tap opens the little menu.</summary>
    public bool Update(InputState input, RealtimeChannel channel, Guid me, string name)
    {
        // Returns true on a number key even when Say declines it within the gap.
        for (int i = 0; i < NumberKeys.Length; i++)
            if (input.KeyPressed(NumberKeys[i])) { Say(channel, me, name, i); return true; }
        if (!input.PointerPressed) return false;
        var p = input.Pointer.ToPoint();
        if (SayButton.Contains(p)) { _open = !_open; return true; }
        // With the menu closed, a tap outside the button is left for the rest of the screen.
        if (!_open) return false;
        for (int i = 0; i < Phrases.Length; i++)
            if (Choice(i).Contains(p)) { Say(channel, me, name, i); _open = false; return true; }
        _open = false; // tapping anywhere else only closes the menu
        return false;
    }

    /// <summary>The button (touch) and the last few lines, on their own - the rides
    /// that have no leaderboard to write into still get to say hello.</summary>
    public void DrawUi(UiCanvas ui, bool touch)
    {
        const float Size = 6.5f;
        var b = SayButton;
        float y = b.Y;
        if (touch)
        {
            ui.Round(b.X, b.Y, b.Width, b.Height, b.Height / 2f, _open ? UiColors.Accent : UiColors.Glass);
            ui.Text("SAY", b.Center.X, b.Y + 3.5f, Size + 0.5f, Color.White, UiWeight.Bold, UiAlign.Center);
            if (_open)
                for (int i = 0; i < Phrases.Length; i++)
                {
                    var r = Choice(i);
                    ui.Round(r.X, r.Y, r.Width, r.Height, 4, UiColors.GlassLight);
                    ui.Text(Phrases[i], r.X + 6, r.Y + 3, Size, UiColors.Text, UiWeight.Bold);
                }
            // Lines start below the button: 14 px of button plus a 3 px gap.
            y += 14 + 3;
        }

        double now = Now;
        var shown = _lines.Where(l => now - l.At < ShowSeconds).TakeLast(4).ToList();
        if (shown.Count == 0 && !touch)
        {
            // Nothing said yet: on a keyboard, tell the rider the number keys exist.
            ui.Round(10, y, 82, 11, 5.5f, UiColors.Glass * 0.7f);
            ui.Text("1-6: QUICK MESSAGE", 15, y + 2.5f, 5.5f, UiColors.TextDim, UiWeight.Bold);
            return;
        }
        if (touch && _open) return; // the menu has the space right now
        foreach (var line in shown)
        {
            // Full strength until the last 1.5 s, then linear to zero. A line aged 7.25 s is drawn
            // at (8 - 7.25) / 1.5 = 0.5.
            float fade = (float)Math.Clamp((ShowSeconds - (now - line.At)) / 1.5, 0, 1);
            float name = ui.Measure(line.Name, Size, UiWeight.Bold);
            float text = ui.Measure(line.Text, Size + 0.5f, UiWeight.Bold);
            // The pill runs from x 10 to 28 + name + text: 6 px before the name, 4 between, 8
            // after the text.
            ui.Round(10, y, name + text + 18, Size + 6.5f, (Size + 6.5f) / 2, UiColors.Glass * fade);
            ui.Text(line.Name, 16, y + 3.5f, Size, (line.Mine ? UiColors.Accent : UiColors.Live) * fade, UiWeight.Bold);
            ui.Text(line.Text, 20 + name, y + 3f, Size + 0.5f, Color.White * fade, UiWeight.Bold);
            y += Size + 8.5f;
        }
    }

    public sealed record Line(string Name, string Text, bool Mine, double At);
}
