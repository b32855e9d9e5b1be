namespace PelveRen.Arcade.Games.Hexathlon;

using System;
using System.Collections.Generic;
using Engine;
using Microsoft.Xna.Framework;

public sealed class DiscusEvent(Meet meet) : EventScreen(meet, EventKind.Discus)
{

	private enum Phase
	{
		Ready,
		Spin,
		Flight,
		Landed
	}

	// The throw animation and the physics share one length scale.
	private const float PxPerMeter = 10f;
	private const float FieldPx = 5f;

	private const int Attempts = 3;

	// Pirouetting faster is rewarded, and the release must fall in the sector
	// around the attitude the run is pointed at.
	private const double SpinRate = 0.45;

	private double _spin;
	private double _phi;          // attitude angle, radians (0 = the sector)
	private Phase _phase = Phase.Ready;
	private float _timer = 3f;
	private int _attempt = 1;

	private double _x, _y, _vx, _vy; // throw flight, metres
	/// <summary>
	/// NaN until the discus has landed in this attempt.
	/// </summary>
	private double _landX = double.NaN;

	private double? _best;
	private double? _last;
	private double _rivalMark;

	/// <summary>
	/// _best and _last carry over. The countdown is shorter than the first one's 3 s.
	/// </summary>
	private void NextAttempt()
	{
		_attempt++;
		_spin = 0;
		_phi = 0;
		_landX = double.NaN;
		_phase = Phase.Ready;
		_timer = 1.5f;
		Say($"ATTEMPT {_attempt}/{Attempts}",
			_best is { } b ? $"BEST SO FAR {b:0.00} M" : "NO MARK YET", 1.8f);
	}

	protected override void Start()
		=> _rivalMark = Rival.FieldMark(Kind, Settings.RivalFraction, Ctx.Random);

	private const double MinTurns = 1.0;   // never release before the first pirouette
	private const double MaxTurns = 6.0;   // so dizzy the thrower has lost the attitude

	private double Turns => _phi / MathHelper.TwoPi;

	/// <summary>
	/// The signed offset from the sector centre, whatever the turn count: 2.05 turns gives 18
	/// degrees.
	/// </summary>
	private double ErrorDegrees =>
		MathHelper.ToDegrees(MathHelper.WrapAngle((float)_phi));

	protected override void UpdateEvent(float dt)
	{
		switch (_phase)
		{
			case Phase.Ready:
				if ((_timer -= dt) <= 0) _phase = Phase.Spin;
				break;

			// The pirouette: turn, then throw.
			case Phase.Spin:
				{
					// Eases towards TopSpeed with a 1.2 s time constant, independent of frame
					// rate. After 1.2 s about 63% of the gap is closed.
					_spin += (TopSpeed - _spin) * (1.0 - Math.Exp(-dt / 1.2));
					_phi += _spin * SpinRate * dt;
					if (ActionPressed)
					{
						// An early press is ignored and the spin goes on.
						if (Turns < MinTurns)
						{
							Say("SPIN MORE!", null, 0.8f); // nothing released
						}
						else
						{
							Release();
						}
						// Leaving here skips the dizzy check on the frame of release.
						break;
					}

					// Too long round and the turn itself is the foul.
					if (Turns > MaxTurns)
					{
						Foul("TOO DIZZY!");
					}

					break;
				}

			case Phase.Flight:
				_x += _vx * dt;
				_vy -= Athlete.Gravity * dt;
				_y += _vy * dt;
				if (_y <= 0)
				{
					Landed();
				}

				break;

			// Watch it land, then sit in the silence until we know it stood.
			case Phase.Landed when (_timer -= dt) <= 0:
				if (_attempt < Attempts)
				{
					NextAttempt();
				}
				else
				{
					Finish(_best, _rivalMark);
				}

				break;
		}
	}

	private void Release()
	{
		double deg = ErrorDegrees;
		// 25 degrees matches the green sector drawn by DrawDial.
		if (Math.Abs(deg) > Athlete.LegalSectorDegrees) // way round the circle: the throw fouls outright
		{
			Foul("OUT OF THE SECTOR!");
			return;
		}

		double distance = Athlete.Discus(_spin, deg);
		double angle = Athlete.DiscusAngle * Math.PI / 180;

		// v^2 sin2th = d g: the release speed that carries the discus that far.
		double v = Math.Sqrt(distance * Athlete.Gravity / Math.Sin(2 * angle));
		_x = 0.5; _y = 1.6;
		_vx = v * Math.Cos(angle);
		_vy = v * Math.Sin(angle);

		_phase = Phase.Flight;
		Ctx.Sfx.Play("throw");
	}

	private void Landed()
	{
		_landX = _x;
		// A mark never goes below zero. A tie with the rival is not beyond.
		_last = Math.Max(0, _x);
		_best = Math.Max(_best ?? 0, _last.Value);
		_phase = Phase.Landed;
		_timer = 2.2f;
		bool beyond = _last > _rivalMark;
		Say($"{_last:0.00} M",
			beyond ? "BEYOND THE RIVAL'S FLAG!" : $"{DecathlonPoints.For(Kind, _last)} POINTS", 2.2f,
			Palette.Accent);
		Ctx.Sfx.Play(beyond ? "finish" : "coin");
	}

	private void Foul(string why)
	{
		// _best is left untouched; only the last mark is cleared.
		_last = null;
		_phase = Phase.Landed;
		_timer = 2.2f;
		Say("FOUL!", why, 2.2f, Palette.Bad);
		Ctx.Sfx.Play("hit");
	}

	// At least two pirouettes and the attitude within four degrees of the
	// sector: that is when the throw goes.
	protected override void AutoTechnique()
	{
		// ±4 degrees is well inside the ±25-degree sector.
		if (_phase == Phase.Spin && Turns >= 2 && Math.Abs(ErrorDegrees) < 4)
		{
			AutoPress = true;
		}
	}

	protected override IEnumerable<(string, string)> Info()
	{
		yield return ("ATTEMPT", $"{_attempt}/{Attempts}");
		yield return ("BEST", _best is { } b ? $"{b:0.00} M" : "-");
		yield return ("RIVAL", $"{_rivalMark:0.00} M");
		yield return ("SPIN", $"{_spin:0.0}");
		yield return ("QUALIFY", $"{EventInfo.Qualify(Kind):0.00} M");
	}

	private void DrawDial(Canvas c, float x, float y)
	{
		// The criterion sector, and the fan of arrows the spin opens around.
		// Unlike the jump's board there is no crossing line to aim at: the
		// attitude comes round on its own, so the eye reads the needle.
		Vector2 o = new(x, y);
		const float r = 20f;

		for (int deg = 0; deg < 360; deg += 8)
		{
			float a = MathHelper.ToRadians(deg);
			bool in_sector = Math.Abs(MathHelper.WrapAngle(a)) <= MathHelper.ToRadians(25);
			c.Fill((int)(x + MathF.Cos(a) * r), (int)(y - MathF.Sin(a) * r),
				in_sector ? 2 : 1, in_sector ? 2 : 1,
				in_sector ? Palette.Good : Palette.TextDim);
		}

		c.Line(o, o + new Vector2(r + 6, 0), Palette.Good * 0.5f, 1f); // the sector's centre

		// The attitude itself: a needle that comes round as the thrower does.
		Vector2 tip = o + new Vector2(MathF.Cos((float)_phi), -MathF.Sin((float)_phi)) * r;
		c.Line(o, tip, Palette.Accent, 2f);
		c.Fill((int)x - 1, (int)y - 1, 3, 3, Palette.Accent);
		if (_phase == Phase.Spin)
		{
			c.TextCentered(Turns < MinTurns ? "SPIN!" : "THROW!", (int)x,
				(int)y + 26, Turns < MinTurns ? Palette.TextBright : Palette.Good);
		}
	}

	private struct StadiumView
	{
		public double camera;
		public float px;
	}
	private static float ToScreenX(double x, ref StadiumView view)
		=> Stadium.ScreenX(x, view.camera, view.px);

	protected override void DrawScene(Canvas c)
	{
		// The circle close up while the thrower spins (and after a foul); once the discus flies,
		// the field at its own scale, following the discus past 60 m.
		bool closeUp = _phase is Phase.Ready or Phase.Spin || (double.IsNaN(_landX) && _phase == Phase.Landed);
		var view = closeUp
			? new StadiumView { camera = -10, px = PxPerMeter }
			: new StadiumView { camera = Math.Max(-5, _x - 60), px = FieldPx };
		const int ground = Stadium.FieldFeet;
		Stadium.Draw(c, view.camera, view.px, Clock, false, 10, 0, PanelX);

		// The concrete circle, 2.5 m across, with the thrower in it.
		float cx = ToScreenX(0, ref view);
		c.Fill((int)(cx - 1.25f * view.px), ground + 1, (int)(2.5f * view.px), 2, new Color(150, 150, 160));

		// The rival's flag, and your best throw as a stick.
		float rx = ToScreenX(_rivalMark, ref view);
		if (rx > -5 && rx < PanelX + 5)
		{
			c.Batch.Draw(Stadium.Flag, new Vector2(MathF.Round(rx), 187f), Color.White);
		}
		if (_best is { } best)
		{
			c.Fill((int)ToScreenX(best, ref view), 190, 1, 6, Palette.Accent);
		}

		switch (_phase)
		{
			case Phase.Ready:
				DrawAthlete(c, Me.Set, cx, ground);
				DrawDial(c, cx, 112);
				break;
			// Side on, the turning thrower faces the sector, then away from it.
			case Phase.Spin:
				DrawAthlete(c, Me.Throw, cx, ground, 0, Math.Cos(_phi) < 0);
				DrawDial(c, cx, 112);
				break;
			default:
				DrawAthlete(c, Me.Throw, cx, ground);
				break;
		}

		if (_phase == Phase.Flight)
		{
			c.Fill((int)ToScreenX(_x, ref view) - 1, ground - (int)(_y * view.px) - 1, 3, 2, new Color(230, 230, 240));
		}
		else if (!closeUp && _phase == Phase.Landed)
		{
			// Where it came down: the discus flat on the grass and the mark beside it.
			int lx = (int)ToScreenX(_landX, ref view);
			c.Fill(lx - 1, ground + 1, 3, 1, new Color(230, 230, 240));
			c.Fill(lx, ground - 5, 1, 6, Palette.TextBright);
		}
	}
}
