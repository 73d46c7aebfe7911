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
