using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using EntertainmentPack;
using StandIn;
using UnityEngine;
using Xunit;

// J27: the shop voice, the Windows 98 interface sounds and Bonzi's world sounds, as the winmm stand-in wrote them. The
// placeholder clips are silence (8000 Hz mono: 400 frames for a Windows 98 sound, 800 for a Bonzi clip), so each
// sound is told by its format, length and count.
public class SoundTests
{
    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
    static string device; static int heard;
    // Points the winmm stand-in at a fresh folder for this process (it reads the native environment at each write), and
    // hears only what plays from now on.
    internal static void Listen() { if (device == null) setenv("STANDIN_AUDIO_DIR", device = Path.Combine(Path.GetTempPath(), "waveout-" + Guid.NewGuid().ToString("N")), 1); Played(); }
    // Each buffer played since the last call, as (channels, frames) read from the WAV the device wrote.
    internal static (int Channels, int Frames)[] Played()
    {
        var files = Directory.Exists(device) ? Directory.GetFiles(device).OrderBy(f => f).ToArray() : new string[0];
        var played = files.Skip(heard).Select(File.ReadAllBytes).Select(b => ((int)BitConverter.ToUInt16(b, 22), BitConverter.ToInt32(b, 40) / 2 / BitConverter.ToUInt16(b, 22))).ToArray();
        heard = files.Length; return played;
    }
    static void Click(string text) { var t = Game.Screen.Texts.First(t => t.Value.StartsWith(text)); Game.Click(t.Center.x, t.Center.y); Game.Frame(); }
    // The next UnityEngine.Random.value (the shop keeper's roll) passes the test.
    static void NextRoll(Func<float, bool> test) { var seed = Enumerable.Range(0, 100000).First(s => { UnityEngine.Random.InitState(s); return test(UnityEngine.Random.value); }); UnityEngine.Random.InitState(seed); }

    [Fact]
    public void ShopVoiceInterfaceAndErrandSoundsReachTheDevice()
    {
        Listen();
        var log = new StringWriter(); var console = Console.Out; Console.SetOut(log);
        try
        {
            var body = Host.Run(); var user = Game.Players[0].networkUser; user.lunarCoins = 1;
            body.inventory.SetEquipmentIndex(PortableComputer.Definition.equipmentIndex);
            Game.HoldButton(user.localUser.inputPlayer, 6, true); Game.Frame(); Game.HoldButton(user.localUser.inputPlayer, 6, false); Game.Frame();
            Assert.Equal(new[] { (1, 400) }, Played());
            NextRoll(v => v >= .01f); Click("Bonzi Online"); Game.Frame();
            // The click, the site's noise and the keeper's line.
            Assert.Equal(new[] { (1, 400), (1, 800), (1, 800) }, Played());
            var line = Enumerable.Range(0, BonziLines.Count).Select(BonziLines.At).Single(l => log.ToString().Contains("through local waveOut: " + l.Resource + "\n"));
            Assert.NotNull(Game.Screen.Find(line.Text));
            Game.Frame(60); Assert.Empty(Played());
            // REFRESH rolls the keeper again: the corrupted one speaks in glitch fragments of 640 to 800 frames.
            NextRoll(v => v < .01f); Click("REFRESH"); Game.Frame(60);
            Assert.Equal(2, ComputerTerminals.Local.ShopKeeper);
            Assert.Null(Game.Screen.Find(line.Text));
            var glitch = Played();
            Assert.Equal((1, 400), glitch[0]);
            Assert.True(glitch.Length >= 4 && glitch.Skip(1).All(p => p.Channels == 1 && p.Frames is >= 640 and <= 800));
            Assert.Single(log.ToString().Split("through local waveOut").Skip(1));
            // Starting an errand chimes with the click; closing plays WI_MINIM with the click.
            Click("START ERRAND"); Game.Frame(3);
            Assert.Equal(2, Played().Count(p => p == (1, 400)));
            Click("X");
            Assert.Equal(2, Played().Count(p => p == (1, 400)));
            Assert.False(TorraRo.Talvaza.IsBrowsing(body));
            // The player walks up to the errand's Bonzi: it talks in stereo, panned to where it stands.
            var bonzi = UnityEngine.Object.FindObjectsOfType<BonziErrandActor>().First();
            body.transform.position = bonzi.transform.position + Vector3.right * 6;
            Game.Frame(30);
            Assert.Contains(Played(), p => p.Channels == 2 && p.Frames is >= 640 and <= 800);
        }
        finally { Console.SetOut(console); }
    }
}
