namespace PelveRen.Arcade.Engine;

/// <summary>
/// Graphics detail, a settings entry of its own: High, Medium, Low and Lowest.
///
/// Every step below High draws the world smaller and scales it up; Low and Lowest also reach less
/// far up the road and stand fewer trees, and Lowest runs at 30 updates a second. The stored value
/// is 0 to 2 for Low to High and 3 for Lowest.
/// </summary>
public static class GraphicsDetail
{
    public const string Key = "graphics";
    public static GraphicsLevel Current { get; private set; } = GraphicsLevel.High;

    /// <summary>
    /// Indexed by menu index, which is the level's value plus one, so LOWEST is at 0.
    /// </summary>
    public static readonly string[] Names = { "LOWEST", "LOW", "MEDIUM", "HIGH" };
    public const string Hint = "LOWER IT IF THE RIDE STUTTERS: THE WORLD IS DRAWN SMALLER AND SCALED UP. LOW WITHOUT SHADOWS AND WITH FEWER TREES, LOWEST ALSO 30 FRAMES A SECOND AND LITTLE BY THE ROAD";

    /// <summary>
    /// Lowest is stored as 3; stored 0 to 2 are the Low to High values as they stand.
    /// </summary>
    private const int LowestStored = 3;

    /// <summary>Where the level sits in <see cref="Names"/>, counted the way the menus count (up adds).</summary>
    public static int MenuIndex => (int)Current + 1;

    /// <summary>
    /// Out-of-range indexes are clamped first: 5 becomes 3, HIGH.
    /// </summary>
    public static GraphicsLevel FromMenu(int index) =>
        (GraphicsLevel)(System.Math.Clamp(index, 0, Names.Length - 1) - 1);

    public static void Load(SettingsStore s, GraphicsLevel fallback)
    {
        // A missing key reads as -1, which, like any value outside 0 to 3, takes the fallback.
        var v = s.GetInt(Key, -1);
        Current = v == LowestStored ? GraphicsLevel.Lowest : v is >= 0 and <= 2 ? (GraphicsLevel)v : fallback;
    }

    public static void Save(SettingsStore s, GraphicsLevel level)
    {
        // Current changes even before the store is written, and every call saves the store.
        Current = level;
        s.Set(Key, level == GraphicsLevel.Lowest ? LowestStored : (int)level);
        s.Save();
    }

    /// <summary>The scale the world is drawn at: 1 is the full-size look, smaller is drawn small and scaled up.</summary>
    public static float RenderScale => Current switch
    {
        GraphicsLevel.Lowest => 0.4f,
        GraphicsLevel.Low => 0.55f,
        GraphicsLevel.Medium => 0.75f,
        _ => 1f
    };

    /// <summary>How much of the open road the view reaches at a level.</summary>
    public static float ViewShare => Current switch
    {
        GraphicsLevel.Lowest => 0.4f,
        GraphicsLevel.Low => 0.55f,
        _ => 1f
    };

    /// <summary>How much of the trees stand at a level.</summary>
    public static float TreeShareAt(GraphicsLevel level) =>
        level == GraphicsLevel.Lowest ? 0.15f : level == GraphicsLevel.Low ? 0.4f : 1f;

    /// <summary>Updates a second at this level: 30 at Lowest, 60 otherwise.</summary>
    public static int FramesPerSecond => Current == GraphicsLevel.Lowest ? 30 : 60;
}
