/*
 * Plays named WAV sounds embedded in the assembly, decoding each once into a cache and rotating
 * through four WaveOutput instances so up to four sounds can play at once. Update polls every
 * output each frame. The first exception from playing or polling sets failed, which silences the
 * component for the rest of its life; OnDestroy disposes the outputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EntertainmentPack;
using UnityEngine;

namespace TorraRo;

/// <summary>
/// Plays embedded Windows 98 sounds over a small pool of wave outputs.
/// </summary>
internal sealed class Windows98Audio : MonoBehaviour
{
    private readonly WaveOutput[] outputs =
    {
        new WaveOutput(), new WaveOutput(), new WaveOutput(), new WaveOutput()
    };
    private readonly Dictionary<string, WaveAudio.Pcm> clips = new Dictionary<string, WaveAudio.Pcm>();
    private int channel;
    private bool failed;
    private float nextClick;

    internal void Play(string name)
    {
        if (failed)
        {
            return;
        }
        // Menu clicks are throttled to one per 0.04 seconds of unscaled time, so rapid repeats are
        // dropped.
        if (name == "WI_MENUC" && Time.unscaledTime < nextClick)
        {
            return;
        }
        if (name == "WI_MENUC")
        {
            nextClick = Time.unscaledTime + 0.04f;
        }
        try
        {
            if (!clips.TryGetValue(name, out WaveAudio.Pcm pcm))
            {
                using Stream stream = typeof(Windows98Audio).Assembly
                    .GetManifestResourceStream("Talvaza.Win98." + name + ".wav");
                // A missing resource returns quietly without setting failed and is not cached, so
                // it is looked up again next time.
                if (stream == null)
                {
                    return;
                }
                using var open = new MemoryStream();
                stream.CopyTo(open);
                pcm = WaveAudio.Decode(open.ToArray());
                clips[name] = pcm;
            }
            // Round-robin over the pool: the fifth sound reuses the first output.
            outputs[channel++ % outputs.Length].Play(pcm, 0.45f);
        }
        catch (Exception error)
        {
            failed = true;
            Debug.LogWarning("Windows 98 sounds: " + error.Message);
        }
    }

    private void Update()
    {
        if (failed)
        {
            return;
        }
        try
        {
            foreach (WaveOutput output in outputs)
            {
                output.Poll();
            }
        }
        catch (Exception)
        {
            failed = true;
        }
    }

    private void OnDestroy()
    {
        foreach (WaveOutput output in outputs)
        {
            output.Dispose();
        }
    }
}
