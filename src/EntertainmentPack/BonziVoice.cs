/*
 * Plays the shop keeper's voice while an ArcadeActor shop is open, using WaveOutput players fed
 * with PCM decoded from embedded WAV resources. Tick is called from outside with the current actor
 * and a blocked flag. It resets its state on each new visit, round or shop revision. It then stays
 * silent, speaks one chosen line once, or, for keeper 2, keeps three channels cutting between
 * random fragments. Any exception switches the component off for good, and the shop keeps working.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace EntertainmentPack
{
    internal sealed class BonziVoice : MonoBehaviour
    {
        private WaveOutput output;
        /// <summary>
        /// Stays -1 until a line is chosen. Message clamps it to 0 so it still returns a line
        /// before that.
        /// </summary>
        private int selected = -1;
        private ArcadeActor visit;
        private readonly DialogueDeck dialogue =
                new DialogueDeck(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
        private uint round, shopRevision;
        private bool spoken, failed;
        private readonly Dictionary<string, WaveAudio.Pcm> clips = new Dictionary<string, WaveAudio.Pcm>();
        private readonly WaveOutput[] corrupt = { new WaveOutput(), new WaveOutput(), new WaveOutput() };
        /// <summary>
        /// For each glitch channel, the unscaled time at which it may cut next.
        /// </summary>
        private readonly float[] nextCut = new float[3];
        private readonly System.Random glitch = new System.Random(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
        internal string Message { get { return BonziLines.At(Math.Max(0, selected)).Text; } }

        internal void Tick(ArcadeActor actor, bool blocked)
        {
            // Once any step has thrown, audio stays off for the rest of this component's lifetime.
            if (failed) return;
            try
            {
                if (output != null) output.Poll();
                foreach (WaveOutput voice in corrupt) voice.Poll();
                if (!actor || !actor.IsShop || !actor.Body.healthComponent.alive) { Stop(); visit = null; return; }
                if (visit != actor || round != actor.Round || shopRevision != actor.ShopRevision)
                {
                    Stop(); visit = actor; round = actor.Round; shopRevision = actor.ShopRevision; spoken = false;
                    if (actor.ShopKeeper == 1) selected = BonziLines.Choose(glitch, selected);
                    // Staggers the first cuts: channel 0 is due now, channel 1 after 0.065 s and
                    // channel 2 after 0.13 s.
                    for (int index = 0; index < nextCut.Length; index++) nextCut[index] = Time.unscaledTime + index * 0.065f;
                }
                if (actor.ShopKeeper == 0) { Stop(); return; }
                if (actor.ShopKeeper == 2)
                {
                    bool suppress = blocked || actor.Phase != ArcadePhase.Browser;
                    for (int index = 0; index < corrupt.Length; index++)
                    {
                        corrupt[index].Pause(suppress);
                        if (suppress || Time.unscaledTime < nextCut[index]) continue;
                        // Each due channel has an 18% chance to go quiet. Otherwise it plays a
                        // fragment of a random line at 35% of the volume. Its next cut then falls
                        // 0.06 to 0.44 s later.
                        if (glitch.NextDouble() < 0.18) corrupt[index].Stop();
                        else corrupt[index].Play(WaveAudio.GlitchFragment(Load(glitch.Next(BonziLines.Count)), glitch), Plugin.BonziVolume * 0.35f);
                        nextCut[index] = Time.unscaledTime + 0.06f + (float)glitch.NextDouble() * 0.38f;
                    }
                    return;
                }
                if (actor.Phase != ArcadePhase.Browser) return;
                // The line plays once per visit. After that it only pauses and resumes as the
                // blocked flag changes.
                if (spoken) { if (output != null) output.Pause(blocked); return; }
                if (blocked) return;
                var line = BonziLines.At(selected);
                var pcm = Load(selected);
                if (output == null) output = new WaveOutput();
                output.Play(pcm, Plugin.BonziVolume); spoken = true;
                Debug.Log("Micro-gamer: playing bundled Bonzi line through local waveOut: " + line.Resource);
            }
            catch (Exception exc)
            {
                failed = true;
                Debug.LogWarning("Micro-gamer: local Bonzi audio unavailable; shop remains usable. " + exc.Message);
                try { Stop(); } catch (Exception stop) { Debug.LogWarning("Micro-gamer audio cleanup: " + stop.Message); }
            }
        }

        private WaveAudio.Pcm Load(int index)
        {
            var line = BonziLines.At(index);
            WaveAudio.Pcm pcm;
            // Decoded clips are cached by resource name, so each WAV is read and decoded only
            // once. A missing resource throws, and Tick turns that into the failed state.
            if (clips.TryGetValue(line.Resource, out pcm)) return pcm;
            using (var raw = Assembly.GetExecutingAssembly().GetManifestResourceStream("EntertainmentPack.Audio." + line.Resource + ".wav")
                ?? throw new InvalidDataException("Bundled Bonzi line is missing: " + line.Resource))
            using (var copy = new MemoryStream())
            {
                raw.CopyTo(copy);
                pcm = WaveAudio.Decode(copy.ToArray());
                clips[line.Resource] = pcm;
                return pcm;
            }
        }

        private void Stop()
        {
            Exception failure = null;
            try { if (output != null) output.Stop(); } catch (Exception exc) { failure = exc; }
            // Every output is stopped even if one of them throws. The first failure is rethrown
            // after all have been tried.
            foreach (WaveOutput voice in corrupt) try { voice.Stop(); } catch (Exception exc) { if (failure == null) failure = exc; }
            if (failure != null) throw failure;
        }

        private void OnDestroy()
        {
            try { Stop(); } catch (Exception exc) { Debug.LogWarning("Micro-gamer audio cleanup: " + exc.Message); }
        }
    }
}
