using System;
using System.Threading;
using System.Threading.Tasks;
using PelveRen.Protocol;

namespace PelveRen.Devices
{
    public sealed partial class BikeHub
    {
        /// <summary>
        /// Sender det spillene ønsker til træneren: et nyt ERG-mål, ellers en ny simulation
        /// (stigning, rullemodstand, vind). Spillene kalder SetSimulation hvert billede, så kun
        /// ændringer sendes, og højst én gang per <see cref="MinSimInterval"/>.
        /// </summary>
        private async Task SimulationLoopAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    if (_trainer is { CanControl: true } t && DateTime.UtcNow - _lastSimSend >= MinSimInterval)
                    {
                        int? erg; (double Pct, double Crr, double Cw)? sim;
                        lock (_simLock) { erg = _desiredErg; sim = _desiredSim; }
                        // What was sent is recorded only on Success, so a refused or lost command
                        // is sent again. Sending one mode forgets the other, which is then resent
                        // when the games switch back to it.
                        if (erg is { } watts && erg != _sentErg)
                        {
                            _lastSimSend = DateTime.UtcNow;
                            if (await t.SetPowerAsync(watts) == ControlPointResult.Success)
                                lock (_simLock) { _sentErg = watts; _sentSim = null; }
                        }
                        else if (erg is null && sim is { } s && sim != _sentSim)
                        {
                            _lastSimSend = DateTime.UtcNow;
                            if (await t.SetSimulationAsync(s.Pct, s.Crr, s.Cw) == ControlPointResult.Success)
                                lock (_simLock) { _sentSim = s; _sentErg = null; }
                        }
                    }
                }
                catch (Exception ex) { DeviceLog.Info($"Hub: {ex.Message}"); }

                try { await Task.Delay(100, ct); }
                catch (OperationCanceledException) { }
            }
        }
    }
}
