using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using RoR2.Networking;
using RoR2.Projectile;
using HG;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;
using Networking = UnityEngine.Networking.NetworkServer;

namespace EntertainmentPack;

/// <summary>One selectable equipment entry.</summary>
public readonly struct PinkEquipmentOption(int index, float cooldown, string name)
{
	/// <summary>Equipment catalog index.</summary>
	public readonly int Index = index;
	/// <summary>Valid RoR2 cooldown in seconds.</summary>
	public readonly float Cooldown = cooldown;
	/// <summary>Localized display name.</summary>
	public readonly string Name = name;
}

internal static class PinkEquipment
{
	/// <summary>Official equipment-trigger entry.</summary>
	static readonly MethodInfo action = typeof(EquipmentSlot).GetMethod("PerformEquipmentAction", BindingFlags.Instance | BindingFlags.NonPublic);

	/// <summary>Official equipment-target updater.</summary>
	static readonly MethodInfo targets = typeof(EquipmentSlot).GetMethod("UpdateTargets", BindingFlags.Instance | BindingFlags.NonPublic);

	/// <summary>Short-lived launches awaiting their spawned projectile.</summary>
	static readonly List<Launch> pending = [];

	/// <summary>One explicit delayed scan by an equipment state machine.</summary>
	static readonly Dictionary<EquipmentSlot, Launch> delayed = [];
	/// <summary>Private missile charge tracker.</summary>
	static readonly FieldInfo missiles = typeof(EquipmentSlot).GetField("remainingMissiles", BindingFlags.Instance | BindingFlags.NonPublic);
	/// <summary>Private BFG charge tracker.</summary>
	static readonly FieldInfo bfg = typeof(EquipmentSlot).GetField("bfgChargeTimer", BindingFlags.Instance | BindingFlags.NonPublic);
	/// <summary>Thread-static launch scope for this synchronized network update only.</summary>
	[ThreadStatic] static Launch current;

	/// <summary>Installs the equipment, projectile and summon hooks.</summary>
	internal static void Install()
	{
		On.RoR2.EquipmentSlot.MyFixedUpdate += Fixed;
		On.RoR2.Projectile.ProjectileManager.FireProjectile_FireProjectileInfo += Capture;
		On.RoR2.Projectile.ProjectileManager.FireProjectileImmediateServer += Spawned;
		RoR2.MasterSummon.onServerMasterSummonGlobal += Summoned;
	}

	/// <summary>Removes the hooks and clears pending launches.</summary>
	internal static void Dispose()
	{
		On.RoR2.EquipmentSlot.MyFixedUpdate -= Fixed;
		delayed.Clear();
		On.RoR2.Projectile.ProjectileManager.FireProjectile_FireProjectileInfo -= Capture;
		On.RoR2.Projectile.ProjectileManager.FireProjectileImmediateServer -= Spawned;
		RoR2.MasterSummon.onServerMasterSummonGlobal -= Summoned;
		pending.Clear();
	}

	/// <summary>Retargets the exact equipment once during its active trigger.</summary>
	static void Fixed(On.RoR2.EquipmentSlot.orig_MyFixedUpdate orig, EquipmentSlot slot, float delta)
	{
		var saved = current;
		// The stored launch scope is restored only while the window is open and the slot still
		// holds missile or BFG charge, so follow-up shots fired inside orig are marked too.
		if(delayed.TryGetValue(slot, out var state) && state.Until >= Time.fixedTime && Delayed(slot)) current = state;
		// The entry is removed once the slot stops charging or its 30-second window has passed. A
		// missing entry leaves state null, and removing it does nothing.
		try { orig(slot, delta); } finally { current = saved; if(!Delayed(slot) || (state != null && state.Until < Time.fixedTime)) delayed.Remove(slot); }
	}

	/// <summary>Missiles and BFG equipment stay charged after firing, with no trigger edge left to reuse.</summary>
	static bool Delayed(EquipmentSlot slot) => (int)missiles.GetValue(slot) > 0 || (float)bfg.GetValue(slot) > 0f;

	/// <summary>Annotates only equipment-owned prefab projectiles created in that one launch.</summary>
	static void Capture(On.RoR2.Projectile.ProjectileManager.orig_FireProjectile_FireProjectileInfo orig, ProjectileManager manager, FireProjectileInfo info)
	{
		// Pruning expired launches and destroyed owners keeps the list short.
		pending.RemoveAll(x => x.Until < Time.fixedTime || !x.Owner);
		// Launches are recorded only inside an Activate or Fixed scope and only for that owner's
		// shots. The cap of 256 bounds growth, and each entry waits at most 2 seconds.
		if(current != null && info.owner == current.Owner && pending.Count < 256) pending.Add(new()
		{
			Owner = info.owner, Prefab = info.projectilePrefab,
			Item = current.Item, Rule = current.Rule, Until = Time.fixedTime + 2f
		});
		orig(manager, info);
	}

	/// <summary>Marks only the prefab object actually spawned for a matching pending launch.</summary>
	static GameObject Spawned(On.RoR2.Projectile.ProjectileManager.orig_FireProjectileImmediateServer orig, ProjectileManager manager, FireProjectileInfo info, NetworkConnection connection, ushort predictionId, double time)
	{
		var value = orig(manager, info, connection, predictionId, time);
		// Matches the oldest pending launch with the same owner and prefab that has not expired.
		var match = pending.Find(x => x.Owner == info.owner && x.Prefab == info.projectilePrefab && x.Until >= Time.fixedTime);
		if(value && match != null)
		{
			// Removing the match means one launch marks exactly one spawned object.
			pending.Remove(match);
			var saved = PinkGeneratedProjectile.LaunchItem;
			var rule = PinkGeneratedProjectile.LaunchRule;
			// AddComponent runs Awake at once, and Awake reads these thread-static values, so they
			// must be set first. Zero proc coefficient keeps marked shots from triggering on-hit
			// procs.
			try { PinkGeneratedProjectile.LaunchItem = match.Item; PinkGeneratedProjectile.LaunchRule = match.Rule; value.AddComponent<PinkGeneratedProjectile>(); foreach(var child in value.GetComponentsInChildren<ProjectileController>()) child.procCoefficient = 0f; }
			finally { PinkGeneratedProjectile.LaunchItem = saved; PinkGeneratedProjectile.LaunchRule = rule; }
		}
		return value;
	}

	/// <summary>Annotates only master summons caused by enabled equipment passives.</summary>
	static void Summoned(RoR2.MasterSummon.MasterSummonReport report)
	{
		// Summons are tagged only inside an active equipment scope. A failed summon is ignored.
		if(current == null || !report.summonMasterInstance) return;
		var tag = report.summonMasterInstance.gameObject.AddComponent<PinkSummonTag>();
		tag.Owner = current.Owner.GetComponent<CharacterBody>(); tag.Item = current.Item; tag.Rule = current.Rule;
	}

	/// <summary>Collects every valid normal equipment from the catalog.</summary>
	internal static void Initialize()
	{
		var options = new List<PinkEquipmentOption>();
		for(var i = 0; i < EquipmentCatalog.equipmentCount; i++)
		{
			var def = EquipmentCatalog.GetEquipmentDef((EquipmentIndex)i);
			// Keeps droppable, Enigma-compatible, non-passive equipment with a cooldown above 0
			// and at most 600 seconds.
			if(def && def.canDrop && def.enigmaCompatible && !def.passiveBuffDef && def.cooldown > 0f && def.cooldown <= 600f) options.Add(new(i, def.cooldown, Language.GetString(def.nameToken)));
		}
		PinkRecipes.EquipmentOptions = options.ToArray();
	}

	/// <summary>Activates the normal target action through the slot's own synchronized server path.</summary>
	internal static void Activate(CharacterBody body, uint item, PinkRecipe recipe)
	{
		if(!body || !body.equipmentSlot || body.inventory.inventoryDisabled) return;
		var def = EquipmentCatalog.GetEquipmentDef((EquipmentIndex)recipe.Equipment);
		if(!def || !def.canDrop || !def.enigmaCompatible || def.passiveBuffDef) return;
		var slot = body.equipmentSlot;
		// The held equipment is read before retargeting so it can be restored afterwards.
		var real = body.inventory.currentEquipmentIndex;
		var saved = current;
		current = new() { Owner = body.gameObject, Item = item, Rule = recipe };
		try
		{
			// Targeting is aimed at the recipe's equipment before the action runs, because the
			// action uses the slot's current targets.
			targets.Invoke(slot, [def.equipmentIndex, true]);
			action.Invoke(slot, [def]);
			// Missile and BFG equipment keep firing on later fixed updates, so their scope is kept
			// for up to 30 seconds.
			if(Delayed(slot)) delayed[slot] = new() { Owner = body.gameObject, Item = item, Rule = recipe, Until = Time.fixedTime + 30f };
		}
		finally { current = saved; targets.Invoke(slot, [real, true]); }
	}

	/// <summary>One equipment-owned launch/summon window.</summary>
	sealed class Launch
	{
		/// <summary>Owner that triggered the equipment.</summary>
		internal GameObject Owner;
		/// <summary>Exact prefab expected from the projectile manager.</summary>
		internal GameObject Prefab;
		/// <summary>Owning source item.</summary>
		internal uint Item;
		/// <summary>Immutable recipe binding.</summary>
		internal PinkRecipe Rule;
		/// <summary>Pending prefab expiry.</summary>
		internal float Until;
	}
}
