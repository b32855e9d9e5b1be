using System.Diagnostics;
using System.Text.Json;
using StbImageSharp;

namespace PelveRen.Tests;

/// <summary>The program as it is started: its own Program.cs, in a window under Xvfb.</summary>
public class ProgramTests
{
    [Fact]
    public void TheProgramStartsOnTheHomeScreen()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var settings = Path.Combine(folder, "settings.json");
        // A rider with a name, so the start goes to the home screen rather than the profile.
        File.WriteAllText(settings, JsonSerializer.Serialize(new Dictionary<string, string> { ["online.name"] = "ANNA" }));
        var shot = Path.Combine(folder, "home.png");
        var start = new ProcessStartInfo("xvfb-run", ["-a", "-s", "-screen 0 1440x900x24", "dotnet",
            Path.Combine(AppContext.BaseDirectory, "PelveRen.dll"), "--no-msaa", "--no-bluetooth",
            "--settings", settings, "--shot", shot, "--after", "1"]);
        using (var program = Process.Start(start)!)
            Assert.True(program.WaitForExit(120_000));

        var picture = ImageResult.FromMemory(File.ReadAllBytes(shot), ColorComponents.RedGreenBlue);
        Assert.Equal((1440, 810), (picture.Width, picture.Height));
        // The Ride card's play button, in the accent colour, where the home screen puts it.
        var at = (540 * picture.Width + 606) * 3;
        Assert.Equal(new byte[] { 255, 112, 67 }, picture.Data[at..(at + 3)]);
    }
}
