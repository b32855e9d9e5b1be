namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>Position along the track and speed, with inertia in it.</summary>
public sealed class Runner
{
    public double X, Speed;

    /// <summary>Chase the sustainable speed exponentially, slower speeding up than slowing down.</summary>
    public void Update(double dt, double topSpeed)
    {
        // Time constants are 1.1 s when speeding up and 0.9 s when slowing down.
        double accel = topSpeed > Speed ? 1.1 : 0.9;
        // An exact exponential step, so the approach does not depend on frame rate and never
        // overshoots for non-negative dt.
        Speed += (topSpeed - Speed) * (1 - Math.Exp(-dt / accel));
        X += Speed * dt;
    }
}
