// Stand-in for Risk of Rain 2, not Risk of Rain 2: the body's parts: EquipmentSlot, CharacterMotor, Interactor, HurtBox and HurtBoxGroup.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public partial class EquipmentSlot : NetworkBehaviour {
    int remainingMissiles;
    float bfgChargeTimer, missileTimer;
    EquipmentIndex targetEquipment = EquipmentIndex.None;
    CharacterBody b;
    public CharacterBody characterBody => b ? b : b = GetComponent<CharacterBody>();
    public Inventory inventory => characterBody ? characterBody.inventory : null;
    public EquipmentIndex equipmentIndex => inventory ? inventory.currentEquipmentIndex : EquipmentIndex.None;
    /// <summary>
    /// Stock here is only 0 or 1, ready once the single charge time has passed, unlike the game,
    /// where an equipment slot can hold several charges.
    /// </summary>
    public int stock => inventory && equipmentIndex != EquipmentIndex.None && inventory.GetActiveEquipment().chargeFinishTime.hasPassed ? 1 : 0;
    public float cooldownTimer => inventory ? Mathf.Max(0, inventory.GetActiveEquipment().chargeFinishTime.timeUntil) : 0;

    void FixedUpdate() => MyFixedUpdate(Time.fixedDeltaTime);
    void MyFixedUpdate(float deltaTime) {
        On.RoR2.EquipmentSlot.orig_MyFixedUpdate f = (s, d) => s.FixedUpdateCore(d);
        foreach (var h in On.RoR2.EquipmentSlot.myFixedUpdate) { var next = f; var hook = h; f = (s, d) => hook(next, s, d); }
        f(this, deltaTime);
    }
    void FixedUpdateCore(float dt) {
        if (!NetworkServer.active) return;
        if (remainingMissiles > 0 && (missileTimer -= dt) <= 0) { missileTimer = .125f; remainingMissiles--; FireMissile(); }
        if (bfgChargeTimer > 0 && (bfgChargeTimer -= dt) <= 0) { bfgChargeTimer = 0; FireProjectile("RoR2/Base/BFG/BeamSphere.prefab", 2); }
    }
    void UpdateTargets(EquipmentIndex targetingEquipmentIndex, bool userShouldAnticipateTarget) { targetEquipment = targetingEquipmentIndex; }
    void FireMissile() => FireProjectile("RoR2/Base/Common/MissileProjectile.prefab", 3);
    void FireProjectile(string key, float damageCoefficient) {
        var body = characterBody; if (!body) return;
        var load = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(key);
        if (load.Status != UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded || !load.Result || !Projectile.ProjectileManager.instance) return;
        var aim = body.inputBank ? body.inputBank.aimDirection : transform.forward;
        Projectile.ProjectileManager.instance.FireProjectile(new Projectile.FireProjectileInfo { projectilePrefab = load.Result, position = body.aimOrigin, rotation = Util.QuaternionSafeLookRotation(aim), owner = gameObject, damage = body.damage * damageCoefficient, crit = Util.CheckRoll(body.crit, body.master) });
    }
    public bool ExecuteIfReady() {
        On.RoR2.EquipmentSlot.orig_ExecuteIfReady f = s => s.ExecuteCore();
        foreach (var h in On.RoR2.EquipmentSlot.executeIfReady) { var next = f; var hook = h; f = s => hook(next, s); }
        return f(this);
    }
    bool ExecuteCore() {
        var inv = inventory;
        if (!NetworkServer.active && hasAuthority) StandIn.Game.Command(this, 0);
        if (!NetworkServer.active || !inv || stock <= 0 || inv.GetEquipmentDisabled()) return false;
        var def = EquipmentCatalog.GetEquipmentDef(equipmentIndex);
        if (!def || !PerformEquipmentAction(def)) return false;
        if (inv.currentEquipmentIndex == def.equipmentIndex)
            inv.SetEquipment(new EquipmentState(def.equipmentIndex, Run.FixedTimeStamp.now + def.cooldown, 1));
        return true;
    }
    bool PerformEquipmentAction(EquipmentDef equipmentDef) {
        On.RoR2.EquipmentSlot.orig_PerformEquipmentAction f = (s, d) => s.PerformCore(d);
        foreach (var h in On.RoR2.EquipmentSlot.performEquipmentAction) { var next = f; var hook = h; f = (s, d) => hook(next, s, d); }
        return f(this, equipmentDef);
    }
    bool PerformCore(EquipmentDef def) {
        var body = characterBody;
        if (!def || !body) return false;
        // Only these three equipment names do anything in this stub, and any other equipment
        // fails, unlike the game, which runs each equipment's own action.
        switch (def.name) {
            case "CommandMissile": remainingMissiles += 12; return true;
            case "BFG": if (bfgChargeTimer > 0) return false; bfgChargeTimer = 2; return true;
            case "Fruit": return body.healthComponent && body.healthComponent.Heal(body.healthComponent.fullHealth * .5f, default) >= 0;
            default: return false;
        }
    }
}
public partial class CharacterMotor : NetworkBehaviour {
    public Vector3 velocity, moveDirection, rootMotion;
    public float mass = 100, gravity = -30;
    public bool isGrounded { get; private set; } = true;
    public bool isFlying;
    CharacterBody b;
    public CharacterBody body => b ? b : b = GetComponent<CharacterBody>();
    void FixedUpdate() {
        float dt = Time.fixedDeltaTime;
        var v = velocity; UpdateVelocity(ref v, dt); velocity = v;
        var p = transform.position + velocity * dt + rootMotion; rootMotion = Vector3.zero;
        // Ground in this stub is the plane y = 0, with no collision at all, unlike the game's
        // motor, which moves against the level's geometry.
        isGrounded = !isFlying && p.y <= 0;
        if (isGrounded) { p.y = 0; if (velocity.y < 0) velocity.y = 0; }
        transform.position = p;
    }
    /// <summary>
    /// The alwaysApply and disableAirControlUntilCollision arguments are ignored in this stub,
    /// unlike the game's motor, which uses them.
    /// </summary>
    public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false) { if (mass > 0) velocity += force / mass; }
    public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime) {
        On.RoR2.CharacterMotor.orig_UpdateVelocity f = (CharacterMotor s, ref Vector3 v, float d) => s.UpdateVelocityCore(ref v, d);
        foreach (var h in On.RoR2.CharacterMotor.updateVelocity) { var next = f; var hook = h; f = (CharacterMotor s, ref Vector3 v, float d) => hook(next, s, ref v, d); }
        f(this, ref currentVelocity, deltaTime);
    }
    void UpdateVelocityCore(ref Vector3 v, float dt) {
        float speed = body ? body.moveSpeed : 0, accel = body ? body.acceleration : 80;
        var target = moveDirection * speed; target.y = isFlying ? target.y : v.y;
        v = Vector3.MoveTowards(v, target, accel * dt);
        if (!isFlying && !isGrounded) v.y += gravity * dt;
    }
}
public partial class Interactor : NetworkBehaviour {
    public float maxInteractionDistance = 3;
    // The nearest live interactable within reach (the game's aim and sphere search, by position alone).
    internal GameObject FindBestInteractableObject() { GameObject best = null; float reach = maxInteractionDistance;
        foreach (var b in FindObjectsOfType<MonoBehaviour>()) if (b is IInteractable && Vector3.Distance(b.transform.position, transform.position) is var d && d <= reach) { best = b.gameObject; reach = d; }
        return best; }
    public void AttemptInteraction(GameObject interactableObject) {
        var target = interactableObject ? interactableObject.GetComponent<IInteractable>() : null;
        if (target != null && NetworkServer.active && target.GetInteractability(this) == Interactability.Available) target.OnInteractionBegin(this);
    }
}
public partial class HurtBox : MonoBehaviour {
    public HealthComponent healthComponent;
    public HurtBoxGroup hurtBoxGroup;
    public bool isBullseye = true;
    public Collider collider;
    public TeamIndex teamIndex => healthComponent && healthComponent.body && healthComponent.body.teamComponent ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
}
public partial class HurtBoxGroup : MonoBehaviour {
    public HurtBox[] hurtBoxes = new HurtBox[0];
    public HurtBox mainHurtBox;
    int deactivators;
    public int hurtBoxesDeactivatorCounter { get => deactivators; set { bool was = deactivators > 0; deactivators = value; if (was != deactivators > 0) foreach (var h in hurtBoxes) if (h && h.gameObject != gameObject) h.gameObject.SetActive(deactivators <= 0); } }
}
}
