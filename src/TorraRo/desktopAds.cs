/*
 * Builds a desktop advertisement from the owner's arcade market, either a random crafting listing
 * not yet completed or a sold-out placeholder, and resolves a listing's hand-crafted icon.
 */
using System;
using System.Collections.Generic;
using EntertainmentPack;
using RoR2;
using UnityEngine;

namespace TorraRo;

public sealed class DesktopAdListing
{
    /// <summary>
    /// SourceItem −1 marks a listing with no item, as in the sold-out placeholder.
    /// </summary>
    public int SourceItem=-1,Variant;
    public uint Price;
    public string Name="Ukeletsy",Status="HAND-CRAFTED FINDS";
}
public static class DesktopAdvertisements
{
    public static DesktopAdListing Choose(CharacterBody owner)
    {
        var stock=ArcadeMarket.For(owner.master);
        var available=new List<int>();
        for(var i=0;i<stock.Crafting.Length;i++)if(!stock.Crafting[i].Completed)available.Add(i);
        if(available.Count==0)return new DesktopAdListing{Status="SOLD OUT THIS STAGE"};
        // Integer Range excludes its upper bound, so each uncompleted entry can be picked and no
        // index falls outside the list.
        var index=available[UnityEngine.Random.Range(0,available.Count)];
        var listing=stock.Crafting[index];
        return new DesktopAdListing{SourceItem=listing.Item,Variant=stock.CraftVariants[index],
            Price=listing.Price,Name=stock.CraftRolls[index].Name,
            Status="ONLY $"+listing.Price+" DEBIT"};
    }
    public static Sprite Icon(int sourceItem,int variant)
    {
        // Item indices outside the catalog, or variants outside 0–9, return no icon rather than
        // failing.
        if(sourceItem<0||sourceItem>=ItemCatalog.itemCount||variant<0||variant>=10)return null;
        return HandcraftedIcons.Get(ItemCatalog.GetItemDef((ItemIndex)sourceItem),variant);
    }
}
