/*
 * Loads a set of scenery triangle meshes from an embedded binary resource on first use and hands
 * them out by name. Each model can write its triangles into a MeshBuilder, transformed by a world
 * matrix and optionally recoloured and tinted. The loader reads a four-character tag and a model
 * count, then for each model a byte-length name, a triangle count and, per triangle, three
 * half-precision corners and an RGBA colour. Models named with the "q-house" prefix are thinned by
 * Simplified before they are stored.
 */
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;
using System.IO;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// One scenery model: a flat triangle soup. <see cref="AddTo"/> transforms it into the shared
/// mesh buffer, optionally tinted.
/// </summary>
public sealed class SceneryModel(string name, Vector3[] corners, Color[] colors)
{
	public string Name { get; } = name;
	/// <summary>
	/// There is one colour per triangle, while corners holds three entries per triangle.
	/// </summary>
	public int Triangles => colors.Length;
	/// <summary>
	/// Bounds are in model space; with no corners, Min stays at float.MaxValue and Max at
	/// float.MinValue.
	/// </summary>
	public Vector3 Min { get; } = corners.Aggregate(new Vector3(float.MaxValue), Vector3.Min);
	public Vector3 Max { get; } = corners.Aggregate(new Vector3(float.MinValue), Vector3.Max);

	public void AddTo(MeshBuilder mesh, Matrix world, Color? tint = null, float tintAmount = 0f, Func<Color, Color>? recolor = null)
	{
		for (var i = 0; i < colors.Length; i++)
		{
			var a = Vector3.Transform(corners[i * 3], world);
			var b = Vector3.Transform(corners[i * 3 + 1], world);
			var c = Vector3.Transform(corners[i * 3 + 2], world);
			var col = recolor?.Invoke(colors[i]) ?? colors[i];
			// The recolor runs before the tint, so a tintAmount of 0 keeps the recoloured colour
			// and 1 gives the tint outright.
			var shade = tint is { } t ? Color.Lerp(col, t, tintAmount) : col;
			// The normal is not normalised: its length is twice the triangle's area, and its
			// direction follows the a, b, c winding.
			mesh.Triangle(a, b, c, shade, Vector3.Cross(b - a, c - a));
		}
	}
}

/// <summary>
/// The set-dressing models, loaded from an embedded resource.
/// </summary>
public static class Scenery
{
	/// <summary>
	/// Lazy defers reading the resource until Names or Get is first used, and runs Load only once.
	/// </summary>
	private static readonly Lazy<Dictionary<string, SceneryModel>> Models = new(Load);

	public static IReadOnlyCollection<string> Names => Models.Value.Keys;

	public static SceneryModel Get(string name) => Models.Value[name];

	private static Dictionary<string, SceneryModel> Load()
	{
		using var stream = typeof(Scenery).Assembly.GetManifestResourceStream("PelveRen.scenery.bin")
			?? throw new InvalidOperationException("scenery.bin is not embedded");
		using var r = new BinaryReader(stream);
		if (new string(r.ReadChars(4)) != "AFS2") throw new InvalidDataException("Unknown scenery format");
		var models = new Dictionary<string, SceneryModel>();
		var count = r.ReadInt32();
		for (var m = 0; m < count; m++)
		{
			// A one-byte length prefix limits names to 255 characters.
			var name = new string(r.ReadChars(r.ReadByte()));
			var tris = r.ReadInt32();
			var corners = new Vector3[tris * 3];
			var colors = new Color[tris];
			for (var i = 0; i < tris; i++)
			{
				for (var k = 0; k < 3; k++) corners[i * 3 + k] = new Vector3((float)r.ReadHalf(), (float)r.ReadHalf(), (float)r.ReadHalf());
				colors[i] = new Color(r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadByte());
			}
			if (name.StartsWith("q-house")) (corners, colors) = Simplified(corners, colors);
			// A repeated name overwrites the earlier model.
			models[name] = new SceneryModel(name, corners, colors);
		}
		return models;
	}

	private const float SmallPart = 0.25f; // m²

	/// <summary>
	/// Drop the small pieces: triangles joined by shared corners form a piece, and a piece whose
	/// total area is under <see cref="SmallPart"/> goes, unless all its facets lie in parallel planes.
	/// </summary>
	private static (Vector3[] corners, Color[] colors) Simplified(Vector3[] corners, Color[] colors)
	{
		var tris = colors.Length;

		var parent = new int[tris];
		for (var i = 0; i < tris; i++) parent[i] = i;
		// Union-find lookup with path halving, so later lookups take fewer steps.
		int Find(int a) { while (parent[a] != a) { parent[a] = parent[parent[a]]; a = parent[a]; } return a; }
		var firstAtCorner = new Dictionary<(int, int, int), int>();
		for (var t = 0; t < tris; t++)
			for (var v = 0; v < 3; v++)
			{
				var p = corners[t * 3 + v];
				// Corners are snapped to a 0.5 mm grid so that near-equal points match; for
				// example, X = 1.2503 gives round(2500.6) = 2501.
				var k = ((int)MathF.Round(p.X * 2000), (int)MathF.Round(p.Y * 2000), (int)MathF.Round(p.Z * 2000));
				// The first triangle seen at a corner acts as its anchor, and every later triangle
				// at that corner is joined to the anchor's piece.
				if (firstAtCorner.TryGetValue(k, out var other))
				{
					var (a, b) = (Find(other), Find(t));
					if (a != b) parent[a] = b;
				}
				else firstAtCorner[k] = t;
			}

		var area = new Dictionary<int, float>();
		var normalOf = new Dictionary<int, Vector3>();
		var parallel = new Dictionary<int, bool>();
		for (var t = 0; t < tris; t++)
		{
			var root = Find(t);
			var p0 = corners[t * 3];
			var cross = Vector3.Cross(corners[t * 3 + 1] - p0, corners[t * 3 + 2] - p0);
			var a = cross.Length() / 2;
			area[root] = area.GetValueOrDefault(root) + a;
			// A degenerate triangle adds its tiny area to the piece but plays no part in the
			// flatness test.
			if (a < 1e-7f) continue;
			var normal = cross / (a * 2);
			if (!normalOf.TryGetValue(root, out var first)) { normalOf[root] = normal; parallel[root] = true; }
			else if (MathF.Abs(Vector3.Dot(first, normal)) < 0.999f) parallel[root] = false;
		}

		var kept = new List<int>(tris);
		for (var t = 0; t < tris; t++)
		{
			var root = Find(t);
			// A piece made only of degenerate triangles has no parallel entry, so it is judged by
			// area alone.
			if (area[root] >= SmallPart || parallel.GetValueOrDefault(root)) kept.Add(t);
		}
		// When nothing is dropped, the original arrays are returned as they are.
		if (kept.Count == tris) return (corners, colors);

		var newCorners = new Vector3[kept.Count * 3];
		var newColors = new Color[kept.Count];
		for (var i = 0; i < kept.Count; i++)
		{
			Array.Copy(corners, kept[i] * 3, newCorners, i * 3, 3);
			newColors[i] = colors[kept[i]];
		}
		return (newCorners, newColors);
	}
}
