namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>Marche d'équipe (TTT) : l'ordre (Order[0] = tête) fait foi, et se range derrière sans intervalle.</summary>
public sealed class TeamLine
{
	public const float Spacing = 1.9f;
	private const float SlideSpeed = 2.8f;
	private const float SwingHeight = 2.3f;
	private const float LaneSpeed = 1.6f;
	private readonly Dictionary<TrackRider, float> _offset;

	/// <summary>Avant de la file (s).</summary>
	public double Front;

	/// <summary>Position d'avant au dernier relais.</summary>
	public double TurnFrom;

	/// <summary>Réserve, remise à zéro à chaque relais.</summary>
	public double Extra;

	/// <param name="riders">Premier = relais.</param>
	public TeamLine(List<TrackRider> riders)
	{
		// Offsets are distance behind Front, with rider i at i * Spacing. Order and _offset must
		// always hold the same riders.
		_offset = riders.Select((r, i) => (r, i * Spacing)).ToDictionary(x => x.r, x => x.Item2);
		Order = riders.ToList();
	}

	public List<TrackRider> Order { get; }
	public TrackRider Leader => Order[0];

	/// <summary>Relais : la tête se met au-dessus de la file et tombe derrière (appel du capitaine).</summary>
	public void Rotate()
	{
		if (Order.Count < 2)
		{
			return;
		}
		var head = Order[0];
		Order.RemoveAt(0);
		Order.Add(head);
		// Front and every offset drop by the same amount, so no rider's distance changes. For
		// example, Front 100 with offsets 0, 1.9, 3.8 becomes 98.1, and the old head at -1.9 stays
		// at 100 until Update slides it back.
		Front -= _offset[Order[0]];
		var drop = _offset[Order[0]];
		foreach (var r in Order)
		{
			_offset[r] -= drop;
		}
		TurnFrom = Front;
		Extra = 0;
	}

	/// <summary>Un coéquipier au bout de la file resserre (TakeUp) sur l'intervalle qu'il devrait.</summary>
	public double TakeUp(TrackRider rider, double gap)
	{
		if (gap <= 0 || !_offset.TryGetValue(rider, out var offset))
		{
			return gap;
		}
		// Only what the rider still owes its slot is taken. Index 3 at offset 4.7 owes 1.0, so a
		// gap of 2.5 returns 1.5.
		double take = Math.Clamp(Order.IndexOf(rider) * Spacing - offset, 0, gap);
		_offset[rider] = offset + (float)take;
		return gap - take;
	}

	/// <summary>L'ordre fait foi : range la marche sur l'ordre donné ; les coureurs qui ne sont plus là partent. Rends ceux qui ont quitté la tête.</summary>
	public List<TrackRider> SyncOrder(IReadOnlyList<TrackRider> order)
	{
		var rotatedOff = new List<TrackRider>();
		foreach (var rider in Order.Where(rider => !order.Contains(rider)).ToList())
		{
			Remove(rider);
		}
		// At most Order.Count turns, so a head absent from Order ends where it began. Only the
		// head is matched, not the rest of the order.
		for (int i = 0; i < Order.Count && Order.Count > 1 && order.Count > 0 && !ReferenceEquals(Order[0], order[0]); i++)
		{
			rotatedOff.Add(Order[0]);
			Rotate();
		}
		return rotatedOff;
	}

	/// <summary>Remplaçant : dernier de la marche (il rattrape la file pour de vrai).</summary>
	public void Join(TrackRider rider)
	{
		if (Order.Contains(rider))
		{
			return;
		}
		_offset[rider] = Order.Count * Spacing;
		Order.Add(rider);
	}

	/// <summary>Position d'avant de la marche tout au bout : là où le remplaçant reprend (Join).</summary>
	public double BackSlot => Front - Order.Count * Spacing;

	public void Remove(TrackRider rider)
	{
		Order.Remove(rider);
		_offset.Remove(rider);
	}

	public void Update(double dt)
	{
		for (int i = 0; i < Order.Count; i++)
		{
			var rider = Order[i];
			float target = i * Spacing;
			float current = _offset[rider];
			float step = (float)(SlideSpeed * dt);
			// Snaps to the target within one step, so it never overshoots.
			_offset[rider] = Math.Abs(target - current) <= step ? target : current + Math.Sign(target - current) * step;
			// A rider more than 0.6 ahead of its slot moves out to lane 2.75 while dropping back.
			float lane = target - _offset[rider] > 0.6f ? 2.75f : 0.45f;
			rider.Lane += Math.Clamp(lane - rider.Lane, (float)(-LaneSpeed * dt), (float)(LaneSpeed * dt));
		}
	}

	public double DistanceOf(TrackRider rider) => Front - _offset[rider];

	/// <summary>3e place (l'ordre fait foi : en TTT tous les fronts sont égaux, le tri ne veut rien dire) : 3e coureur de la marche.</summary>
	public double Third => Order.Count < 3
		? Order.Select(DistanceOf).DefaultIfEmpty(Front).Min()
		: DistanceOf(Order[2]);
}
