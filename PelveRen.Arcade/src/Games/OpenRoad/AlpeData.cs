using System;
using System.IO;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// The Alpe d'Huez, the real road, read out of the app rather than rebuilt.
///
/// Three stored books, each read once from the app's embedded resources and cached:
///
///  - the **Road** — the points of the route, where the climb starts and finishes, and its virages;
///  - the **Land** — a height grid of the ground round the road;
///  - the **Far** — a height grid of the distant terrain.
///
/// [q]: AlpeData.HeightGrid
/// </summary>
public static class AlpeData
{
    /// <summary>
    /// The base height, in metres.
    /// </summary>
    public const float Base = 1300f;

    /// <summary>The travelled route of the Alpe, read out of the app. Built on first use and cached.</summary>
    public static RealRoad Road
    {
        // One lock guards all three caches, so each book is read once even when threads race on
        // first use. If the read throws, the field stays null and the next call tries again.
        get { lock (Gate) return _road ??= ReadRoad(); }
    }

    /// <summary>The ground round the road, as a <see cref="HeightGrid"/>. Read on first use and cached.</summary>
    public static HeightGrid Land
    {
        get { lock (Gate) return _land ??= ReadGrid("land"); }
    }

    /// <summary>The distant terrain, as a <see cref="HeightGrid"/>. Read on first use and cached.</summary>
    public static HeightGrid Far
    {
        get { lock (Gate) return _far ??= ReadGrid("far"); }
    }

    /// <summary>The road, as it was taken out of the app.</summary>
    public sealed class RealRoad
    {
        /// <summary>Every standing point, along the route, in metres.</summary>
        public required float[] X { get; init; }
        /// <summary>Every standing point, across the route, in metres.</summary>
        public required float[] Y { get; init; }
        /// <summary>How high each standing point is, in metres.</summary>
        public required float[] Height { get; init; }
        /// <summary>The point the climb starts from, in metres along.</summary>
        public required float ClimbFrom { get; init; }
        /// <summary>The point the climb ends at, in metres along.</summary>
        public required float Finish { get; init; }
        /// <summary>The virages, as <c>(at, value)</c>.</summary>
        public required (float At, int Value)[] Virages { get; init; }

        /// <summary>How long, in metres: the points are two metres apart.</summary>
        public float Length => (X.Length - 1) * 2f;
    }

    /// <summary>One stored map: a grid of heights, in metres.</summary>
    public sealed class HeightGrid
    {
        private readonly float x0, y0, spacing;
        private readonly int cols, rows;
        private readonly ushort[] quarters;

        /// <summary>
        /// A grid of heights. Heights are stored in quarter metres.
        /// </summary>
        public HeightGrid(float x0, float y0, float spacing, int cols, int rows, ushort[] quarters)
        {
            this.x0 = x0;
            this.y0 = y0;
            this.spacing = spacing;
            this.cols = cols;
            this.rows = rows;
            this.quarters = quarters;
        }

        /// <summary>Where the map begins, in metres of the world.</summary>
        public float X0 => x0;
        /// <summary>Where the map begins, across the road, in metres.</summary>
        public float Y0 => y0;
        /// <summary>How far apart, in metres, one number of the map is from the next.</summary>
        public float Spacing => spacing;
        /// <summary>Wide, in metres.</summary>
        public float Width => (cols - 1) * spacing;
        /// <summary>Deep, in metres.</summary>
        public float Depth => (rows - 1) * spacing;

        /// <summary>How high the world stands at that point, in metres, or <c>null</c> outside the map.</summary>
        public float? At(float x, float y)
        {
            float H(int g, int r)
            {
                // A stored 4000 gives 1000 m. The ushort range caps heights at 16383.75 m.
                return quarters[r * cols + g] * 0.25f;
            }

            var gx = (x - x0) / spacing;
            var gy = (y - y0) / spacing;
            // Points exactly on the edge still count as inside the map.
            if (gx < 0 || gy < 0 || gx > cols - 1 || gy > rows - 1) return null;
            // Clamping keeps a point on the far edge inside the last cell: with cols = 5 and gx =
            // 4, ix becomes 3 and tx becomes 1, so H(ix + 1) reads column 4 and never column 5.
            var ix = Math.Min((int)gx, cols - 2);
            var iz = Math.Min((int)gy, rows - 2);
            var tx = gx - ix;
            var tz = gy - iz;
            // This is a bilinear blend of the four corners. At tx = tz = 0.5 it is their plain
            // average.
            var h = (H(ix, iz) * (1 - tx) + H(ix + 1, iz) * tx) * (1 - tz) +
                    (H(ix, iz + 1) * (1 - tx) + H(ix + 1, iz + 1) * tx) * tz;
            return h;
        }
    }

    private static readonly object Gate = new();
    private static RealRoad? _road;
    private static HeightGrid? _land, _far;

    private static BinaryReader Open(string name)
    {
        // Resources are named "PelveRen.Alpe.<name>.bin". A missing one throws rather than
        // returning an empty road or map.
        return new BinaryReader(typeof(AlpeData).Assembly.GetManifestResourceStream("PelveRen.Alpe." + name + ".bin") ??
                                throw new InvalidOperationException("The Alpe's " + name + ".bin isn't in the app"));
    }

    private static RealRoad ReadRoad()
    {
        using var r = Open("road");
        // The file order must match the writer: point count, climb start, finish, virage count,
        // the virage pairs, then one x, y, height triple per point.
        var n = r.ReadInt32();
        var from = r.ReadSingle();
        var finish = r.ReadSingle();
        var virageCount = r.ReadInt32();
        var virages = new (float, int)[virageCount];
        for (var i = 0; i < virageCount; i++)
        {
            virages[i] = (r.ReadSingle(), r.ReadInt32());
        }

        var xs = new float[n];
        var ys = new float[n];
        var hs = new float[n];
        for (var i = 0; i < n; i++)
        {
            xs[i] = r.ReadSingle();
            ys[i] = r.ReadSingle();
            hs[i] = r.ReadSingle();
        }

        return new RealRoad { X = xs, Y = ys, Height = hs, ClimbFrom = from, Finish = finish, Virages = virages };
    }

    private static HeightGrid ReadGrid(string name)
    {
        using var r = Open(name);
        // Grid layout: x0, y0, spacing, cols, rows, then cols × rows little-endian ushorts, row by
        // row, matching H's r * cols + g index. A short file throws EndOfStreamException.
        var x0 = r.ReadSingle();
        var y0 = r.ReadSingle();
        var spacing = r.ReadSingle();
        var cols = r.ReadInt32();
        var rows = r.ReadInt32();
        var quarters = new ushort[cols * rows];
        for (var i = 0; i < quarters.Length; i++)
        {
            quarters[i] = r.ReadUInt16();
        }

        return new HeightGrid(x0, y0, spacing, cols, rows, quarters);
    }
}
