using System.Security.Cryptography;
using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Online;

/// <summary>
/// Who you are to the board. The id and a random secret are generated on first launch
/// (like any other arcade). You pick a name and crew in global settings.
/// </summary>
public sealed class PlayerProfile
{
    /// <summary>
    /// Names are cut to this length after cleaning, so a saved or received name never exceeds
    /// twelve characters.
    /// </summary>
    public const int MaxNameLength = 12;
    public const int MaxGroupLength = 16;

    private readonly SettingsStore _settings;

    public Guid PlayerId { get; }
    public const string SecretKey = "online.secret";
    public string   Secret { get; }

    public string Name  { get; private set; }
    public string Group { get; private set; }

    public PlayerProfile(SettingsStore settings)
    {
        _settings = settings;
        // A missing, unparsable or all-zero stored id is replaced and saved at once, so later
        // launches read back the same id.
        if (!Guid.TryParse(settings.GetString("online.playerId", ""), out var id) || id == Guid.Empty)
        {
            id = Guid.NewGuid();
            settings.Set("online.playerId", id.ToString());
            settings.Save();
        }
        PlayerId = id;

        var secret = settings.GetString(SecretKey, "");
        // A missing secret or one shorter than 32 characters is regenerated: 24 random bytes give
        // 48 lowercase hex characters, which pass this check on every later launch.
        if (secret is not { Length: >= 32 })
        {
            secret = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
            settings.Set(SecretKey, secret);
            settings.Save();
        }
        Secret = secret;

        Name  = CleanName(settings.GetString("online.name", ""));
        Group = CleanGroup(settings.GetString("online.group", ""));
    }

    public const string CountryKey = "profile.country";
    /// <summary>Shown on the board next to your name. Empty until you pick one.</summary>
    public string Country
    {
        // A stored code that Hud.Flags.Find doesn't return reads as empty, and the setter stores
        // empty for the same reason.
        get => Hud.Flags.Find(_settings.GetString(CountryKey, ""))?.Code ?? "";
        set { _settings.Set(CountryKey, Hud.Flags.Find(value)?.Code ?? ""); _settings.Save(); }
    }

    /// <summary>Your photo or avatar, 32x32 as base64 (empty until you add one).</summary>
    public const string AvatarKey = "profile.avatar";
    public string Avatar
    {
        get => _settings.GetString(AvatarKey, "");
        // An avatar over 24,000 characters is stored as empty rather than cut, since a shortened
        // base64 string would not decode to the picture.
        set { _settings.Set(AvatarKey, value.Length <= Avatars.MaxBase64 ? value : ""); _settings.Save(); }
    }

    public bool HasName  => Name.Length > 0;
    public const int MinFtp = 60, MaxFtp = 600, DefaultFtp = 200;
    public const string FtpKey = "profile.ftp";
    /// <summary>Functional threshold power - the watts you can hold for an hour.
    /// Shared across the machine like name and crew.</summary>
    public int Ftp
    {
        get => Math.Clamp(LoadFtp(_settings), MinFtp, MaxFtp);
        // While FtpBook reports Auto, a manual value is dropped entirely: nothing is stored, noted
        // or saved.
        set { if (new FtpBook(_settings).Auto) return;
            _settings.Set(FtpKey, Math.Clamp(value, MinFtp, MaxFtp));
            Training.NoteFtp(_settings, Math.Clamp(value, MinFtp, MaxFtp), "YOU");
            _settings.Save(); }
    }

    public const int MinWeight = 35, MaxWeight = 160, DefaultWeight = 77;
    public const string WeightKey = "profile.weight";
    /// <summary>Your weight, kg (77 by default, 35-160).</summary>
    public int Weight
    {
        // The weight is clamped on read as well, so an out-of-range stored value still comes back
        // as 35-160.
        get => LoadWeight(_settings);
        set { _settings.Set(WeightKey, Math.Clamp(value, MinWeight, MaxWeight)); _settings.Save(); }
    }

    public static int LoadWeight(SettingsStore s)
        => Math.Clamp(s.GetInt(WeightKey, DefaultWeight), MinWeight, MaxWeight);

    /// <summary>Watts per kilogram, one decimal.</summary>
    public static string PerKilo(double watts, int kg) => $"{watts / Math.Max(kg, 1):0.0}";

    /// <summary>The weight in the unit you asked for (you always type kg).</summary>
    public static string ShowWeight(int kg, bool pounds) => pounds ? $"{kg * 2.20462:0} LB" : $"{kg} KG";

    /// <summary>
    /// Reads profile.ftp first, then ride.ftp, hex.ftp and tower.ftp, then 200. The result is
    /// unclamped here; the Ftp getter clamps it to 60-600.
    /// </summary>
    public static int LoadFtp(SettingsStore s) => s.GetInt(FtpKey,
        s.GetInt("ride.ftp", s.GetInt("hex.ftp", s.GetInt("tower.ftp", DefaultFtp))));

    public void Save(string name, string group)
    {
        Name  = CleanName(name);
        Group = CleanGroup(group);
        _settings.Set("online.name",  Name);
        _settings.Set("online.group", Group);
        _settings.Save();
    }

    /// <summary>The leaderboard name: capitals, digits, spaces + Nordic, max twelve.</summary>
    public static string CleanName(string text)
    {
        // Uppercase first so lowercase letters, including å, æ and ø, survive the filter. For
        // example " hé  lo 7! " keeps "H  LO 7 " (É is dropped).
        var upper  = text.ToUpperInvariant();
        var kept   = new string(upper.Where(ch => ch is >= 'A' and <= 'Z' || char.IsAsciiDigit(ch)
                                                     || ch is ' ' or 'Å' or 'Æ' or 'Ø').ToArray());
        // Collapses runs of spaces and drops leading and trailing ones, so "H  LO 7 " becomes "H
        // LO 7".
        var spaced = string.Join(' ', kept.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        // The cut can land just after a space between words, hence the trim: "ABCDEFGHIJK LM" cuts
        // to "ABCDEFGHIJK " and returns "ABCDEFGHIJK".
        return spaced[..Math.Min(spaced.Length, MaxNameLength)].TrimEnd();
    }

    public bool HasGroup => Group.Length > 0;

    public static string CleanGroup(string text)
    {
        // Crews are stricter than names: no spaces and no Nordic letters, only A-Z and digits.
        var kept = new string(text.ToUpperInvariant()
                                  .Where(ch => ch is >= 'A' and <= 'Z' || char.IsAsciiDigit(ch)).ToArray());
        return kept[..Math.Min(kept.Length, MaxGroupLength)];
    }
}
