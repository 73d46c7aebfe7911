namespace EntertainmentPack;

using RoR2; using TorraRo; using UnityEngine;

/// <summary>
/// The game's own pickup icons, fitted and centred. The sprites belong to the item catalog, so
/// nothing is kept or destroyed here.
/// </summary>
internal static class NativeItemIcons {
    internal static void Draw(Rect rect,ItemDef item){if(item)DesktopUI.DrawSprite(rect,item.pickupIconSprite);}
    internal static void Dispose(){}
}
