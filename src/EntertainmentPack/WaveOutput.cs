/*
 * Plays clips through the Windows waveOut API, one buffer at a time. Play turns float samples into
 * clipped 16-bit samples, pins them and a one-slot header, then prepares and queues that header.
 * Poll or Stop later unprepares it and frees both pins. The device handle, its channel count and
 * rate, and the paused flag outlive each clip, so the device is reopened only when the format
 * changes, and a device opened while paused starts paused.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace EntertainmentPack;

/// <summary>
/// One clip at a time through winmm's waveOut, as 16-bit PCM with the volume applied to the
/// samples. The device opens on the first Play and again when the format changes; a new Play
/// replaces the clip still playing. Poll hands a finished buffer back; Pause holds across Plays.
/// </summary>
internal sealed class WaveOutput : IDisposable
{
    /// <summary>
    /// Pack 1 keeps this at WAVEFORMATEX's 18 bytes, with no padding before Extra, the cbSize
    /// field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct WaveFormat { public ushort Tag, Channels; public int Rate, BytesPerSecond; public ushort BlockAlign, Bits, Extra; }
    [StructLayout(LayoutKind.Sequential)]
    private struct WaveHeader { public IntPtr Data; public uint Length, Recorded; public IntPtr User; public uint Flags, Loops; public IntPtr Next, Reserved; }
    /// <summary>
    /// Done is WHDR_DONE in the header flags; Mapper is WAVE_MAPPER, which lets Windows pick the
    /// output device.
    /// </summary>
    private const uint Done = 1, Mapper = uint.MaxValue;
    private static readonly int headerSize = Marshal.SizeOf<WaveHeader>();
    [DllImport("winmm.dll")] private static extern int waveOutOpen(out IntPtr device, uint id, ref WaveFormat format, IntPtr callback, IntPtr instance, uint flags);
    [DllImport("winmm.dll")] private static extern int waveOutPrepareHeader(IntPtr device, IntPtr header, int size);
    [DllImport("winmm.dll")] private static extern int waveOutUnprepareHeader(IntPtr device, IntPtr header, int size);
    [DllImport("winmm.dll")] private static extern int waveOutWrite(IntPtr device, IntPtr header, int size);
    [DllImport("winmm.dll")] private static extern int waveOutPause(IntPtr device);
    [DllImport("winmm.dll")] private static extern int waveOutRestart(IntPtr device);
    [DllImport("winmm.dll")] private static extern int waveOutReset(IntPtr device);
    [DllImport("winmm.dll")] private static extern int waveOutClose(IntPtr device);

    private IntPtr device;
    private int channels, rate;
    private bool paused;
    // The header and the samples stay pinned from Prepare until Unprepare, while winmm holds them.
    private readonly WaveHeader[] header = new WaveHeader[1];
    private GCHandle headerPin, samplesPin;

    /// <summary>
    /// Zero is MMSYSERR_NOERROR; any other result throws, and fields set before the failing call
    /// keep their values.
    /// </summary>
    private static void Check(int result, string call) { if (result != 0) throw new InvalidOperationException(call + " failed: MMRESULT " + result); }

    public void Play(WaveAudio.Pcm pcm, float volume)
    {
        // The previous buffer must be reset and unprepared before its pins are replaced or the
        // device is closed.
        Stop();
        if (device != IntPtr.Zero && (channels != pcm.Channels || rate != pcm.Rate)) Close();
        if (device == IntPtr.Zero)
        {
            // Tag 1 is WAVE_FORMAT_PCM. For 44100 Hz stereo, BytesPerSecond is 44100×2×2 = 176400
            // and BlockAlign is 4.
            var format = new WaveFormat { Tag = 1, Channels = (ushort)pcm.Channels, Rate = pcm.Rate, BytesPerSecond = pcm.Rate * pcm.Channels * 2, BlockAlign = (ushort)(pcm.Channels * 2), Bits = 16 };
            // With no callback and flags 0, completion is noticed only when Poll reads the header
            // flags.
            Check(waveOutOpen(out device, Mapper, ref format, IntPtr.Zero, IntPtr.Zero, 0), "waveOutOpen"); channels = pcm.Channels; rate = pcm.Rate;
            if (paused) Check(waveOutPause(device), "waveOutPause");
        }
        var samples = new short[pcm.Samples.Length];
        // Volume is applied before the clip to [-1,1]: 0.5 at volume 0.5 gives 0.25×32767 =
        // 8191.75, stored as 8192, while 1.2 at volume 1 clips to 32767.
        for (int i = 0; i < samples.Length; i++) samples[i] = (short)Math.Round(Math.Max(-1f, Math.Min(1f, pcm.Samples[i] * volume)) * 32767);
        samplesPin = GCHandle.Alloc(samples, GCHandleType.Pinned); headerPin = GCHandle.Alloc(header, GCHandleType.Pinned);
        // Length counts bytes, two per sample. Flags start at zero, so Done stays clear until
        // winmm finishes.
        header[0] = new WaveHeader { Data = samplesPin.AddrOfPinnedObject(), Length = (uint)(samples.Length * 2) };
        Check(waveOutPrepareHeader(device, headerPin.AddrOfPinnedObject(), headerSize), "waveOutPrepareHeader");
        Check(waveOutWrite(device, headerPin.AddrOfPinnedObject(), headerSize), "waveOutWrite");
    }

    /// <summary>winmm marks a played buffer WHDR_DONE; Poll then releases it.</summary>
    public void Poll()
    {
        // winmm sets Done from its own thread, so the flag is read with Volatile.Read. IsAllocated
        // makes this a no-op when no clip is queued.
        if (headerPin.IsAllocated && (Volatile.Read(ref header[0].Flags) & Done) != 0) Release();
    }

    public void Pause(bool pause)
    {
        if (pause == paused) return;
        paused = pause;
        // With no device open, only the flag changes, and Play applies it when it opens one.
        if (device != IntPtr.Zero) Check(pause ? waveOutPause(device) : waveOutRestart(device), pause ? "waveOutPause" : "waveOutRestart");
    }

    public void Stop()
    {
        if (!headerPin.IsAllocated) return;
        // The reset ends playback and hands the buffer back, which must happen before it can be
        // unprepared.
        Check(waveOutReset(device), "waveOutReset"); Release();
    }

    private void Release()
    {
        Check(waveOutUnprepareHeader(device, headerPin.AddrOfPinnedObject(), headerSize), "waveOutUnprepareHeader");
        // The pins are freed only after unprepare, because the memory must not move while winmm
        // may still read it.
        headerPin.Free(); samplesPin.Free();
    }

    private void Close()
    {
        if (device == IntPtr.Zero) return;
        // Every caller runs Stop first, so no buffer is still queued when the device closes.
        Check(waveOutClose(device), "waveOutClose"); device = IntPtr.Zero;
    }

    public void Dispose() { Stop(); Close(); }
}
