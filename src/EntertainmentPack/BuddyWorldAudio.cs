/*
 * Plays occasional voice clips from a nearby actor, panned and attenuated by its position relative
 * to the main camera, and plays cue sounds when errand state changes. Offer starts a clip only
 * after the previous clip's wait has passed. Tick must run regularly to pump sound loading and
 * output polling. It stops playback once the run ends, the source is gone, or the source is over
 * 75 units away. Any exception sets failed, which silences both Offer and Tick; Clear does not
 * reset it.
 */
using TorraRo;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EntertainmentPack;

internal static class BuddyWorldAudio
{
	private static readonly WaveOutput output = new();
	private static readonly Dictionary<int, WaveAudio.Pcm> clips = [];
	private static readonly DialogueDeck deck = new(Guid.NewGuid().GetHashCode());
	private static BonziErrandActor source;
	/// <summary>
	/// Unscaled time before which Offer starts no new clip.
	/// </summary>
	private static float next;
	private static bool failed;
	/// <summary>
	/// 0 idle, 1 timer running, 2 completed, 3 failed.
	/// </summary>
	private static int phase;

	internal static void Clear()
	{
		try { output.Stop(); } catch (Exception) { }
		source = null!;
		next = 0;
		phase = 0;
	}

	internal static void Event(string name, float seconds)
	{
		// Shadows the field: positive seconds map to 1, the two end messages to 2 and 3, and
		// anything else to 0.
		var next = seconds > 0 ? 1 : name == "ERRAND COMPLETE" ? 2 : name == "ERRAND FAILED" ? 3 : 0;
		if (next == phase) return;
		if (next == 1) Windows98Assets.Sound("WI_SYSTE");
		else if (next == 2) Windows98Assets.Sound("WI_NMAIL");
		else if (next == 3 || next == 0 && phase == 1) Windows98Assets.Sound("WI_CRITI");
		phase = next;
	}

	internal static void Offer(BonziErrandActor actor, bool corrupted)
	{
		if (failed || !Camera.main || Time.unscaledTime < next || Time.timeScale == 0 || !Application.isFocused || ComputerTerminals.Local) return;
		// Actors more than 55 units from the camera are not voiced.
		var delta = actor.transform.position - Camera.main.transform.position; var distance = delta.magnitude; if (distance > 55) return;
		try
		{
			var pcm = BonziSounds.Load(UnityEngine.Random.value < .5f ? BonziSounds.Noise() : BonziLines.At(BonziLines.Choose(new System.Random(), -1)).Resource);
			if (corrupted) pcm = WaveAudio.GlitchFragment(pcm, new System.Random());
			// The pan runs from -1 (left) to 1 (right). A positive pan quiets the left channel and
			// a negative one quiets the right, so pan 0.5 gives left 0.5 and right 1.
			var pan = Mathf.Clamp(Vector3.Dot(Camera.main.transform.right, delta.normalized), -1, 1);
			var stereo = new float[pcm.Samples.Length / pcm.Channels * 2];
			for (var i = 0; i < stereo.Length / 2; i++)
			{
				// Stereo sources are averaged to mono before panning.
				var mono = pcm.Channels == 1 ? pcm.Samples[i] : (pcm.Samples[i * 2] + pcm.Samples[i * 2 + 1]) * .5f;
				stereo[i * 2] = mono * (1 - Mathf.Max(0, pan)); stereo[i * 2 + 1] = mono * (1 + Mathf.Min(0, pan));
			}
			// Volume falls with distance, so an actor 24 units away plays at a third of the
			// setting.
			output.Play(new WaveAudio.Pcm(stereo, 2, pcm.Rate), Plugin.BonziVolume / (1 + distance / 12));
			source = actor;
			// The next clip waits for this clip's length plus 4 seconds.
			next = Time.unscaledTime + stereo.Length / (2f * pcm.Rate) + 4;
		}
		catch (Exception error) { failed = true; Debug.LogWarning("Bonzi positional voice: " + error.Message); }
	}

	internal static void Tick()
	{
		if (failed) return;
		try
		{
			BonziSounds.Tick();
			output.Poll();
			// 5625 is 75 squared, so playback stops beyond 75 units. Otherwise it pauses while the
			// game is paused, unfocused, or a terminal is open.
			if (!RunActive() || !source || !Camera.main || (source.transform.position - Camera.main.transform.position).sqrMagnitude > 5625f) { output.Stop(); source = null!; }
			else output.Pause(Time.timeScale == 0 || !Application.isFocused || ComputerTerminals.Local);
		}
		catch (Exception error) { failed = true; Debug.LogWarning("Bonzi world audio: " + error.Message); }
	}

	private static bool RunActive() => Run.instance;
}
