using System.Diagnostics;
using System.Formats.Tar;
using System.IO.Compression;

namespace PelveRen.Arcade.Online;

/// <summary>
/// FitRace's own updater. The downloaded archive is unpacked beside the release FitRace is running from.
/// FitRace then exits, and a script copies the new files over the old ones and starts the new FitRace.
/// The copying has to wait until FitRace's files are no longer in use.
/// </summary>
public sealed class DesktopInstaller(string platform, string workFolder) : IAppInstaller
{
    /// <summary>Where the game lives: its folder on Windows and Linux, the <c>.app</c> on a Mac.</summary>
    private readonly string _app = AppFolder(platform);

    /// <summary>FitRace's own program file, which the update starts once it's done.</summary>
    private readonly string _program = Environment.ProcessPath ?? Path.Combine(AppContext.BaseDirectory, "FitRace");

    public string Platform { get; } = platform;

    /// <inheritdoc/>
    public bool ExitsApp => true;

    /// <summary>
    /// The staging folder, the scripts and their working folder all sit here.
    /// </summary>
    public string DownloadFolder => Path.Combine(workFolder, "updates");

    /// <summary>The folder FitRace runs from, or on a Mac the <c>.app</c> around it when there is one.</summary>
    private static string AppFolder(string platform)
    {
        // BaseDirectory ends with a separator; trimming it lets the Mac search below find ".app"
        // followed by a separator, and gives a folder path with no separator at the end.
        string folder = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        // Only a Mac looks for an enclosing bundle. Elsewhere -1 keeps the whole folder.
        int app = platform == "mac" ? folder.LastIndexOf(".app" + Path.DirectorySeparatorChar, StringComparison.Ordinal) : -1;
        // Example: "/Applications/FitRace.app/Contents/MacOS" is cut just after ".app", giving
        // "/Applications/FitRace.app". With no ".app" in the path, the folder stands as it is, and
        // CanInstall refuses.
        return app >= 0 ? folder[..(app + 4)] : folder;
    }

    /// <inheritdoc/>
    public bool CanInstall
    {
        get
        {
            // A Mac's update copies a new FitRace.app over the old one, which can't happen without a .app.
            if (Platform == "mac" && !_app.EndsWith(".app", StringComparison.Ordinal))
                return false;

            // Whether the folder can be written to is only learned by trying.
            string folder = Platform == "mac" ? Path.GetDirectoryName(_app)! : _app;
            try
            {
                // The process id in the name keeps two running copies from deleting each other's
                // probe.
                string probe = Path.Combine(folder, $".fitrace-write-{Environment.ProcessId}");
                File.WriteAllText(probe, "");
                File.Delete(probe);

                return true;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public Task<string?> InstallAsync(string package, AppRelease release)
    {
        // The archive is already unpacked before FitRace goes anywhere; only the copying waits for the
        // restart, so Install can return what went wrong straight away, instead of finding out later
        // that there's no new FitRace to come back to.
        return Task.Run(() =>
        {
            try
            {
                // One staging folder per version. Anything left from an earlier try at the same
                // version is wiped, so stale files never get copied over.
                string staging = Path.Combine(DownloadFolder, "FitRace-" + release.Version);
                if (Directory.Exists(staging))
                    Directory.Delete(staging, true);
                Directory.CreateDirectory(staging);

                string script;

                switch (Platform)
                {
                    case "windows":
                        ZipFile.ExtractToDirectory(package, staging);
                        // The folder holding the program is copied, not staging itself, so a
                        // leading folder in the archive doesn't end up nested inside the game's
                        // folder.
                        script = WindowsScript(Root(staging, "FitRace.exe") ?? throw new UpdateException("THE UPDATE HAS NO FITRACE.EXE"), staging, package);
                        break;
                    case "linux":
                        using (var file = File.OpenRead(package))
                        using (var tgz = new GZipStream(file, CompressionMode.Decompress))
                            TarFile.ExtractToDirectory(tgz, staging, overwriteFiles: true);
                        script = UnixScript(Root(staging, "FitRace") ?? throw new UpdateException("THE UPDATE HAS NO FITRACE PROGRAM"), staging, package);
                        break;
                    case "mac":
                        // On a Mac nothing is unpacked here; ditto does that inside the script
                        // after FitRace exits.
                        script = MacScript(package, staging);
                        break;
                    default:
                        return "THIS PLATFORM CAN'T UPDATE ITSELF";
                }

                // Every script first waits for this process id to disappear, so nothing is copied
                // until FitRace exits.
                Start(script);
                return null;
            }
            catch (UpdateException e) { return e.Message; }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidDataException or System.ComponentModel.Win32Exception)
            {
                // Upper case to match the rest of the game's messages.
                return "COULDN'T UNPACK THE UPDATE: " + e.Message.ToUpperInvariant();
            }
        });
    }

    /// <summary>
    /// The archive may have a folder in front of the program itself, so find the shallowest folder that
    /// has it in it and call that the new release.
    /// </summary>
    private static string? Root(string staging, string program) => Directory.EnumerateFiles(staging, program, SearchOption.AllDirectories)
        .OrderBy(p => p.Count(c => c == Path.DirectorySeparatorChar))
        .Select(Path.GetDirectoryName)
        .FirstOrDefault();

    private string Write(string name, string text)
    {
        // Both scripts are named update.sh on Linux and Mac and are overwritten on each update.
        string path = Path.Combine(DownloadFolder, name);
        // CRLF and a BOM for Windows (powershell.exe reads a file without one as ANSI), LF and no BOM
        // everywhere else (sh would read a BOM as text).
        if (Platform == "windows")
            File.WriteAllText(path, text.ReplaceLineEndings("\r\n"), new System.Text.UTF8Encoding(true));
        else
            File.WriteAllText(path, text.ReplaceLineEndings("\n"));
        return path;
    }

    /// <summary>A string for PowerShell, with any ' inside it doubled.</summary>
    private static string Ps(string s) => "'" + s.Replace("'", "''") + "'";

    /// <summary>A string for sh, with any ' closed up.</summary>
    private static string Sh(string s) => "'" + s.Replace("'", "'\\''") + "'";

    /// <summary>What this run of FitRace was started with, to be started again with the new one.</summary>
    private static string[] Arguments => Environment.GetCommandLineArgs().Skip(1).ToArray();

    private string WindowsScript(string from, string staging, string package)
    {
        // robocopy retries each file 20 times, a second apart, for files still locked after the
        // wait and the half-second pause. An empty argument list gets its own Start-Process
        // because -ArgumentList won't take an empty array.
        return Write("update.ps1", $$"""
            # FitRace's update: once FitRace has closed, its new files over the old, then FitRace again.
            $ErrorActionPreference = 'Continue'
            Wait-Process -Id {{Environment.ProcessId}} -ErrorAction SilentlyContinue
            Start-Sleep -Milliseconds 500
            robocopy {{Ps(from)}} {{Ps(_app)}} /E /R:20 /W:1 /NFL /NDL /NJH /NJS /NP | Out-Null
            $arguments = @({{string.Join(", ", Arguments.Select(Ps))}})
            if ($arguments.Count -gt 0) { Start-Process -FilePath {{Ps(_program)}} -ArgumentList $arguments } else { Start-Process -FilePath {{Ps(_program)}} }
            Remove-Item -Recurse -Force {{Ps(staging)}}, {{Ps(package)}} -ErrorAction SilentlyContinue
            """);
    }

    private string UnixScript(string from, string staging, string package)
    {
        // kill -0 only tests whether the process still exists. "from/." copies the contents,
        // hidden files included, and -a keeps modes. chmod runs only if the copy succeeded.
        // Cleanup comes before exec, because exec never returns.
        return Write("update.sh", $"""
            #!/bin/sh
            # FitRace's update: once FitRace has closed, its new files over the old, then FitRace again.
            while kill -0 {Environment.ProcessId} 2>/dev/null; do sleep 0.3; done
            cp -a {Sh(from)}/. {Sh(_app)}/ && chmod +x {Sh(_program)}
            rm -rf {Sh(staging)} {Sh(package)}
            cd {Sh(_app)} && exec {Sh(_program)} {string.Join(" ", Arguments.Select(Sh))} >/dev/null 2>&1
            """);
    }

    /// <summary>
    /// On a Mac the release is a <c>FitRace.app</c>, which can't be copied over the old one once
    /// FitRace has closed without breaking its signature and the permissions saved against it, so it's
    /// swapped for the new one whole instead.
    /// </summary>
    private string MacScript(string package, string staging) => Write("update.sh", $$"""
        #!/bin/sh
        # FitRace's update: once FitRace has closed, the new FitRace.app in place of the old, then FitRace again.
        while kill -0 {{Environment.ProcessId}} 2>/dev/null; do sleep 0.3; done
        app={{Sh(_app)}}
        ditto -x -k {{Sh(package)}} {{Sh(staging)}} || { open "$app"; exit 1; }
        new=$(find {{Sh(staging)}} -maxdepth 3 -name FitRace.app -type d | head -n 1)
        if [ -n "$new" ]; then
          rm -rf "$app.old" && mv "$app" "$app.old" && mv "$new" "$app" && rm -rf "$app.old"
          # Put back the old one if the new one didn't make it into place.
          [ -d "$app" ] || mv "$app.old" "$app"
          xattr -dr com.apple.quarantine "$app" 2>/dev/null
        fi
        rm -rf {{Sh(staging)}} {{Sh(package)}}
        open "$app"
        """);

    private void Start(string script)
    {
        // ArgumentList hands each argument over separately, so paths with spaces need no quoting.
        // -ExecutionPolicy Bypass lets this unsigned script run.
        var start = Platform == "windows"
            ? new ProcessStartInfo("powershell.exe")
            {
                ArgumentList =
                {
                    "-NoProfile", "-ExecutionPolicy", "Bypass", "-WindowStyle", "Hidden", "-File", script,
                },
            }
            : new ProcessStartInfo("/bin/sh") { ArgumentList = { script } };

        start.UseShellExecute = false;
        start.CreateNoWindow = true;
        // Runs outside the game's folder, which the script replaces or moves aside.
        start.WorkingDirectory = DownloadFolder;
        // Disposing only releases the handle; the script keeps running after FitRace exits.
        Process.Start(start)?.Dispose();
    }

    public void Open(string url)
    {
        try
        {
            if (Platform == "windows")
            {
                // The shell opens the link with whatever handles it.
                var web = new ProcessStartInfo(url) { UseShellExecute = true };
                Process.Start(web)?.Dispose();
            }
            else
            {
                // With no shell involved, the link is passed as one argument, so characters like ?
                // and & reach the opener untouched.
                var open = new ProcessStartInfo(Platform == "mac" ? "open" : "xdg-open");
                open.ArgumentList.Add(url);
                open.UseShellExecute = false;
                Process.Start(open)?.Dispose();
            }
        }
        catch (Exception e) when (e is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            // A machine with nothing to open links with: the link just doesn't open.
        }
    }
}
