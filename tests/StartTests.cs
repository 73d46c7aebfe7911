/*
 * Checks the plug-in's lifecycle, its content registration and the timing of shrine spawns. The
 * first test loads the plug-in inside a Peer, writes its config file beforehand, captures console
 * output to match log lines, and removes the config and unloads the peer in a finally block. The
 * other tests start a run in the host and inspect the game's catalogs, the language table and
 * where the shrine object ends up.
 */
using System;
using System.IO;
using System.Linq;
using EntertainmentPack;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

// J1 to J3: the plug-in's start and teardown, its content pack, and the computer shrine of every stage.
public class StartTests
{
    [Fact]
    public void PluginStartsFromItsConfigTicksAndRemovesEverythingOnQuit()
    {
        string config = Path.Combine("BepInEx", "config", "local.talvaza.explorer.cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(config));
        // The file asks for a speech volume of 3.5, but the plug-in reports 1, which is the value
        // asserted below.
        File.WriteAllText(config, "[Audio]\nBonziSpeechVolume = 3.5\n");
        var log = new StringWriter(); var console = Console.Out; Console.SetOut(log);
        var peer = new Peer();
        try
        {
            peer.Call("StandIn.Game", "Start", new object[] { new[] { peer.Type("EntertainmentPack.Plugin") } });
            Assert.Equal(1f, peer.Get("EntertainmentPack.Plugin", "BonziVolume"));
            Assert.Contains("TorraRo ready; independent desktop content", log.ToString());
            // While the plug-in runs, the damage hook list is not empty; after Quit, each hook
            // list checked is empty and onLoad is null.
            Assert.NotEmpty((Array)peer.Get("On.RoR2.HealthComponent", "takeDamageProcess"));
            peer.Call("StandIn.Game", "StartRun", 1);
            peer.Call("StandIn.Game", "Frame", 150);
            Assert.Contains("spawned public computer shrine", log.ToString());
            peer.Call("StandIn.Game", "Quit");
            Assert.Empty((Array)peer.Get("On.RoR2.HealthComponent", "takeDamageProcess"));
            Assert.Empty((Array)peer.Get("On.RoR2.Inventory", "getItemCountEffective"));
            Assert.Empty((Array)peer.Get("On.RoR2.UI.PauseScreenController", "instantiatePauseScreen"));
            Assert.Null(peer.Get("RoR2.RoR2Application", "onLoad"));
        }
        finally { Console.SetOut(console); File.Delete(config); peer.Unload(); }
    }

    [Fact]
    public void ContentPackJoinsTheGamesCatalogs()
    {
        Host.Run();
        Assert.Equal(50, Plugin.LargeChestBaseCost);
        Assert.Contains(DesktopProtection.Locked, Enumerable.Range(0, BuffCatalog.buffCount).Select(i => BuffCatalog.GetBuffDef((BuffIndex)i)));
        var computer = EquipmentCatalog.GetEquipmentDef(PortableComputer.Definition.equipmentIndex);
        Assert.Same(PortableComputer.Definition, computer);
        Assert.NotNull(computer.pickupIconSprite.texture);
        var items = Enumerable.Range(0, ItemCatalog.itemCount).Select(i => ItemCatalog.GetItemDef((ItemIndex)i)).ToArray();
        // Exactly 1024 item definitions are named with the EP_PinkSlot_ prefix.
        Assert.Equal(1024, items.Count(i => i.name.StartsWith("EP_PinkSlot_")));
        Assert.Contains(ClippyItem.Definition, items);
        Assert.NotEqual(PickupIndex.none, PickupCatalog.FindPickupIndex(ClippyItem.Definition.itemIndex));
        Assert.True(ComputerShrineModel.Prefab.GetComponent<ComputerShrine>());
        Assert.Equal("SHRINE OF THE DESKTOP", Language.GetString("EP_COMPUTER_NAME"));
        Assert.Equal("BROWSE TALVAZA", Language.GetString("EP_COMPUTER_CONTEXT"));
    }

    [Fact]
    public void ShrineSpawnsNearThePlayerOncePerStage()
    {
        var body = Host.Run();
        Game.Frame(30);
        // No shrine exists after 30 frames, and there is exactly one after 120 more.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<ComputerShrine>());
        Game.Frame(120);
        var shrine = Assert.Single(UnityEngine.Object.FindObjectsOfType<ComputerShrine>());
        // Height is dropped, so only the horizontal distance is compared, and it must be between
        // 9.9 and 14.1.
        float distance = Vector3.Distance(new Vector3(shrine.transform.position.x, 0, shrine.transform.position.z), new Vector3(body.corePosition.x, 0, body.corePosition.z));
        Assert.InRange(distance, 9.9f, 14.1f);
        // The shrine's forward direction must point at the player, with a dot product above 0.9,
        // which is within about 26 degrees.
        Assert.True(Vector3.Dot(shrine.transform.rotation * Vector3.forward, (body.corePosition - shrine.transform.position).normalized) > .9f);
        Game.Frame(300);
        // 300 frames later there is still only one shrine.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ComputerShrine>());
        Game.NextStage();
        Game.Frame(150);
        // After the next stage there is again exactly one shrine.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ComputerShrine>());
    }
}
