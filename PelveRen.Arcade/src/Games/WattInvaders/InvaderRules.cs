namespace PelveRen.Arcade.Games.WattInvaders;

/// <summary>The game's numbers: how the rider's watts, as a fraction of FTP, become shots, the overdrive,
/// the formation's grid and the playfield's lines.</summary>
public static class InvaderRules
{
    /// <summary>Below this fraction of FTP the ship does not fire.</summary>
    public const double NoFireBelow = 0.25;

    /// <summary>Shots per second at FTP.</summary>
    public const double ShotsAtFtp = 4d;

    /// <summary>
    /// FireRate reaches this cap at 0.25 + 0.75 × 2 = 1.75 of FTP. At FTP 200, 350 W gives 8
    /// shots/s, 200 W gives 4 and 50 W gives 0.
    /// </summary>
    public const double MaxShots = 8d;

    public const double OverdriveAbove = 1.2;
    public const float OverdriveCharge = 6f;
    public const float OverdriveDrain = 20f;
    public const float OverdriveLength = 6f;
    public const float SpreadDegrees = 12f;

    /// <summary>
    /// An 11×5 grid of 18×16 cells is 198×80 px, and each 10×8 invader fits inside its cell.
    /// </summary>
    public const int Columns = 11;
    public const int Rows = 5;
    public const int CellW = 18;
    public const int CellH = 16;

    /// <summary>
    /// The ship's row lies below LoseLine, 238, the line the formation must not reach.
    /// </summary>
    public const float ShipY = 246f;
    public const float ShipSpeed = 100f;
    public const float BulletSpeed = 230f;

    public const int InvaderW = 10;
    public const int InvaderH = 8;
    public const float LoseLine = 238f;

    /// <summary>Shots per second for a power given as a fraction of FTP: none below the threshold, then
    /// rising to <see cref="ShotsAtFtp"/> at FTP, capped at <see cref="MaxShots"/>.</summary>
    public static double FireRate(double ftpFraction) =>
        ftpFraction < NoFireBelow ? 0 : Math.Min(MaxShots, ShotsAtFtp * (ftpFraction - NoFireBelow) / (1 - NoFireBelow));

    /// <summary>
    /// Row 0, the top row, scores most. Every row from 3 down is worth 10.
    /// </summary>
    public static int PointsForRow(int row) => row switch
    {
        0 => 30,
        1 or 2 => 20,
        _ => 10,
    };
}
