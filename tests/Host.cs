using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using EntertainmentPack;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game loads the plug-in once per process and plays many runs, so the tests do the same: one start, a fresh run
// per test.
static class Host
{
    static bool started;
    public static RoR2.CharacterBody Run(int players = 1)
    {
        if (!started) { Game.Start(typeof(Plugin)); started = true; }
        Game.StartRun(players);
        return Game.Players[0].master.GetBody();
    }
    // A tap of the first player's Rewired button: 5 interact, 6 equipment, 7 to 10 the skills.
    public static void Press(int button, int frames = 2) { var input = Game.Players[0].networkUser.localUser.inputPlayer; Game.HoldButton(input, button, true); Game.Frame(frames); Game.HoldButton(input, button, false); Game.Frame(frames); }
    // Clicks the nth drawn text equal to the given one, else the first that contains it.
    public static void Click(string text, int nth = 0) { var t = Game.Screen.Texts.Where(t => !t.Clipped && t.Value == text).ElementAtOrDefault(nth) ?? Game.Screen.Find(text) ?? throw new Exception("Not drawn: " + text); Game.Click(t.Center.x, t.Center.y); Game.Frame(2); }
    // The player carries the Portable Computer and opens the browser with the equipment button.
    public static RoR2.CharacterBody Browse(int players = 1) { var body = Run(players); body.inventory.SetEquipmentIndex(PortableComputer.Definition.equipmentIndex); Press(6); return body; }
    // The stage's shrine spawns, then the player walks up to it and presses interact.
    public static ComputerShrine WalkToShrine(RoR2.CharacterBody body)
    {
        Game.Frame(150);
        var shrine = UnityEngine.Object.FindObjectsOfType<ComputerShrine>().Single();
        var way = shrine.transform.position - body.footPosition; way.y = 0;
        body.inputBank.moveVector = way.normalized; Game.Frame(UnityEngine.Mathf.CeilToInt((way.magnitude - 2) / body.moveSpeed * 60)); body.inputBank.moveVector = UnityEngine.Vector3.zero; Game.Frame(10);
        Press(5);
        return shrine;
    }
}

// A second copy of the plug-in and the stand-in in a load context of its own: another process's worth of statics,
// for a start and teardown of its own or for a remote peer.
sealed class Peer : AssemblyLoadContext
{
    public Peer() : base(true) { }
    protected override Assembly Load(AssemblyName name) => name.Name is "StandIn" or "EntertainmentPack" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    public Type Type(string name) => new[] { "StandIn", "EntertainmentPack" }.Select(a => LoadFromAssemblyName(new AssemblyName(a)).GetType(name)).First(t => t != null);
    public object Call(string type, string method, params object[] args) => Type(type).GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
    public object Get(string type, string member) { var t = Type(type); const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static; return t.GetField(member, all)?.GetValue(null) ?? t.GetProperty(member, all)?.GetValue(null); }
}
