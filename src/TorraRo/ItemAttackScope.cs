/*
 * Makes damage-tagged items, and items PinkCatalog marks as slots, report a count of zero for a
 * character body while it holds an ItemAttackScope or DesktopProtection covers it. Scopes are
 * reference-counted per body, so they can nest. The count hook only acts between Install and
 * Shutdown.
 */
using System.Collections.Generic;
using EntertainmentPack;
using R2API;
using RoR2;
using RoR2.Items;
using UnityEngine;
using UnityEngine.Networking;

namespace TorraRo;

/// <summary>Suppresses damage items for a body while a scope is held or the body is protected.</summary>
public sealed class ItemAttackScope : System.IDisposable
{
    private readonly CharacterBody body;
    /// <summary>
    /// Open scope count per body; the entry is removed when its last scope is disposed.
    /// </summary>
    private static readonly Dictionary<CharacterBody, int> active=new Dictionary<CharacterBody, int>();
    public ItemAttackScope(CharacterBody body)
    {
        this.body=body;
        int count;
        active.TryGetValue(body,out count);
        active[body]=count+1;
    }
    public void Dispose()
    {
        int count;
        // Disposing when no count is recorded for the body does nothing.
        if(!active.TryGetValue(body,out count))return;
        if(count<=1)active.Remove(body);else active[body]=count-1;
    }
    internal static bool Suppressed(CharacterBody body)
    {
        return body&&(active.ContainsKey(body)||DesktopProtection.Protects(body));
    }
    internal static void Install(){On.RoR2.Inventory.GetItemCountEffective_ItemIndex+=Count;}
    internal static void Shutdown()
    {
        On.RoR2.Inventory.GetItemCountEffective_ItemIndex-=Count;active.Clear();
    }
    private static int Count(On.RoR2.Inventory.orig_GetItemCountEffective_ItemIndex orig,
        Inventory inventory,ItemIndex item)
    {
        // Lookup goes inventory → master → current body; with no master or no body, Suppressed
        // gets null and the original count is returned.
        var master=inventory.GetComponent<CharacterMaster>();
        var actor=master?master.GetBody():null;
        var definition=ItemCatalog.GetItemDef(item);
        if(Suppressed(actor)&&definition&&(definition.ContainsTag(ItemTag.Damage)||
            PinkCatalog.IsSlot(item)))return 0;
        return orig(inventory,item);
    }
}
