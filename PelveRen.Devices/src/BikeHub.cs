/*
 * Keeps a trainer, a handlebar controller (possibly as two separately connected halves) and a
 * heart-rate monitor connected through an IBlePlatform, scanning and reconnecting in the
 * background. Start launches a connect loop that, every few seconds, nudges silent controllers,
 * drops devices that have stayed disconnected and scans when something is missing. Each device has
 * its own scan wait, and the wait grows when a scan finds nothing. Connected devices sit in
 * volatile fields that the status, power, heart-rate and paddle properties read, and controller
 * buttons become pad events queued for TryReadPadEvent. SetSimulation and SetErg only record
 * wanted trainer settings under _simLock; Stop cancels both loops and releases every device.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PelveRen.Core;
using PelveRen.Protocol;

namespace PelveRen.Devices
{
    /// <summary>
    /// Alt hvad der snakker med hardwaren: træner, controller og pulsmåler - hos hver
    /// platform, i samme kode. Holder sig selv ved lige når man ikke står foran skærmen:
    /// er noget væk eller ikke mere, leder den efter det igen.
    /// </summary>
    public sealed partial class BikeHub : IBikeHub, IDisposable
    {
        /// <summary>
        /// The platform every scan and connect goes through; its Problem text, when set, replaces
        /// scanning in the connect loop.
        /// </summary>
        private IBlePlatform _ble;
        /// <summary>
        /// Scan waits begin at their shortest values. Start resets them again, so each Start or
        /// SearchAgain begins with short waits.
        /// </summary>
        public BikeHub(IBlePlatform ble)
        {
            _ble = ble;
            _halfScanWait = HalfScanEvery;
            _heartScanWait = HeartScanEvery;
            _trainerScanWait = MainScanEvery;
            _rideScanWait = MainScanEvery;
            TrainerStatus = ControllerStatus = "Searching ...";
        }

        /// <summary>
        /// Guards only _cts, so concurrent Start and Stop calls see one consistent running state.
        /// </summary>
        private readonly object _runLock = new();
        private CancellationTokenSource? _cts;

        /// <summary>
        /// Filled by OnButtons on whatever thread the controller raises ButtonsChanged and drained
        /// by TryReadPadEvent, hence a concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<PadEvent> _events = new();

        /// <summary>
        /// Guards the desired and sent simulation values, and Stop's swap of the device fields to
        /// null.
        /// </summary>
        private readonly object _simLock = new();
        /// <summary>
        /// Device fields are volatile because the connect loop writes them while UI-facing
        /// properties read them from other threads.
        /// </summary>
        private volatile Trainer? _trainer;
        private volatile RideController? _ride;
        // Anden side på en Play.
        private volatile RideController? _half;
        /// <summary>
        /// Set only when a monitor connects in ScanAndConnectAsync, and cleared by DropLostDevices
        /// or Stop.
        /// </summary>
        private volatile HeartRateMonitor? _heart;

        // Hvornår vi sidst mistede hver enhed.
        private DateTime? _trainerLostAt, _rideLostAt, _halfLostAt, _heartLostAt;

        // Pulsmåleren og anden side søges mindre tit end resten: oftere i starten, og
        // længere tid imellem når de ikke dukker op - men aldrig sjældnere end et loft.
        private DateTime _nextHalfScan;
        /// <summary>
        /// Current wait for the second half. It doubles after each scan that misses it, up to
        /// HalfScanAtMost: 30 s, 60 s, 120 s, 240 s, then 240 s again.
        /// </summary>
        private TimeSpan _halfScanWait;
        private DateTime _nextHeartScan;
        private TimeSpan _heartScanWait;

        /// <summary>
        /// Next due times for trainer and controller scans. They only matter while some device is
        /// connected (see WantTrainer and WantRide); default means due now.
        /// </summary>
        private DateTime _nextTrainerScan, _nextRideScan;
        private TimeSpan _trainerScanWait, _rideScanWait;

        /// <summary>
        /// Desired values are what callers asked for, and sent values are what has reached the
        /// trainer. The sent pair is cleared when a new trainer connects.
        /// </summary>
        private (double Pct, double Crr, double Cw)? _desiredSim, _sentSim;
        /// <summary>
        /// Both are nullable: a null desired ERG means simulation mode applies, because
        /// SetSimulation clears it.
        /// </summary>
        private int? _desiredErg, _sentErg;
        private DateTime _lastSimSend;
        private static readonly TimeSpan MinSimInterval = TimeSpan.FromMilliseconds(400);

        /// <summary>
        /// Trainer or monitor data older than this counts as stale, so the readings fall back to 0
        /// or to another source.
        /// </summary>
        private static readonly TimeSpan StaleData = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Used by Lost: a device must report disconnected for this long before it is dropped, so
        /// brief link drops don't tear it down.
        /// </summary>
        private static readonly TimeSpan DropAfterDisconnect = TimeSpan.FromSeconds(8);


        /// <summary>Er mindst én enhed forbundet.</summary>
        private bool AnyConnected => _trainer != null || _ride != null || _heart != null;


        // --- status, foran skærmen ----------------------------------------------
        /// <summary>Hvordan det gik, i ord til skærmen.</summary>
        public string TrainerStatus { get; private set; }
        /// <summary>
        /// Like TrainerStatus, written by the connect loop and Stop and shown as-is on screen.
        /// </summary>
        public string ControllerStatus { get; private set; }


        /// <summary>
        /// True as soon as the field is set, even if its data is stale.
        /// </summary>
        public bool TrainerConnected => _trainer != null;
        public bool ControllerConnected => _ride != null;
        public int? ControllerBatteryPercent => _ride?.BatteryPercent;

        /// <summary>Firmwaren, den nyeste af de to sider på en Play.</summary>
        public string? ControllerFirmware => new[] { _ride?.Firmware, _half?.Firmware }.Where(f => f != null).OrderByDescending(f => ZwiftFirmware.Version(f!) ?? new Version()).FirstOrDefault();


        /// <summary>
        /// Three cases: no trainer gives null, and data older than StaleData gives 0. Fresh data
        /// gives PowerW, or 0 when that is null. Cadence below follows the same rule.
        /// </summary>
        public int? PowerW => _trainer is { } t ? Fresh(t) ? t.PowerW ?? 0 : 0 : null;
        public double? CadenceRpm => _trainer is { } t ? Fresh(t) ? t.Data?.CadenceRpm ?? 0 : 0 : null;

        /// <summary>
        /// Pulsen kan komme to steder fra: træneren selv, via FTMS, eller en forbundet
        /// pulsmåler. Er begge til stede og pulsmålerens tal friske, gælder pulsmåleren.
        /// </summary>
        public int? HeartRateBpm
        {
            get
            {
                // The monitor wins only when it has a value and its last data is under 3 s old. A
                // monitor reading from 5 s ago falls through to the trainer.
                if (_heart is { } hr && hr.Bpm is { } live && DateTime.UtcNow - hr.LastDataUtc < StaleData)
                    return live;
                // The trainer's heart rate is used only while the trainer's own data is fresh;
                // otherwise the result is null.
                return _trainer is { } t && Fresh(t) ? t.HeartRateBpm : null;
            }
        }

        /// <summary>Navnet på pulsmåleren vi er forbundet til.</summary>
        public string? HeartRateMonitor => _heart?.Name;

        /// <summary>Om controlleren er en Play.</summary>
        public bool ControllerSteersWithPaddles => _ride is { IsPlay: true };

        /// <summary>
        /// Pairs each controller button flag with a pad button. OnButtons walks the pairs in this
        /// order, so several flags changing at once are queued in this order.
        /// </summary>
        private static readonly (RideButtons Btn, PadButton Pad)[] ButtonMap =
        {
            (RideButtons.Left,   PadButton.DPadLeft),  (RideButtons.OnOffLeft, PadButton.Power),
            (RideButtons.Up,     PadButton.DPadUp),    (RideButtons.A,   PadButton.X),
            (RideButtons.Right,  PadButton.DPadRight), (RideButtons.B,   PadButton.Circle),
            (RideButtons.Y,      PadButton.Triangle),  (RideButtons.ShiftDownRight, PadButton.R2),
            (RideButtons.Down,   PadButton.DPadDown),  (RideButtons.Z,   PadButton.L2),
            (RideButtons.ShiftUpRight, PadButton.R1),  (RideButtons.ShiftDownLeft, PadButton.L1),
            (RideButtons.ShiftUpLeft, PadButton.Options), (RideButtons.PowerUpLeft, PadButton.L3),
            (RideButtons.OnOffRight, PadButton.Share), (RideButtons.PowerUpRight, PadButton.R3),
        };

        /// <summary>Anden side på en Play.</summary>
        private static readonly TimeSpan HalfScanEvery = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Ceiling for the growing half-scan wait; the heart and main ceilings below play the same
        /// role for their devices.
        /// </summary>
        private static readonly TimeSpan HalfScanAtMost = TimeSpan.FromMinutes(4);

        /// <summary>Pulsmåleren søges mindre tit end resten.</summary>
        private static readonly TimeSpan HeartScanEvery = TimeSpan.FromSeconds(45);
        private static readonly TimeSpan HeartScanAtMost = TimeSpan.FromMinutes(10);

        private static readonly TimeSpan MainScanEvery = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan MainScanAtMost = TimeSpan.FromMinutes(2);
        /// <summary>
        /// The controller wait is capped far lower than the trainer's (30 s against 2 min), so a
        /// missing controller is looked for more often: 15 s, then 30 s thereafter.
        /// </summary>
        private static readonly TimeSpan RideScanAtMost = TimeSpan.FromSeconds(30);

        /// <summary>Hvor stille en controller må være før vi prøver at vække den.</summary>
        private static readonly TimeSpan QuietController = TimeSpan.FromSeconds(4);
        /// <summary>
        /// Holds when each controller was nudged. The entry is removed when it answers again or is
        /// dropped, and a second quiet check against it leads to GiveUp.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<RideController, System.DateTime> _nudged = new();

        /// <summary>
        /// Short on-screen history, trimmed to the 12 newest entries by Note.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentQueue<string> _log = new();

        /// <summary>
        /// Det sidste der hændte, kronologisk.
        /// </summary>
        public IReadOnlyList<string> Events => _log.ToArray();
        /// <summary>
        /// Counts every Note call, even those whose text has been trimmed from _log; changed only
        /// through Interlocked.
        /// </summary>
        private int _noted;

        /// <summary>Hvor mange der er sket i alt, mere end dem der står i den korte liste.</summary>
        public int EventsNoted => _noted;

        private void Note(string what)
        {
            // Local time stamps the entry. After enqueueing, older entries are dequeued until 12
            // remain, so a 13th note pushes out the oldest.
            _log.Enqueue($"{DateTime.Now:HH:mm:ss}  {what}");
            System.Threading.Interlocked.Increment(ref _noted);
            while (_log.Count > 12) _log.TryDequeue(out _);
        }

        /// <summary>
        /// Last time controller message counts were logged; the default value makes the first
        /// connect-loop pass log at once.
        /// </summary>
        private System.DateTime _countsLogged;

        /// <summary>Protokollet træneren forhandler.</summary>
        public string? TrainerProtocol => _trainer?.Protocol;

        /// <summary>Om træneren kan styres.</summary>
        public bool TrainerControllable => _trainer?.CanControl ?? false;

        /// <summary>Leder forfra med det samme.</summary>
        public void SearchAgain()
        {
            // Stop without waiting, then Start. Start resets every scan wait and due time, so
            // backed-off searches restart at once.
            Stop();
            Start();
        }

        /// <summary>Styrken i styrespakkerne, 0-1 - den stærkeste af de to sider.</summary>
        public float PaddleLeft => Math.Clamp(Math.Max(Math.Abs(_ride?.AnalogLeft ?? 0), Math.Abs(_half?.AnalogLeft ?? 0)) / 100f, 0, 1);
        /// <summary>det samme til højre.</summary>
        public float PaddleRight => Math.Clamp((float)Math.Max(Math.Abs(_ride?.AnalogRight ?? 0), Math.Abs(_half?.AnalogRight ?? 0)) / 100f, 0, 1);

        /// <summary>Typen på den anden side af en Play.</summary>
        private static byte OtherHalf(byte? type) => type == ZwiftUuids.PlayLeft ? ZwiftUuids.PlayRight : ZwiftUuids.PlayLeft;

        /// <summary>
        /// True when the connected controller is one half of a pair and no second half is held.
        /// </summary>
        private bool MissingHalf => _ride is { } r && ZwiftUuids.IsHalf(r.Type) && _half == null;

        /// <summary>
        /// Arms are checked in order, so a held _half makes the name the paired one whatever the
        /// first half's type. Unmatched types fall to the generic name.
        /// </summary>
        private string ControllerName(RideController ride) => ride.Type switch
        {
            _ when _half != null => "Zwift Play",
            ZwiftUuids.PlayRight or ZwiftUuids.PlayLeft => "Zwift Play (one side)",   // Only one side answers
            ZwiftUuids.PlayFw2 => "Zwift Play",
            _ when ride.IsPlay => "Zwift Play",                      // fundet som et Play
            ZwiftUuids.RideRight or ZwiftUuids.RideLeft => "Zwift Ride",
            ZwiftUuids.Click => "Zwift Click",
            _ => "Zwift controller",
        };

        /// <summary>
        /// With nothing connected this is true whenever the trainer is missing, so every loop pass
        /// scans. Once anything is connected, it also waits for _nextTrainerScan.
        /// </summary>
        private bool WantTrainer => _trainer == null && (!AnyConnected || DateTime.UtcNow >= _nextTrainerScan);
        private bool WantRide => _ride == null && (!AnyConnected || DateTime.UtcNow >= _nextRideScan);

        /// <summary>
        /// Fresh means trainer data arrived within StaleData (3 s).
        /// </summary>
        private static bool Fresh(Trainer t) => DateTime.UtcNow - t.LastDataUtc < StaleData;

        // --- den løbende tilslutning -------------------------------------------

        /// <summary>Forbinder og genforbinder til alle enheder i baggrunden.</summary>
        public void Start()
        {
            // The token is copied inside the lock so both loops get the token of the source made
            // here, even if Stop clears _cts right after.
            CancellationToken ct;
            lock (_runLock)
            {
                // A second Start while running is ignored, so loops are never doubled.
                if (_cts != null) return;        // allerede i gang
                _cts = new CancellationTokenSource();
                TrainerStatus = ControllerStatus = "Searching ...";
                _heartScanWait = HeartScanEvery;
                _halfScanWait = HalfScanEvery;
                // Default due times are the earliest possible DateTime, so the first pass may scan
                // for the monitor and second half at once.
                _nextHeartScan = _nextHalfScan = default;
                _trainerScanWait = MainScanEvery; _rideScanWait = MainScanEvery;
                _nextTrainerScan = _nextRideScan = default;
                ct = _cts.Token;
            }
            // Both loops run detached and end when the token is cancelled; their tasks are not
            // kept.
            _ = Task.Run(() => ConnectLoopAsync(ct));
            _ = Task.Run(() => SimulationLoopAsync(ct));
        }

        /// <summary>
        /// Stopper søgningen og slipper alle enheder.
        /// </summary>
        /// <param name="wait">Vent op til 3 sekunder på at træneren og controllerne er sluppet.</param>
        public void Stop(bool wait = false)
        {
            // _cts is taken and cleared under the lock, so of two concurrent Stop calls only one
            // continues past the null check.
            CancellationTokenSource? cts;
            lock (_runLock)
            {
                cts = _cts;
                _cts = null;
            }
            if (cts == null) return;

            // Cancel first, so a connect in progress sees the request after its await and disposes
            // what it just opened.
            cts.Cancel();

            Task release;
            Trainer? trainer; RideController? ride, half; HeartRateMonitor? heart;
            // Fields are read and nulled together under _simLock, so nothing else reads a device
            // that is being released.
            lock (_simLock) { trainer = _trainer; ride = _ride; half = _half; heart = _heart; _trainer = null; _ride = null; _half = null; _heart = null; }
            // The monitor is disposed right away; trainer and controller halves get the slower
            // Release on a background task.
            heart?.Dispose();
            release = Task.Run(() => { Release(trainer, ride); Release(null, half); });
            // Only Dispose passes wait=true; SearchAgain returns without waiting for the release.
            if (wait) release.Wait(TimeSpan.FromSeconds(3));
            TrainerStatus = ControllerStatus = "Paused";
        }

        /// <summary>Frigiver og lukker træneren og controlleren.</summary>
        private void Release(Trainer? trainer, RideController? ride)
        {
            // The trainer gets up to 2 s to run ReleaseAsync; any exception or timeout is ignored
            // and it is disposed anyway.
            if (trainer != null)
            {
                try { trainer.ReleaseAsync().Wait(TimeSpan.FromSeconds(2)); } catch { }
                trainer.Dispose();
            }
            if (ride != null)
            {
                // Unsubscribe before disposing, so a late button change can't reach the queue
                // after release.
                ride.ButtonsChanged -= OnButtons;
                ride.Dispose();
            }
        }

        /// <summary>Næste knaptryk fra controllerne.</summary>
        public bool TryReadPadEvent(out PadEvent e) => _events.TryDequeue(out e);

        /// <summary>
        /// Rounding sets the stored precision. Grade 3.456 becomes 3.5, crr 0.00412 becomes 0.0041
        /// and wind 0.514 becomes 0.51.
        /// </summary>
        public void SetSimulation(double gradePercent, double crr = 0.004, double windCoefficient = 0.51)
        {
            lock (_simLock)
            {
                _desiredSim = (Math.Round(gradePercent, 1), Math.Round(crr, 4), Math.Round(windCoefficient, 2));
                // Choosing simulation cancels any ERG target; SetErg, in contrast, leaves the
                // simulation values stored.
                _desiredErg = null;
            }
        }

        public void SetErg(int watts)
        {
            lock (_simLock)
            {
                // Out-of-range targets are clamped: 2500 W becomes 2000 and -10 becomes 0.
                _desiredErg = Math.Clamp(watts, 0, 2000);
            }
        }

        /// <summary>
        /// One pass per roughly 3 s plus the time spent scanning. Any exception is logged and the
        /// loop goes on, so a failed scan or connect doesn't stop reconnection.
        /// </summary>
        private async Task ConnectLoopAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // Runs before DropLostDevices, so a controller given up here is dropped in the
                    // same pass.
                    await WakeQuietControllersAsync();

                    DropLostDevices();
                    // While the platform reports a problem, no scan runs, and the problem text
                    // replaces the status of each missing device.
                    if (_ble.Problem is { } problem)
                    {
                        if (_trainer == null) TrainerStatus = problem;
                        if (_ride == null) ControllerStatus = problem;
                    }
                    else if (WantTrainer || WantRide || _heart == null && DateTime.UtcNow >= _nextHeartScan || MissingHalf && DateTime.UtcNow >= _nextHalfScan)
                    {
                        // Scans only when some device is missing and due; the monitor and second
                        // half also have their own due times checked here.
                        await ScanAndConnectAsync(ct);
                    }
                }
                catch (Exception ex) { DeviceLog.Info($"Hub: {ex.Message}"); }

                // Prøv igen om lidt.
                try { await Task.Delay(3_000, ct); }
                catch (OperationCanceledException) { }
            }
        }

        /// <summary>Sender RideOn til dem der er for stille, og forbinder igen når det ikke hjælper.</summary>
        private async Task WakeQuietControllersAsync()
        {
            // Controller message counts are logged at most every 5 s; TakeCounts is called per
            // logged controller.
            if (DateTime.UtcNow - _countsLogged >= TimeSpan.FromSeconds(5))
            {
                _countsLogged = DateTime.UtcNow;
                foreach (var r in new[] { _ride, _half })
                    if (r != null) DeviceLog.Info($"{r.Name} sendte: {r.TakeCounts()} (forbundet: {r.IsConnected})");
            }
            // The array snapshots both fields, so a concurrent change can't null a field between
            // the check and the use.
            foreach (var r in new[] { _ride, _half })
            {
                // Only connected controllers that stream messages are judged by silence.
                if (r == null || !r.IsConnected || !r.Streams) continue;
                TimeSpan quiet = DateTime.UtcNow - r.LastMessageUtc;
                // Under 4 s since the last message counts as alive. If it had been nudged, that
                // entry is cleared and the recovery noted.
                if (quiet < QuietController) { if (_nudged.Remove(r)) Note("CONTROLLER ANSWERED AGAIN"); continue; }

                // First quiet check: record the time and send one nudge. Example: last message at
                // 0 s, nudge at about 4 s, GiveUp on the first pass after about 8 s.
                if (!_nudged.TryGetValue(r, out var nudgedAt))
                {
                    _nudged[r] = DateTime.UtcNow;
                    bool ok = await r.NudgeAsync();
                    DeviceLog.Info($"{r.Name}: intet i {quiet.TotalSeconds:0} s, sendte RideOn igen ({(ok ? "ok" : "FEJL")})");
                    Note($"CONTROLLER WENT QUIET ({quiet.TotalSeconds:0} S) - WAKING IT");
                }
                else if (DateTime.UtcNow - nudgedAt > QuietController && !r.GivenUp)
                {
                    // RideOn hjalp ikke: forbind helt igen.
                    DeviceLog.Info($"{r.Name}: stadig stille, forbinder igen");
                    Note("CONTROLLER STILL QUIET - CONNECTING AGAIN");
                    // GiveUp sets GivenUp, which DropLostDevices treats like a lost connection
                    // without waiting DropAfterDisconnect.
                    r.GiveUp();                  // afbryder og lader DropLostDevices genfinde den
                }
            }
        }

        /// <summary>Slipper de enheder hvis forbindelse er tabt, så vi kan lede efter dem igen.</summary>
        private void DropLostDevices()
        {
            // The trainer is dropped only after Lost has seen it disconnected for 8 s. Its scan is
            // then made due now at the shortest wait.
            if (_trainer is { } t && Lost(t.IsConnected, ref _trainerLostAt))
            {
                DeviceLog.Info("Træner: forbindelse tabt");
                _trainer = null;
                t.Dispose();
                TrainerStatus = "Connection lost - searching ...";
                (_trainerScanWait, _nextTrainerScan) = (MainScanEvery, DateTime.UtcNow);
                Note("TRAINER LOST - LOOKING FOR IT AGAIN");
            }
            // The monitor is handled like the trainer, but its wait resets to HeartScanEvery.
            if (_heart is { } hr && Lost(hr.IsConnected, ref _heartLostAt))
            {
                DeviceLog.Info("Pulsmåler: forbindelse tabt");
                _heart = null;
                hr.Dispose();
                (_heartScanWait, _nextHeartScan) = (HeartScanEvery, DateTime.UtcNow);
                Note("HEART RATE LOST");
            }
            // Anden side først.
            if (_half is { } half && (half.GivenUp || Lost(half.IsConnected, ref _halfLostAt)))
            {
                // The second half is checked before the first. Otherwise a dead half could be
                // promoted into _ride below in the same pass.
                DeviceLog.Info("Controller (anden side): forbindelse tabt");
                _half = null;
                _nudged.Remove(half);
                half.ButtonsChanged -= OnButtons;
                half.Dispose();
                (_halfScanWait, _nextHalfScan) = (HalfScanEvery, DateTime.UtcNow);
                // With the second half gone, the status name falls back to the first half's type
                // name.
                if (_ride is { } rh) ControllerStatus = ControllerName(rh);
                Note("CONTROLLER: ONE SIDE LOST (" + (half.DropReason ?? "ASLEEP? PRESS A BUTTON ON IT") + ")");
            }
            // A controller given up by WakeQuietControllersAsync is dropped at once; a plain
            // disconnect waits 8 s like the other devices.
            if (_ride is { } ride && (ride.GivenUp || Lost(ride.IsConnected, ref _rideLostAt)))
            {
                DeviceLog.Info("Controller: forbindelse tabt");
                _nudged.Remove(ride);
                ride.ButtonsChanged -= OnButtons;
                ride.Dispose();
                // Er der en anden side, tager den over.
                _ride = _half;
                // A remaining second half becomes the main controller and carries its lost-time
                // over. MissingHalf then turns true, and the half scan is made due now.
                _half = null;
                (_rideLostAt, _halfLostAt) = (_halfLostAt, null);
                (_halfScanWait, _nextHalfScan) = (HalfScanEvery, DateTime.UtcNow);
                (_rideScanWait, _nextRideScan) = (MainScanEvery, DateTime.UtcNow);
                // Without a promoted half the status asks for a button press; with one it shows
                // that half's name.
                ControllerStatus = _ride is { } remaining ? ControllerName(remaining) : "Asleep - press a button";
                // The note depends on whether a half took over. The device's DropReason is used if
                // set, otherwise a generic hint.
                Note(_ride == null ? "CONTROLLER LOST (" + (ride.DropReason ?? "ASLEEP? PRESS A BUTTON") + ")" : "CONTROLLER: ONE SIDE LOST (" + (ride.DropReason ?? "ASLEEP? PRESS A BUTTON ON IT") + ")");
            }
        }

        /// <summary>
        /// En enhed regnes først for væk når den har været afbrudt i <see cref="DropAfterDisconnect"/>.
        /// </summary>
        private static bool Lost(bool connected, ref DateTime? lostAt)
        {
            // Any connected report resets the timer, so only an unbroken 8 s of disconnection
            // counts.
            if (connected) { lostAt = null; return false; }
            // The first disconnected report starts the timer.
            lostAt ??= DateTime.UtcNow;
            // Example: disconnected at 0 s, with loop passes at 3 s and 6 s returning false and a
            // pass at 9 s returning true.
            if (DateTime.UtcNow - lostAt.Value < DropAfterDisconnect) return false;
            // The timer is cleared on the drop, so a later device in the same slot starts fresh.
            lostAt = null;
            return true;
        }

        /// <summary>
        /// Each changed flag becomes one event: pressed for down flags and released for up flags.
        /// Flags missing from ButtonMap produce nothing.
        /// </summary>
        private void OnButtons(RideButtons down, RideButtons up)
        {
            foreach (var (btn, pad) in ButtonMap)
            {
                if (down.HasFlag(btn)) _events.Enqueue(new PadEvent(pad, true));
                if (up.HasFlag(btn)) _events.Enqueue(new PadEvent(pad, false));
            }
        }

        // ----- Prøve, søge og udveksle ---------------------------------------

        private async Task ScanAndConnectAsync(CancellationToken ct)
        {
            // Needs are captured once, before the scan; quiet means something is already
            // connected, which chooses the quiet scan and enables back-off for trainer and
            // controller.
            bool quiet = AnyConnected;
            bool needTrainer = WantTrainer;
            bool needRide = WantRide;
            bool needHeart = _heart == null;
            bool needHalf = MissingHalf;

            // The monitor and second half are rescheduled before scanning, whether or not anything
            // is connected, so they are never looked for more often than their waits allow.
            if (needHeart) _nextHeartScan = DateTime.UtcNow + _heartScanWait;

            if (needHalf) _nextHalfScan = DateTime.UtcNow + _halfScanWait;

            // Kun når noget allerede er forbundet, venter vi længere og længere på det der mangler.
            if (needTrainer && quiet) _nextTrainerScan = DateTime.UtcNow + _trainerScanWait;
            // With nothing connected, no due time is set, and WantRide stays true on every pass.
            if (needRide && quiet) _nextRideScan = DateTime.UtcNow + _rideScanWait;

            // needHalf implies _ride is set and is a half, so the null-forgiving access holds; the
            // wanted type is the opposite side.
            byte? halfType = needHalf ? OtherHalf(_ride!.Type) : null;

            // Anden side: den type vi mangler, eller en Play hvis type vi ikke kender.
            bool IsOtherHalf(SeenDevice d) =>
                d.Id != _ride?.Id &&
                (d.ZwiftType == halfType || !(d.ZwiftType is { } z && ZwiftUuids.IsKnown(z)) && RideController.IsPlayName(d.Name));

            // Nok set: alt det vi mangler er dukket op - en Ride, eller begge sider af en Play.
            bool Enough(IReadOnlyCollection<SeenDevice> all) =>
                (!needTrainer || all.Any(d => d.IsTrainer)) &&
                (!needRide || all.Any(d => d.ZwiftType == ZwiftUuids.RideLeft) || all.Any(d => d.ZwiftType == ZwiftUuids.PlayLeft) && all.Any(d => d.ZwiftType == ZwiftUuids.PlayRight)) &&
                (!needHalf || all.Any(IsOtherHalf)) &&
                (!needHeart || all.Any(d => d.IsHeartRateMonitor));

            // Both scans stop early once Enough returns true. A ride counts as found only for a
            // RideLeft type or both sides of a pair.
            Dictionary<string, SeenDevice> seen;
            if (quiet)
                seen = await _ble.QuietScanAsync(TimeSpan.FromSeconds(10), Enough);
            else
                seen = await _ble.ScanAsync(TimeSpan.FromSeconds(8), Enough);

            // Back-off doubles only on a miss. Example trainer: 15 s, 30 s, 60 s, 120 s, then
            // stays at MainScanAtMost.
            if (needTrainer && quiet && !seen.Values.Any(d => d.IsTrainer)) _trainerScanWait = Min(_trainerScanWait * 2, MainScanAtMost);
            if (needRide && quiet && !seen.Values.Any(d => d.IsZwiftController)) _rideScanWait = Min(_rideScanWait * 2, RideScanAtMost);
            // The heart-rate wait doubles on any miss, even with nothing connected: 45 s, 90 s,
            // 180 s, 360 s, then 600 s.
            if (needHeart && !seen.Values.Any(d => d.IsHeartRateMonitor)) _heartScanWait = Min(_heartScanWait * 2, HeartScanAtMost);
            if (needHalf && !seen.Values.Any(IsOtherHalf)) _halfScanWait = Min(_halfScanWait * 2, HalfScanAtMost);

            if (needHeart)
            {
                // The monitor with the strongest signal is chosen; RSSI is negative, so descending
                // order puts the closest first.
                var hrm = seen.Values.Where(d => d.IsHeartRateMonitor).OrderByDescending(d => d.Rssi).FirstOrDefault();
                if (hrm is not null)
                {
                    try
                    {
                        var h = await PelveRen.Devices.HeartRateMonitor.ConnectAsync(_ble, hrm);
                        // If Stop ran during the connect, the new monitor is disposed and the rest
                        // of the scan is skipped.
                        if (ct.IsCancellationRequested) { h?.Dispose(); return; }
                        _heart = h;
                        if (h != null) Note($"HEART RATE CONNECTED: {h.Name.ToUpperInvariant()}");
                    }
                    catch (Exception ex) { DeviceLog.Info($"Pulsmåler: {ex.Message}"); }
                }
            }

            if (needTrainer)
            {
                // Devices advertising the FTMS service come first, then the strongest signal, so a
                // weaker FTMS trainer beats a stronger one without it.
                var ftms = seen.Values.Where(d => d.IsTrainer)
                    .OrderByDescending(d => d.Services.Contains(GattUuids.FtmsService)).ThenByDescending(d => d.Rssi)
                    .FirstOrDefault();

                if (ftms is not null)
                {
                    TrainerStatus = $"Connecting to {ftms.Name} ...";
                    try
                    {
                        var t = await Trainer.ConnectAsync(_ble, ftms);
                        // Stop has already nulled the fields, so a trainer opened after
                        // cancellation must be released here or it would stay held.
                        if (ct.IsCancellationRequested) { Release(t, null); return; }
                        // Clearing the sent values under the lock makes the stored settings count
                        // as unsent to the new trainer.
                        lock (_simLock) { _sentSim = null; _sentErg = null; }
                        _trainer = t; TrainerStatus = t?.Name ?? "Error";
                        if (t != null) Note($"TRAINER CONNECTED: {t.Name.ToUpperInvariant()} ({t.Protocol ?? "?"})");
                    }
                    catch (Exception ex) { TrainerStatus = "Searching ..."; DeviceLog.Info($"Træner: {ex.Message}"); Note($"TRAINER DIDN'T CONNECT: {ex.Message.ToUpperInvariant()}"); }
                }
            }

            if (needRide)
            {
                // En Ride før en enkelt Play-side.
                var ride = seen.Values.Where(d => d.IsZwiftController)
                    .OrderByDescending(d => d.ZwiftType == ZwiftUuids.RideLeft)
                    .ThenByDescending(d => d.Rssi).FirstOrDefault();

                if (ride is not null)
                {
                    ControllerStatus = "Connecting ...";
                    try
                    {
                        // The connect result is checked in two ways. Null means the controller
                        // didn't answer, and the scan ends without trying a second half.
                        var r = await RideController.ConnectAsync(_ble, ride);
                        if (r == null)
                        {
                            ControllerStatus = "Locked firmware?";
                            Note("CONTROLLER DIDN'T ANSWER (LOCKED FIRMWARE?)");
                            return;
                        }
                        if (ct.IsCancellationRequested) { r.Dispose(); return; }
                        // Subscribed before storing, so presses right after connect are queued.
                        r.ButtonsChanged += OnButtons;
                        _ride = r; ControllerStatus = ControllerName(r);
                        Note($"CONTROLLER CONNECTED: {ControllerStatus.ToUpperInvariant()}" + (r.Firmware is { } fw ? $" (FIRMWARE {fw})" : ""));
                        if (ZwiftFirmware.LockedFirmware(r.Firmware))
                            Note($"FIRMWARE {r.Firmware}: UNLOCK IT IN THE ZWIFT APP ONCE A DAY");

                        // Kun én side: led efter den anden i samme søgning.
                        if (ZwiftUuids.IsHalf(r.Type)) needHalf = true;
                        // Updating halfType also changes IsOtherHalf, which captures this
                        // variable. A half that just connected can then have its partner picked
                        // from the same scan.
                        halfType = OtherHalf(r.Type);
                    }
                    catch (Exception ex) { ControllerStatus = "Searching ..."; DeviceLog.Info($"Controller: {ex.Message}"); Note($"CONTROLLER DIDN'T CONNECT: {ex.Message.ToUpperInvariant()}"); }
                }
            }

            // Anden side til sidst, når vi *har* den første.
            if (needHalf && _ride is { } first && _half == null)
            {
                // The first half's own id is excluded again, since IsOtherHalf may match by name
                // for devices of unknown type.
                var other = seen.Values.Where(d => IsOtherHalf(d) && d.Id != first.Id).OrderByDescending(d => d.Rssi).FirstOrDefault();
                if (other is not null)
                {
                    try
                    {
                        var h = await RideController.ConnectAsync(_ble, other);
                        // A half that doesn't answer is skipped quietly; the next due scan tries
                        // again.
                        if (h == null) return;
                        if (ct.IsCancellationRequested) { h.Dispose(); return; }
                        h.ButtonsChanged += OnButtons;
                        _half = h;
                        ControllerStatus = ControllerName(first);       // en Play
                        Note("CONTROLLER: THE OTHER SIDE CONNECTED TOO");
                    }
                    catch (Exception ex) { DeviceLog.Info($"Controller (anden side): {ex.Message}"); }
                }
            }
        }

        /// <summary>Det mindste af de to.</summary>
        private static TimeSpan Min(TimeSpan a, TimeSpan b) => a < b ? a : b;

        /// <summary>
        /// Disposal waits up to 3 s for trainer and controllers to be released.
        /// </summary>
        public void Dispose() => Stop(true);
    }
}
