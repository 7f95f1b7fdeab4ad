using System;
using System.IO;
using UnityEngine;

namespace HUDAddons;

// The plug-in's five sounds. Each has a built-in default synthesized at run time, so the mod ships no audio assets
// (Hud builds its textures the same way). A WAV of the same name in Plugin.SoundFolder (death.wav, boss.wav,
// lowhealth.wav, hunger.wav, waypoint.wav) replaces its default. The WAV reader is the plug-in's own, because the
// engine only loads audio files through its asset pipeline or a web request.
internal static class Sounds
{
    public static AudioClip Death, Boss, LowHealth, Hunger, Waypoint;

    private static AudioSource _source;
    private const int Rate = 44100;

    public static void Init(GameObject host)
    {
        _source = host.AddComponent<AudioSource>();
        _source.playOnAwake = false;
        // 2D: the same loudness wherever the camera is.
        _source.spatialBlend = 0f;
        Reload();
    }

    /// <summary>
    /// Reads the folder again. The defaults are rebuilt too, so a file taken away brings its default back. Replaced
    /// clips are left to the engine's unused-asset unloading, so a sound that is still playing is not cut off.
    /// </summary>
    public static void Reload()
    {
        Death = Load("death", MakeDeath);
        Boss = Load("boss", MakeBoss);
        LowHealth = Load("lowhealth", MakeHeartbeat);
        Hunger = Load("hunger", MakeBeep);
        Waypoint = Load("waypoint", MakePing);
    }

    /// Plays the clip once at volume × the SoundVolume setting. Several shots may overlap.
    public static void Play(AudioClip clip, float volume)
    {
        // Also covers a call before Init, or after the plug-in's object was destroyed.
        if (clip == null || _source == null) return;
        _source.PlayOneShot(clip, volume * Plugin.SoundVolume.Value);
    }

    private static AudioClip Load(string name, Func<AudioClip> builtIn)
    {
        string file = name + ".wav";
        // SoundFolder is null only if Init runs before Plugin.Awake has set it.
        string path = Plugin.SoundFolder == null ? null : Path.Combine(Plugin.SoundFolder, file);
        if (path != null && File.Exists(path))
        {
            try
            {
                AudioClip clip = ReadWav(file, File.ReadAllBytes(path));
                Plugin.LogSource.LogInfo("Custom sound loaded: " + file);
                return clip;
            }
            catch (Exception ex)
            {
                Plugin.LogSource.LogWarning($"Could not read {file} ({ex.Message}); the built-in sound is used instead.");
            }
        }
        return builtIn();
    }

    // ------------------------------------------------------------------ WAV reading

    /// RIFF/WAVE with integer PCM: 8, 16, 24 or 32-bit, mono or stereo, any sample rate. Anything else throws
    /// InvalidDataException with the reason, which Load puts in its warning.
    private static AudioClip ReadWav(string name, byte[] b)
    {
        if (b.Length < 12 || Tag(b, 0) != "RIFF" || Tag(b, 8) != "WAVE")
            throw new InvalidDataException("not a RIFF/WAVE file");
        int format = 0, channels = 0, rate = 0, bits = 0, dataPos = -1, dataLen = 0;
        // Chunks are walked in order: unknown ones (LIST, fact, cue ...) are skipped, and an odd-sized chunk is
        // followed by one pad byte. A size running past the end (a file cut short, or a writer that never filled it
        // in) is clamped to what is there.
        for (int pos = 12; pos + 8 <= b.Length;)
        {
            int size = (int)Math.Min(U32(b, pos + 4), (uint)(b.Length - pos - 8));
            int body = pos + 8;
            if (Tag(b, pos) == "fmt " && size >= 16)
            {
                format = U16(b, body);
                channels = U16(b, body + 2);
                rate = (int)U32(b, body + 4);
                bits = U16(b, body + 14);
                // WAVE_FORMAT_EXTENSIBLE keeps the real format in the first two bytes of its sub-format GUID.
                if (format == 0xFFFE && size >= 26) format = U16(b, body + 24);
            }
            else if (Tag(b, pos) == "data" && dataPos < 0)
            {
                dataPos = body;
                dataLen = size;
            }
            pos = body + size + (size & 1);
        }
        if (format != 1) throw new InvalidDataException(format == 0 ? "no fmt chunk" : "not PCM (format " + format + ")");
        if (channels < 1 || channels > 2) throw new InvalidDataException(channels + " channels");
        if (bits != 8 && bits != 16 && bits != 24 && bits != 32) throw new InvalidDataException(bits + "-bit samples");
        if (rate <= 0) throw new InvalidDataException("sample rate " + rate);
        int bytes = bits / 8;
        int frames = dataPos < 0 ? 0 : dataLen / (bytes * channels);
        if (frames == 0) throw new InvalidDataException("no samples");

        // Samples are interleaved left, right for stereo, which is the order SetData takes them in.
        var data = new float[frames * channels];
        for (int i = 0, p = dataPos; i < data.Length; i++, p += bytes)
            data[i] = bits switch
            {
                8 => (b[p] - 128) / 128f,                                                  // 8-bit is unsigned
                16 => (short)(b[p] | b[p + 1] << 8) / 32768f,
                24 => ((b[p] | b[p + 1] << 8 | b[p + 2] << 16) << 8 >> 8) / 8388608f,     // shifts sign-extend
                _ => (b[p] | b[p + 1] << 8 | b[p + 2] << 16 | b[p + 3] << 24) / 2147483648f,
            };
        AudioClip clip = AudioClip.Create(name, frames, channels, rate, false);
        clip.SetData(data, 0);
        return clip;
    }

    private static string Tag(byte[] b, int i) => new string(new[] { (char)b[i], (char)b[i + 1], (char)b[i + 2], (char)b[i + 3] });

    // WAV is little-endian on every platform, so the bytes are put together by hand.
    private static int U16(byte[] b, int i) => b[i] | b[i + 1] << 8;

    private static uint U32(byte[] b, int i) => (uint)(b[i] | b[i + 1] << 8 | b[i + 2] << 16 | b[i + 3] << 24);

    // ------------------------------------------------------------------ built-in sounds

    /// A mono clip of the given length from a wave function of time in seconds.
    private static AudioClip Synth(string name, float seconds, Func<float, float> wave)
    {
        int n = Mathf.RoundToInt(seconds * Rate);
        var data = new float[n];
        for (int i = 0; i < n; i++)
            data[i] = Mathf.Clamp(wave((float)i / Rate), -1f, 1f);
        AudioClip clip = AudioClip.Create(name, n, 1, Rate, false);
        clip.SetData(data, 0);
        return clip;
    }

    private static float Sine(float hz, float t) => Mathf.Sin(2f * Mathf.PI * hz * t);

    /// Struck envelope: a 5 ms attack, so the start does not click, then an exponential decay. Zero before t = 0.
    private static float Hit(float t, float decay) => t < 0f ? 0f : Mathf.Min(1f, t * 200f) * (float)Math.Exp(-t * decay);

    /// Two low thumps, "lub-dub". The second harmonic keeps it audible on small speakers.
    private static AudioClip MakeHeartbeat() => Synth("lowhealth", 0.65f, t =>
        0.8f * Hit(t, 14f) * (Sine(58f, t) + 0.4f * Sine(116f, t))
        + 0.6f * Hit(t - 0.26f, 16f) * (Sine(48f, t) + 0.4f * Sine(96f, t)));

    /// Two short soft beeps, the second lower. Each is a sine with a flat top and 10 ms ramps.
    private static AudioClip MakeBeep() => Synth("hunger", 0.34f, t =>
    {
        float local = t < 0.17f ? t : t - 0.19f;
        if (local < 0f || local > 0.13f) return 0f;
        float ramp = Mathf.Min(1f, Mathf.Min(local, 0.13f - local) * 100f);
        return 0.45f * ramp * Sine(t < 0.17f ? 660f : 495f, t);
    });

    /// Two low blasts of a tritone chord, driven into tanh for grit. Each fades out by 0.45 s, before the next
    /// starts at 0.55 s.
    private static AudioClip MakeBoss() => Synth("boss", 1.05f, t =>
    {
        float local = t < 0.5f ? t : t - 0.55f;
        float env = local < 0f ? 0f : Mathf.Min(1f, local * 60f) * (float)Math.Exp(-local * 3f) * Mathf.Clamp01((0.45f - local) * 20f);
        float chord = Sine(98f, t) + Sine(138.6f, t) + 0.5f * Sine(196f, t);
        return 0.7f * env * (float)Math.Tanh(2f * chord);
    });

    /// A falling glide with a slight vibrato. f(t) = 520·e^(-t) Hz, so the phase is 520·(1 - e^(-t)) cycles;
    /// it ends near 140 Hz.
    private static AudioClip MakeDeath() => Synth("death", 1.3f, t =>
    {
        float cycles = 520f * (1f - (float)Math.Exp(-t)) + 0.15f * Mathf.Sin(2f * Mathf.PI * 5f * t);
        float phase = 2f * Mathf.PI * cycles;
        // The last 0.1 s fades to silence, so the clip does not end on a click.
        return 0.6f * Hit(t, 1.8f) * Mathf.Clamp01((1.3f - t) * 10f) * (Mathf.Sin(phase) + 0.3f * Mathf.Sin(2f * phase));
    });

    /// A short bright ping with a quiet octave above.
    private static AudioClip MakePing() => Synth("waypoint", 0.3f, t => 0.5f * Hit(t, 16f) * (Sine(1320f, t) + 0.25f * Sine(2640f, t)));
}
