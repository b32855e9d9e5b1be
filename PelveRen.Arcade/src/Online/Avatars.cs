using PelveRen.Arcade.Engine;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Online;

/// <param name="Avatar">RGB JPEG, <see cref="Avatars.Size"/> px square, centre crop, base64; null when nothing is on file.</param>
public sealed record AvatarRow(Guid PlayerId, string? Avatar);

/// <summary>
/// Anyone's face on their dot. Pictures are asked for in batches for the players that come on screen,
/// and kept as textures clipped to a circle.
/// </summary>
public sealed class Avatars
{
	/// <summary>The side of the picture as the server means it – do not change it in one place.</summary>
	public const int Size = 96;

	/// <summary>
	/// A 96px JPEG is a few KB; this is a wall not a target. Past it <see cref="FromImage"/> gives nothing.
	/// </summary>
	public const int MaxBase64 = 24_000;

	/// <summary>
	/// Keyed by content. A stored null marks a picture that could not be read, so it is not decoded
	/// again.
	/// </summary>
	readonly Dictionary<string, Texture2D?> _textures = [];
	/// <summary>
	/// Holds only players with a picture. Players without one stay unknown, and since they are in
	/// _asked they are not requested again.
	/// </summary>
	readonly Dictionary<Guid, string?> _known = [];
	readonly HashSet<Guid> _asked = [], _wanted = [];

	Task<List<AvatarRow>>? _call;
	double _nextCall;

	/// <summary>
	/// A picture off the device, cropped to its centre square, shrunk to <see cref="Size"/> and written as a base64 JPEG.
	/// Null rather than throwing when the picture cannot be read, or when it comes out too big.
	/// </summary>
	public static string? FromImage(GraphicsDevice device, byte[] image)
	{
		Texture2D whole;
		// A picture that cannot be decoded gives null instead of an exception.
		try { whole = Texture2D.FromStream(device, new MemoryStream(image)); }
		catch (Exception error) when (error is InvalidOperationException or ArgumentException or NotSupportedException or IOException) { return null; }
		using (whole)
		{
			var original = new Color[whole.Width * whole.Height];
			whole.GetData(original);
			var crop = Square(original, whole.Width, whole.Height, Size);
			using var square = new Texture2D(device, Size, Size);
			square.SetData(crop);
			using var jpeg = new MemoryStream();
			square.SaveAsJpeg(jpeg, Size, Size);
			var base64 = Convert.ToBase64String(jpeg.ToArray());
			return base64.Length <= MaxBase64 ? base64 : null;
		}
	}

	/// <summary>
	/// The centre square of the picture, box by box: each destination pixel is the average of the source pixels it covers,
	/// made opaque.
	/// </summary>
	public static Color[] Square(Color[] pixels, int width, int height, int size)
	{
		// The largest centred square. For 400×300 that is side 300 at x0 = 50, y0 = 0.
		var side = Math.Min(width, height);
		var x0 = (width - side) / 2; var y0 = (height - side) / 2;
		var cropped = new Color[size * size];
		for (var dy = 0; dy < size; dy++)
		for (var dx = 0; dx < size; dx++)
		{
			// Multiplying before dividing keeps the boxes even. Side 300 to 96 gives 3 or 4
			// columns per box. The Max keeps at least one pixel, so shrinking and enlarging both
			// work.
			var left = x0 + dx * side / size; var right = Math.Max(left + 1, x0 + (dx + 1) * side / size);
			var top = y0 + dy * side / size; var bottom = Math.Max(top + 1, y0 + (dy + 1) * side / size);
			Vector4 sum = Vector4.Zero;
			for (var y = top; y < bottom; y++)
			for (var x = left; x < right; x++)
				sum += pixels[y * width + x].ToVector4();
			// The divisor is never zero, because each box spans at least one pixel.
			var seen = new Color(sum / ((right - left) * (bottom - top)));
			// JPEG has no alpha, so the result is made fully opaque.
			seen.A = byte.MaxValue;
			cropped[dy * size + dx] = seen;
		}
		return cropped;
	}

	/// <summary>
	/// The picture as a texture, its corners outside the circle made clear with an antialiased edge; kept by content,
	/// so a picture is decoded once. null when there is no picture or it cannot be read.
	/// </summary>
	public Texture2D? Texture(GraphicsDevice device, string? base64)
	{
		if (string.IsNullOrEmpty(base64)) return null;
		// the length and a hash stand for the picture's content.
		var key = base64.Length + ":" + base64.GetHashCode();
		// a remembered null is a picture that could not be read
		if (_textures.TryGetValue(key, out var known) && known is not { IsDisposed: true }) return known;
		Texture2D? made = null;
		try
		{
			using var square = Texture2D.FromStream(device, new MemoryStream(Convert.FromBase64String(base64)));
			var pixels = new Color[square.Width * square.Height];
			square.GetData(pixels);
			// The picture is treated as square, so the width gives both the centre and the radius.
			var centre = square.Width / 2f;
			for (var y = 0; y < square.Height; y++)
			for (var x = 0; x < square.Width; x++)
			{
				// Distances are measured from pixel centres.
				var distance = MathF.Sqrt((x + 0.5f - centre) * (x + 0.5f - centre) + (y + 0.5f - centre) * (y + 0.5f - centre));
				// For side 96 the centre is 48. A pixel at distance 47.6 keeps 0.4 of every
				// channel; one within 47 keeps all.
				pixels[y * square.Width + x] *= Math.Clamp(centre - distance, 0f, 1f);   // premultiplied, so the edge fades out
			}
			made = new Texture2D(device, square.Width, square.Height);
			made.SetData(pixels);
		}
		catch (Exception error) when (error is FormatException or InvalidOperationException or ArgumentException or NotSupportedException or IOException) { }
		// A failed decode is stored as null too.
		return _textures[key] = made;
	}

	/// <returns>null until known – the player is then asked for on the next <see cref="Update"/>.</returns>
	public Texture2D? Of(GraphicsDevice device, Guid player)
	{
		if (_known.TryGetValue(player, out var picture)) return Texture(device, picture);
		// The set keeps a player from being queued twice.
		if (!_asked.Contains(player)) _wanted.Add(player);
		return null;
	}

	/// <summary>
	/// Takes in the answer to the last request, then asks for up to 50 of the wanted players – one request at a time,
	/// at most every two seconds, and each player only once.
	/// </summary>
	internal void Update(double now, Func<IReadOnlyList<Guid>, Task<List<AvatarRow>>>? fetch)
	{
		if (_call is { IsCompleted: true } done)
		{
			_call = null;
			// A failed or cancelled request is dropped. Its players are already in _asked and are
			// not requested again.
			if (done.IsCompletedSuccessfully)
				foreach (var row in done.Result.Where(r => !string.IsNullOrEmpty(r.Avatar)))
					_known[row.PlayerId] = row.Avatar;
		}
		// Only one request at a time, and starts are at least two seconds apart.
		if (fetch is null || _call is not null || _wanted.Count == 0 || now < _nextCall) return;
		var ask = _wanted.Take(50).ToList();
		// Players are marked before the request, so a slow answer cannot make them be requested
		// again.
		foreach (var id in ask) { _wanted.Remove(id); _asked.Add(id); }
		_nextCall = now + 2;
		_call = fetch(ask);
	}
}

/// <summary>
/// The avatar, as the dot uses it: the picture inside a light ring, or without one the player's colour with the first letter of the name.
/// </summary>
public static class AvatarDrawing
{
	public static void Avatar(this UiCanvas ui, Texture2D? picture, float x, float y, float d, Color colour, string name)
	{
		if (picture is not null)
		{
			// The ring is drawn first and is 0.7 wider than the picture's radius, so only a thin
			// rim shows around it.
			ui.Circle(x + d / 2, y + d / 2, d / 2 + 0.7f, Color.White * 0.85f);
			ui.Image(picture, x, y, d, d);
			return;
		}
		ui.Circle(x + d / 2, y + d / 2, d / 2, colour);
		var initial = name.Length > 0 ? name[..1] : "?";
		ui.Text(initial, x + d / 2, y + d / 2 - d * 0.32f, d * 0.55f, Color.Black * 0.75f, UiWeight.Bold, UiAlign.Center);
	}
}
