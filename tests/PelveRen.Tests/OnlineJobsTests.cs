using PelveRen.Arcade.Engine;
using PelveRen.Core;

namespace PelveRen.Tests;

/// <summary>What the online jobs rest on when played from the program's start.</summary>
public class OnlineJobsTests
{
    [Fact]
    public void ALetterTypedInASlowFrameIsTakenOnce()
    {
        // A slow frame runs the screens in several steps; a code typed there (a group, a rider's)
        // must not gain the letter again in each of them.
        var input = new InputState();
        input.AddTyped('v');
        input.Update(new NullBikeHub(), 0.2f, true);
        Assert.Equal("v", input.Typed);
        input.EndFirstStep();
        Assert.Equal("", input.Typed);
    }
}
