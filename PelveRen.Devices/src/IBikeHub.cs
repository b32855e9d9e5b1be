namespace PelveRen.Core;

/// <summary>A button on a controller going down (Pressed) or up.</summary>
public readonly record struct PadEvent(PadButton Button, bool Pressed);

/// <summary>
/// What the games see of the hardware: the trainer, the controller and the heart-rate monitor,
/// whether they are there, their readings and the trainer's resistance.
/// </summary>
public interface IBikeHub
{
    string TrainerStatus { get; }
    string ControllerStatus { get; }
    bool TrainerConnected { get; }
    bool ControllerConnected { get; }
    int? ControllerBatteryPercent { get; }
    string? ControllerFirmware { get; }
    /// <summary>Null without a trainer; the games then ride on their demo watts.</summary>
    int? PowerW { get; }
    double? CadenceRpm { get; }
    int? HeartRateBpm { get; }
    string? HeartRateMonitor { get; }
    bool ControllerSteersWithPaddles { get; }
    IReadOnlyList<string> Events { get; }
    int EventsNoted { get; }
    string? TrainerProtocol { get; }
    bool TrainerControllable { get; }
    float PaddleLeft { get; }
    float PaddleRight { get; }
    void SearchAgain();
    bool TryReadPadEvent(out PadEvent e);
    void SetSimulation(double gradePercent, double crr = 0.004, double windCoefficient = 0.51);
    void SetErg(int watts);
}

/// <summary>The hub of a start without Bluetooth: no devices, no readings, commands ignored.</summary>
public sealed class NullBikeHub : IBikeHub
{
    public string TrainerStatus => "Bluetooth is off";
    public string ControllerStatus => "Bluetooth is off";
    public bool TrainerConnected => false;
    public bool ControllerConnected => false;
    public int? ControllerBatteryPercent => null;
    public string? ControllerFirmware => null;
    public int? PowerW => null;
    public double? CadenceRpm => null;
    public int? HeartRateBpm => null;
    public string? HeartRateMonitor => null;
    public bool ControllerSteersWithPaddles => false;
    public IReadOnlyList<string> Events => [];
    public int EventsNoted => 0;
    public string? TrainerProtocol => null;
    public bool TrainerControllable => false;
    public float PaddleLeft => 0;
    public float PaddleRight => 0;
    public void SearchAgain() { }
    public bool TryReadPadEvent(out PadEvent e) { e = default; return false; }
    public void SetSimulation(double gradePercent, double crr = 0.004, double windCoefficient = 0.51) { }
    public void SetErg(int watts) { }
}
