using Microsoft.Xna.Framework.Audio;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// Synthesised feedback sounds. Each is built from sines, square waves or noise under
/// fades, so every sound starts and ends near zero.
/// </summary>
public sealed class Sfx
{
    private const int SampleRate = 22050;
    private const float Tau = MathF.PI * 2f;
    private readonly Dictionary<string, SoundEffect> _sounds = new();
    /// <summary>
    /// Synthesis starts as soon as an Sfx is constructed.
    /// </summary>
    private readonly Task<Dictionary<string, byte[]>> _samples = Task.Run(Synthesize);

    /// <remarks>Built off the main thread. <see cref="Play"/> skips a sound until it is ready, so nothing waits on it.</remarks>
    private static Dictionary<string, byte[]> Synthesize()
    {
        // One array serves both keys.
        var felt = Felt();
        return new()
        {
            // Move and select share one knock.
            ["move"] = felt,
            ["select"] = felt,
            ["beep"] = Soft(0.7f, (659, 0.22f)),
            ["go"] = Soft(0.8f, (1319, 0.5f)),
            ["lap"] = Soft(0.6f, (659, 0.08f), (784, 0.08f), (988, 0.2f)),
            ["finish"] = Soft(0.7f, (523, 0.12f), (659, 0.12f), (784, 0.12f), (1047, 0.5f)),
            ["shift"] = Soft(0.3f, (1175, 0.04f)),
            ["bump"] = Noise(0.12f),
            ["jump"] = Tone((500, 0.035f), (700, 0.035f), (950, 0.05f)),
            ["coin"] = Tone((1320, 0.05f), (1760, 0.09f)),
            ["hit"] = Tone((400, 0.08f), (300, 0.08f), (200, 0.08f), (120, 0.2f)),
            ["throw"] = Tone((180, 0.06f), (140, 0.06f)),
            ["bell"] = Bell(),
        };
    }

    /// <remarks>
    /// Seven blows, 0.22 s apart, alternating strong and weak. Each blow is three
    /// inharmonic partials under an exponential decay; the upper partials die away faster.
    /// </remarks>
    private static byte[] Bell()
    {
        const float duration = 1.8f;
        var frames = (int)(SampleRate * duration);
        var mix = new float[frames];
        for (var hit = 0; hit < 7; hit++)
        {
            // Blow 6 starts at 1.32 s (frame 29,106). Every blow rings to the end of the 1.8 s
            // buffer, so tails overlap and the mix is normalised afterwards.
            var start = (int)(hit * 0.22f * SampleRate); //  one blow every 0.22 s
            var volume = hit % 2 == 0 ? 1f : 0.8f; //  stronger and weaker blow alternate
            for (var frame = start; frame < frames; frame++)
            {
                var time = (frame - start) / (float)SampleRate;
                // exp(-5t): a blow has fallen to about a third (e^-1.1) when the next one lands.
                var fade = MathF.Exp(-time * 5f) * volume;
                mix[frame] += fade * (//  the first partial is the strike the others are measured against
                    MathF.Sin(Tau * 1180f * time) + 
                    0.5f * MathF.Sin(Tau * 2830f * time) * MathF.Exp(-time *4) + 
                    0.25f * MathF.Sin(Tau * 4610f * time) * MathF.Exp(-time * 9));
            }
        }
        return ToEffect(Normalise(mix, 6500));
    }

    /// <remarks>Scales the mix so its loudest sample reaches <paramref name="peak"/>.</remarks>
    private static List<short> Normalise(float[] mix, float peak)
    {
        // Starts just above zero so an all-silent mix does not divide by zero.
        var max = 1e-6f;
        foreach (var v in mix) max = MathF.Max(max, MathF.Abs(v));
        return mix.Select(v => (short)(v / max * peak)).ToList();
    }

    /// <remarks>
    /// A sine with a quieter second harmonic and a fast-decaying fourth, a short attack and a soft fade at the end.
    /// </remarks>
    private static byte[] Soft(float volume, params (float hz, float seconds)[] notes)
    {
        // Total length is the notes plus a 0.08 s tail. "lap" is 0.36 s + 0.08 s, which is 9,702
        // frames.
        var frames = (int)(SampleRate * (notes.Sum(n => n.seconds) + 0.08f));
        var mix = new float[frames];
        var at = 0;
        foreach (var (hz, seconds) in notes)
        {
            // Each note rings 0.08 s past its slot into the next note. Min clips the last note to
            // the buffer.
            var length = Math.Min(frames - at, (int)(SampleRate * (seconds + 0.08f)));
            // Sets the decay to reach e^-4.5, about 1%, by the end of the note's ringing.
            var decay = 4.5f / (seconds + 0.08f);
            for (var frame = 0; frame < length; frame++)
            {
                float time = frame / (float)SampleRate;
                // Linear attack and tail fade, toward zero at both ends of the note.
                float envelope = MathF.Min(1f, time / 0.005f) * MathF.Exp(-time * decay) * MathF.Min(1f, (length - frame) / 220.5f);
                mix[at + frame] += envelope * (
                     MathF.Sin(Tau * hz * time)
                    + 0.22f * MathF.Sin(2 * Tau * hz * time)
                    + 0.08f * MathF.Sin(4 * Tau * hz * time) * MathF.Exp(-time * 40));
            }
            // Advances by the note's own length only, which is what makes the tails overlap.
            at += (int)(SampleRate * seconds);
        }
        return ToEffect(Normalise(mix, 9000 * volume));
    }

    /// <summary>
    /// One felt knock: a 196 Hz tone with a quieter octave above, low-passed, under a smooth
    /// attack, a fast decay and a short release.
    /// </summary>
    private static byte[] Felt()
    {
        // 0.07 s is 1,543 frames.
        var frames = (int)(SampleRate * 0.07f);
        var sample = new float[frames];
        var smooth = 0f;
        // One-pole coefficient: 1 − e^(−2π·1200/22050), about 0.29.
        var alpha = 1f - MathF.Exp(-Tau * 1200f / SampleRate);   // 1200 Hz low-pass: this is a knock, not a tick
        for (var frame = 0; frame < frames; frame++)
        {
            var time = frame / (float)SampleRate;
            // A sine-squared ease over 8 ms at the start and, in the release, over the last 15 ms.
            var attack = MathF.Pow(MathF.Sin(MathF.Min(1f, time / 0.008f) * MathF.PI / 2), 2);
            var release = MathF.Pow(MathF.Sin(MathF.Min(1f, (frames - frame) / (SampleRate * 0.015f)) * MathF.PI / 2), 2);
            var ring = MathF.Sin(Tau * 196 * time) + 0.15f * MathF.Sin(Tau * 392 * time);
            // Moves the filtered value 29% of the way toward the new sample each frame.
            smooth += (ring * attack * MathF.Exp(-time / 0.025f) * release - smooth) * alpha;
            sample[frame] = smooth;
        }
        return ToEffect(Normalise(sample, 2930));
    }

    /// <summary>
    /// Square-wave tones under linear fades.
    /// </summary>
    private static byte[] Tone(params (float hz, float seconds)[] notes)
    {
        var samples = new List<short>();
        foreach (var (hz, seconds) in notes)
        {
            var frames = (int)(SampleRate * seconds);
            for (var frame = 0; frame < frames; frame++)
            {
                // Linear attack and release fades, so no note starts or ends at a nonzero level.
                float fade = MathF.Min(1f, MathF.Min(frame / 200f, (frames - frame) / 400f));
                // Phase restarts at 0 for every note, so each note begins on the high half of the
                // wave.
                float phase = frame * hz / SampleRate % 1f;
                samples.Add((short)((phase < .5f ? 1 : -1) * 5000 * fade));
            }
        }
        return ToEffect(samples);
    }

    private static byte[] Noise(float duration)
    {
        // Pitched down, so it reads as a thud rather than a burst.
        var random = new Random(1);
        var frames = (int)(SampleRate * duration);
        var samples = new List<short>(frames);
        short value = 0;
        for (var frame = 0; frame < frames; frame++)
        {
            // Holding each value for 6 frames is what lowers the pitch of the noise.
            if (frame % 6 == 0)
                value = (short)random.Next(-7000, 7000);
            // Fades linearly to zero by the last frame.
            samples.Add((short)(value * (1 - (float)frame / frames)));
        }

        return ToEffect(samples);
    }

    private static byte[] ToEffect(List<short> samples)
    {
        var bytes = new byte[samples.Count * 2];
        // Two bytes per 16-bit sample.
        Buffer.BlockCopy(samples.ToArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    public void Play(string name, float volume = 1f)
    {
        if (!_sounds.TryGetValue(name, out var sound))
        {
            // Not ready yet is the normal case on the first frames of a run: silence now,
            // the sound the next time rather than waiting for it.
            if (!_samples.IsCompletedSuccessfully || !_samples.Result.TryGetValue(name, out var built)) return;
            // Built on the first Play of each name and cached. A failed build is retried on the
            // next Play.
            try { _sounds[name] = sound = new SoundEffect(built, SampleRate, AudioChannels.Mono); }
            catch (Exception) { return; }  //  no audio device must not cost the game
        }
        // Volume is halved, so the default of 1 plays at 0.5.
        try { sound.Play(volume * 0.5f, 0, 0); }
        catch (Exception) { }
    }
}
