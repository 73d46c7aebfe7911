using System;
using System.Collections.Generic;
using EntertainmentPack;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace TorraRo;

/// <summary>
/// Immutable once built; prefabs and contact effect are optional and default to null.
/// </summary>
public sealed class DigitalProjectileProfile
{
    public string Id { get; }
    public DigitalWeaponKind Kind { get; }
    public Sprite Icon { get; }
    public GameObject ProjectilePrefab { get; }
    public GameObject TracerPrefab { get; }
    public Action<CharacterBody, HealthComponent, DamageInfo> ContactEffect { get; }

    public DigitalProjectileProfile(string id, DigitalWeaponKind kind, Sprite icon,
        GameObject projectilePrefab = null, GameObject tracerPrefab = null,
        Action<CharacterBody, HealthComponent, DamageInfo> contactEffect = null)
    {
        Id = id;
        Kind = kind;
        Icon = icon;
        ProjectilePrefab = projectilePrefab;
        TracerPrefab = tracerPrefab;
        ContactEffect = contactEffect;
    }
}

/// <summary>
/// Stable facade over the arcade's Talvaza implementation. External Unity mods should
/// call these methods instead of reaching into EntertainmentPack internals.
/// </summary>
public static class Talvaza
{
    /// <summary>
    /// Identifier of the plugin that other mods can reference.
    /// </summary>
    public const string PluginGuid = "local.talvaza.explorer";

    /// <summary>Ensures the shared explorer assets are loaded.</summary>
    public static System.Collections.IEnumerator EnsureAssets()
    {
        // Returns the enumerator for the caller to drive, such as with a Unity coroutine.
        return ExplorerContent.Ensure();
    }

    /// <summary>Opens EthraWeb for this body.</summary>
    public static bool OpenBrowser(CharacterBody body)
    {
        return ComputerTerminals.Open(body, null);
    }

    /// <summary>Starts or ends desktop protection for a body on the server.</summary>
    public static void SetUtilityProtection(CharacterBody body, bool active)
    {
        // Runs only on the server; clients and null bodies are ignored.
        if (!NetworkServer.active || !body) return;
        // Begin and End both use key 1, so each Begin here must be paired with an End here.
        if (active) DesktopProtection.Begin(body, 1);
        else DesktopProtection.End(body, 1);
    }

    /// <summary>Whether this body currently has EthraWeb open.</summary>
    public static bool IsBrowsing(CharacterBody body)
    {
        // A null body passes a null object to Resolve, and the method then returns false when no
        // actor is found.
        var actor = ComputerTerminals.Resolve(body ? body.gameObject : null);
        return actor && actor.Phase == ArcadePhase.Browser;
    }

    /// <summary>Creates the computer model under parent.</summary>
    public static GameObject CreateComputerModel(Transform parent)
    {
        return ComputerShrineModel.CreateVisual(parent);
    }

    public static EquipmentIndex PortableComputerIndex
    {
        get { return PortableComputer.Definition.equipmentIndex; }
    }

    public static Sprite ComputerIcon
    {
        get { return PortableComputer.Definition.pickupIconSprite; }
    }
}
