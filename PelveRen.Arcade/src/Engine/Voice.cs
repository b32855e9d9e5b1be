using System.Diagnostics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// The app's spoken voice — pre-generated lines played through the same audio path as the rest of the
/// app's sounds. Looked up by key among the bundled clips (Commentary/&lt;key&gt;.wav, mono).
/// </summary>
public sealed class Voice
{
    private const string Prefix = "PelveRen.Commentary.";

    /// <summary>How many decoded clips to keep, so the whole voice is not held in memory.</summary>
    private const int Kept = 64;

    /// <summary>
    /// Built once, on first use, under Gate.
    /// </summary>
    private static HashSet<string>? _keys;

    /// <summary>The voice's lines — every bundled commentary clip.</summary>
    private static HashSet<string> Keys
    {
        get
        {
            lock (Gate)
                return _keys ??= new HashSet<string>(
                    typeof(Voice).Assembly.GetManifestResourceNames()
                        .Where(n => n.StartsWith(Prefix, StringComparison.Ordinal) && n.EndsWith(".wav", StringComparison.Ordinal))
                        .Select(n => n[Prefix.Length..^4]));
        }
    }

    /// <summary>Decoded clips by key, with when each was last played; clips unused for 30 seconds are
    /// dropped, least recently played first, past <see cref="Kept"/>.</summary>
    private static readonly Dictionary<string, (SoundEffect Effect, double Used)> Decoded = new();

    /// <summary>Clips read off the main thread, waiting to be turned into effects.</summary>
    private static readonly Dictionary<string, (byte[] Data, int Rate)> Ready = new();

    private static readonly object Gate = new();
    private static readonly Stopwatch Clock = Stopwatch.StartNew();

    /// <summary>Whether the voice can say anything.</summary>
    public static bool Available => Keys.Count > 0;

    /// <summary>The decoded clip for a key, or null when the key is not one of the voice's lines.</summary>
    private static SoundEffect? Clip(string key)
    {
        if (!Keys.Contains(key)) return null;
        lock (Gate)
        {
            var now = Clock.Elapsed.TotalSeconds;
            if (Decoded.TryGetValue(key, out var found))
            {
                // Refreshes the last-played time used for eviction.
                Decoded[key] = (found.Effect, now);
                return found.Effect;
            }
            try
            {
                // the pre-decoded samples when the background worker has them; decoding here is the fallback
                if (!Ready.Remove(key, out var samples))
                {
                    var read = Read(key);
                    if (read is null) return null;
                    samples = read.Value;
                }
                var effect = new SoundEffect(samples.Data, samples.Rate, AudioChannels.Mono);
                Decoded[key] = (effect, now);
                // Only clips idle for over 30 seconds are dropped, and only as many as exceed
                // Kept, so the cache can hold more than Kept recently played clips; the new clip
                // is never dropped here.
                foreach (var old in Decoded.Where(d => now - d.Value.Used > 30).OrderBy(d => d.Value.Used)
                             .Take(Math.Max(0, Decoded.Count - Kept)).ToList())
                {
                    Decoded.Remove(old.Key);
                    old.Value.Effect.Dispose();
                }
                return effect;
            }
            catch (Exception)
            {
                // Any decoding failure makes the key silent, like an unknown key.
                return null;
            }
        }
    }

    private static (byte[] Data, int Rate)? Read(string key)
    {
        using var resource = typeof(Voice).Assembly.GetManifestResourceStream(Prefix + key + ".wav");
        if (resource is null) return null;
        using var bytes = new MemoryStream();
        resource.CopyTo(bytes);
        return Wav.Decode(bytes.ToArray());
    }

    /// <summary>Decode the first clips ahead of time, so the first callout does not stall the first
    /// frames. No game state is touched.</summary>
    public static void Prepare()
    {
        // Whichever eight keys the set yields first; reads happen outside the lock, and TryAdd
        // keeps an entry that is already there.
        foreach (var key in Keys.Take(8))
        {
            if (Read(key) is not { } samples) continue;
            lock (Gate) Ready.TryAdd(key, samples);
        }
    }

    /// <summary>The voice's volume, 0 (muted) to 1.</summary>
    public float Volume { get; set; } = 0.9f;

    private readonly Queue<string> _saying = new();

    /// <summary>Seconds of silence between two clips of the same line.</summary>
    private const double Gap = 0.05;

    private SoundEffectInstance? _now;
    private double _nowEnds;
    private string[]? _waiting;
    private double _pauseLeft;

    public bool Busy => _now is { State: SoundState.Playing } || _saying.Count > 0 || _waiting != null;

    /// <summary>The spoken length of a line, or null when one of its keys has no clip.</summary>
    public static double? Length(IEnumerable<string> keys)
    {
        var seconds = 0d;
        foreach (var key in keys)
        {
            // Decodes on the calling thread when the clip is not cached.
            var clip = Clip(key);
            if (clip == null) return null;
            // Adds the same gap Update pauses between clips.
            seconds += clip.Duration.TotalSeconds + Gap;
        }
        return seconds;
    }

    /// <summary>Read the line's clips <b>on a background thread</b> and mark the line as waiting to be
    /// said; <see cref="Update"/> starts it.</summary>
    public void Say(IReadOnlyList<string> keys)
    {
        // A line with any unknown key is dropped whole. A new line replaces one still waiting, but
        // not the one being spoken.
        if (!Available || keys.Count == 0 || keys.Any(k => !Keys.Contains(k))) return;
        var line = keys.ToArray();
        _waiting = line;
        // Update does not wait for this task; a clip not ready yet is decoded on the play thread
        // instead.
        System.Threading.Tasks.Task.Run(() =>
        {
            foreach (var key in line)
            {
                lock (Gate) if (Decoded.ContainsKey(key) || Ready.ContainsKey(key)) continue;
                if (Read(key) is { } samples) lock (Gate) Ready.TryAdd(key, samples);
            }
            // the play thread enqueues the line (Update, below)
        });
    }

    public void Stop()
    {
        _waiting = null;
        _saying.Clear();
        // Stopping may throw; the instance is disposed regardless.
        try { _now?.Stop(); } catch (Exception) { }
        _now?.Dispose();
        _now = null;
    }

    /// <summary>While quiet, the voice stops and says nothing.</summary>
    public void Update(double dt, bool quiet = false)
    {
        if (quiet)
        {
            if (_now != null || _saying.Count > 0 || _waiting != null) Stop();
            return;
        }
        if (_now != null)
        {
            var time = Clock.Elapsed.TotalSeconds;
            bool playing;
            try { playing = _now.State == SoundState.Playing; }
            catch (Exception) { playing = false; }
            // Waits for the expected end, then allows at most 0.5 s more while the instance still
            // reports Playing, so a stuck state cannot hold the queue.
            if (time < _nowEnds || playing && time < _nowEnds + 0.5) return;
            try { _now.Stop(); } catch (Exception) { }
            _now.Dispose();
            _now = null;
            // The gap before the next clip of the line.
            _pauseLeft = Gap;
        }

        // start the waiting line once the previous one is done
        if (_saying.Count == 0 && _waiting is { } line)
        {
            foreach (var key in line) _saying.Enqueue(key);
            _waiting = null;
            _pauseLeft = 0;
        }
        if (_saying.Count == 0) return;
        if ((_pauseLeft -= dt) > 0) return;
        var clip = Clip(_saying.Dequeue());
        // A clip that cannot be loaded is skipped; the next key plays on a later frame.
        if (clip == null) return;
        try
        {
            _now = clip.CreateInstance();
            _now.Volume = Math.Clamp(Volume, 0f, 1f);
            _now.Play();
            // The end time is taken from the clip length on the same clock Update checks.
            _nowEnds = Clock.Elapsed.TotalSeconds + clip.Duration.TotalSeconds;
        }
        catch (Exception)
        {
            _now?.Dispose();
            _now = null;
        }
    }
}
