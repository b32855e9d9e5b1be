using System.IO.Compression;
using System.Text.Json;
using PelveRen.Arcade.Engine;
using PelveRen.Core;

namespace PelveRen.Arcade.Ride;

/// <summary>
/// Ride files are named "yyyy-MM-dd HHmm TITLE - RIDER.fit". Title, When and Rider read those parts
/// back.
/// </summary>
public static class RideFiles
{
    /// <summary>Rides below this many seconds aren't saved: a lead-in dabble
    /// or a finished demo has nothing to say to Strava, and an empty file is a lie.</summary>
    public const int MinSeconds = 60;

    /// <summary>Save the ride's recorded log as a .fit file. Returns the path (or
    /// null if nothing usable was recorded) and the line the rider reads on screen.</summary>
    public static (string? File, string Message) Save(ArcadeContext ctx, RideRecorder log,
        PowerTracker power, string title)
    {
        // Fewer samples than MinSeconds: no file, and an empty message, so nothing is shown.
        if (log.Samples.Count < MinSeconds) return (null, "");
        if (power.DemoSeconds > 3)
            return (null, "DEMO WATTS: NO .FIT FILE FOR STRAVA");

        try
        {
            Directory.CreateDirectory(ctx.RidesFolder);
            var rider  = ctx.Online.Profile.HasName ? " - " + ctx.Online.Profile.Name : "";
            // Uses the ride's local start time. Clean replaces anything that cannot go in a file
            // name.
            var file   = Clean($"{log.Start.ToLocalTime():yyyy-MM-dd HHmm} {title}{rider}") + ".fit";

            var path = Path.Combine(ctx.RidesFolder, file);
            File.WriteAllBytes(path, FitFile.Write(log));
            return (path, "SAVED FOR STRAVA / GARMIN: " + file.ToUpperInvariant());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return (null, "COULDN'T SAVE THE .FIT FILE");
        }
    }

    /// <summary>
    /// Keep the last frame as a photo beside its ride file - the card's picture
    /// in the museum. Same name as the .fit so neither orphans the other.
    /// </summary>
    public static string? SavePicture(ArcadeContext ctx, string? fitFile, string title, byte[] jpeg)
    {
        try
        {
            // The picture takes the .fit file's name when there is one, otherwise its own name
            // built from the current time.
            var path = fitFile is not null ? Path.ChangeExtension(fitFile, ".jpg")
                : Path.Combine(ctx.RidesFolder, Clean($"{DateTime.Now:yyyy-MM-dd HHmm} {title}") + ".jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, jpeg);
            return path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
    }

    /// <summary>"FLAT SPRINT" from "2026-07-29 1634 FLAT SPRINT - RIDER.fit".</summary>
    public static string Title(string file)
    {
        var name = Path.GetFileNameWithoutExtension(file);
        // The date tag is fixed-width: taking at the first space mangled any
        // ride whose own title has spaces in it ("HIGH INTENSITY TRAINING 4X15").
        if (name.Length > 16 && DateTime.TryParseExact(name[..15], "yyyy-MM-dd HHmm", null,
                System.Globalization.DateTimeStyles.None, out _))
            name = name[16..];
        var sep = name.LastIndexOf(" - ", StringComparison.Ordinal); // "TEAM - name" - the dash alone would cut a title with one in it
        return sep > 0 ? name[..sep] : name;
    }

    /// <summary>When it was ridden - the name leads with it.</summary>
    public static DateTime When(string file)
        => DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file)[..Math.Min(15, Path.GetFileNameWithoutExtension(file).Length)],
               "yyyy-MM-dd HHmm", null, System.Globalization.DateTimeStyles.None, out var t)
            ? t : File.GetLastWriteTime(file);

    /// <summary>Who, if anyone, signed the file's name - the part after the last " - ".</summary>
    public static string Rider(string file)
    {
        var n   = Path.GetFileNameWithoutExtension(file);
        var sep = n.LastIndexOf(" - ", StringComparison.Ordinal);
        // +3 skips the " - " separator itself.
        return sep > 0 ? n[(sep + 3)..] : "";
    }

    /// <summary>File names that don't make Windows cry when we use the title WE made.</summary>
    public static string Clean(string name) => new(name
        .Select(c => Path.GetInvalidFileNameChars().Contains(c) || c is '/' or '\\' or ':' or '*' or '?' or '"' or '<' or '>' or '|' ? '-' : c)
        .ToArray());
}
