/*
 * Lists the workouts that pass three persisted filters (type, length, level) and lets the rider
 * start one. OnEnter restores the filters from settings, and Build turns them into a menu whose
 * first three rows are the filters and whose remaining rows are the matching workouts. Changing a
 * filter saves it, then rebuilds the list and the menu from scratch. DrawUi shows the menu and a
 * detail sheet for the highlighted workout, and activating a workout row pushes a ride set to that
 * workout's length.
 */
namespace PelveRen.Arcade.Games.OpenRoad;

using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Menu;

public sealed class WorkoutsScreen : ModernScreen
{

	private const int Filters = 3;
	private OptionsMenu _menu = null!;
	private List<Workout> _shown = [];
	private int _kind = -1;
	private int _length = -1;
	private int _level = -1;
	private RideSettings _settings = null!;

	public override void OnEnter()
	{
		_settings = RideSettings.Load(Ctx.Settings);
		// Each filter is stored as an index into its name list, with -1 meaning ALL; clamping
		// keeps a stale saved index from going out of range if the list shrinks.
		_kind = Math.Clamp(Ctx.Settings.GetInt("workouts.kind", -1), -1, Workout.KindNames.Length - 1);
		_length = Math.Clamp(Ctx.Settings.GetInt("workouts.length", -1), -1, Workout.LengthNames.Length - 1);
		_level = Math.Clamp(Ctx.Settings.GetInt("workouts.level", -1), -1, Workout.LevelNames.Length - 1);
		Build(Filters);
	}

	// Pure so the rule is testable.
	public static List<Workout> Matching(int kind, int length, int level) =>
		[.. Workout.All.Where(w => (kind < 0 || (int)w.Kind == kind) &&
			(length < 0 || w.Length == length) && (level < 0 || w.Level == level))];

	/// <summary>
	/// Rebuilds everything from the current filters and places the cursor on `selected`, which is a
	/// filter row after a change and the first workout row on entry.
	/// </summary>
	private void Build(int selected)
	{
		_shown = Matching(_kind, _length, _level);
		// Each choice shows "ALL" at position 0, so the getter adds one and the setter subtracts
		// one. For example, choosing position 2 stores kind 1.
		List<MenuItem> items =
		[
			MenuItem.Choice("TYPE", ["ALL", .. Workout.KindNames],
				() => _kind + 1, i => Filter(ref _kind, i - 1, "workouts.kind", 0)),
			MenuItem.Choice("LENGTH", ["ALL", .. Workout.LengthNames],
				() => _length + 1, i => Filter(ref _length, i - 1, "workouts.length", 1)),
			MenuItem.Choice("LEVEL", ["ALL", .. Workout.LevelNames],
				() => _level + 1, i => Filter(ref _level, i - 1, "workouts.level", 2))
		];
		items.AddRange(_shown.Select(w => new MenuItem(w.Name)
		{
			Value = () => $"{w.Minutes} MIN",
			Activate = () => Ride(w)
		}));
		// Keeps at least one row below the filters, so the cursor clamp below never lands on a
		// filter the caller did not ask for.
		if (_shown.Count == 0) items.Add(new MenuItem("NONE: TRY ANOTHER FILTER"));

		_menu = new OptionsMenu(items)
		{
			RowHeight = 14, Pinned = Filters, TapSelectsFirst = true,
			Selected = Math.Min(selected, items.Count - 1)
		};
	}

	/// <summary>
	/// Saves before rebuilding, so the choice survives leaving the screen, and keeps the cursor on
	/// the row that was changed.
	/// </summary>
	private void Filter(ref int value, int to, string key, int row)
	{
		value = to;
		Ctx.Settings.Set(key, value);
		Build(row);
	}

	/// <summary>
	/// On a filter row the sheet previews the first match; on the placeholder row, or with no
	/// matches, it is null and the sheet is skipped.
	/// </summary>
	private Workout? Selected => _menu.Selected >= Filters
		? (_menu.Selected - Filters < _shown.Count ? _shown[_menu.Selected - Filters] : null)
		: _shown.FirstOrDefault();

	/// <summary>
	/// Changes the passed instance in place and returns it: a timed ride of the workout's minutes
	/// with no robots and no ghost.
	/// </summary>
	public static RideSettings SettingsFor(RideSettings s, Workout workout)
	{
		s.Goal = RideGoal.Time;
		s.Duration = workout.Minutes;
		s.Robots = 0;
		s.Ghost = false;
		s.Workout = workout;
		return s;
	}

	/// <summary>
	/// Loads settings fresh rather than using _settings, so the ride does not share the object this
	/// screen displays. It is seeded with a random value from 1 to 999,999.
	/// </summary>
	private void Ride(Workout workout)
		=> Ctx.Screens.Push(new RideScreen(SettingsFor(RideSettings.Load(Ctx.Settings),
			workout), Ctx.Random.Next(1, 1_000_000), 0f));

	public override void Update(float dt)
	{
		UpdateWorld(dt);
		// Returns before the menu update so the Back press is not also handled by the menu.
		if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
		_menu.Update(Ctx);
	}

	public override void DrawUi(UiCanvas ui)
	{
		Shade(ui, 1.2f);
		Title(ui, "Workouts",
			$"{_shown.Count} OF {Workout.All.Length}  ·  ERG: THE TRAINER HOLDS THE WATTS" +
			$"  ·  YOUR FTP {_settings.Ftp} W");

		const int px = 30, y0 = 58, w = 170;
		// With a 14-pixel row, (240 - 58) / 14 gives 13 visible rows. The panel gets 24 extra
		// pixels instead of 16 when some rows are scrolled out of view.
		_menu.VisibleRows = Math.Max(6, (240 - y0) / _menu.RowHeight);
		int visible = Math.Min(_menu.Items.Count, _menu.VisibleRows);
		ui.Panel(px - 14, y0 - 12, w + 28, visible * _menu.RowHeight +
			(_menu.Items.Count > visible ? 24 : 16), 8f);
		_menu.DrawUi(ui, px, y0, w, Ctx.Time);

		Workout? w2 = Selected;
		if (w2 is null) return;

		// The sheet on the right: scan it before choosing.
		const float sx = 236f, sy = 46f, sw = 228f, sh = 190f;
		ui.Panel(sx, sy, sw, sh, 10f, UiColors.GlassLight);
		ui.Text(w2.Name, sx + 12f, sy + 10f, 13f, UiColors.Text, UiWeight.Bold);
		ui.Text($"{w2.Minutes} MIN  ·  STRESS {w2.Stress}", sx + sw - 12f, sy + 14f,
			7f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
		string level = Workout.LevelNames[w2.Level];
		// One colour per level index; level 3 gets the red.
		Microsoft.Xna.Framework.Color tint = new[] { UiColors.Live, UiColors.Accent,
			UiColors.Gold, new(235, 70, 60) }[w2.Level];
		float tx = sx + 12f;
		tx += ui.Text(Workout.KindNames[(int)w2.Kind], tx, sy + 28f, 6.5f,
			UiColors.TextDim, UiWeight.Bold) + 6f;
		ui.Text($"·  {level}", tx, sy + 28f, 6.5f, tint, UiWeight.Bold);
		Wrap(ui, w2.About, sx + 12f, sy + 39f, sw - 24f, 7f);
		w2.DrawProfile(ui, sx + 12f, sy + 64f, sw - 24f, 54f);

		// The work itself, grouped, in this rider's watts.
		float sy2 = sy + 126f;
		// Identical steps collapse into one line with a repeat count, in order of first
		// appearance, and at most four lines are shown.
		foreach (((string Kind, int Seconds, float From, float To) key, int count) in w2.Steps.GroupBy(
			s => (s.Kind, s.Seconds, s.From, s.To)).Select(g => (g.Key, g.Count())).Take(4))
		{
			// Fractions of FTP become watts: 0.9 at FTP 250 shows "225 W (90%)".
			string watts = key.From == key.To
				? $"{key.From * _settings.Ftp:0} W"
				: $"{key.From * _settings.Ftp:0}-{key.To * _settings.Ftp:0} W";
			ui.Round(sx + 12f, sy2 + 1f, 3f, 7f, 1.5f, Workout.ZoneColour((key.From + key.To) / 2f));
			ui.Text((count > 1 ? $"{count} x " : "") + RideScreen.FormatTime(key.Seconds) + "  " +
				key.Kind, sx + 20f, sy2, 7f, UiColors.Text);
			ui.Text($"{watts}  ({key.From * 100:0}{(key.From == key.To ? "" : $"-{key.To * 100:0}")}%)",
				sx + sw - 12f, sy2, 7f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
			sy2 += 11f;
		}

		ui.Text(Ctx.Hub.TrainerConnected
			? (Ctx.TouchFirst ? "TAP IT AGAIN TO RIDE" : "ENTER: RIDE IT")
			: "NO TRAINER: THE DEMO RIDER RIDES IT", sx + 12f, sy + sh - 14f, 7f,
			Ctx.Hub.TrainerConnected ? UiColors.Accent : UiColors.Gold, UiWeight.Bold);
		Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ENTER RIDE   ESC BACK");
	}

	private static void Wrap(UiCanvas ui, string text, float x, float y, float w, float size)
	{
		string line = "";
		foreach (string word in text.Split(' '))
		{
			string trial = line.Length == 0 ? word : line + " " + word;
			// A single word wider than the box still gets its own line instead of looping or being
			// dropped.
			if (ui.Measure(trial, size, UiWeight.SemiBold) > w && line.Length > 0)
			{
				ui.Text(line, x, y, size, UiColors.TextDim, UiWeight.SemiBold);
				y += size + 3f;
				line = word;
			}
			else
			{
				line = trial;
			}
		}
		if (line.Length > 0) ui.Text(line, x, y, size, UiColors.TextDim, UiWeight.SemiBold);
	}
}
