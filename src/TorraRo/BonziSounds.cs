/*
 * Plays short Bonzi noise clips through a pool of four WaveOutput channels. Clips are decoded from
 * embedded WAV resources on first use and then cached. Noise picks a clip name different from the
 * previous pick. Play attenuates world sounds by distance from the main camera, or plays site
 * sounds at the configured volume, on the first idle channel. Tick has to be called regularly so
 * every channel gets polled.
 */
using System;
using System.Collections.Generic;
using EntertainmentPack;
using static EntertainmentPack.WaveAudio;
using UnityEngine;

namespace TorraRo;

public static class BonziSounds
{
    static readonly string[] noises = {
        "bonzi-noise-0000", "bonzi-noise-0001", "bonzi-noise-0002", "bonzi-noise-0003",
        "bonzi-noise-0004", "bonzi-noise-0005", "bonzi-noise-0006", "bonzi-noise-0007",
        "bonzi-noise-0008", "bonzi-noise-0009", "bonzi-noise-0010", "bonzi-noise-0011",
        "bonzi-noise-0012", "bonzi-noise-0013", "bonzi-noise-0014", "bonzi-noise-0015",
        "bonzi-noise-0016", "bonzi-noise-0017", "bonzi-noise-0018", "bonzi-noise-0019",
        "bonzi-noise-0020", "bonzi-noise-0021", "bonzi-noise-chord", "bonzi-noise-snd1",
        "bonzi-noise-snd2"
    };
    /// <summary>
    /// Decoded clips keyed by resource name; nothing here ever removes an entry.
    /// </summary>
    static readonly Dictionary<string, Pcm> cache = new Dictionary<string, Pcm>();
    static readonly WaveOutput[] channels = {
        new WaveOutput(), new WaveOutput(), new WaveOutput(), new WaveOutput()
    };
    /// <summary>
    /// Per channel, the unscaled time at which its current clip finishes; all start at zero, so
    /// every channel begins free.
    /// </summary>
    static readonly float[] available = new float[4];
    /// <summary>
    /// Index of the previous Noise pick, or -1 before the first call.
    /// </summary>
    static int last = -1;
    internal static Pcm Load(string name)
    {
        Pcm result;
        if (cache.TryGetValue(name, out result)) return result;
        // A missing resource throws before anything is cached; Play catches the exception and logs
        // it as a warning.
        using (var stream = typeof(BonziSounds).Assembly
            .GetManifestResourceStream("EntertainmentPack.Audio." + name + ".wav")
            ?? throw new System.IO.InvalidDataException("Missing Bonzi audio: " + name))
        using (var memory = new System.IO.MemoryStream())
        {
            stream.CopyTo(memory);
            result = Decode(memory.ToArray());
            cache[name] = result;
            return result;
        }
    }
    internal static string Noise()
    {
        // Rolls one of 24 values and shifts any roll at or above the previous index up by one, so
        // the previous clip is skipped: with last 5, a roll of 5 becomes 6 and a roll of 4 stays
        // 4.
        var candidate = UnityEngine.Random.Range(0, noises.Length - 1);
        if (candidate >= last && last >= 0) candidate++;
        last = candidate;
        return noises[candidate];
    }
    public static void PlayWorld(Vector3 position) { Play(Noise(), position); }
    internal static void PlaySite() { Play(Noise(), null); }
    internal static void Play(string name, Vector3? position)
    {
        try
        {
            var volume = EntertainmentPack.Plugin.BonziVolume;
            if (position.HasValue)
            {
                if (!Camera.main) return;
                var distance = Vector3.Distance(position.Value, Camera.main.transform.position);
                if (distance > 75f) return;
                // Volume falls with distance: at 24 m it is divided by 3, at 60 m by 6, and past
                // 75 m the sound is skipped entirely.
                volume /= 1f + distance / 12f;
            }
            for (var index = 0; index < channels.Length; index++)
            {
                // Unscaled time keeps channel timing independent of the game's time scale.
                if (Time.unscaledTime < available[index]) continue;
                var sound = Load(name);
                channels[index].Play(sound, volume);
                // The channel stays busy for samples / (rate × channels) seconds, e.g. 88200
                // samples at rate 44100 with 2 channels hold it for 1 second; if all four channels
                // are busy, the sound is dropped.
                available[index] = Time.unscaledTime +
                    (float)sound.Samples.Length / (sound.Rate * sound.Channels);
                break;
            }
        }
        catch (Exception exception)
        {
            Debug.LogWarning("Bonzi sound: " + exception.Message);
        }
    }
    internal static void Tick()
    {
        foreach (var channel in channels) channel.Poll();
    }
}
