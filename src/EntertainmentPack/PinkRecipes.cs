/*
 * Loads native prefabs and a ghost material through Addressables, then clones and registers
 * projectiles, debuffs, a benefit buff and an area effect into a content pack. Load must finish
 * before Build, because Build reads Native and the stored material. Generated projectiles copy
 * thread-static launch values in Awake, so a caller sets them before the component is added, and
 * the server destroys each one when the run changes, its lifetime ends or its owner no longer
 * holds the recipe. The area visual draws a ring and orbiting spheres from its EffectData and
 * keeps at most one live instance per owner and slot key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HG;
using R2API;
using RoR2;
using RoR2.Artifacts;
using RoR2.Audio;
using RoR2.ContentManagement;
using RoR2.ConVar;
using RoR2.Navigation;
using RoR2.Networking;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

namespace EntertainmentPack;

internal static class PinkRecipeAssets
{
	/// <summary>
	/// Order matters: Build takes indexes 0 to 3 as missile, dagger, piercing round and firebolt;
	/// the remaining entries are loaded into Native but not read by Build.
	/// </summary>
	internal static readonly string[] Keys = ["RoR2/Base/Common/MissileProjectile.prefab", "RoR2/Base/Dagger/DaggerProjectile.prefab", "RoR2/Base/Commando/FMJRamping.prefab", "RoR2/Base/Mage/MageFireboltBasic.prefab", "RoR2/Base/Lightning/LightningStrikeImpact.prefab", "RoR2/Base/ExplodeOnDeath/WilloWispExplosion.prefab", "RoR2/Base/Beetle/BeetleMaster.prefab", "RoR2/Base/Lemurian/LemurianMaster.prefab"];
	internal static readonly Dictionary<string,GameObject> Native = [];
	internal static GameObject Missile = null, Dagger = null, Area = null;
	internal static GameObject[] Volley = [];
	internal static BuffDef Slow = null, Root = null, ArmorBreak = null, Mark = null, Buff = null;
	static Material stroke = null;
	static GameObject templates = null;
	/// <summary>
	/// Any failed or empty handle throws before anything is added, so Native is filled only when
	/// every asset loaded.
	/// </summary>
	internal static IEnumerator Load()
	{
		var handles = new List<AsyncOperationHandle<GameObject>>();
		foreach(var key in Keys) handles.Add(Addressables.LoadAssetAsync<GameObject>(key));
		var material = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matGhostEffect.mat");
		foreach(var handle in handles)
		{
			while(!handle.IsDone) yield return null;
			if(handle.Status != AsyncOperationStatus.Succeeded || !handle.Result) throw new InvalidOperationException("Pink recipe native asset unavailable");
		}
		while(!material.IsDone) yield return null;
		if(material.Status != AsyncOperationStatus.Succeeded || !material.Result) throw new InvalidOperationException("Pink recipe visual material unavailable");
		// Dictionary.Add throws on an existing key, so a second Load without clearing Native fails
		// here.
		for(var i = 0; i < Keys.Length; i++) Native.Add(Keys[i], handles[i].Result);
		stroke = material.Result;
	}
	internal static void Build(ContentPack pack, Sprite icon)
	{
		// The clone is registered for networking, gets a zero proc coefficient and Generic damage
		// type on every child, inactive ones included, and is added to the pack.
		GameObject Projectile(string key, string name)
		{
			var value = PrefabAPI.InstantiateClone(Native[key], name, true);
			foreach(var child in value.GetComponentsInChildren<ProjectileController>(true)) child.procCoefficient = 0f;
			foreach(var child in value.GetComponentsInChildren<ProjectileDamage>(true)) child.damageType = DamageType.Generic;
			value.AddComponent<PinkGeneratedProjectile>(); pack.projectilePrefabs.Add([value]); return value;
		}
		// Buffs share one icon, never stack, and get the same name prefix.
		BuffDef Make(string name, bool debuff, Color color) { var value = ScriptableObject.CreateInstance<BuffDef>(); value.name = "TalvazaPink" + name; value.iconSprite = icon; value.buffColor = color; value.canStack = false; value.isDebuff = debuff; pack.buffDefs.Add([value]); return value; }
		Missile = Projectile(Keys[0], "TalvazaPinkMissile"); Dagger = Projectile(Keys[1], "TalvazaPinkDagger");
		Volley = [Projectile(Keys[2], "TalvazaPinkPiercingRound"), Projectile(Keys[3], "TalvazaPinkFirebolt")];
		Slow = Make("Slow", true, Color.cyan); Root = Make("Root", true, Color.green); ArmorBreak = Make("ArmorBreak", true, Color.red); Mark = Make("Mark", true, Color.magenta); Buff = Make("TemporaryBenefit", false, new(1f, .2f, .8f));
		// The inactive root keeps the Area template from running Start or Update, and survives
		// scene loads.
		templates = new("Talvaza Pink effect templates"); templates.SetActive(false); Object.DontDestroyOnLoad(templates);
		Area = new("TalvazaPinkAreaVisual"); Area.transform.SetParent(templates.transform, false); Area.AddComponent<EffectComponent>(); Area.AddComponent<VFXAttributes>(); Area.AddComponent<PinkAreaVisual>().Stroke = stroke;
		pack.effectDefs.Add([new(Area)]);
	}
}

/// <summary>One owned server-only prefab launch.</summary>
public sealed class PinkGeneratedProjectile : MonoBehaviour
{
	/// <summary>
	/// Set these before adding the component, since Awake copies them once; a lifetime of zero or
	/// less falls back to 15 seconds.
	/// </summary>
	[ThreadStatic] internal static uint LaunchItem;
	[ThreadStatic] internal static float LaunchLifetime;
	[ThreadStatic] internal static PinkRecipe LaunchRule;
	uint item;
	internal PinkRecipe Rule;
	internal uint Item => item;
	Run originRun;
	float expires;
	void Awake() { item = LaunchItem; Rule = LaunchRule; originRun = Run.instance; expires = Time.fixedTime + (LaunchLifetime > 0f ? LaunchLifetime : 15f); }
	void FixedUpdate()
	{
		if(!NetworkServer.active) return;
		var projectile = GetComponent<ProjectileController>();
		var body = projectile && projectile.owner ? projectile.owner.GetComponent<CharacterBody>() : null;
		// An item of 0 skips the owner check, so only run change or expiry removes such a
		// projectile.
		if(Run.instance != originRun || Time.fixedTime >= expires || (item != 0 && !PinkItems.RecipeOwner(body, item))) NetworkServer.Destroy(gameObject);
	}
}

/// <summary>Server-only passive caller tag.</summary>
public sealed class PinkSummonTag : MonoBehaviour
{
	internal CharacterBody Owner;
	internal uint Item;
	internal PinkRecipe Rule;
}

/// <summary>Only one circular line and up to eight sphere primitives.</summary>
public sealed class PinkAreaVisual : MonoBehaviour
{
	/// <summary>One live effect per owner rule.</summary>
	static readonly Dictionary<(uint,int), PinkAreaVisual> active = [];
	/// <summary>Shared ghost material.</summary>
	public Material Stroke;
	readonly List<Transform> satellites = [];
	EffectData data;
	LineRenderer ring;
	float age;
	(uint,int) key;
	bool unique;
	/// <summary>Builds bounded permanent children once.</summary>
	void Start()
	{
		// A negative start.z marks a non-unique effect; otherwise the key pairs genericUInt with
		// start.z truncated, e.g. 2.7 gives slot 2.
		data = GetComponent<EffectComponent>().effectData; unique = data.start.z >= 0f; key = (data.genericUInt, (int)data.start.z);
		// A newer effect with the same key destroys the older one and takes its entry.
		if(unique && active.TryGetValue(key, out var other) && other) Destroy(other.gameObject); if(unique) active[key] = this;
		ring = gameObject.AddComponent<LineRenderer>(); ring.sharedMaterial = Stroke; ring.useWorldSpace = false; ring.loop = true; ring.positionCount = 48; ring.startWidth = ring.endWidth = .08f; ring.startColor = ring.endColor = data.color;
		// 48 local-space points on a circle of radius scale, lifted 0.12, so the ring follows the
		// object.
		for(var i = 0; i < 48; i++) { var angle = i * Mathf.PI * 2 / 48; ring.SetPosition(i, new(Mathf.Cos(angle) * data.scale, .12f, Mathf.Sin(angle) * data.scale)); }
		// The sphere count comes from start.y clamped to 1 through 8, e.g. 0 gives 1 and 12 gives
		// 8.
		if(data.genericBool) for(var i = 0; i < Mathf.Clamp((int)data.start.y, 1, 8); i++)
		{
			var child = GameObject.CreatePrimitive(PrimitiveType.Sphere); child.transform.SetParent(transform, false); child.transform.localScale = Vector3.one * .35f; Destroy(child.GetComponent<Collider>()); child.GetComponent<Renderer>().sharedMaterial = Stroke;
			// A property block tints each sphere without changing the shared material, and sets
			// both color names so either shader property picks it up.
			var block = new MaterialPropertyBlock(); block.SetColor("_Color", data.color); block.SetColor("_TintColor", data.color); child.GetComponent<Renderer>().SetPropertyBlock(block); satellites.Add(child.transform);
		}
	}
	/// <summary>
	/// The entry is removed only if it still points here, so a replaced older effect cannot drop
	/// its replacement.
	/// </summary>
	void OnDestroy() { if(unique && active.TryGetValue(key, out var current) && current == this) active.Remove(key); }
	void Update()
	{
		// Data is null until Start runs.
		if(data == null) return;
		age += Time.deltaTime;
		var owner = data.ResolveNetworkedObjectReference();
		var body = owner ? owner.GetComponent<CharacterBody>() : null;
		// genericFloat is the lifetime in seconds; a missing body does not end the effect, only a
		// body that fails RecipeOwner does.
		if(age > data.genericFloat || !Run.instance || (body && !PinkItems.RecipeOwner(body, data.genericUInt))) { Destroy(gameObject); return; }
		if(data.genericBool && body) transform.position = body.corePosition;
		for(var i = 0; i < satellites.Count; i++)
		{
			// start.x is the spin in degrees per second, and spheres are spread evenly, e.g. four
			// at 90 degrees apart.
			var angle = (age * data.start.x + 360f * i / satellites.Count) * Mathf.Deg2Rad;
			satellites[i].localPosition = new(Mathf.Cos(angle) * data.scale, 0, Mathf.Sin(angle) * data.scale);
		}
	}
}
