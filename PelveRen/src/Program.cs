/*
 * Starts the macOS build of the arcade game and runs it until it exits. It fixes the culture to
 * invariant, sets up AppKit, and opens a timestamped log under local app data that also receives
 * device messages. It uses a Bluetooth bike hub, or a null hub when --no-bluetooth is given, then
 * builds the game from command-line options. Typed text, dropped files and documents opened
 * through the system are passed into the game. A crash is logged and rethrown, and the real hub is
 * disposed either way.
 */
using AppKit;
using PelveRen.Apple;
using PelveRen.Arcade;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using PelveRen.Core;
using PelveRen.Devices;
using PelveRen.Mac;
using Microsoft.Xna.Framework;
using System.Globalization;

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

NSApplication.Init();

var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FitRace");
var logFolder = Path.Combine(dataFolder, "logs");
Directory.CreateDirectory(logFolder);
// Names embed a yyyyMMdd-HHmmss stamp, so sorting newest first and skipping 10 deletes all but the
// ten newest older logs before the new one is created.
foreach (var old in Directory.GetFiles(logFolder).OrderByDescending(f => f).Skip(10))
    File.Delete(old);
using var log = new StreamWriter(Path.Combine(logFolder, $"arcade-{DateTime.Now:yyyyMMdd-HHmmss}.log")) { AutoFlush = true };
var logLock = new object();
// The lock keeps lines from interleaving if Log is called concurrently.
void Log(string line) { lock (logLock) log.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {line}"); }
PelveRen.Devices.DeviceLog.Message += Log;

string? Arg(string name)
{
	int i = Array.IndexOf(args, name);
	// Returns the argument after the flag, so "--quick x" gives "x", while a missing flag or a
	// flag in last place gives null.
	return i < 0 || i + 1 >= args.Length ? null : args[i + 1];
}

IBikeHub hub;
// Kept apart from hub so the finally block disposes only a hub that was actually started.
BikeHub? real = null;
if (args.Contains("--no-bluetooth"))
	hub = new NullBikeHub();
else
{
	real = new BikeHub(new AppleBle());
	real.Start();
	hub = real;
}
try
{
	using var game = new ArcadeGame(new ArcadeOptions
	{
		Hub = hub,
		SettingsPath = Arg("--settings") ?? Path.Combine(dataFolder, "settings.json"),
		Installer = new DesktopInstaller("mac", dataFolder),
		UpdateServer = Arg("--update-server"),
		QuickStartGame = Arg("--quick"),
		ScreenshotPath = Arg("--shot"),
		ScreenshotAfterSeconds = double.Parse(Arg("--after") ?? "3", CultureInfo.InvariantCulture),
		PauseWhenHidden = Arg("--shot") == null,
		TouchFirst = args.Contains("--touch"),
		RidesFolder = Path.Combine(MacPlatform.Documents, "FitRace Rides"),
		ShowFile = MacPlatform.ShowFile,
		SaveFile = MacPlatform.SaveFile,
		OpenFile = MacPlatform.OpenFile,
		ShareFile = MacPlatform.ShareFile,
		Pictures = new Dictionary<PictureSource, Func<Task<byte[]?>>>
		{
			[PictureSource.File] = MacPlatform.PickPicture,
		},
		Configure = (graphics, game) =>
		{
			graphics.PreferredBackBufferWidth = 1440;
			graphics.PreferredBackBufferHeight = 810;
			graphics.HardwareModeSwitch = false;
			if (args.Contains("--no-msaa")) graphics.PreferMultiSampling = false;
			game.Window.AllowUserResizing = true;
			game.Window.Title = "FitRace";
			game.IsMouseVisible = true;
		},
	});

	game.Window.TextInput += (_, e) => game.Type(e.Character);
	game.Window.FileDrop += (_, e) =>
	{
		foreach (var f in e.Files)
		{
			// Read failures are swallowed so one unreadable file doesn't stop the remaining drops.
			if (!f.EndsWith(".fitrace", StringComparison.OrdinalIgnoreCase)) { game.Drop(f); continue; }
			try { game.OpenRider(File.ReadAllBytes(f)); } catch (IOException) { } catch (UnauthorizedAccessException) { }
		}
	};
	using var opened = OpenDocuments.Install(
		file =>
		{
			if (!file.EndsWith(".fitrace", StringComparison.OrdinalIgnoreCase)) { game.Drop(file); return; }
			try { game.OpenRider(File.ReadAllBytes(file)); } catch (IOException) { } catch (UnauthorizedAccessException) { }
		},
		game.Join);
	game.Run();
	// Keeps the document hook reachable until Run returns.
	GC.KeepAlive(opened);
}
catch (Exception ex) { Log($"CRASH: {ex}"); throw; }
finally { real?.Dispose(); }
