using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using EntertainmentPack;
using RoR2;
using StandIn;
using TorraRo;
using UnityEngine;
using Xunit;

// J28: a second player on a remote client. The Peer is the client's process (its own plug-in and stand-in); the host
// is the server with its own player, and the two exchange only bytes over the stand-in's UNet.
public class RemoteTests
{
    static string Dir(string kind) => Path.Combine(Application.persistentDataPath, "MicroGamer", kind);
    // The client's profile files (the .account and .buddy named by the profile's hash).
    static void Forget(string profile)
    {
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(profile)));
        foreach (var dir in new[] { Dir("Bank"), Dir("Bonzi") }) if (Directory.Exists(dir))
            foreach (var file in Directory.GetFiles(dir).Where(f => Path.GetFileName(f).StartsWith(hash, StringComparison.OrdinalIgnoreCase))) File.Delete(file);
    }
    // A collection part as the builder draws it: a template that fits, on the secondary skill and the player itself.
    static BuddyPart Part(BuddyPartKind kind, int mechanic)
    {
        for (int seed = 0; ; seed++)
        {
            var part = new BuddyPart { Id = Guid.NewGuid().ToString("N"), Kind = kind, Mechanic = mechanic, Seed = seed, Permanent = true, CSV = BuddyRules.TriggerCSV((PinkTrigger)mechanic) };
            if (kind == BuddyPartKind.Trigger) return part;
            var template = BuddyRules.Template(part);
            if (template.Skill != PinkSkill.Secondary || template.Target != PinkTarget.Self) continue;
            part.CSV = (kind == BuddyPartKind.Negative ? -1 : 1) * Math.Max(1, Math.Min(50, (int)Math.Ceiling(Math.Abs(PinkRecipes.Cost(template))))); return part;
        }
    }

    [Fact]
    public void RemotePlayerBrowsesBanksBuildsAndSyncsPinkItemsThroughTheServer()
    {
        Forget("Remote");
        new BuddyStore(Dir("Bonzi")).Merge("Remote", new[] { Part(BuddyPartKind.Trigger, (int)PinkTrigger.SkillRecharge), Part(BuddyPartKind.Effect, (int)PinkEffect.Armor), Part(BuddyPartKind.Negative, (int)PinkNegative.SkillCharge) });
        var accounts = new BankStore(Dir("Bank")); accounts.Save("Remote", 40);
        var hostBody = Host.Run();
        var peer = new Peer();
        try
        {
            peer.Call("StandIn.Game", "Start", new object[] { new[] { peer.Type("EntertainmentPack.Plugin") } });
            string key = Guid.NewGuid().ToString("N");
            peer.Call("StandIn.Game", "JoinRun", key, "Remote");
            var master = Game.AcceptPlayer(key);
            master.inventory.SetEquipmentIndex(PortableComputer.Definition.equipmentIndex); master.money = 1000;
            Assert.True(Talvaza.OpenBrowser(hostBody));
            void Frames(int n) { for (int i = 0; i < n; i++) { Game.Frame(); peer.Call("StandIn.Game", "Frame", 1); } }
            dynamic Find(string start, int index = 0) { foreach (dynamic t in ((dynamic)peer.Get("StandIn.Game", "Screen")).Texts) if (!t.Clipped && ((string)t.Value).StartsWith(start) && index-- == 0) return t; return null; }
            void Until(Func<bool> done, string what) { for (int i = 0; i < 300 && !done(); i++) Frames(1); Assert.True(done(), what); }
            void Wait(string start) => Until(() => Find(start) != null, start);
            void Click(string start, int index = 0) { Wait(start); var c = Find(start, index).Center; peer.Call("StandIn.Game", "Click", (float)c.x, (float)c.y, 0); Frames(3); }
            Frames(2);
            dynamic user = ((IList)peer.Get("RoR2.NetworkUser", "readOnlyLocalPlayersList"))[0], body = user.GetCurrentBody();
            void Press(int button) { peer.Call("StandIn.Game", "HoldButton", user.localUser.inputPlayer, button, true); Frames(2); peer.Call("StandIn.Game", "HoldButton", user.localUser.inputPlayer, button, false); }
            Assert.Equal(master.GetBody().netId.Value, (uint)body.netId.Value);
            Assert.True((bool)body.hasAuthority);

            // The client's equipment command reaches the server, which opens the browser and snapshots it to the client.
            Press(6);
            Wait("PORTABLE COMPUTER"); Wait("GOLD $1000");
            Assert.True(Talvaza.IsBrowsing(master.GetBody()));
            // A click naming the host player's body is refused: that connection does not own it.
            var hostActor = ComputerTerminals.Resolve(hostBody.gameObject);
            dynamic forged = Activator.CreateInstance(peer.Type("EntertainmentPack.TileClick"));
            forged.BodyId = (dynamic)Activator.CreateInstance(peer.Type("UnityEngine.Networking.NetworkInstanceId"), hostBody.netId.Value);
            forged.Round = hostActor.Round; forged.Tile = -11;
            ((dynamic)peer.Get("UnityEngine.Networking.NetworkManager", "singleton")).client.Send((short)29123, forged);
            Frames(5);
            Assert.Equal(ArcadePhase.Browser, hostActor.Phase);

            // The bank: the client's own .account is loaded and saved through the server's off-shore transfer.
            Click("Aurelionite Bank"); Click("OFF-SHORE"); Wait("$40");
            Click("DEPOSIT", 1); Wait("$41"); Wait("TRANSFER COMPLETE");
            Assert.Equal(41u, accounts.Load("Remote"));
            Click(">"); Wait("DEBIT $900");
            // A market tile: the server checks the connection and gives the item.
            Click("HOME"); Click("ebayzaar"); Click("BUY AN ITEM"); Click("BUY 1", 1);
            Until(() => master.inventory.itemAcquisitionOrder.Count == 1, "the bought item");
            // Site and Bonzi snapshots; the builder works from the client's own .buddy file.
            Click("HOME"); Click("Riskipedia"); Wait("YOUR CURRENT RUN / LIVE COMBAT REPORT");
            Click("HOME"); Click("Bonzi Online"); Wait("OWNED ASSETS / 3");
            Click("TRIGGER / "); Click("EFFECT / "); Click("NEGATIVE EFFECT / "); Click("TRIGGER: "); Click("TRIGGER / ");
            Click("BUILD PINK ITEM"); Wait("CUSTOM PINK ITEM BUILT");
            var roll = master.inventory.itemAcquisitionOrder.Select(PinkCatalog.Roll).Single(r => r != null);
            Assert.Equal(roll.Name, (string)((dynamic)peer.Get("EntertainmentPack.PinkItems", "Registry")).Find(roll.Id).Name);
            // A digital selection reaches the client.
            Assert.True(DigitalProjectiles.Select(master, DigitalWeaponKind.Toolbar, "toolbar.galaxy"));
            Frames(2);
            Assert.Equal("toolbar.galaxy", (string)((dynamic)peer.Type("TorraRo.DigitalProjectiles").GetMethod("Get").Invoke(null, new object[] { user.master, Enum.ToObject(peer.Type("EntertainmentPack.DigitalWeaponKind"), 1) })).Id);

            // The close button's click, from the owner, is accepted.
            Click("X"); Frames(5);
            Assert.False(Talvaza.IsBrowsing(master.GetBody()));
            Assert.Null(Find("PORTABLE COMPUTER"));
            // Three secondary recharges: the client's skill commands and recharge notices fire the built item on the
            // server, whose runtime snapshot (100 armor) and skill change (a charge lost) reach the client.
            dynamic secondary = body.skillLocator.secondary;
            for (int i = 0; i < 3; i++) { Press(8); Assert.Equal(0, (int)secondary.stock); Frames(200); Assert.Equal(i < 2 ? 1 : 0, (int)secondary.stock); }
            Assert.Equal(100f, master.GetBody().armor);
            Assert.Equal(100f, (float)body.armor);
        }
        finally { peer.Unload(); Forget("Remote"); }
    }
}
