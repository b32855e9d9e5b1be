/*
 * Turns the live race state into spoken commentary lines with matching on-screen captions, and
 * keeps the on/off switch and the commentary style in a SettingsStore. Update is called every
 * frame and says at most one line per call, in a fixed order: an intro once, a start call once, a
 * finish line once, then laps-to-go, halfway and attack calls, and then lines that depend on the
 * race type. Say is the one place that sets the caption, starts the voice and opens a quiet window
 * sized to the clip. Non-important lines are dropped during that window, and Chat also schedules
 * the next filler line through _nextChat.
 */
namespace PelveRen.Arcade.Games.Velodrome;

using System.Linq;
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;

public sealed class TrackCommentator
{
    private TrackSettings _settings;
    private bool _live;

    public const string Key = "track.commentary";
    public const string StyleKey = "track.commentary.style";

    private readonly System.Random _rng;
    /// <summary>
    /// Handed to Commentary.Pick with the random source and style on every line; this class never
    /// reads it itself.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, int> _last;
    private readonly Voice _voice;

    /// <summary>
    /// Sum of every dt passed to Update; all other timestamps here are measured on this clock, in
    /// seconds.
    /// </summary>
    private double _clock;
    /// <summary>
    /// End of the current clip plus 0.3 s; Chat and non-important Say calls do nothing before this.
    /// </summary>
    private double _quietUntil;
    /// <summary>
    /// Earliest time the next filler line may play; the first one is due 6 s in.
    /// </summary>
    private double _nextChat;
    /// <summary>
    /// Both start at -99 so the 20 s attack and 25 s danger cooldowns never block the first call.
    /// </summary>
    private double _lastAttack;
    private double _lastDanger;
    private bool _introDone;
    private bool _startDone;
    private bool _overDone;
    private bool _halfwayDone;
    private bool _pendingSafe;
    /// <summary>
    /// -1 and int.MaxValue are "nothing announced yet", so the first split or lap count always
    /// counts as new.
    /// </summary>
    private int _lastSplitCount = -1;
    private int _lapsLeftSaid = int.MaxValue;
    /// <summary>
    /// _rank changes only after _candidate has held for 2 s, which stops position calls flickering
    /// as riders swap places.
    /// </summary>
    private int _rank = -1;
    private int _lastRankSaid = -1;
    private int _candidate = -1;
    private double _candidateSince;
    /// <summary>
    /// One gap per 125 m split, oldest first, used for sign-flip and trend checks.
    /// </summary>
    private readonly System.Collections.Generic.List<double> _splitGaps;
    private readonly System.Collections.Generic.Dictionary<string, Color> _colours;
    private string? _lastKind;

    public TrackCommentator(TrackSettings settings, bool live, int seed, Voice voice)
    {
        _settings = settings;
        _live = live;
        _rng = new System.Random(seed);
        _last = new System.Collections.Generic.Dictionary<string, int>();
        _voice = voice;
        _nextChat = 6;
        _lastAttack = -99;
        _lastDanger = -99;
        _splitGaps = new System.Collections.Generic.List<double>();
        _colours = new System.Collections.Generic.Dictionary<string, Color>();

        On = true;
    }

    public string? Caption { get; private set; }
    public double CaptionUntil { get; private set; }
    public bool Showing => Caption is not null && _clock <= CaptionUntil;
    public bool On { get; set; }

    public static bool Load(SettingsStore s) => s.GetBool(Key, true);
    public CommentaryStyle Style { get; set; }

    /// <summary>
    /// A stored value outside 0..2 is clamped into range rather than rejected.
    /// </summary>
    public static CommentaryStyle LoadStyle(SettingsStore s)
        => (CommentaryStyle)System.Math.Clamp(s.GetInt(StyleKey, 0), 0, 2);

    /// <summary>
    /// Choosing the current style does nothing and saves nothing; otherwise it silences the voice,
    /// clears the caption and lets filler resume after 1 s.
    /// </summary>
    public void SetStyle(SettingsStore s, CommentaryStyle style)
    {
        if (style == Style) return;
        Style = style;
        SaveStyle(s, Style);
        _voice.Stop();
        Caption = null;
        _quietUntil = _clock;
        _nextChat = _clock + 1;
    }

    public static void SaveStyle(SettingsStore s, CommentaryStyle style)
    {
        s.Set(StyleKey, (int)style);
        s.Save();
    }

    public void Toggle(SettingsStore s)
    {
        On = !On;
        s.Set(Key, On);
        s.Save();
        if (!On)
        {
            _voice.Stop();
            Caption = null;
        }
    }

    public void Stop() => _voice.Stop();

    /// <summary>
    /// The player is reported as "YOU"; other riders get the colour cached by Update, or red if
    /// never seen. The pending "safe" line is said by Bunch once _clock reaches _nextChat - 1,
    /// about 3 s later.
    /// </summary>
    public void RiderOut(string name)
    {
        if (!On) return;
        if (name == "YOU") { Say("yellowout", important: true); return; }
        Say("out", new Commentary.Slots(Jersey: _colours.GetValueOrDefault(name, Color.Red)), important: true);
        _nextChat = _clock + 4;
        _pendingSafe = true;
    }

    public void Notice(string text)
    {
        if (On && text.Contains("DERNY", System.StringComparison.Ordinal))
            Say("derny", important: true);
    }

    /// <summary>
    /// The clock advances even when commentary is off, so cooldowns and the caption timeout stay
    /// correct when it is turned back on. Each branch that speaks returns, so at most one line per
    /// call.
    /// </summary>
    public void Update(double dt, TrackRaceBase race, bool racing)
    {
        _clock += dt;
        if (!On) return;

        // cache rider colours
        foreach (var r in race.Riders) _colours[r.Name] = r.Color;

        // The intro plays on the first call, even before racing starts.
        if (!_introDone)
        {
            _introDone = true;
            string kind = _live ? "intro.live" : _settings.Event switch
            {
                TrackEvent.Pursuit => "intro.pursuit",
                TrackEvent.TimeTrial => "intro.timetrial",
                TrackEvent.TeamPursuit => "intro.team",
                TrackEvent.Scratch => "intro.scratch",
                TrackEvent.Elimination => "intro.elimination",
                TrackEvent.Keirin => "intro.keirin",
                _ => "intro.sprint",
            };
            Say(kind, important: true);
            return;
        }

        if (!racing) return;

        if (!_startDone)
        {
            _startDone = true;
            // If the intro is still playing, the start call is skipped, but the next chat is still
            // set 8 s after the intro's quiet window ends.
            if (_clock >= _quietUntil) Say("start", important: true);
            _nextChat = System.Math.Max(_clock, _quietUntil) + 8;
            return;
        }

        if (race.Over)
        {
            if (!_overDone) { _overDone = true; Finish(race); }
            return;
        }

        var p = race.Player;
        // Remaining metres divided by lap length, rounded up, so 1.2 laps left reads as 2; past
        // the goal it becomes 0 or less.
        int toGo = (int)System.Math.Ceiling((_settings.GoalMetres - p.Distance) / TrackShape.Lap);

        // Fires only for 1, 2, 3 or 5 laps to go, each once, because _lapsLeftSaid only decreases.
        // Laps > toGo keeps a 3-lap event from announcing "3 to go" at the start. Only counts of 3
        // or fewer override a playing clip.
        if (_settings.GoalMetres > 0 && toGo < _lapsLeftSaid && toGo is >= 1 and <= 3 or 5
            && _settings.Laps > toGo)
        {
            _lapsLeftSaid = toGo;
            if (toGo == 1) Say("bell", important: true);
            else Say("togo", new Commentary.Slots(null, null, null, toGo, null, null), important: toGo <= 3);
            _nextChat = _clock + 6;
            return;
        }

        // Only for goals of 1500 m or more. The flag is set even while a clip is playing, so a
        // missed halfway call is dropped, not retried.
        if (!_halfwayDone && _settings.GoalMetres >= 1500 && p.Distance >= _settings.GoalMetres / 2)
        {
            _halfwayDone = true;
            if (_clock >= _quietUntil)
            {
                Say("halfway");
                _nextChat = _clock + 7;
                return;
            }
        }

        // Sprinting triggers an attack call at most every 20 s, and never past the goal.
        if (p.Sprint && _clock - _lastAttack > 20 && toGo > 0)
        {
            _lastAttack = _clock;
            Say("attack", important: true);
            _nextChat = _clock + 7;
            return;
        }

        switch (race)
        {
            case TrackRace pu when pu.Opponent is not null:
                PursuitSplits(pu);
                break;
            case TeamPursuitRace tp:
                if (_clock >= _nextChat) Gap(tp.Gap, Filler(race), Fill(race));
                break;
            case BunchRace bu:
                Bunch(bu);
                break;
            default:
                if (_clock >= _nextChat) Chat(Filler(race), Fill(race));
                break;
        }
    }

    /// <summary>
    /// A split counts every 125 m of the player's distance; off a split, or with no gap, only
    /// filler plays, and only 5 s after the chat is due.
    /// </summary>
    private void PursuitSplits(TrackRace race)
    {
        int split = (int)(race.Player.Distance / 125);
        if (race.SplitGap is not { } gap || split == _lastSplitCount)
        {
            if (_clock >= _nextChat + 5) Chat(Filler(race), Fill(race));
            return;
        }
        _lastSplitCount = split;

        // A positive gap means the player is behind, matching Gap, which says "behind" for values
        // above zero.
        double prev = _splitGaps.Count > 0 ? _splitGaps[^1] : 0;
        _splitGaps.Add(gap);

        // overtaken: the sign flipped between splits
        if (_splitGaps.Count > 1 && System.Math.Abs(prev) > 0.05
            && System.Math.Abs(gap) > 0.05 && System.Math.Sign(gap) != System.Math.Sign(prev))
        {
            Say(gap < 0 ? "turned" : "slipping",
                new Commentary.Slots(Gap: System.Math.Abs(gap)), important: true);
            _nextChat = _clock + 8;
            return;
        }
        if (_clock < _nextChat) return;

        // trend - and a bit of variety so it isn't a fixed rhythm
        if (_splitGaps.Count >= 4 && _rng.Next(3) == 0)
        {
            double delta = _splitGaps[^1] - _splitGaps[^4];
            if (gap > 0.1 && delta < -0.25) { Chat("closing"); return; }
            if (gap < -0.1 && delta < -0.25) { Chat("growing"); return; }
        }
        Gap(gap, null, Fill(race));
    }

    /// <summary>
    /// When a filler kind is given, it replaces the gap report one time in three.
    /// </summary>
    private void Gap(double behind, string? instead, Commentary.Slots fill)
    {
        if (instead is not null && _rng.Next(3) == 0) { Chat(instead, fill); return; }
        if (System.Math.Abs(behind) < 0.05) { Chat("level"); return; }
        Chat(behind > 0 ? "behind" : "ahead", new Commentary.Slots(Gap: System.Math.Abs(behind)));
    }

    /// <summary>
    /// The checks run in order, each with its own chance, and "cheer" is the fallback; speed is
    /// multiplied by 3.6 to convert m/s to km/h.
    /// </summary>
    private string Filler(TrackRaceBase race)
    {
        if (race is BunchRace { DernyOn: true } && _rng.Next(2) == 0) return "dernyon";
        if (_live && _rng.Next(6) == 0) return "livefill";
        if (race.Player.Speed * 3.6 >= 25 && _rng.Next(4) == 0) return "speed";
        if (race.Time > 30 && _rng.Next(6) == 0) return "sofar";
        return "cheer";
    }

    private static Commentary.Slots Fill(TrackRaceBase race)
        => new(Time: race.Time, Kmh: race.Player.Speed * 3.6);

    private void Bunch(BunchRace race)
    {
        // Riders who are out and the derny are excluded; pos is 1-based and 0 if the player is
        // missing, and a field of one says nothing.
        var order = race.Riders
            .Where(r => !r.Out && r.Name != "DERNY")
            .OrderByDescending(r => r.Distance)
            .ToList();
        int pos = order.FindIndex(r => r.IsPlayer) + 1;
        if (pos <= 0 || order.Count < 2) return;

        // safe: announced a beat after a rider goes out, and only once
        if (_pendingSafe && _clock >= _nextChat - 1 && _clock >= _quietUntil)
        {
            _pendingSafe = false;
            Say("safe");
            _nextChat = _clock + 8;
            return;
        }

        if (pos != _candidate) { _candidate = pos; _candidateSince = _clock; }
        // spoken keeps the rank from before this frame, so a change is detected only once the 2 s
        // hold passes.
        int spoken = _rank;
        if (_clock - _candidateSince >= 2 || spoken < 0) _rank = pos;

        // Only gaining or losing the lead is announced straight away, and only when no clip is
        // playing; other rank changes come later through "moveup".
        if (spoken > 0 && _rank != spoken && _clock >= _quietUntil)
        {
            if (_rank == 1)
            {
                Say("lead", important: true); _lastRankSaid = 1; _nextChat = _clock + 8;
                return;
            }
            if (spoken == 1)
            {
                Say("lostlead", new Commentary.Slots(Jersey: order[0].Color));
                _lastRankSaid = _rank; _nextChat = _clock + 8;
                return;
            }
        }

        // in an elimination, the back two are in danger
        if (race.Elimination && pos >= order.Count - 1 && order.Count > 2
            && _clock - _lastDanger > 25 && _clock >= _quietUntil)
        {
            _lastDanger = _clock;
            Say("danger", important: true);
            _nextChat = _clock + 7;
            return;
        }

        if (_clock < _nextChat) return;

        // a slow match sprint is read as a cat-and-mouse
        if (race.MatchSprint && race.Player.Speed * 3.6 < 28 && _rng.Next(2) == 0)
            Chat("catmouse");
        else if (pos < _lastRankSaid && pos > 1)
        { Chat("moveup", new Commentary.Slots(Place: pos)); _lastRankSaid = pos; }
        else
        {
            // read a gap as seconds at the current pace, not metres
            double speed = System.Math.Max(race.Player.Speed, 5);
            if (pos == 1)
            {
                double ahead = (race.Player.Distance - order[1].Distance) / speed;
                if (ahead > 1.5) Chat("yellowclear",
                    new Commentary.Slots(Gap: ahead, Jersey: order[1].Color));
                else if (_rng.Next(3) == 0) Chat(Filler(race), Fill(race));
                else Chat("yellowfront", new Commentary.Slots(Jersey: order[1].Color));
            }
            else
            {
                double behind = (order[0].Distance - race.Player.Distance) / speed;
                // Next(5) gives "leader" for 0, filler for 1, and a position line for 2 to 4.
                switch (_rng.Next(5))
                {
                    case 0: Chat("leader", new Commentary.Slots(Jersey: order[0].Color)); break;
                    case 1: Chat(Filler(race), Fill(race)); break;
                    default:
                        // "positionback" needs more than three riders and the player in the last
                        // two.
                        Chat(pos <= 3 ? "positiongood"
                             : pos >= order.Count - 1 && order.Count > 3 ? "positionback"
                             : "position",
                            new Commentary.Slots(Gap: behind, Place: pos));
                        _lastRankSaid = pos;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Cases are tried in order. Anything unmatched, such as a team pursuit outcome of Lost or a
    /// bunch race with no place, falls through to a plain finishing time if there is one.
    /// </summary>
    private void Finish(TrackRaceBase race)
    {
        switch (race)
        {
            case BunchRace b when b.Place is { } place:
                if (place == 1) Say("won", important: true);
                else Say(place <= 3 && _rng.Next(2) == 0 ? "podium" : "place",
                    new Commentary.Slots(Place: place), important: true);
                return;
            case TrackRace or TeamPursuitRace when race.Outcome is TrackOutcome.Caught or TrackOutcome.WasCaught:
                Say(race.Outcome == TrackOutcome.Caught ? "caught" : "wascaught",
                    important: true);
                return;
            case TrackRace or TeamPursuitRace when race.Outcome == TrackOutcome.Won:
                Say(race.ResultTime is { } t && _rng.Next(3) > 0 ? "wontime" : "won",
                    new Commentary.Slots(Time: race.ResultTime), important: true);
                return;
            case TrackRace tr when race.Outcome == TrackOutcome.Lost:
            {
                // the gap - from the clocks - is the story
                double opp = tr.OpponentTime ?? race.ResultTime ?? 0;
                Say("lost", new Commentary.Slots(Gap: System.Math.Abs((race.ResultTime ?? 0) - opp)),
                    important: true);
                return;
            }
        }
        if (race.ResultTime is { } time)
            Say("finished", new Commentary.Slots(Time: time), important: true);
    }

    /// <summary>
    /// During the quiet window the line is dropped, not queued. A repeat of a generic kind becomes
    /// "cheer", and the next chat is set 8 to 14 s ahead.
    /// </summary>
    private void Chat(string kind, Commentary.Slots? slots = null)
    {
        if (_clock < _quietUntil) return;
        // the generic cheering kinds don't repeat back to back
        if (kind == _lastKind && kind is "speed" or "sofar" or "position"
            or "positiongood" or "positionback" or "leader" or "yellowfront")
            kind = "cheer";
        Say(kind, slots);
        _nextChat = _clock + 8 + _rng.NextDouble() * 6;
    }

    // when the caption goes up, the voice starts - and the next thing is only
    // said once this one's clip has played out
    private void Say(string kind, Commentary.Slots? slots = null, bool important = false)
    {
        // Important lines ignore the quiet window and take over the caption and timers from
        // whatever was playing.
        if (!important && _clock < _quietUntil) return;

        var (text, clips) = Commentary.Fill(
            Commentary.Pick(kind, _rng, _last, Style), slots ?? new Commentary.Slots());

        // some styles put the same prefix onto every clip
        string prefix = Commentary.ClipPrefix(Style);
        if (prefix.Length > 0)
            clips = clips.Select(c => prefix + c).ToList();

        // When Voice.Length gives no length, the duration is estimated from the text: 40
        // characters give 0.9 + 2.6 = 3.5 s.
        double sound = Voice.Length(clips) ?? (0.9 + text.Length * 0.065);

        Caption = text;
        // The caption stays up for at least 2.5 s, and otherwise 0.6 s past the clip; quiet ends
        // 0.3 s past it.
        CaptionUntil = _clock + System.Math.Max(2.5, sound + 0.6);
        _quietUntil = _clock + sound + 0.3;
        _lastKind = kind;
        _voice.Say(clips);
    }
}
