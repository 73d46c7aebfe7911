/*
 * Backs two in-game browser storefronts. DesktopStore registers one page per category address,
 * each sharing the same navigation links. DroneStore loads drone prefabs asynchronously to learn
 * each one's base gold cost and summoned master. It then prices drones by run difficulty and
 * summons a bought drone above the buyer. Until Load has handled a product, its BaseCost is zero
 * and its Master null, and Deliver rejects it.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace EntertainmentPack;

public static class DesktopStore
{
    public const string Home = "http://desktopdepot.micro/";

    /// <summary>
    /// Categories and Addresses are parallel arrays read with one index, so their lengths and order
    /// must match.
    /// </summary>
    public static readonly string[] Categories = { "DEPARTMENTS", "CURSORS", "ICONS" };
    public static readonly string[] Addresses =
    {
        "http://desktopdepot.micro/",
        "http://desktopdepot.micro/cursors",
        "http://desktopdepot.micro/icons",
    };

    /// <summary>
    /// Addresses are matched after normalizing both sides, ignoring case. Any unknown address falls
    /// back to 0, the departments page; a cursors address gives 1.
    /// </summary>
    public static int Category(string address)
    {
        string normalized = BrowserPages.Normalize(address);
        for (int i = 0; i < Addresses.Length; ++i)
            if (string.Equals(normalized, BrowserPages.Normalize(Addresses[i]), StringComparison.OrdinalIgnoreCase)) return i;
        return 0;
    }

    internal static void RegisterPages()
    {
        // Every page gets the same links: the three categories in order, then a link home.
        var links = new List<WebLink>();
        for (int i = 0; i < Addresses.Length; ++i) links.Add(new WebLink(Categories[i], Addresses[i]));
        links.Add(new WebLink("BACK TO TALVAZA", "http://home.micro/"));
        for (int i = 0; i < Addresses.Length; ++i)
            BrowserPages.Register(new WebPage(Addresses[i], "DESKTOP DEPOT" + (i == 0 ? "" : " - " + Categories[i]), Categories[i],
                Array.Empty<string>(), links.ToArray(), WebTemplate.DesktopStore, WebAction.None, null));
    }
}

internal sealed class DroneProduct
{
    internal string Name, Description, Asset;
    internal int BaseCost;
    internal GameObject Master;
    internal DroneProduct(string name, string description, string asset)
    {
        Name = name; Description = description; Asset = asset;
    }
}

// Drone costs are resolved from the live prefab and the current run's difficulty.
internal static class DroneStore
{
    /// <summary>
    /// The array order defines the product index used by Price and Deliver.
    /// </summary>
    internal static readonly DroneProduct[] Products =
    {
        new("GUNNER DRONE", "Your dependable flying fire support.", "Drone1Broken"),
        new("HEALING DRONE", "A little medical help for your team.", "Drone2Broken"),
        new("MISSILE DRONE", "Airborne support with extra explosive enthusiasm.", "MissileDroneBroken"),
        new("FLAME DRONE", "Close-range firepower. Literally.", "FlameDroneBroken"),
        new("EMERGENCY DRONE", "Extra healing when things get rough.", "EmergencyDroneBroken"),
        new("TC-280 PROTOTYPE", "Heavy-duty air support for a heavy-duty budget.", "MegaDroneBroken"),
    };

    internal const string Home = "http://drones-r-us.micro/";

    /// <summary>
    /// Coroutine that loads the prefabs one at a time, yielding each frame until the current handle
    /// is done.
    /// </summary>
    internal static System.Collections.IEnumerator Load(Plugin owner)
    {
        foreach (var product in Products)
        {
            var handle = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Drones/" + product.Asset + ".prefab");
            while (!handle.IsDone) yield return null;
            if (handle.Status == AsyncOperationStatus.Succeeded && handle.Result)
            {
                var purchase = handle.Result.GetComponent<PurchaseInteraction>();
                var summon = handle.Result.GetComponent<SummonMasterBehavior>();
                // Only prefabs with a money cost and a summon master are used; any other leaves
                // the product's fields at their defaults.
                if (purchase && summon && summon.masterPrefab && purchase.costType == CostTypeIndex.Money)
                {
                    product.BaseCost = purchase.cost;
                    product.Master = summon.masterPrefab;
                }
            }
        }
        // The startup step is reported once the loop ends, even if some products failed to load.
        owner.StartupStep("Drone storefront assets loaded asynchronously");
    }

    internal static uint Price(int index)
    {
        // The index is not range-checked here, so an out-of-range index throws.
        var product = Products[index];
        // The stage's entry coefficient is preferred, then the run's current coefficient, then 1.
        float difficulty = Stage.instance ? Stage.instance.entryDifficultyCoefficient :
            Run.instance ? Run.instance.difficultyCoefficient : 1f;
        // The scaled cost is floored at zero before the uint cast; with no run, the base cost is
        // used unscaled.
        uint scaled = (uint)Mathf.Max(0, Run.instance ? Run.instance.GetDifficultyScaledCost(product.BaseCost, difficulty) : product.BaseCost);
        return DroneShopRules.Price(scaled);
    }

    internal static bool Deliver(ArcadeActor actor, int index)
    {
        if (index < 0 || index >= Products.Length || !Products[index].Master) return false;
        var result = new MasterSummon
        {
            masterPrefab = Products[index].Master,
            // Spawn above the cased unit rather than through it.
            position = actor.Body.corePosition + Vector3.up * 3f,
            rotation = Quaternion.identity,
            summonerBodyObject = actor.Body.gameObject,
            teamIndexOverride = actor.Body.teamComponent.teamIndex,
            useAmbientLevel = true,
            ignoreTeamMemberLimit = false,
        }.Perform();
        // The returned master converts to true only if the summon produced one.
        return result;
    }
}
