/*
 * Hooks RoR2 stat recalculation, item granting, damage, healing, death, purchase and stage events
 * so that the generated pink rolls a character owns change its stats and fire recipe effects. The
 * server holds the authoritative state. A slot registry and per-master books record which rolls
 * exist and who holds them. The recipe world lists (benefits, negatives, dots, zones, delayed
 * strikes, summons) advance through Tick and TickRuntime every tenth of a second, and the derived
 * stat snapshots are broadcast to clients. Clients query the registry every two seconds and apply
 * revision, roll, runtime and skill-change messages locally. Recipe damage carries a thread-static
 * origin, a tagged projectile or a tagged summon, so it can be capped per owner, item and rule and
 * kept from re-triggering recipes through recipeDepth; Install must run before Tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace EntertainmentPack
{
    /// <summary>
    /// Static hub for the pink item runtime; all of its state lives in static fields, and Clear or
    /// EnsureRun resets that state when the active Run changes.
    /// </summary>
    static class PinkItems
    {
        /// <summary>
        /// Who is behind a piece of damage: the owner body, the roll id and the recipe rule. Source
        /// builds one from a tagged projectile or summon, or falls back to the ambient scope.
        /// </summary>
        sealed class DamageOrigin { internal CharacterBody Owner; internal uint Item; internal PinkRecipe Rule; }
        /// <summary>
        /// Ambient origin set and restored by DamageScope around recipe actions. Null means no
        /// recipe is dealing damage on this thread. ThreadStatic keeps each thread's scope
        /// separate.
        /// </summary>
        [ThreadStatic] static DamageOrigin damageOrigin;
        /// <summary>
        /// Raised whenever roll data is bound or received. Tick clears it and refreshes pickup
        /// displays once, rather than once per message.
        /// </summary>
        static bool displaysDirty;
        /// <summary>
        /// One rate budget per (owner, item, rule), so every recipe rule of every roll is capped on
        /// its own.
        /// </summary>
        static readonly Dictionary<(CharacterBody owner, uint item, PinkRecipe rule), PinkRateBudget> damageBudgets = new Dictionary<(CharacterBody owner, uint item, PinkRecipe rule), PinkRateBudget>();
        /// <summary>
        /// Budget for the damage a body deals to itself through HurtSelf, shared by all of that
        /// body's rolls.
        /// </summary>
        static readonly Dictionary<CharacterBody, PinkRateBudget> selfBudgets = new Dictionary<CharacterBody, PinkRateBudget>();
        /// <summary>
        /// Called from ResetRecipes, so run and world resets also drop the ambient origin and every
        /// accumulated budget.
        /// </summary>
        static void ResetDamageLimits()
        {
            damageOrigin = null;
            damageBudgets.Clear();
            selfBudgets.Clear();
        }
        /// <summary>
        /// Level-scaled base damage without item multipliers. Example: base 12, levelDamage 2.4,
        /// level 5 gives 12 + 2.4 × 4 = 21.6. The floor of 1 keeps self-damage and allowances from
        /// reaching zero.
        /// </summary>
        static float NaturalDamage(CharacterBody body) =>
            Mathf.Max(1f, body.baseDamage + body.levelDamage * Mathf.Max(0f, body.level - 1f));
        /// <summary>
        /// Passes the request to the budget for this owner, item and rule, creating the budget on
        /// first use, and returns the amount the budget grants. The allowance argument is 70/12 of
        /// the owner's current damage (owner damage 12 gives 70), and the rule cooldown is clamped
        /// to at least one second.
        /// </summary>
        static float LimitedDamage(
            CharacterBody owner,
            uint item,
            PinkRecipe rule,
            float requested)
        {
            var key = (owner, item, rule);
            if (!damageBudgets.TryGetValue(key, out var budget))
                damageBudgets[key] = budget = new PinkRateBudget();
            return budget.Spend(
                Time.fixedTime,
                requested,
                Mathf.Max(0f, owner.damage) * (70f / 12f),
                Mathf.Max(1f, rule.Cooldown));
        }
        /// <summary>
        /// Attribution order matters. A PinkGeneratedProjectile with a rule and a live projectile
        /// owner wins first. Next comes an attacker whose master carries a PinkSummonTag with a
        /// live owner. Only then is the ambient damageOrigin used, so projectile and summon damage
        /// keeps its own item and rule even inside another recipe's scope.
        /// </summary>
        static DamageOrigin Source(DamageInfo info)
        {
            if (info.inflictor &&
                info.inflictor.GetComponentInParent<PinkGeneratedProjectile>() is
                    { } fired && fired.Rule != null &&
                fired.GetComponent<ProjectileController>() is { owner: { } projectileOwner } &&
                projectileOwner.GetComponent<CharacterBody>() is var belongs &&
                belongs) return new DamageOrigin
                {
                    Owner = belongs, Item = fired.Item, Rule = fired.Rule
                };
            // Summoned attackers are recognised through the tag that Summon and the HostileSummons
            // branch add to their masters.
            var summoned = info.attacker
                ? info.attacker.GetComponent<CharacterBody>()
                : null;
            if (summoned && summoned.master &&
                summoned.master.GetComponent<PinkSummonTag>() is { Owner: { } backer } tag &&
                backer && tag.Rule != null)
                return new DamageOrigin
                {
                    Owner = backer, Item = tag.Item, Rule = tag.Rule
                };
            // May still be null when no scope is active; callers treat null as damage not caused
            // by a roll.
            return damageOrigin;
        }
        /// <summary>
        /// Builds a short label for the damage source, for display or reporting. Damage attributed
        /// to a roll reads "Pink: " plus the roll name, or "effect" when the registry no longer
        /// knows the id.
        /// </summary>
        internal static string ReportSource(DamageInfo info)
        {
            var source = Source(info);
            if (source != null)
            {
                var roll = Registry.Find(source.Item);
                // "Pink: " is six characters, so 6 plus the name length is the full string, and
                // the cap of 120 only trims long names; a 200-character name is cut to 120
                // characters in all.
                return ("Pink: " + (roll?.Name ?? "effect"))
                    .Substring(0, Math.Min(120,
                        6 + (roll?.Name ?? "effect").Length));
            }
            // Without a roll origin, the label falls back on the damage-over-time index and then
            // on the damage color.
            return info.dotIndex != DotController.DotIndex.None
                ? "Damage over time"
                : info.damageColorIndex == DamageColorIndex.Item
                    ? "Items & equipment"
                    : "Attacks & equipment";
        }
        /// <summary>
        /// Caps roll-caused damage through LimitedDamage before the game applies it. Negative rules
        /// and origins whose owner is gone pass unchanged.
        /// </summary>
        static void LimitGeneratedDamage(DamageInfo info)
        {
            var source = Source(info);
            if (source == null || !source.Owner || source.Rule.Negative != 0) return;
            var body = info.attacker
                ? info.attacker.GetComponent<CharacterBody>()
                : null;
            // The crit multiplier comes from the actual attacker, which may be a summon rather
            // than the owner. Multiplying before spending and dividing afterwards measures the
            // budget in post-crit damage. Example: 100 damage at a 2× crit asks for 200; if 150 is
            // granted, info.damage becomes 75, and 75 × 2 equals the 150 granted.
            float crit = info.crit && body ? Mathf.Max(1f, body.critMultiplier) : 1f;
            info.damage = LimitedDamage(
                source.Owner,
                source.Item,
                source.Rule,
                info.damage * crit) / crit;
        }
        /// <summary>
        /// Extra damage added to an ordinary hit. Each Opener rule whose threshold is below the
        /// victim's health fraction adds hit × amount. Each live Mark on the victim owned by the
        /// same master adds hit × mark amount. Every share goes through the same per-rule budget as
        /// other recipe damage.
        /// </summary>
        static float BonusDamage(CharacterBody owner, HealthComponent victim, DamageInfo info)
        {
            if (TorraRo.ItemAttackScope.Suppressed(owner)) return 0f;
            float bonus = 0f;
            // Fraction of combined health; the denominator is clamped to 1 so a victim with zero
            // full health never divides by zero.
            float health = victim.combinedHealth / Mathf.Max(1f, victim.fullCombinedHealth);
            float crit = info.crit ? Mathf.Max(1f, owner.critMultiplier) : 1f;
            // Example: a 50 damage non-crit hit, an Opener amount of .3 and threshold .8, victim
            // at 90% health, requests 15 from that rule's budget.
            foreach (var item in Owned(owner.inventory, true))
                foreach (var rule in item.Recipes)
                    if (rule.Negative == 0 &&
                        rule.Effect == PinkEffect.Opener &&
                        health > rule.Threshold)
                        bonus += LimitedDamage(
                            owner,
                            item.Id,
                            rule,
                            info.damage * crit * rule.Amount) / crit;
            // A mark counts when any body of the attacker's master applied it, so a respawned body
            // keeps profiting from marks its earlier body placed. The rule index is checked
            // against the roll's recipe array before it is used.
            foreach (var benefit in benefits)
                if (benefit.Kind == PinkEffect.Mark && benefit.Target == victim.body &&
                    benefit.Owner && benefit.Owner.master == owner.master &&
                    benefit.Until > Time.fixedTime && RecipeOwner(benefit.Owner, benefit.Item) &&
                    Registry.Find(benefit.Item) is { } item && benefit.Rule < item.Recipes.Length)
                {
                    bonus += LimitedDamage(
                        owner,
                        benefit.Item,
                        item.Recipes[benefit.Rule],
                        info.damage * crit * benefit.Amount) / crit;
                }
            return bonus;
        }
        /// <summary>
        /// A master's ordered roll list and revision number. It inherits PinkInventory and adds
        /// nothing.
        /// </summary>
        internal sealed class Book : PinkInventory { }
        /// <summary>
        /// Returns the book for a master's network id, creating it on first use. It resyncs the
        /// book from the inventory on every call, so callers always see current contents. EnsureRun
        /// comes first so a book from an earlier run is never reused.
        /// </summary>
        internal static Book For(CharacterMaster master)
        {
            EnsureRun();
            if (!books.TryGetValue(master.netId, out var book)) books.Add(master.netId, book = new Book());
            SyncBook(master, book);
            return book;
        }
        /// <summary>
        /// Slot registry of every roll known this run. The server assigns slots, and clients accept
        /// rolls into the same slots from messages.
        /// </summary>
        internal static readonly PinkSlotRegistry Registry = new PinkSlotRegistry();
        /// <summary>
        /// Books keyed by master network id, cleared when a run ends or changes.
        /// </summary>
        static readonly Dictionary<NetworkInstanceId, Book> books = new Dictionary<NetworkInstanceId, Book>();
        /// <summary>
        /// Signatures of rolls produced this run; Offer rejects a roll whose signature is already
        /// present.
        /// </summary>
        static readonly HashSet<string> signatures = new HashSet<string>();
        /// <summary>
        /// The Run instance the current static state belongs to; EnsureRun compares against it.
        /// </summary>
        static RoR2.Run run;
        /// <summary>
        /// Counter behind roll and craft ids; pre-incremented, so the first id is 1, and reset by
        /// Clear.
        /// </summary>
        static uint serial;
        /// <summary>
        /// Client whose handlers are currently registered; Tick swaps registrations when
        /// NetworkManager reports a different client.
        /// </summary>
        static NetworkClient client;
        /// <summary>
        /// Whether the server-side handlers are registered; it drops to false whenever no server is
        /// active, so a later host registers again.
        /// </summary>
        static bool registered;
        /// <summary>
        /// Unscaled time before which the client sends no further registry query; zero makes the
        /// next Tick query at once.
        /// </summary>
        static float queryAt;
        /// <summary>
        /// Server-side throttle: the unscaled time until which each connection's queries are
        /// ignored.
        /// </summary>
        static readonly Dictionary<int, float> queries = new Dictionary<int, float>();
        /// <summary>
        /// Network message id shared by registry queries, revisions, roll batches, transfers and
        /// drops; the Operation field tells them apart.
        /// </summary>
        const short MessageId = 29126;
        internal const short RegistryMessageId = MessageId;
        /// <summary>
        /// Private backing fields of CharacterBody stat properties, resolved in Install and written
        /// by Set.
        /// </summary>
        static readonly Dictionary<string, FieldInfo> statFields = new Dictionary<string, FieldInfo>();
        /// <summary>
        /// Yields each distinct roll once by id: first the inventory's pink items in acquisition
        /// order, then rolls reported by ClippyItem that were not already seen. With activeOnly,
        /// effective counts decide and a disabled inventory yields nothing; otherwise permanent
        /// counts decide. A null inventory yields nothing.
        /// </summary>
        static IEnumerable<PinkRoll> Owned(Inventory inventory, bool activeOnly = false)
        {
            if (!inventory || activeOnly && inventory.inventoryDisabled) yield break;
            var seen = new HashSet<uint>();
            foreach (var index in inventory.itemAcquisitionOrder)
            {
                var roll = PinkCatalog.Roll(index);
                if (roll != null &&
                    (activeOnly
                        ? inventory.GetItemCountEffective(index)
                        : inventory.GetItemCountPermanent(index)) > 0 &&
                    seen.Add(roll.Id))
                    yield return roll;
            }
            // Rolls held through ClippyItem count as owned, which keeps their recipes, stats and
            // ownership checks alive.
            foreach (var roll in ClippyItem.Rolls(inventory))
                if (seen.Add(roll.Id)) yield return roll;
        }
        /// <summary>
        /// Compares the freshly computed owned list with the book id by id, order included. Only a
        /// difference replaces the contents, so repeated calls on an unchanged inventory cost no
        /// revision.
        /// </summary>
        static void SyncBook(CharacterMaster master, Book book)
        {
            var owned = new List<PinkRoll>(Owned(master.inventory));
            bool same = owned.Count == book.Items.Count;
            for (int i = 0; same && i < owned.Count; i++)
                if (owned[i].Id != book.Items[i].Id) same = false;
            if (same) return;
            book.Items.Clear();
            book.Items.AddRange(owned);
            // Only the server advances revisions; clients learn them from revision messages, which
            // keeps the two counts comparable for Transfer and Drop.
            if (NetworkServer.active) book.Revision++;
        }
        /// <summary>
        /// A book may hold at most 1024 rolls; Transfer and purchases refuse beyond that.
        /// </summary>
        internal static bool CanReceive(CharacterMaster master) => For(master).Items.Count < 1024;
        internal static bool CanPurchase(CharacterMaster master) => !Registry.Full && CanReceive(master);
        /// <summary>
        /// Generates a new roll for a base item, finish and budget. Each of up to 32 attempts mixes
        /// the tick count, the new id and the attempt number into a seed. A roll is kept only if
        /// its signature has not been produced this run, and only then is it named. The id is
        /// consumed even when every attempt collides and the method throws.
        /// </summary>
        internal static PinkRoll Offer(int item, int finish, int budget)
        {
            EnsureRun();
            uint id = ++serial;
            var def = ItemCatalog.GetItemDef((ItemIndex)item);
            for (int attempt = 0; attempt < 32; attempt++)
            {
                int seed = Environment.TickCount ^ (int)id * -1640531535 ^ attempt * 7919;
                var roll = PinkRecipes.Roll(id, item, finish, budget, seed);
                if (!signatures.Add(PinkRules.Signature(roll))) continue;
                roll.Name = PinkRecipes.Name(def.nameToken, Language.GetString(def.nameToken), roll, seed);
                return roll;
            }
            throw new InvalidOperationException("Could not generate a distinct pink roll");
        }
        /// <summary>
        /// Hands out an id from the same counter as Offer, so crafted and offered rolls never share
        /// an id within a run.
        /// </summary>
        internal static uint NextCraftId()
        {
            EnsureRun();
            return ++serial;
        }
        /// <summary>
        /// Server-side purchase. The roll must still be unslotted (Slot -1) and the offer tradeable
        /// for the money. The roll is then assigned a registry slot, bound to a catalog item and
        /// broadcast before the money is taken. A failed TryTrade after a passing CanTrade throws
        /// instead of returning false, because the slot is already spent. The item is given last,
        /// and For resyncs the book.
        /// </summary>
        internal static bool Purchase(
            CharacterMaster master,
            MarketListing offer,
            PinkRoll roll,
            uint money,
            out uint balance)
        {
            balance = money;
            if (!NetworkServer.active || !RoR2.Run.instance || !master || !CanPurchase(master) ||
                roll.Slot != -1 || !offer.CanTrade(false, money, 0)) return false;
            if (!Registry.TryAssign(roll)) return false;
            PinkCatalog.Bind(roll);
            BroadcastRoll(roll);
            if (!offer.TryTrade(false, money, 0, out balance))
                throw new InvalidOperationException("Pink offer changed during purchase");
            // This give runs through the Give hook, which limits a pink slot to one copy and
            // refuses it if any master already holds it.
            master.inventory.GiveItemPermanent(PinkCatalog.Definition(roll).itemIndex, 1);
            For(master);
            return true;
        }
        /// <summary>
        /// Public entry used after outside code changes a master's rolls.
        /// </summary>
        internal static void Publish(CharacterMaster master) => Changed(master);
        /// <summary>
        /// Resyncs the book, recalculates the current body's stats so the new rolls apply at once,
        /// and on the server announces the book revision to every client.
        /// </summary>
        static void Changed(CharacterMaster master)
        {
            var book = For(master);
            var body = master.GetBody();
            if (body) body.RecalculateStats();
            if (NetworkServer.active)
                NetworkServer.SendToAll(MessageId, RevisionMessage(master, book));
        }
        /// <summary>
        /// Global inventory callback. ClippyItem absorbs first so its rolls are current. Only
        /// masters that already have a book are synced, and a revision message is sent only when
        /// SyncBook actually raised the revision.
        /// </summary>
        static void InventoryChanged(Inventory inventory)
        {
            if (!RoR2.Run.instance) return;
            ClippyItem.Absorb(inventory);
            var master = inventory.GetComponent<CharacterMaster>();
            if (!master || !books.TryGetValue(master.netId, out var book)) return;
            uint revision = book.Revision;
            SyncBook(master, book);
            if (NetworkServer.active && revision != book.Revision)
                NetworkServer.SendToAll(MessageId, RevisionMessage(master, book));
        }
        /// <summary>
        /// Pink rolls are unique in a run: true if ClippyItem stores the roll or any master holds a
        /// permanent copy of its item.
        /// </summary>
        static bool AlreadyOwned(ItemIndex item)
        {
            var roll = PinkCatalog.Roll(item);
            if (roll != null && ClippyItem.Stored(roll.Id)) return true;
            foreach (var master in CharacterMaster.readOnlyInstancesList)
                if (master && master.inventory && master.inventory.GetItemCountPermanent(item) > 0)
                    return true;
            return false;
        }
        /// <summary>
        /// Replaces permanent item giving. Clippy items are server-only: zero or negative counts
        /// pass only as removals while ClippyItem is updating, and gains are limited to one copy
        /// unless updating. Non-pink items and all removals pass unchanged. A positive pink grant
        /// needs a server, a run, a known roll and no existing owner, and always gives exactly 1; a
        /// request for 5 still yields one copy.
        /// </summary>
        static void Give(
            On.RoR2.Inventory.orig_GiveItemPermanent_ItemIndex_int orig,
            Inventory inventory,
            ItemIndex item,
            int count)
        {
            if (ClippyItem.IsClippy(item))
            {
                if (!NetworkServer.active) return;
                if (count <= 0)
                {
                    if (count < 0 && ClippyItem.Updating(inventory)) orig(inventory, item, count);
                    return;
                }
                if (!ClippyItem.Updating(inventory) && inventory.GetItemCountPermanent(item) > 0) return;
                orig(inventory, item, ClippyItem.Updating(inventory) ? count : 1);
                ClippyItem.Absorb(inventory);
                return;
            }
            if (!PinkCatalog.IsSlot(item) || count < 0)
            {
                orig(inventory, item, count);
                return;
            }
            if (!NetworkServer.active || !RoR2.Run.instance || PinkCatalog.Roll(item) == null ||
                count <= 0 || AlreadyOwned(item)) return;
            orig(inventory, item, 1);
            ClippyItem.Absorb(inventory);
        }
        /// <summary>
        /// Pickup grant path for pink pickups: only a pickup that resolves to a known roll not yet
        /// owned is granted through ItemDef.AttemptGrant; anything else grants nothing here.
        /// </summary>
        internal static void Grant(ref PickupDef.GrantContext context)
        {
            var pickup = PickupCatalog.GetPickupDef(context.pickupIndex);
            if (pickup == null || PinkCatalog.Roll(pickup.itemIndex) == null ||
                AlreadyOwned(pickup.itemIndex)) return;
            ItemDef.AttemptGrant(ref context);
        }
        /// <summary>
        /// Runs after the original Awake and adds PinkIconRefresh once per icon, so icons created
        /// after rolls change still refresh.
        /// </summary>
        static void Icon(On.RoR2.UI.ItemIcon.orig_Awake orig, RoR2.UI.ItemIcon icon)
        {
            orig(icon);
            if (!icon.GetComponent<PinkIconRefresh>())
                icon.gameObject.AddComponent<PinkIconRefresh>();
        }
        /// <summary>
        /// Subscribes every hook and event, including the recipe and scrapping hooks, and resolves
        /// the stat backing fields. A missing field throws MissingFieldException here, at install
        /// time, rather than during the first stat recalculation.
        /// </summary>
        internal static void Install()
        {
            On.RoR2.CharacterBody.RecalculateStats += Stats;
            On.RoR2.Inventory.GiveItemPermanent_ItemIndex_int += Give;
            On.RoR2.UI.ItemIcon.Awake += Icon;
            Inventory.onInventoryChangedGlobal += InventoryChanged;
            On.RoR2.GlobalEventManager.OnHitEnemy += Hit;
            On.RoR2.HealthComponent.TakeDamage += Damage;
            InstallRecipes();
            PinkScrapping.Install();
            GlobalEventManager.onCharacterDeathGlobal += Killed;
            RoR2.Run.onRunStartGlobal += BeginRun;
            RoR2.Run.onRunDestroyGlobal += RunEnded;
            CharacterBody.onBodyStartGlobal += BodyStarted;
            foreach (var name in new[] { "damage", "attackSpeed", "moveSpeed", "crit", "critMultiplier", "armor", "maxHealth", "regen" })
                statFields[name] = typeof(CharacterBody).GetField(
                        "<" + name + ">k__BackingField",
                        BindingFlags.Instance | BindingFlags.NonPublic) ??
                    throw new MissingFieldException("CharacterBody." + name);
        }
        /// <summary>
        /// Undoes Install in mirror order, removes network handlers from the server and from the
        /// tracked client, then clears all state so a later Install starts empty.
        /// </summary>
        internal static void Dispose()
        {
            On.RoR2.Inventory.GiveItemPermanent_ItemIndex_int -= Give;
            On.RoR2.UI.ItemIcon.Awake -= Icon;
            Inventory.onInventoryChangedGlobal -= InventoryChanged;
            On.RoR2.CharacterBody.RecalculateStats -= Stats;
            On.RoR2.GlobalEventManager.OnHitEnemy -= Hit;
            On.RoR2.HealthComponent.TakeDamage -= Damage;
            DisposeRecipes();
            PinkScrapping.Dispose();
            GlobalEventManager.onCharacterDeathGlobal -= Killed;
            RoR2.Run.onRunStartGlobal -= BeginRun;
            RoR2.Run.onRunDestroyGlobal -= RunEnded;
            CharacterBody.onBodyStartGlobal -= BodyStarted;
            if (registered && NetworkServer.active)
            {
                NetworkServer.UnregisterHandler(MessageId);
                NetworkServer.UnregisterHandler(RuntimeMessageId);
                NetworkServer.UnregisterHandler(RechargeMessageId);
            }
            if (client != null)
            {
                client.UnregisterHandler(MessageId);
                client.UnregisterHandler(RuntimeMessageId);
                client.UnregisterHandler(SkillMessageId);
            }
            client = null;
            registered = false;
            Clear();
        }
        /// <summary>
        /// Full wipe: registry, catalog bindings, books, ClippyItem state, runtime and recipe
        /// state, signatures, queries and the id counter. EnsureRun calls it when a different Run
        /// appears.
        /// </summary>
        static void Clear()
        {
            Registry.Clear();
            PinkCatalog.Reset();
            displaysDirty = false;
            books.Clear();
            ClippyItem.Clear();
            ResetRuntime();
            signatures.Clear();
            queries.Clear();
            serial = 0;
            queryAt = 0f;
            run = null;
        }
        /// <summary>
        /// Drops per-run runtime, books and query state when a run is destroyed. The registry,
        /// catalog and id counter stay until EnsureRun sees the next Run instance and clears them.
        /// </summary>
        static void RunEnded(RoR2.Run ended)
        {
            books.Clear();
            ResetRuntime();
            signatures.Clear();
            queries.Clear();
            queryAt = 0f;
        }
        /// <summary>
        /// Attaches the recipe observer first, since AttachRecipeObserver applies its own player
        /// check. For player bodies it then builds or syncs the book and recalculates stats, so a
        /// freshly spawned body starts with its roll bonuses.
        /// </summary>
        static void BodyStarted(CharacterBody body)
        {
            AttachRecipeObserver(body);
            if (!body.master || !body.master.GetComponent<PlayerCharacterMasterController>()) return;
            For(body.master);
            body.RecalculateStats();
        }
        static void BeginRun(RoR2.Run created) => EnsureRun();
        /// <summary>
        /// No-op without a run or when the run is unchanged; a different instance clears everything
        /// before it is adopted, so nothing leaks between runs.
        /// </summary>
        static void EnsureRun()
        {
            var current = RoR2.Run.instance;
            if (!current || run == current) return;
            Clear();
            run = current;
        }
        /// <summary>
        /// Writes a stat through its backing field; Install must have resolved the name first, or
        /// the dictionary lookup throws.
        /// </summary>
        static void Set(CharacterBody body, string name, float value) =>
            statFields[name].SetValue(body, value);
        /// <summary>
        /// Applies roll and runtime bonuses after vanilla stats. Damage and attack speed
        /// multipliers never drop below .1: a damage bonus of -.95 still leaves 10%. Root forces
        /// move speed to 0. Crit is clamped to 0–100, critical damage and armor add directly, max
        /// health loses up to 80%, and regeneration shrinks by its penalty.
        /// </summary>
        static void Stats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody body)
        {
            // Health is read before the original recalculation so it can be restored below.
            float health = body.healthComponent ? body.healthComponent.health : 0f;
            orig(body);
            if (!body.master || !RoR2.Run.instance) return;
            var bonus = PinkRules.Bonuses(Owned(body.inventory, true)) + RuntimeBonus(body);
            Set(body, "damage", body.damage * Mathf.Max(.1f, 1f + bonus.Damage));
            Set(body, "attackSpeed", body.attackSpeed * Mathf.Max(.1f, 1f + bonus.Attack));
            Set(body, "moveSpeed", bonus.Rooted ? 0f : Mathf.Max(0f, body.moveSpeed * (1f + bonus.Movement)));
            Set(body, "armor", body.armor + bonus.Armor);
            Set(body, "crit", Mathf.Clamp(body.crit + bonus.Crit, 0f, 100f));
            Set(body, "critMultiplier", body.critMultiplier + bonus.CritDamage);
            float penalty = Mathf.Min(.8f, Penalty(body, PinkNegative.MaximumHealth));
            // Remembering the last penalty lets the health clamp below also run once on the
            // recalculation that removes a penalty.
            lastHealthPenalty.TryGetValue(body, out float previous);
            lastHealthPenalty[body] = penalty;
            Set(body, "maxHealth", Mathf.Max(1f, body.maxHealth * (1f - penalty)));
            Set(body, "regen", body.regen * (1f - Penalty(body, PinkNegative.Regeneration)));
            // While a max-health penalty is active or was just removed, health is reset to its
            // value from before recalculation, capped at the new maximum. Example: penalty .5 on
            // 200 max gives 100, so 180 health becomes 100.
            if (NetworkServer.active && (penalty > 0f || previous > 0f) &&
                body.healthComponent && body.healthComponent.alive)
                body.healthComponent.Networkhealth = Mathf.Min(health, body.maxHealth);
        }
        /// <summary>
        /// Scales scripted damage by static roll bonuses only; runtime buffs and negatives are not
        /// included.
        /// </summary>
        internal static float ScaleScriptedDamage(CharacterMaster master, float damage) =>
            damage * (1f + PinkRules.Bonuses(Owned(master.inventory, true)).Damage);
        /// <summary>
        /// Runs after vanilla on-hit. Server-side, it ignores rejected, zero-proc or zero-damage
        /// hits. The victim's HealthComponent is found directly or through its body, and attacker
        /// and victim must be enemies with a main hurt box. Recipe rolls are dispatched first;
        /// other rolls update their state and may chain lightning.
        /// </summary>
        static void Hit(
            On.RoR2.GlobalEventManager.orig_OnHitEnemy orig,
            GlobalEventManager manager,
            DamageInfo damage,
            GameObject victim)
        {
            orig(manager, damage, victim);
            if (!NetworkServer.active || damage.rejected || damage.procCoefficient <= 0f ||
                damage.damage <= 0f || !damage.attacker || !victim) return;
            var attacker = damage.attacker.GetComponent<CharacterBody>();
            var health = victim.GetComponent<HealthComponent>();
            if (!health)
            {
                var victimBody = victim.GetComponent<CharacterBody>();
                health = victimBody ? victimBody.healthComponent : null;
            }
            if (!attacker || !attacker.master || !health || !health.body || !health.body.mainHurtBox ||
                !TeamManager.IsTeamEnemy(attacker.teamComponent.teamIndex, health.body.teamComponent.teamIndex))
                return;
            DispatchHitRecipes(attacker, damage, health);
            float now = Time.fixedTime;
            foreach (var roll in Owned(attacker.inventory, true))
            {
                // Recipe rolls were handled by DispatchHitRecipes; only non-recipe rolls update
                // PinkRules state here.
                if (PinkRecipes.IsRecipe(roll)) continue;
                var state = StateFor(attacker, roll).State;
                PinkRules.Hit(roll, state, damage.crit, now);
                // Only Ukulele family rolls that are ready can chain. Variant 2 always counts as a
                // proc; others roll ProcChance scaled by the proc coefficient, with the master's
                // luck.
                if (roll.Family != PinkFamily.Ukulele || now < state.Ready) continue;
                bool proc = roll.Variant == 2 ||
                    Util.CheckRoll(PinkRules.ProcChance(roll, damage.procCoefficient) * 100f, attacker.master);
                if (PinkRules.TryChain(roll, state, now, proc))
                    StartLightning(attacker, roll, damage.position, health);
            }
        }
        /// <summary>
        /// Per-frame driver, in order: adopt a new run, advance server runtime, refresh pickup
        /// displays when flagged, register server handlers once, and follow client changes by
        /// moving handlers to the new client. A new client resets queryAt so it queries at once.
        /// </summary>
        internal static void Tick()
        {
            EnsureRun();
            if (NetworkServer.active && RoR2.Run.instance) TickRuntime();
            if (displaysDirty)
            {
                displaysDirty = false;
                PinkCatalog.RefreshDisplays();
            }
            if (NetworkServer.active && !registered)
            {
                NetworkServer.RegisterHandler(MessageId, ReceiveServer);
                NetworkServer.RegisterHandler(RechargeMessageId, ReceiveRecharge);
                registered = true;
            }
            // Clears the flag whenever no server is active, so the next host registers again.
            if (!NetworkServer.active) registered = false;
            var current = NetworkManager.singleton ? NetworkManager.singleton.client : null;
            if (current != client)
            {
                if (client != null)
                {
                    client.UnregisterHandler(MessageId);
                    client.UnregisterHandler(RuntimeMessageId);
                    client.UnregisterHandler(SkillMessageId);
                }
                client = current;
                if (client != null)
                {
                    client.RegisterHandler(MessageId, ReceiveClient);
                    client.RegisterHandler(RuntimeMessageId, ReceiveRuntime);
                    client.RegisterHandler(SkillMessageId, ReceiveSkillChange);
                }
                queryAt = 0f;
            }
            // Only a connected pure client sends queries, at most every two unscaled seconds. The
            // revision field carries how many registry slots it already holds contiguously, so the
            // server can send only what is missing.
            if (!RoR2.Run.instance || NetworkServer.active || client == null || !client.isConnected ||
                Time.unscaledTime < queryAt) return;
            queryAt = Time.unscaledTime + 2f;
            client.Send(MessageId, new PinkMessage
            {
                Operation = 0,
                Run = RoR2.Run.instance.netId,
                Revision = (uint)Registry.Contiguous
            });
        }
        /// <summary>
        /// Operation 1: announces a master's book revision to clients.
        /// </summary>
        static PinkMessage RevisionMessage(CharacterMaster master, Book book) => new PinkMessage
        {
            Operation = 1,
            Run = RoR2.Run.instance.netId,
            Owner = master.netId,
            Revision = book.Revision
        };
        /// <summary>
        /// Operation 3 with a single roll: sends one newly bound or changed roll to every client
        /// and marks local displays for refresh.
        /// </summary>
        static void BroadcastRoll(PinkRoll roll)
        {
            NetworkServer.SendToAll(MessageId, new PinkMessage
            {
                Operation = 3,
                Run = RoR2.Run.instance.netId,
                Items = new[] { roll }
            });
            displaysDirty = true;
        }
        /// <summary>
        /// True only when the connection belongs to the network user controlling that master;
        /// ReceiveServer and ReceiveRecharge use it to reject requests about other players.
        /// </summary>
        static bool Owns(NetworkConnection connection, CharacterMaster master)
        {
            var player = master.GetComponent<PlayerCharacterMasterController>();
            return player && player.networkUser &&
                   player.networkUser.connectionToClient == connection;
        }
        /// <summary>
        /// Server handler. Messages for another run are dropped. Operation 0 (query) is throttled
        /// to once per second per connection and answered with registry batches, every player's
        /// book revision, all runtime snapshots and ClippyItem state. Operation 2 transfers and
        /// operation 4 drops, and both require the sender to own the named master. Other operations
        /// are ignored.
        /// </summary>
        static void ReceiveServer(NetworkMessage message)
        {
            var received = message.ReadMessage<PinkMessage>();
            if (!RoR2.Run.instance || received.Run != RoR2.Run.instance.netId) return;
            if (received.Operation == 0)
            {
                int connection = message.conn.connectionId;
                if (queries.TryGetValue(connection, out float until) && Time.unscaledTime < until) return;
                queries[connection] = Time.unscaledTime + 1f;
                // The client's reported count, capped at 1024, is passed to Registry.Batches, so a
                // client that is already current gets little or nothing back.
                foreach (var batch in Registry.Batches((int)Math.Min(received.Revision, 1024u)))
                    message.conn.Send(MessageId, new PinkMessage
                    {
                        Operation = 3,
                        Run = RoR2.Run.instance.netId,
                        Items = batch
                    });
                foreach (var player in PlayerCharacterMasterController.instances)
                    if (player && player.master)
                        message.conn.Send(MessageId, RevisionMessage(player.master, For(player.master)));
                foreach (var snapshot in runtimeSnapshots.Values)
                    message.conn.Send(RuntimeMessageId, snapshot);
                ClippyItem.SendAll(message.conn);
                return;
            }
            if (received.Operation != 2 && received.Operation != 4) return;
            var found = Util.FindNetworkObject(received.Owner);
            var master = found ? found.GetComponent<CharacterMaster>() : null;
            if (!master || !Owns(message.conn, master)) return;
            if (received.Operation == 4)
            {
                Drop(master, received.Id, received.Revision);
                return;
            }
            Transfer(master, received.Recipient, received.Id, received.Revision);
        }
        /// <summary>
        /// Client handler; a host ignores it, since its own state is authoritative. Operation 1
        /// raises a book revision and never lowers it, so reordered messages cannot roll it back.
        /// Operations 3 and 5 carry rolls: an unseen slot is accepted and bound, and a known slot
        /// only ever flips ReviveSpent from false to true.
        /// </summary>
        static void ReceiveClient(NetworkMessage message)
        {
            var received = message.ReadMessage<PinkMessage>();
            if (!RoR2.Run.instance || received.Run != RoR2.Run.instance.netId || NetworkServer.active) return;
            EnsureRun();
            if (received.Operation == 1)
            {
                if (!books.TryGetValue(received.Owner, out var book))
                    books.Add(received.Owner, book = new Book());
                if (received.Revision > book.Revision) book.Revision = received.Revision;
                return;
            }
            if (received.Operation != 3 && received.Operation != 5) return;
            bool changed = false;
            foreach (var roll in received.Items)
            {
                var known = Registry.At(roll.Slot);
                if (known != null)
                {
                    if (known.Id == roll.Id && roll.ReviveSpent && !known.ReviveSpent)
                    {
                        known.ReviveSpent = true;
                        PinkCatalog.Bind(known);
                        changed = true;
                    }
                }
                else if (Registry.Accept(roll))
                {
                    PinkCatalog.Bind(roll);
                    changed = true;
                }
            }
            // Operation 5 also hands the rolls to ClippyItem and recalculates the owner's body,
            // whether or not the registry changed.
            if (received.Operation == 5)
            {
                ClippyItem.Accept(received.Owner, received.Items);
                var found = Util.FindNetworkObject(received.Owner);
                var owner = found ? found.GetComponent<CharacterMaster>() : null;
                if (owner && owner.GetBody()) owner.GetBody().RecalculateStats();
            }
            // After any registry change, every body is recalculated and every pickup display
            // showing a pink roll is re-set, so names and visuals match the new data.
            if (!changed) return;
            displaysDirty = true;
            foreach (var master in CharacterMaster.readOnlyInstancesList)
                if (master && master.GetBody()) master.GetBody().RecalculateStats();
            foreach (var display in UnityEngine.Object.FindObjectsOfType<PickupDisplay>())
            {
                var pickup = PickupCatalog.GetPickupDef(display.GetPickupIndex());
                if (PinkCatalog.Roll(pickup?.itemIndex ?? ItemIndex.None) == null) continue;
                var unique = new UniquePickup(display.GetPickupIndex());
                display.SetPickup(ref unique, true);
            }
        }
        /// <summary>
        /// Requests a gift of a roll to another master, stamped with the giver's current book
        /// revision. A host applies it at once; a client sends operation 2 and the server decides.
        /// </summary>
        internal static void Gift(CharacterMaster owner, CharacterMaster recipient, uint id)
        {
            if (!RoR2.Run.instance) return;
            var message = new PinkMessage
            {
                Operation = 2,
                Run = RoR2.Run.instance.netId,
                Owner = owner.netId,
                Recipient = recipient.netId,
                Id = id,
                Revision = For(owner).Revision
            };
            if (NetworkServer.active)
            {
                Transfer(owner, message.Recipient, id, message.Revision);
                return;
            }
            if (client != null && client.isConnected) client.Send(MessageId, message);
        }
        /// <summary>
        /// Server-side transfer. Rolls held through ClippyItem cannot move. The recipient must be a
        /// different, same-team player master with book room, and both bodies must be alive.
        /// TryTransferTo checks the id and revision, so a request based on a stale book fails
        /// without effect.
        /// </summary>
        static void Transfer(CharacterMaster owner, NetworkInstanceId recipientId, uint id, uint revision)
        {
            if (ClippyItem.Contains(owner, id)) return;
            var found = Util.FindNetworkObject(recipientId);
            var recipient = found ? found.GetComponent<CharacterMaster>() : null;
            if (!recipient || recipient == owner || recipient.teamIndex != owner.teamIndex ||
                !recipient.GetComponent<PlayerCharacterMasterController>() || !CanReceive(recipient)) return;
            var giver = owner.GetBody();
            var taker = recipient.GetBody();
            if (!giver || !giver.healthComponent.alive || !taker || !taker.healthComponent.alive) return;
            var source = For(owner);
            var target = For(recipient);
            if (!source.TryTransferTo(target, id, revision)) return;
            var index = PinkCatalog.Definition(target.Items.Find(r => r.Id == id)).itemIndex;
            // Removal must come first: the Give hook refuses a pink item while any master still
            // holds a permanent copy, so giving before removing would lose the recipient's copy.
            owner.inventory.RemoveItemPermanent(index, 1);
            recipient.inventory.GiveItemPermanent(index, 1);
            Changed(owner);
            Changed(recipient);
        }
        /// <summary>
        /// Requests dropping a roll as a world pickup, stamped with the owner's current revision;
        /// host applies, client sends operation 4.
        /// </summary>
        internal static void RequestDrop(CharacterMaster owner, uint id)
        {
            if (!RoR2.Run.instance) return;
            var message = new PinkMessage
            {
                Operation = 4,
                Run = RoR2.Run.instance.netId,
                Owner = owner.netId,
                Id = id,
                Revision = For(owner).Revision
            };
            if (NetworkServer.active)
            {
                Drop(owner, id, message.Revision);
                return;
            }
            if (client != null && client.isConnected) client.Send(MessageId, message);
        }
        /// <summary>
        /// Server-side drop. It needs an exact revision match, the roll in the book and a living
        /// body. The pickup spawns three units in front of the body's core. The item is removed
        /// only after the pickup was created, so a failed spawn keeps the roll.
        /// </summary>
        static void Drop(CharacterMaster owner, uint id, uint revision)
        {
            if (ClippyItem.Contains(owner, id)) return;
            var book = For(owner);
            var body = owner.GetBody();
            var roll = book.Items.Find(r => r.Id == id);
            if (book.Revision != revision || roll == null || !body || !body.healthComponent.alive) return;
            var index = PinkCatalog.Definition(roll).itemIndex;
            var info = new GenericPickupController.CreatePickupInfo
            {
                pickup = new UniquePickup(PickupCatalog.FindPickupIndex(index)),
                position = body.corePosition + body.gameObject.transform.forward * 3f
            };
            if (!GenericPickupController.CreatePickup(ref info)) return;
            owner.inventory.RemoveItemPermanent(index, 1);
            Changed(owner);
        }
        /// <summary>
        /// Serializes a roll field by field; ReadRoll must read the same fields in the same order
        /// and types. Enums and small counts go out as single bytes, so only values 0–255 survive
        /// the round trip.
        /// </summary>
        internal static void WriteRoll(NetworkWriter writer, PinkRoll r)
        {
            writer.Write(r.Id);
            writer.Write(r.Slot);
            writer.Write(r.BaseItem);
            writer.Write((byte)r.Family);
            writer.Write((byte)r.Finish);
            writer.Write(r.Name);
            writer.Write(r.Value);
            writer.Write(r.Extra);
            writer.Write(r.Chance);
            writer.Write(r.Cooldown);
            writer.Write(r.Range);
            writer.Write((byte)r.Targets);
            writer.Write(r.Variant);
            writer.Write(r.Threshold);
            writer.Write(r.Duration);
            writer.Write(r.Interval);
            writer.Write(r.Secondary);
            writer.Write(r.RepeatChance);
            writer.Write((byte)r.Stacks);
            writer.Write((byte)r.BudgetCSV);
            writer.Write(r.ReviveSpent);
            writer.Write(r.Crafted);
            // Recipe count as one byte; ReadRoll rejects counts above 3.
            writer.Write((byte)r.Recipes.Length);
            foreach (var recipe in r.Recipes)
            {
                writer.Write((byte)recipe.Trigger);
                writer.Write((byte)recipe.Effect);
                writer.Write(recipe.Equipment);
                writer.Write(recipe.Amount);
                writer.Write(recipe.Chance);
                writer.Write(recipe.Duration);
                writer.Write(recipe.Cooldown);
                writer.Write(recipe.Range);
                writer.Write(recipe.Threshold);
                writer.Write((byte)recipe.Targets);
                writer.Write((byte)recipe.Count);
                writer.Write((byte)recipe.TriggerCount);
                writer.Write((byte)recipe.Limit);
                writer.Write(recipe.TriggerValue);
                writer.Write(recipe.Window);
                writer.Write(recipe.Secondary);
                writer.Write(recipe.Delay);
                writer.Write(recipe.Spread);
                writer.Write(recipe.Variant);
                writer.Write((byte)recipe.Target);
                writer.Write((byte)recipe.Skill);
                writer.Write((byte)recipe.Status);
                writer.Write((byte)recipe.Negative);
            }
        }
        /// <summary>
        /// Mirrors WriteRoll exactly. A recipe count above 3, or recipes that PinkRecipes.Valid
        /// rejects, throws InvalidOperationException instead of yielding a partial roll. Rolls
        /// without recipes skip validation.
        /// </summary>
        internal static PinkRoll ReadRoll(NetworkReader reader)
        {
            var roll = new PinkRoll
            {
                Id = reader.ReadUInt32(),
                Slot = reader.ReadInt32(),
                BaseItem = reader.ReadInt32(),
                Family = (PinkFamily)reader.ReadByte(),
                Finish = reader.ReadByte(),
                Name = reader.ReadString(),
                Value = reader.ReadSingle(),
                Extra = reader.ReadSingle(),
                Chance = reader.ReadSingle(),
                Cooldown = reader.ReadSingle(),
                Range = reader.ReadSingle(),
                Targets = reader.ReadByte(),
                Variant = reader.ReadByte(),
                Threshold = reader.ReadSingle(),
                Duration = reader.ReadSingle(),
                Interval = reader.ReadSingle(),
                Secondary = reader.ReadSingle(),
                RepeatChance = reader.ReadSingle(),
                Stacks = reader.ReadByte(),
                BudgetCSV = reader.ReadByte(),
                ReviveSpent = reader.ReadBoolean(),
                Crafted = reader.ReadBoolean()
            };
            int count = reader.ReadByte();
            if (count > 3) throw new InvalidOperationException("Invalid pink recipe count");
            roll.Recipes = new PinkRecipe[count];
            for (int i = 0; i < count; i++)
                roll.Recipes[i] = new PinkRecipe
                {
                    Trigger = (PinkTrigger)reader.ReadByte(),
                    Effect = (PinkEffect)reader.ReadByte(),
                    Equipment = reader.ReadInt32(),
                    Amount = reader.ReadSingle(),
                    Chance = reader.ReadSingle(),
                    Duration = reader.ReadSingle(),
                    Cooldown = reader.ReadSingle(),
                    Range = reader.ReadSingle(),
                    Threshold = reader.ReadSingle(),
                    Targets = reader.ReadByte(),
                    Count = reader.ReadByte(),
                    TriggerCount = reader.ReadByte(),
                    Limit = reader.ReadByte(),
                    TriggerValue = reader.ReadSingle(),
                    Window = reader.ReadSingle(),
                    Secondary = reader.ReadSingle(),
                    Delay = reader.ReadSingle(),
                    Spread = reader.ReadSingle(),
                    Variant = reader.ReadByte(),
                    Target = (PinkTarget)reader.ReadByte(),
                    Skill = (PinkSkill)reader.ReadByte(),
                    Status = (PinkStatus)reader.ReadByte(),
                    Negative = (PinkNegative)reader.ReadByte()
                };
            if (count != 0 && !PinkRecipes.Valid(roll))
                throw new InvalidOperationException("Invalid pink recipe values");
            return roll;
        }
        /// <summary>
        /// Timed effect from a negative rule, one per (owner, item, recipe index, target). It
        /// penalises the owner itself or strengthens enemies, depending on Kind.
        /// </summary>
        sealed class NegativeBenefit
        {
            internal CharacterBody Owner;
            internal CharacterBody Target;
            internal uint Item;
            internal int Index;
            internal PinkNegative Kind;
            internal float Amount;
            internal float Until;
        }
        /// <summary>
        /// Scheduled self-damage from Bleed, Burn or Backlash negatives: Ticks hits of Damage each,
        /// Interval apart, the next at Next.
        /// </summary>
        sealed class SelfDamage
        {
            internal CharacterBody Owner;
            internal uint Item;
            internal float Damage;
            internal float Next;
            internal float Interval;
            internal int Ticks;
            internal PinkNegative Kind;
        }
        /// <summary>
        /// Negative entries, capped at 4096 in NegativeTo; scheduled self-damage, capped at 512 in
        /// ExecuteNegative.
        /// </summary>
        static readonly List<NegativeBenefit> negatives = new List<NegativeBenefit>();
        static readonly List<SelfDamage> selfDamage = new List<SelfDamage>();
        /// <summary>
        /// GoldLoss uses per (item, rule, scene handle); at most four per scene, and a new scene
        /// handle starts a fresh count.
        /// </summary>
        static readonly Dictionary<(uint item, int rule, int scene), int> negativeGoldUses = new Dictionary<(uint, int, int), int>();
        /// <summary>
        /// True only while DeathRewards.OnKilledServer runs, so the gold penalty touches kill
        /// rewards and not other income.
        /// </summary>
        [ThreadStatic] static bool killGold;
        /// <summary>
        /// Last max-health penalty seen per body, read by Stats to restore health when a penalty
        /// ends.
        /// </summary>
        static readonly Dictionary<CharacterBody, float> lastHealthPenalty = new Dictionary<CharacterBody, float>();
        static ILHook goldPenaltyHook;
        /// <summary>
        /// Clears all negative state; called from ResetRecipes.
        /// </summary>
        static void ResetNegatives()
        {
            negatives.Clear();
            selfDamage.Clear();
            negativeGoldUses.Clear();
            lastHealthPenalty.Clear();
            killGold = false;
        }
        /// <summary>
        /// Unexpired negatives on a body whose owner is alive and still actively owns the roll;
        /// losing the roll ends its penalties at once.
        /// </summary>
        static IEnumerable<NegativeBenefit> ActiveNegatives(CharacterBody body) =>
            negatives.Where(n => n.Target == body &&
                                 n.Until > Time.fixedTime &&
                                 n.Owner &&
                                 RecipeOwner(n.Owner, n.Item));
        /// <summary>
        /// Sums the amounts of one negative kind on a body; a missing body gives 0.
        /// </summary>
        static float NegativeAmount(CharacterBody body, PinkNegative kind) =>
            !body ? 0f : ActiveNegatives(body)
                .Where(n => n.Kind == kind)
                .Sum(n => n.Amount);
        /// <summary>
        /// Penalty fraction in 0–1. A missing body or a disabled inventory gives 0. The server sums
        /// active negatives and clamps them. A client reads the runtime snapshot, and only if it
        /// was made for this exact body and is one of the four kinds carried. Example: server
        /// negatives of .3 and .4 on max health give .7, which Stats then caps at .8.
        /// </summary>
        static float Penalty(CharacterBody body, PinkNegative kind)
        {
            if (!body || body.inventory && body.inventory.inventoryDisabled)
                return 0f;
            if (NetworkServer.active)
                return Mathf.Clamp01(NegativeAmount(body, kind));
            return body.master && runtimeSnapshots.TryGetValue(
                       body.master.netId,
                       out var snapshot) &&
                   snapshot.Body == body.netId
                ? kind switch
                {
                    PinkNegative.ReducedRewards => snapshot.GoldPenalty,
                    PinkNegative.Regeneration => snapshot.RegenPenalty,
                    PinkNegative.Healing => snapshot.HealingPenalty,
                    PinkNegative.MaximumHealth => snapshot.HealthPenalty,
                    _ => 0f
                }
                : 0f;
        }
        static float NegativeHealing(CharacterBody body) =>
            Penalty(body, PinkNegative.Healing);
        /// <summary>
        /// Turns active negatives into stat changes. Owner penalties subtract and enemy kinds add.
        /// Crit chance is in percentage points (amount .1 costs 10). Damage, attack and movement
        /// never fall below -.8; crit and armor are unbounded here.
        /// </summary>
        static PinkStats NegativeStatBonus(CharacterBody body)
        {
            float damage = 0f;
            float attack = 0f;
            float movement = 0f;
            float critChance = 0f;
            float armor = 0f;
            bool root = false;
            foreach (var negative in ActiveNegatives(body))
                switch (negative.Kind)
                {
                    case PinkNegative.Damage:
                        damage -= negative.Amount;
                        break;
                    case PinkNegative.AttackSpeed:
                        attack -= negative.Amount;
                        break;
                    case PinkNegative.MovementSpeed:
                        movement -= negative.Amount;
                        break;
                    case PinkNegative.CriticalChance:
                        critChance -= negative.Amount * 100f;
                        break;
                    case PinkNegative.Armor:
                        armor -= negative.Amount;
                        break;
                    case PinkNegative.Root:
                        root = true;
                        break;
                    case PinkNegative.EnemyHaste:
                        attack += negative.Amount;
                        movement += negative.Amount;
                        break;
                    case PinkNegative.EnemyDamage:
                        damage += negative.Amount;
                        break;
                    case PinkNegative.EnemyArmor:
                        armor += negative.Amount;
                        break;
                }
            return new PinkStats(
                Mathf.Max(-.8f, damage),
                Mathf.Max(-.8f, attack),
                Mathf.Max(-.8f, movement),
                critChance,
                0f,
                armor,
                root);
        }
        /// <summary>
        /// Refreshes an existing entry in place (kind, amount and a duration restarting from now)
        /// or adds a new one. New entries are dropped once 4096 exist. The target is recalculated
        /// so the change shows at once.
        /// </summary>
        static void NegativeTo(
            CharacterBody owner,
            PinkRoll item,
            int index,
            PinkRecipe rule,
            CharacterBody target)
        {
            var existing = negatives.Find(n => n.Owner == owner &&
                                               n.Item == item.Id &&
                                               n.Index == index &&
                                               n.Target == target);
            if (existing == null)
            {
                if (negatives.Count >= 4096) return;
                negatives.Add(existing = new NegativeBenefit
                {
                    Owner = owner,
                    Item = item.Id,
                    Index = index,
                    Target = target
                });
            }
            existing.Kind = rule.Negative;
            existing.Amount = rule.Amount;
            existing.Until = Time.fixedTime + rule.Duration;
            target.RecalculateStats();
        }
        /// <summary>
        /// Deals capped, armor-bypassing, zero-proc damage to the owner. It requires that the roll
        /// is still owned and that DesktopProtection does not protect the owner. The budget
        /// argument is 15/12 of natural damage (natural 12 gives 15) over a one-second period, and
        /// nothing happens when the grant is zero.
        /// </summary>
        static void HurtSelf(
            CharacterBody owner,
            uint item,
            float damage,
            PinkNegative kind)
        {
            if (!RecipeOwner(owner, item) || DesktopProtection.Protects(owner))
                return;
            if (!selfBudgets.TryGetValue(owner, out var budget))
                selfBudgets[owner] = budget = new PinkRateBudget();
            float allowed = budget.Spend(
                Time.fixedTime,
                damage,
                NaturalDamage(owner) * 15f / 12f,
                1f);
            if (allowed <= 0f) return;
            // Raising recipeDepth stops the resulting Hurt event from dispatching recipes, so a
            // cost cannot trigger further costs.
            recipeDepth++;
            try
            {
                owner.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = owner.gameObject,
                    inflictor = owner.gameObject,
                    damage = allowed,
                    crit = false,
                    procCoefficient = 0f,
                    damageType = DamageType.BypassArmor,
                    position = owner.corePosition,
                    damageColorIndex = kind == PinkNegative.Bleed
                        ? DamageColorIndex.Bleed
                        : DamageColorIndex.Item
                });
            }
            finally
            {
                recipeDepth--;
            }
        }
        /// <summary>
        /// Applies a negative rule to its owner or nearby enemies.
        /// </summary>
        static void ExecuteNegative(
            CharacterBody owner,
            PinkRoll item,
            int index,
            PinkRecipe rule)
        {
            switch (rule.Negative)
            {
                // Stat-style penalties on the owner become timed NegativeBenefit entries, read
                // later by stats, healing, regeneration and gold.
                case PinkNegative.Damage:
                case PinkNegative.AttackSpeed:
                case PinkNegative.MovementSpeed:
                case PinkNegative.CriticalChance:
                case PinkNegative.Armor:
                case PinkNegative.MaximumHealth:
                case PinkNegative.Healing:
                case PinkNegative.Regeneration:
                case PinkNegative.Root:
                case PinkNegative.ReducedRewards:
                    NegativeTo(owner, item, index, rule, owner);
                    break;
                case PinkNegative.HealthCost:
                    HurtSelf(owner, item.Id, NaturalDamage(owner) * rule.Amount, rule.Negative);
                    break;
                // Damage is split into passes every half second at most. Example: duration 2,
                // amount .5, natural damage 20 gives 4 passes of 2.5, the first after .5 s.
                // Backlash is one pass after Delay. Bleed and Burn also add the matching vanilla
                // buff for its visual.
                case PinkNegative.Bleed:
                case PinkNegative.Burn:
                case PinkNegative.Backlash:
                    if (selfDamage.Count >= 512) break;
                    int passes = rule.Negative == PinkNegative.Backlash
                        ? 1
                        : Mathf.Max(1, Mathf.CeilToInt(rule.Duration / .5f));
                    selfDamage.Add(new SelfDamage
                    {
                        Owner = owner,
                        Item = item.Id,
                        Kind = rule.Negative,
                        Damage = NaturalDamage(owner) * rule.Amount / passes,
                        Ticks = passes,
                        Interval = rule.Duration / passes,
                        Next = Time.fixedTime + (rule.Negative == PinkNegative.Backlash
                            ? rule.Delay
                            : rule.Duration / passes)
                    });
                    if (rule.Negative != PinkNegative.Backlash)
                        owner.AddTimedBuff(
                            rule.Negative == PinkNegative.Bleed
                                ? RoR2Content.Buffs.Bleeding
                                : RoR2Content.Buffs.OnFire,
                            rule.Duration);
                    break;
                // remove a fraction of the current shield/barrier
                case PinkNegative.ShieldDrain:
                    owner.healthComponent.Networkshield = Mathf.Max(
                        0f,
                        owner.healthComponent.shield * (1f - rule.Amount));
                    break;
                case PinkNegative.BarrierDrain:
                    owner.healthComponent.Networkbarrier = Mathf.Max(
                        0f,
                        owner.healthComponent.barrier * (1f - rule.Amount));
                    break;
                case PinkNegative.SkillDelay:
                case PinkNegative.SkillCharge:
                case PinkNegative.SkillLock:
                    ChangeSkills(owner, rule);
                    break;
                // Pushes the owner backwards, against its aim or facing.
                case PinkNegative.Recoil:
                    Push(
                        owner.healthComponent,
                        -(owner.inputBank
                            ? owner.inputBank.aimDirection
                            : owner.gameObject.transform.forward),
                        rule.Amount);
                    break;
                // Pushes nearby enemies toward the owner.
                case PinkNegative.AttractEnemies:
                    foreach (var target in RecipeTargets(
                                 owner,
                                 owner.corePosition,
                                 rule.Range,
                                 rule.Targets,
                                 null))
                        Push(
                            target.healthComponent,
                            (owner.corePosition - target.gameObject.transform.position).normalized,
                            rule.Amount);
                    break;
                // Heal and barrier act at once as a fraction of each enemy's full health; haste,
                // damage and armor become timed negatives on the enemy bodies.
                case PinkNegative.EnemyHeal:
                case PinkNegative.EnemyBarrier:
                case PinkNegative.EnemyHaste:
                case PinkNegative.EnemyDamage:
                case PinkNegative.EnemyArmor:
                    foreach (var target in RecipeTargets(
                                 owner,
                                 owner.corePosition,
                                 rule.Range,
                                 rule.Targets,
                                 null))
                    {
                        var body = target.healthComponent.body;
                        if (rule.Negative == PinkNegative.EnemyHeal)
                            body.healthComponent.Heal(
                                body.healthComponent.fullHealth * rule.Amount,
                                default,
                                true);
                        else if (rule.Negative == PinkNegative.EnemyBarrier)
                            body.healthComponent.AddBarrier(
                                body.healthComponent.fullHealth * rule.Amount);
                        else
                            NegativeTo(owner, item, index, rule, body);
                    }
                    break;
                // Spawns hostile Monster-team summons, alternating between two prefabs and sides
                // of the owner (±5 sideways, 3 forward, grounded). It stops once the item has 2 or
                // the owner has 8 summons. Each is tagged so its damage is attributed to this
                // rule, and lives 30 seconds.
                case PinkNegative.HostileSummons:
                    for (int n = 0; n < rule.Count; n++)
                    {
                        if (summons.Count(s => s.Item == item.Id) >= 2 ||
                            summons.Count(s => s.Owner == owner) >= 8)
                            break;
                        var position = Ground(
                            owner.footPosition +
                            new Vector3(n % 2 == 0 ? 5f : -5f, 0f, 3f));
                        var master = new MasterSummon
                        {
                            masterPrefab =
                                PinkRecipeAssets.Native[
                                    PinkRecipeAssets.Keys[6 + (n % 2)]],
                            position = position,
                            rotation = Quaternion.identity,
                            teamIndexOverride = TeamIndex.Monster,
                            useAmbientLevel = true,
                            ignoreTeamMemberLimit = true
                        }.Perform();
                        if (master)
                        {
                            var tag = master.gameObject.AddComponent<PinkSummonTag>();
                            tag.Owner = owner;
                            tag.Item = item.Id;
                            tag.Rule = rule;
                            summons.Add(new Summoned
                            {
                                Owner = owner,
                                Master = master,
                                Item = item.Id,
                                Until = Time.fixedTime + 30f,
                                DamageFactor = 1f
                            });
                        }
                    }
                    break;
                // Takes gold scaled from the normal chest cost, up to four times per item, rule
                // and scene. The subtraction is clamped to current money, so the unsigned balance
                // never wraps below zero.
                case PinkNegative.GoldLoss:
                    var goldUse = (item.Id, index, UnityEngine.SceneManagement.SceneManager
                        .GetActiveScene().handle);
                    negativeGoldUses.TryGetValue(goldUse, out int used);
                    if (used >= 4) break;
                    negativeGoldUses[goldUse] = used + 1;
                    uint cost = ShopRules.Scale(RunDifficulty.NormalChestCost, rule.Amount);
                    owner.master.money -= (uint)Math.Min(owner.master.money, cost);
                    break;
            }
        }
        /// <summary>
        /// Iterates backwards so RemoveAt keeps indices valid. Expired or orphaned negatives are
        /// removed and their target recalculated. Self-damage fires every overdue tick in a
        /// catch-up loop: with a .5 s interval and 1.1 s late, two ticks fire at once.
        /// </summary>
        static void TickNegatives(float now)
        {
            for (int i = negatives.Count - 1; i >= 0; i--)
            {
                var n = negatives[i];
                if (n.Until <= now || !n.Target || !n.Target.healthComponent.alive ||
                    !RecipeOwner(n.Owner, n.Item))
                {
                    negatives.RemoveAt(i);
                    if (n.Target) n.Target.RecalculateStats();
                }
            }
            for (int i = selfDamage.Count - 1; i >= 0; i--)
            {
                var d = selfDamage[i];
                if (!RecipeOwner(d.Owner, d.Item))
                {
                    selfDamage.RemoveAt(i);
                    continue;
                }
                while (d.Ticks > 0 && now >= d.Next)
                {
                    d.Ticks--;
                    d.Next += d.Interval;
                    HurtSelf(d.Owner, d.Item, d.Damage, d.Kind);
                }
                if (d.Ticks <= 0) selfDamage.RemoveAt(i);
            }
        }
        /// <summary>
        /// Sets killGold only around the original reward logic and restores the previous value, so
        /// nested calls keep their own state.
        /// </summary>
        static void KillGoldScope(On.RoR2.DeathRewards.orig_OnKilledServer orig, DeathRewards r,
            DamageReport report)
        {
            bool old = killGold;
            killGold = true;
            try { orig(r, report); } finally { killGold = old; }
        }
        /// <summary>
        /// Prefers the two-argument GiveMoney overload and falls back to the single-argument one;
        /// GoldPenaltyPatch routes the amount through NegativeGold.
        /// </summary>
        static void InstallGoldPenalty()
        {
            var method = typeof(CharacterMaster).GetMethod(
                    "GiveMoney",
                    new[] { typeof(uint), typeof(bool) }) ??
                typeof(CharacterMaster).GetMethod("GiveMoney", new[] { typeof(uint) }) ??
                throw new MissingMethodException("CharacterMaster.GiveMoney");
            goldPenaltyHook = new ILHook(
                method,
                il => GoldPenaltyPatch.Apply<CharacterMaster>(il, NegativeGold));
        }
        static void DisposeGoldPenalty()
        {
            goldPenaltyHook?.Dispose();
            goldPenaltyHook = null;
        }
        /// <summary>
        /// Reduces money only while killGold is set. Example: 100 gold at a .25 penalty gives 75; 7
        /// gold at .5 gives floor(3.5) = 3.
        /// </summary>
        static uint NegativeGold(CharacterMaster master, uint money)
        {
            float penalty = killGold ? Penalty(master.GetBody(), PinkNegative.ReducedRewards) : 0f;
            return penalty <= 0f ? money : (uint)Math.Floor(money * (1f - penalty));
        }
        /// <summary>
        /// Clears the stage world and resets lastWorldTick, so the first tick afterwards uses zero
        /// elapsed time.
        /// </summary>
        static void ResetRecipeWorld()
        {
            ClearRecipeStageWorld();
            lastWorldTick = 0f;
        }
        /// <summary>
        /// Target bodies are collected before benefits are cleared, so they can be recalculated
        /// without the removed buffs. Summons are despawned on the server before their list is
        /// cleared.
        /// </summary>
        static void ClearRecipeStageWorld()
        {
            var bodies = benefits.Where(x => x.Target)
                .Select(x => x.Target).Distinct().ToArray();
            benefits.Clear();
            dots.Clear();
            zones.Clear();
            delayed.Clear();
            foreach (var summon in summons) Despawn(summon);
            summons.Clear();
            foreach (var body in bodies) if (body) body.RecalculateStats();
        }
        /// <summary>
        /// Server-only; destroys the summon's body and then its master.
        /// </summary>
        static void Despawn(Summoned entry)
        {
            if (!NetworkServer.active || !entry.Master) return;
            var body = entry.Master.GetBody();
            if (body) NetworkServer.Destroy(body.gameObject);
            NetworkServer.Destroy(entry.Master.gameObject);
        }
        /// <summary>
        /// Time of the previous world tick; zero means none yet.
        /// </summary>
        static float lastWorldTick;
        static readonly List<Benefit> benefits = new List<Benefit>();
        static readonly List<Dot> dots = new List<Dot>();
        static readonly List<Zone> zones = new List<Zone>();
        static readonly List<Delayed> delayed = new List<Delayed>();
        static readonly List<Summoned> summons = new List<Summoned>();
        /// <summary>
        /// Per attacker and victim, the health fraction and status mask recorded when damage was
        /// dealt; read within .5 s and capped at 2048 entries.
        /// </summary>
        static readonly Dictionary<(CharacterBody, HealthComponent), HitSample> hitSamples = new Dictionary<(CharacterBody, HealthComponent), HitSample>();
        /// <summary>
        /// Damage each player master dealt to each victim, used for assists; capped at 512 victims
        /// and 64 masters per victim.
        /// </summary>
        static readonly Dictionary<HealthComponent, Dictionary<CharacterMaster, Contribution>> contributions = new Dictionary<HealthComponent, Dictionary<CharacterMaster, Contribution>>();
        /// <summary>
        /// Stage-entry triggers waiting for their body: master, roll id and stage start time.
        /// </summary>
        static readonly List<(CharacterMaster master, uint item, float at)> stageStarts = new List<(CharacterMaster, uint, float)>();
        /// <summary>
        /// WalletGold uses per item and rule within the current stage.
        /// </summary>
        static readonly Dictionary<(uint item, int rule), int> stageGoldUses = new Dictionary<(uint, int), int>();
        /// <summary>
        /// The unmanaged buff methods and the cannotRevive field are resolved when the type
        /// initializes; if any is missing the initializer throws, so every later use of the class
        /// fails.
        /// </summary>
        static readonly System.Reflection.MethodInfo hasLifeBuff =
            typeof(CharacterBody).GetMethod("HasUnmanagedBuff", new[] { typeof(BuffDef) }) ??
            throw new MissingMethodException("CharacterBody.HasUnmanagedBuff");
        static readonly System.Reflection.MethodInfo addLifeBuff =
            typeof(CharacterBody).GetMethod(
                "AddUnmanagedBuff",
                new[] { typeof(BuffDef), typeof(int) }) ??
            throw new MissingMethodException("CharacterBody.AddUnmanagedBuff");
        static readonly System.Reflection.MethodInfo removeLifeBuff =
            typeof(CharacterBody).GetMethod(
                "RemoveUnmanagedBuff",
                new[] { typeof(BuffDef), typeof(int) }) ??
            throw new MissingMethodException("CharacterBody.RemoveUnmanagedBuff");
        static readonly System.Reflection.FieldInfo cannotRevive =
            typeof(CharacterMaster).GetField("cannotRevive") ??
            throw new MissingFieldException("CharacterMaster.cannotRevive");
        /// <summary>
        /// Non-zero while a recipe action runs. CanDispatch and the event hooks refuse to dispatch
        /// then, so recipe effects never trigger further recipes on this thread.
        /// </summary>
        [ThreadStatic] static int recipeDepth;
        /// <summary>
        /// Adds or refreshes a timed effect on a living target, one entry per item, rule index,
        /// target and kind. Bosses and champions cannot be rooted, and their slow is capped at .4
        /// and armor break at 60. New entries are dropped at 4096. A timed buff is added for
        /// display and the target recalculated.
        /// </summary>
        static void BenefitTo(
            CharacterBody owner,
            PinkRoll item,
            int index,
            CharacterBody target,
            PinkEffect kind,
            float amount,
            float duration,
            int charges = 0,
            bool debuff = false)
        {
            if (!target || !target.healthComponent || !target.healthComponent.alive) return;
            bool boss = target.isBoss || target.isChampion;
            if (kind == PinkEffect.Root && boss) return;
            if (kind == PinkEffect.Slow && boss) amount = Mathf.Min(.4f, amount);
            if (kind == PinkEffect.ArmorBreak && boss) amount = Mathf.Min(60f, amount);
            var benefit = benefits.Find(x => x.Item == item.Id &&
                                             x.Rule == index &&
                                             x.Target == target &&
                                             x.Kind == kind);
            if (benefit == null)
            {
                if (benefits.Count >= 4096) return;
                benefits.Add(benefit = new Benefit
                {
                    Owner = owner,
                    Target = target,
                    Item = item.Id,
                    Rule = index,
                    Kind = kind,
                    Debuff = debuff
                });
            }
            benefit.Amount = amount;
            benefit.Until = Time.fixedTime + duration;
            benefit.Charges = charges;
            var buff = kind == PinkEffect.Slow ? PinkRecipeAssets.Slow
                : kind == PinkEffect.Root ? PinkRecipeAssets.Root
                : kind == PinkEffect.ArmorBreak ? PinkRecipeAssets.ArmorBreak
                : kind == PinkEffect.Mark ? PinkRecipeAssets.Mark
                : PinkRecipeAssets.Buff;
            target.AddTimedBuff(buff, duration);
            target.RecalculateStats();
        }
        /// <summary>
        /// Sums live, still-owned benefits on a body. Slows do not stack: only the strongest is
        /// subtracted from movement, so +.2 movement with slows .3 and .5 gives -.3. A summon's
        /// DamageFactor becomes a damage bonus of factor minus one.
        /// </summary>
        static PinkStats RecipeBuffs(CharacterBody body)
        {
            float attack = 0f;
            float movement = 0f;
            float crit = 0f;
            float armor = 0f;
            float slow = 0f;
            bool root = false;
            foreach (var benefit in benefits)
            {
                if (benefit.Target != body || benefit.Until <= Time.fixedTime ||
                    !RecipeOwner(benefit.Owner, benefit.Item)) continue;
                switch (benefit.Kind)
                {
                    case PinkEffect.AttackSpeed:
                        attack += benefit.Amount;
                        break;
                    case PinkEffect.MovementSpeed:
                        movement += benefit.Amount;
                        break;
                    case PinkEffect.CriticalChance:
                        crit += benefit.Amount;
                        break;
                    case PinkEffect.Armor:
                        armor += benefit.Amount;
                        break;
                    case PinkEffect.Slow:
                        slow = Mathf.Max(slow, benefit.Amount);
                        break;
                    case PinkEffect.Root:
                        root = true;
                        break;
                    case PinkEffect.ArmorBreak:
                        armor -= benefit.Amount;
                        break;
                }
            }
            var summon = summons.Find(s => s.Master && s.Master.GetBody() == body);
            return new PinkStats(
                summon != null ? summon.DamageFactor - 1f : 0f,
                attack,
                movement - slow,
                crit,
                0f,
                armor,
                root);
        }
        /// <summary>
        /// Spends one charge of the first live Block on the target, expires it when charges reach
        /// zero, and shows an effect. A true result makes RecipeHurt reject the hit.
        /// </summary>
        static bool ConsumeBlock(CharacterBody target)
        {
            var block = benefits.FirstOrDefault(b => b.Kind == PinkEffect.Block &&
                                                     b.Target == target &&
                                                     b.Until > Time.fixedTime &&
                                                     b.Charges > 0 &&
                                                     RecipeOwner(b.Owner, b.Item));
            if (block == null) return false;
            if (--block.Charges == 0) block.Until = 0f;
            EffectManager.SpawnEffect(
                PinkRecipeAssets.Native[PinkRecipeAssets.Keys[5]],
                new EffectData { origin = target.corePosition, scale = .5f },
                true);
            return true;
        }
        /// <summary>
        /// Totals Opener and Mark amounts as plain fractions, without BonusDamage's negative-rule
        /// check or budget limits.
        /// </summary>
        static float RecipeDamageBonus(CharacterBody owner, HealthComponent victim)
        {
            if (TorraRo.ItemAttackScope.Suppressed(owner)) return 0f;
            float bonus = 0f;
            float health = victim.combinedHealth / Mathf.Max(1f, victim.fullCombinedHealth);
            foreach (var item in Owned(owner.inventory, true))
                foreach (var rule in item.Recipes)
                    if (rule.Effect == PinkEffect.Opener && health > rule.Threshold)
                        bonus += rule.Amount;
            foreach (var benefit in benefits)
                if (benefit.Kind == PinkEffect.Mark && benefit.Target == victim.body &&
                    benefit.Owner && benefit.Owner.master == owner.master &&
                    benefit.Until > Time.fixedTime && RecipeOwner(benefit.Owner, benefit.Item))
                    bonus += benefit.Amount;
            return bonus;
        }
        /// <summary>
        /// Maps a status to the buff shown or checked for it; statuses without a mapping give null.
        /// </summary>
        static BuffDef NativeStatus(PinkStatus status) => status switch
        {
            PinkStatus.Burn => RoR2Content.Buffs.OnFire,
            PinkStatus.Bleed => RoR2Content.Buffs.Bleeding,
            PinkStatus.Collapse => DLC1Content.Buffs.Fracture,
            PinkStatus.Slow => PinkRecipeAssets.Slow,
            PinkStatus.Root => PinkRecipeAssets.Root,
            PinkStatus.ArmorBreak => PinkRecipeAssets.ArmorBreak,
            PinkStatus.Mark => PinkRecipeAssets.Mark,
            _ => null
        };
        /// <summary>
        /// A status counts if its mapped buff is present or, for some statuses, a vanilla
        /// equivalent: slow buffs, entangle or nullify, death mark, pulverize.
        /// </summary>
        static bool HasStatus(CharacterBody body, PinkStatus status)
        {
            if (!body) return false;
            var buff = NativeStatus(status);
            if (buff && body.HasBuff(buff)) return true;
            return status switch
            {
                PinkStatus.Slow => body.HasBuff(RoR2Content.Buffs.Slow50) ||
                                   body.HasBuff(RoR2Content.Buffs.Slow60) ||
                                   body.HasBuff(RoR2Content.Buffs.Slow80),
                PinkStatus.Root => body.HasBuff(RoR2Content.Buffs.Entangle) ||
                                   body.HasBuff(RoR2Content.Buffs.Nullified),
                PinkStatus.Mark => body.HasBuff(RoR2Content.Buffs.DeathMark),
                PinkStatus.ArmorBreak => body.HasBuff(RoR2Content.Buffs.Pulverized),
                _ => false
            };
        }
        /// <summary>
        /// Queues a recipe damage-over-time. Adding is refused past 1024 dots, or 48 for the same
        /// item. Collapse lands as one tick at the end; others tick at most every half second.
        /// Example: owner damage 20, coefficient 1.5, duration 3 gives 6 ticks of 5. The rule is
        /// read from the ambient damageOrigin, so this expects to run inside a DamageScope.
        /// </summary>
        static void ApplyDot(
            CharacterBody owner,
            PinkRoll item,
            HealthComponent target,
            PinkStatus status,
            float coefficient,
            float duration)
        {
            if (!target || !target.alive || !target.body || dots.Count >= 1024 ||
                dots.Count(x => x.Item == item.Id) >= 48) return;
            int ticks = status == PinkStatus.Collapse
                ? 1
                : Mathf.Max(1, Mathf.CeilToInt(duration / .5f));
            float interval = duration / ticks;
            dots.Add(new Dot
            {
                Run = RoR2.Run.instance,
                Owner = owner,
                Victim = target,
                Item = item.Id,
                Recipe = damageOrigin.Rule,
                Status = status,
                Ticks = ticks,
                Interval = interval,
                Next = Time.fixedTime + interval,
                Damage = owner.damage * coefficient / ticks
            });
            var buff = NativeStatus(status);
            if (buff) target.body.AddTimedBuff(buff, duration);
        }
        /// <summary>
        /// Deals flat non-crit, zero-proc damage to a living enemy; allies and missing bodies are
        /// skipped.
        /// </summary>
        static void Direct(
            CharacterBody owner,
            HealthComponent victim,
            float damage,
            DamageColorIndex color = DamageColorIndex.Item)
        {
            if (!victim || !victim.alive || !victim.body || !owner ||
                !TeamManager.IsTeamEnemy(owner.teamComponent.teamIndex, victim.body.teamComponent.teamIndex))
                return;
            victim.TakeDamage(new DamageInfo
            {
                attacker = owner.gameObject,
                inflictor = owner.gameObject,
                damage = damage,
                crit = false,
                procCoefficient = 0f,
                position = victim.body.corePosition,
                damageType = DamageType.Generic,
                damageColorIndex = color
            });
        }
        /// <summary>
        /// Packs the area, duration, item id, orbit flag and (Secondary, Count, index) into
        /// EffectData and spawns the networked area effect referenced to the owner.
        /// </summary>
        static void AreaVisual(
            CharacterBody owner,
            uint item,
            int index,
            Vector3 point,
            PinkRecipe rule,
            float duration,
            Color color,
            bool orbit = false)
        {
            var data = new EffectData
            {
                origin = point,
                scale = rule.Range,
                genericFloat = duration,
                genericUInt = item,
                genericBool = orbit,
                start = new Vector3(rule.Secondary, rule.Count, index),
                color = color
            };
            data.SetNetworkedObjectReference(owner.gameObject);
            EffectManager.SpawnEffect(PinkRecipeAssets.Area, data, true);
        }
        /// <summary>
        /// Adds a zone. A main zone replaces the previous main zone of the same item and rule;
        /// trail patches accumulate. Adding is refused past 128 zones or 12 for one item. Patches
        /// last at most 5 s. The first tick comes after .25 s. A trail's main zone draws nothing;
        /// its patches draw with index -1.
        /// </summary>
        static void AddZone(
            CharacterBody owner,
            PinkRoll item,
            int index,
            PinkRecipe r,
            Vector3 point,
            bool patch = false)
        {
            if (!patch)
                zones.RemoveAll(x => x.Item == item.Id && x.Rule == index && !x.TrailPatch);
            if (zones.Count >= 128 || zones.Count(x => x.Item == item.Id) >= 12) return;
            float duration = patch ? Mathf.Min(5f, r.Duration) : r.Duration;
            zones.Add(new Zone
            {
                Owner = owner,
                Item = item.Id,
                Rule = index,
                Recipe = r,
                Roll = item,
                Point = point,
                Previous = owner.footPosition,
                Until = Time.fixedTime + duration,
                Next = Time.fixedTime + .25f,
                Last = Time.fixedTime,
                Start = Time.fixedTime,
                TrailPatch = patch
            });
            if (r.Effect != PinkEffect.DamageTrail || patch)
                AreaVisual(
                    owner,
                    item.Id,
                    patch ? -1 : index,
                    point,
                    r,
                    duration,
                    r.Effect == PinkEffect.HealingZone ? Color.green
                        : r.Effect == PinkEffect.BuffZone ? Color.cyan
                        : new Color(1f, .15f, .65f),
                    r.Effect == PinkEffect.DamageOrbit);
        }
        /// <summary>
        /// The Launch fields on PinkGeneratedProjectile are set only around FireProjectile and
        /// restored in finally, so nested launches each see their own item, rule and lifetime.
        /// Daggers live for the rule duration; other projectiles for 15 s.
        /// </summary>
        static void Launch(
            CharacterBody owner,
            PinkRoll item,
            PinkRecipe r,
            GameObject prefab,
            HealthComponent target,
            Vector3 direction,
            float damage)
        {
            uint previousItem = PinkGeneratedProjectile.LaunchItem;
            float previousLifetime = PinkGeneratedProjectile.LaunchLifetime;
            var previousRule = PinkGeneratedProjectile.LaunchRule;
            PinkGeneratedProjectile.LaunchItem = item.Id;
            PinkGeneratedProjectile.LaunchRule = r;
            PinkGeneratedProjectile.LaunchLifetime = r.Effect == PinkEffect.Daggers ? r.Duration : 15f;
            try
            {
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = prefab,
                    position = owner.corePosition + direction * .5f,
                    rotation = Util.QuaternionSafeLookRotation(direction),
                    owner = owner.gameObject,
                    target = target && target.body ? target.body.gameObject : null,
                    damage = damage,
                    crit = false,
                    force = 0f,
                    damageTypeOverride = DamageType.Generic,
                    maxDistance = r.Range,
                    fuseOverride = r.Effect == PinkEffect.Daggers ? r.Duration : 15f
                });
            }
            finally
            {
                PinkGeneratedProjectile.LaunchItem = previousItem;
                PinkGeneratedProjectile.LaunchLifetime = previousLifetime;
                PinkGeneratedProjectile.LaunchRule = previousRule;
            }
        }
        /// <summary>
        /// Summons up to Count allies, bounded by the rule Limit for this item, 8 per owner and 64
        /// overall. Drones come from three broken-drone products and monsters alternate between two
        /// prefabs. Spawns are spaced 1.5 apart to the owner's right, starting at 2; drones float 3
        /// up, and monsters snap to ground hit by a downward ray from 6 up.
        /// </summary>
        static void Summon(CharacterBody owner, PinkRoll item, PinkRecipe r)
        {
            bool drone = r.Effect == PinkEffect.Drone;
            int room = Mathf.Min(
                r.Limit - summons.Count(x => x.Item == item.Id),
                8 - summons.Count(x => x.Owner == owner));
            for (int n = 0; n < Mathf.Min(r.Count, room) && summons.Count < 64; n++)
            {
                GameObject prefab;
                if (drone)
                {
                    var products = DroneStore.Products.Where(p => p.Master &&
                        (p.Asset == "Drone1Broken" ||
                         p.Asset == "MissileDroneBroken" ||
                         p.Asset == "FlameDroneBroken")).ToArray();
                    if (products.Length == 0) return;
                    prefab = products[(r.Variant + n) % products.Length].Master;
                }
                else
                    prefab = PinkRecipeAssets.Native[PinkRecipeAssets.Keys[6 + (r.Variant + n) % 2]];
                var position = owner.footPosition + owner.gameObject.transform.right * (2f + n * 1.5f);
                if (drone)
                    position += Vector3.up * 3f;
                else if (Physics.Raycast(
                             position + Vector3.up * 6f,
                             Vector3.down,
                             out var hit,
                             20f,
                             LayerIndex.world.mask,
                             QueryTriggerInteraction.Ignore))
                    position = hit.point + Vector3.up * .2f;
                var master = new MasterSummon
                {
                    masterPrefab = prefab,
                    position = position,
                    rotation = Quaternion.identity,
                    summonerBodyObject = owner.gameObject,
                    teamIndexOverride = owner.teamComponent.teamIndex,
                    useAmbientLevel = true,
                    ignoreTeamMemberLimit = false
                }.Perform();
                if (!master) continue;
                var tag = master.gameObject.AddComponent<PinkSummonTag>();
                tag.Owner = owner;
                tag.Item = item.Id;
                tag.Rule = r;
                var body = master.GetBody();
                // Scales summon damage toward owner damage × amount. Example: owner 20, amount .5,
                // summon 12 gives a factor of about .83, which RecipeBuffs turns into a -.17
                // damage bonus.
                float factor = body
                    ? Mathf.Max(.0001f, owner.damage * r.Amount / Mathf.Max(.1f, body.damage))
                    : 1f;
                summons.Add(new Summoned
                {
                    Owner = owner,
                    Master = master,
                    Item = item.Id,
                    Until = Time.fixedTime + r.Duration,
                    DamageFactor = factor
                });
                if (body) body.RecalculateStats();
            }
        }
        /// <summary>
        /// Carries out one triggered rule. Negative rules divert to ExecuteNegative. Hit-triggered
        /// rules scale from the hit's damage, others from the owner's damage. Stat effects become
        /// benefits on the chosen allies.
        /// </summary>
        static void ExecuteRecipe(
            CharacterBody owner,
            PinkRoll item,
            int index,
            PinkRecipe r,
            Vector3 point,
            HealthComponent original,
            float hitDamage)
        {
            if (r.Negative != 0)
            {
                ExecuteNegative(owner, item, index, r);
                return;
            }
            var targets = RecipeTargets(owner, point, r.Range, r.Targets, original);
            float damage = PinkRecipes.HitTrigger(r.Trigger) ? hitDamage : owner.damage;
            if (PinkRecipes.Stat(r.Effect))
            {
                foreach (var ally in Allies(owner, r))
                    BenefitTo(owner, item, index, ally, r.Effect, r.Amount, r.Duration);
                return;
            }
            switch (r.Effect)
            {
                case PinkEffect.UseEquipment:
                    PinkEquipment.Activate(owner, item.Id, r);
                    break;
                // Variant 1 uses flat amounts; otherwise heal and barrier are fractions of each
                // ally's full health.
                case PinkEffect.Heal:
                case PinkEffect.Barrier:
                case PinkEffect.ShieldRestore:
                case PinkEffect.SkillCooldown:
                case PinkEffect.SkillCharge:
                case PinkEffect.EquipmentCooldown:
                case PinkEffect.Block:
                    foreach (var ally in Allies(owner, r))
                        switch (r.Effect)
                        {
                            case PinkEffect.Heal:
                                ally.healthComponent.Heal(
                                    r.Variant == 1 ? r.Amount : ally.healthComponent.fullHealth * r.Amount,
                                    default,
                                    true);
                                break;
                            case PinkEffect.Barrier:
                                ally.healthComponent.AddBarrier(
                                    r.Variant == 1 ? r.Amount : ally.healthComponent.fullHealth * r.Amount);
                                break;
                            case PinkEffect.ShieldRestore:
                                ally.healthComponent.RechargeShield(ally.healthComponent.fullShield * r.Amount);
                                break;
                            case PinkEffect.Block:
                                BenefitTo(owner, item, index, ally, PinkEffect.Block, 1f, r.Duration, r.Count);
                                break;
                            case PinkEffect.SkillCooldown:
                            case PinkEffect.SkillCharge:
                                ChangeSkills(ally, r);
                                break;
                            // Variant 1 removes a fraction of the remaining cooldown (10 s left at
                            // .3 removes 3 s); otherwise a flat number of seconds.
                            case PinkEffect.EquipmentCooldown:
                                if (ally.inventory)
                                {
                                    float remaining = Mathf.Max(
                                        0f,
                                        ally.inventory.GetActiveEquipment().chargeFinishTime.timeUntil);
                                    ally.inventory.DeductActiveEquipmentCooldown(
                                        r.Variant == 1 ? remaining * r.Amount : r.Amount);
                                }
                                break;
                        }
                    break;
                // Only the nearest or preferred target receives the damage-over-time.
                case PinkEffect.Bleed:
                case PinkEffect.DamageOverTime:
                    foreach (var target in targets.Take(1))
                        ApplyDot(
                            owner,
                            item,
                            target.healthComponent,
                            r.Effect == PinkEffect.Bleed ? PinkStatus.Bleed : r.Status,
                            r.Amount,
                            r.Duration);
                    break;
                // Chains through Targets distinct enemies and may restart up to Limit times.
                case PinkEffect.Lightning:
                    new LightningSequence
                    {
                        Owner = owner,
                        Item = item.Id,
                        Rule = r,
                        Damage = damage * r.Amount,
                        Run = RoR2.Run.instance,
                        Repeats = r.Limit
                    }.Start(point, original);
                    break;
                // Hits up to 256 enemies within range for owner damage × amount and pushes each
                // away from the point by Secondary.
                case PinkEffect.Explosion:
                    EffectManager.SpawnEffect(
                        PinkRecipeAssets.Native[PinkRecipeAssets.Keys[5]],
                        new EffectData { origin = point, scale = r.Range },
                        true);
                    foreach (var target in RecipeTargets(owner, point, r.Range, 256, original))
                    {
                        Direct(owner, target.healthComponent, owner.damage * r.Amount);
                        Push(
                            target.healthComponent,
                            (target.gameObject.transform.position - point).normalized,
                            r.Secondary);
                    }
                    break;
                // Targets are used round robin, so 3 missiles on 2 targets hit the first twice.
                // Missiles scale with the hit-derived damage, daggers with owner damage.
                case PinkEffect.Missiles:
                case PinkEffect.Daggers:
                    if (targets.Count == 0) break;
                    for (int n = 0; n < r.Count; n++)
                    {
                        var victim = targets[n % targets.Count].healthComponent;
                        var direction = (victim.body.corePosition - owner.corePosition).normalized;
                        Launch(
                            owner,
                            item,
                            r,
                            r.Effect == PinkEffect.Missiles ? PinkRecipeAssets.Missile : PinkRecipeAssets.Dagger,
                            victim,
                            direction,
                            (r.Effect == PinkEffect.Missiles ? damage : owner.damage) * r.Amount);
                    }
                    break;
                case PinkEffect.ProjectileVolley:
                {
                    var aim = owner.inputBank
                        ? owner.inputBank.aimDirection
                        : owner.gameObject.transform.forward;
                    // Spreads shots evenly across Spread degrees around the aim. Example: Count 3,
                    // Spread 30 gives -15°, 0° and +15°; a single shot goes straight.
                    for (int n = 0; n < r.Count; n++)
                    {
                        var direction = Quaternion.AngleAxis(
                            r.Count == 1 ? 0f : ((float)n / (r.Count - 1) - .5f) * r.Spread,
                            Vector3.up) * aim;
                        Launch(
                            owner,
                            item,
                            r,
                            PinkRecipeAssets.Volley[r.Variant % 2],
                            null,
                            direction,
                            owner.damage * r.Amount);
                    }
                    break;
                }
                // Queues strikes staggered .15 s apart after Delay, at targets round robin or at
                // the point when no target exists.
                case PinkEffect.LightningStrike:
                    if (delayed.Count >= 512) break;
                    for (int n = 0; n < r.Count; n++)
                    {
                        var victim = targets.Count > 0 ? targets[n % targets.Count].healthComponent : null;
                        delayed.Add(new Delayed
                        {
                            Owner = owner,
                            Item = item.Id,
                            Recipe = r,
                            Victim = victim,
                            Point = victim ? victim.body.corePosition : point,
                            Damage = owner.damage * r.Amount,
                            At = Time.fixedTime + r.Delay + n * .15f,
                            Left = 1
                        });
                    }
                    break;
                case PinkEffect.DamagePool:
                case PinkEffect.DamageTrail:
                case PinkEffect.Pull:
                case PinkEffect.HealingZone:
                case PinkEffect.BuffZone:
                case PinkEffect.DamageOrbit:
                    // Orbits centre on the owner; other zones are snapped to the ground below the
                    // point.
                    AddZone(
                        owner,
                        item,
                        index,
                        r,
                        r.Effect == PinkEffect.DamageOrbit ? owner.corePosition : Ground(point));
                    break;
                case PinkEffect.SpreadStatus:
                    // Spreads only if the original victim had the status at the time of the hit,
                    // and never back onto the original victim.
                    if (!original || !original.body || !StatusDuringHit(owner, original, r.Status)) break;
                    foreach (var target in RecipeTargets(owner, point, r.Range, r.Targets + 1, original)
                                 .Where(h => h.healthComponent != original)
                                 .Take(r.Targets))
                    {
                        // Statuses valued 2 or below are spread as damage over time. The rest
                        // become debuffs whose amount copies the strongest matching live debuff on
                        // the original victim, or a default (.6 slow, 60 armor break, .5 mark, 1
                        // otherwise); roots last at most 2 s.
                        if ((byte)r.Status <= 2)
                        {
                            ApplyDot(owner, item, target.healthComponent, r.Status, r.Amount, r.Duration);
                            continue;
                        }
                        var kind = r.Status == PinkStatus.Slow ? PinkEffect.Slow
                            : r.Status == PinkStatus.Root ? PinkEffect.Root
                            : r.Status == PinkStatus.ArmorBreak ? PinkEffect.ArmorBreak
                            : PinkEffect.Mark;
                        float amount = benefits
                            .Where(b => b.Target == original.body && b.Kind == kind && b.Until > Time.fixedTime)
                            .Select(b => b.Amount)
                            .DefaultIfEmpty(kind == PinkEffect.Slow ? .6f
                                : kind == PinkEffect.ArmorBreak ? 60f
                                : kind == PinkEffect.Mark ? .5f
                                : 1f)
                            .Max();
                        BenefitTo(
                            owner,
                            item,
                            index,
                            target.healthComponent.body,
                            kind,
                            amount,
                            kind == PinkEffect.Root ? Mathf.Min(2f, r.Duration) : r.Duration,
                            0,
                            true);
                    }
                    break;
                case PinkEffect.Slow:
                case PinkEffect.Root:
                case PinkEffect.ArmorBreak:
                case PinkEffect.Mark:
                    // The oldest marks of this item are expired first so that no more than Limit
                    // stay live. Example: limit 3, two live marks and two new targets gives an
                    // excess of one.
                    if (r.Effect == PinkEffect.Mark)
                    {
                        var marks = benefits
                            .Where(b => b.Item == item.Id && b.Kind == PinkEffect.Mark)
                            .OrderBy(b => b.Until)
                            .ToList();
                        int excess = marks.Count + targets.Count - r.Limit;
                        for (int n = 0; n < Mathf.Min(excess, marks.Count); n++)
                            marks[n].Until = 0f;
                    }
                    // A root lasts duration × amount; other debuffs last the rule duration.
                    foreach (var target in targets.Take(r.Effect == PinkEffect.Mark ? r.Limit : r.Targets))
                        BenefitTo(
                            owner,
                            item,
                            index,
                            target.healthComponent.body,
                            r.Effect,
                            r.Amount,
                            r.Effect == PinkEffect.Root ? r.Duration * r.Amount : r.Duration,
                            0,
                            true);
                    break;
                // Each target is pushed before it is damaged.
                case PinkEffect.Push:
                    foreach (var target in RecipeTargets(owner, point, r.Range, r.Targets, original))
                    {
                        Push(
                            target.healthComponent,
                            (target.gameObject.transform.position - point).normalized,
                            r.Secondary);
                        Direct(owner, target.healthComponent, owner.damage * r.Amount);
                    }
                    break;
                // One entry repeats Count times, Delay apart, on the original victim only.
                case PinkEffect.RepeatHit:
                    if (!original || !original.alive || delayed.Count >= 512) break;
                    delayed.Add(new Delayed
                    {
                        Owner = owner,
                        Item = item.Id,
                        Recipe = r,
                        Victim = original,
                        Point = point,
                        Damage = hitDamage * r.Amount,
                        At = Time.fixedTime + r.Delay,
                        Left = r.Count
                    });
                    break;
                // Heal orbs go round robin over allies with a main hurt box; variant 1 heals a
                // flat amount.
                case PinkEffect.HealingOrbs:
                {
                    var allies = Allies(owner, r);
                    for (int n = 0; n < r.Count && allies.Count > 0; n++)
                    {
                        var ally = allies[n % allies.Count];
                        if (!ally.mainHurtBox || !OrbManager.instance) continue;
                        OrbManager.instance.AddOrb(new RecipeHealOrb
                        {
                            Owner = owner,
                            Item = item.Id,
                            Run = RoR2.Run.instance,
                            origin = point,
                            target = ally.mainHurtBox,
                            healValue = r.Variant == 1 ? r.Amount : ally.healthComponent.fullHealth * r.Amount,
                            overrideDuration = .5f
                        });
                    }
                    break;
                }
                case PinkEffect.Drone:
                case PinkEffect.Monster:
                    Summon(owner, item, r);
                    break;
                // Limited to Limit uses per item and rule per stage. The grant is clamped to the
                // room left below uint.MaxValue, so money never wraps.
                case PinkEffect.WalletGold:
                {
                    stageGoldUses.TryGetValue((item.Id, index), out int uses);
                    if (uses >= r.Limit) break;
                    uint gold = ShopRules.Scale(RunDifficulty.NormalChestCost, r.Amount);
                    uint room = uint.MaxValue - owner.master.money;
                    if (room == 0) break;
                    owner.master.GiveMoney(Math.Min(gold, room));
                    stageGoldUses[(item.Id, index)] = uses + 1;
                    break;
                }
                // Opener acts through BonusDamage and Revive through RecipeRevive, so neither does
                // anything when triggered.
                case PinkEffect.Opener:
                case PinkEffect.Revive:
                    break;
                default:
                    throw new InvalidOperationException("Unimplemented Pink effect: " + r.Effect);
            }
        }
        /// <summary>
        /// Drops a point onto world geometry: a 30-unit downward ray from 3 above, landing .1 above
        /// the hit, or the point unchanged when nothing is hit.
        /// </summary>
        static Vector3 Ground(Vector3 point) =>
            Physics.Raycast(
                point + Vector3.up * 3f,
                Vector3.down,
                out var hit,
                30f,
                LayerIndex.world.mask,
                QueryTriggerInteraction.Ignore)
                ? hit.point + Vector3.up * .1f
                : point;
        /// <summary>
        /// The force is multiplied by the target's motor mass, or 100 without a motor, so the push
        /// grows with the target's mass.
        /// </summary>
        static void Push(HealthComponent target, Vector3 direction, float strength)
        {
            if (!target || !target.body) return;
            float mass = target.body.characterMotor ? target.body.characterMotor.mass : 100f;
            target.TakeDamageForce(direction * strength * mass, false, false);
        }
        /// <summary>
        /// Advances the recipe world in a fixed order: negatives, benefits, dots, delayed strikes,
        /// zones, summons, stage events, then recalculation of bodies whose benefits ended. Elapsed
        /// time is capped at .5 s, so a stall does not produce one huge heal.
        /// </summary>
        static void TickRecipeWorld(float now)
        {
            TickNegatives(now);
            float elapsed = lastWorldTick > 0f ? Mathf.Clamp(now - lastWorldTick, 0f, .5f) : 0f;
            lastWorldTick = now;
            var changed = new HashSet<CharacterBody>();
            for (int i = benefits.Count - 1; i >= 0; i--)
            {
                var benefit = benefits[i];
                if (!benefit.Target || !benefit.Target.healthComponent.alive || benefit.Until <= now ||
                    !RecipeOwner(benefit.Owner, benefit.Item))
                {
                    if (benefit.Target) changed.Add(benefit.Target);
                    benefits.RemoveAt(i);
                }
                else if (benefit.Kind == PinkEffect.Regeneration && elapsed > 0f)
                {
                    recipeDepth++;
                    try
                    {
                        benefit.Target.healthComponent.Heal(
                            benefit.Target.healthComponent.fullHealth * benefit.Amount * elapsed,
                            default,
                            true);
                    }
                    finally { recipeDepth--; }
                }
            }
            for (int i = dots.Count - 1; i >= 0; i--)
            {
                var dot = dots[i];
                if (dot.Run != RoR2.Run.instance || !RecipeOwner(dot.Owner, dot.Item) ||
                    !dot.Victim || !dot.Victim.alive)
                {
                    dots.RemoveAt(i);
                    continue;
                }
                // Catch-up loop: every overdue tick fires, inside a DamageScope so its damage is
                // capped and attributed to the dot's rule.
                while (dot.Ticks > 0 && now >= dot.Next && dot.Victim.alive)
                {
                    dot.Next += dot.Interval;
                    dot.Ticks--;
                    recipeDepth++;
                    try
                    {
                        using (new DamageScope(dot.Owner, dot.Item, dot.Recipe))
                            Direct(
                                dot.Owner,
                                dot.Victim,
                                dot.Damage,
                                dot.Status == PinkStatus.Bleed ? DamageColorIndex.Bleed : DamageColorIndex.Item);
                    }
                    finally { recipeDepth--; }
                }
                if (dot.Ticks == 0 || !dot.Victim.alive) dots.RemoveAt(i);
            }
            for (int i = delayed.Count - 1; i >= 0; i--)
            {
                var entry = delayed[i];
                if (!RecipeOwner(entry.Owner, entry.Item))
                {
                    delayed.RemoveAt(i);
                    continue;
                }
                if (now < entry.At) continue;
                recipeDepth++;
                using (new DamageScope(entry.Owner, entry.Item, entry.Recipe))
                {
                    try
                    {
                        // A repeat hit on a dead victim sets Left to 1, so the decrement below
                        // removes the entry.
                        if (entry.Recipe.Effect == PinkEffect.RepeatHit)
                        {
                            if (entry.Victim && entry.Victim.alive)
                                Direct(entry.Owner, entry.Victim, entry.Damage);
                            else
                                entry.Left = 1;
                        }
                        else
                        {
                            var at = entry.Victim && entry.Victim.alive
                                ? entry.Victim.body.corePosition
                                : entry.Point;
                            EffectManager.SpawnEffect(
                                PinkRecipeAssets.Native[PinkRecipeAssets.Keys[4]],
                                new EffectData { origin = at, scale = entry.Recipe.Range },
                                true);
                            foreach (var target in RecipeTargets(entry.Owner, at, entry.Recipe.Range, 256, entry.Victim))
                                Direct(entry.Owner, target.healthComponent, entry.Damage);
                        }
                    }
                    finally { recipeDepth--; }
                }
                // Remaining repeats are rescheduled Delay after the previous due time, not after
                // now.
                if (--entry.Left <= 0) delayed.RemoveAt(i);
                else entry.At += entry.Recipe.Delay;
            }
            for (int i = zones.Count - 1; i >= 0; i--)
            {
                var zone = zones[i];
                if (!RecipeOwner(zone.Owner, zone.Item))
                {
                    zones.RemoveAt(i);
                    continue;
                }
                // Zones act every .25 s, and once more at or after expiry so the final partial
                // step is not lost.
                if (now < zone.Next && now < zone.Until) continue;
                zone.Next = now + .25f;
                var rule = zone.Recipe;
                float end = Mathf.Min(now, zone.Until);
                // The step is the time covered since the last action, cut at Until and capped at
                // .5 s; damage and healing scale by it.
                float step = Mathf.Clamp(end - zone.Last, 0f, .5f);
                zone.Last = end;
                recipeDepth++;
                using (new DamageScope(zone.Owner, zone.Item, zone.Recipe))
                {
                    try
                    {
                        if (rule.Effect == PinkEffect.DamageTrail && !zone.TrailPatch)
                        {
                            var foot = zone.Owner.footPosition;
                            float moved = (foot - zone.Previous).magnitude;
                            // A patch is laid only for moves longer than .3 and shorter than
                            // max(4, .75 × move speed), which ignores standing still and
                            // teleports.
                            if (moved > .3f && moved < Mathf.Max(4f, zone.Owner.moveSpeed * .75f))
                                AddZone(zone.Owner, zone.Roll, zone.Rule, rule, Ground(foot), true);
                            zone.Previous = foot;
                        }
                        else if (rule.Effect == PinkEffect.HealingZone || rule.Effect == PinkEffect.BuffZone)
                        {
                            var area = new PinkRecipe
                            {
                                Target = PinkTarget.NearbyAllies,
                                Targets = rule.Targets,
                                Range = rule.Range
                            };
                            foreach (var ally in Allies(zone.Owner, area, zone.Point))
                            {
                                if (rule.Effect == PinkEffect.HealingZone)
                                {
                                    ally.healthComponent.Heal(
                                        ally.healthComponent.fullHealth * rule.Amount * step,
                                        default,
                                        true);
                                    continue;
                                }
                                // Buff zones pick the stat by Variant and refresh a .6 s benefit
                                // every tick while the ally stays inside.
                                var kind = rule.Variant == 0 ? PinkEffect.AttackSpeed
                                    : rule.Variant == 1 ? PinkEffect.MovementSpeed
                                    : rule.Variant == 2 ? PinkEffect.Armor
                                    : PinkEffect.Regeneration;
                                BenefitTo(zone.Owner, zone.Roll, zone.Rule, ally, kind, rule.Amount, .6f);
                            }
                        }
                        else if (rule.Effect == PinkEffect.Pull)
                        {
                            foreach (var target in RecipeTargets(zone.Owner, zone.Point, rule.Range, 256, null))
                                Push(
                                    target.healthComponent,
                                    (zone.Point - target.gameObject.transform.position).normalized,
                                    rule.Secondary * step);
                        }
                        else if (rule.Effect == PinkEffect.DamageOrbit)
                        {
                            for (int n = 0; n < rule.Count; n++)
                            {
                                // Orb n sits at (time since start × Secondary + 360n / Count)
                                // degrees on a circle of radius Range around the owner; with Count
                                // 2 the orbs sit opposite each other. Each hits enemies within
                                // 1.25 units.
                                float angle = ((now - zone.Start) * rule.Secondary + 360f * n / rule.Count) * Mathf.Deg2Rad;
                                var orb = zone.Owner.corePosition +
                                          new Vector3(Mathf.Cos(angle) * rule.Range, 0f, Mathf.Sin(angle) * rule.Range);
                                foreach (var target in RecipeTargets(zone.Owner, orb, 1.25f, 256, null))
                                    Direct(zone.Owner, target.healthComponent, zone.Owner.damage * rule.Amount * step);
                            }
                        }
                        else
                        {
                            foreach (var target in RecipeTargets(zone.Owner, zone.Point + Vector3.up, rule.Range, 256, null))
                            {
                                // Collapse pools add a short collapse dot instead of direct
                                // damage.
                                if (rule.Effect == PinkEffect.DamagePool && rule.Status == PinkStatus.Collapse)
                                {
                                    ApplyDot(zone.Owner, zone.Roll, target.healthComponent, PinkStatus.Collapse, rule.Amount * step, .6f);
                                    continue;
                                }
                                Direct(zone.Owner, target.healthComponent, zone.Owner.damage * rule.Amount * step);
                                if (rule.Effect != PinkEffect.DamagePool) continue;
                                var buff = NativeStatus(rule.Status);
                                if (buff) target.healthComponent.body.AddTimedBuff(buff, .6f);
                            }
                        }
                    }
                    finally { recipeDepth--; }
                }
                if (now >= zone.Until) zones.RemoveAt(i);
            }
            for (int i = summons.Count - 1; i >= 0; i--)
            {
                var summon = summons[i];
                if (!summon.Master || !summon.Master.GetBody() ||
                    !summon.Master.GetBody().healthComponent.alive ||
                    now >= summon.Until || !RecipeOwner(summon.Owner, summon.Item))
                {
                    Despawn(summon);
                    summons.RemoveAt(i);
                }
            }
            TickRecipeEvents(now);
            foreach (var body in changed)
                if (body) body.RecalculateStats();
        }
        /// <summary>
        /// Clears every recipe subsystem and the depth counter.
        /// </summary>
        static void ResetRecipes()
        {
            ResetRecipeWorld();
            ResetRecipeEvents();
            ResetDamageLimits();
            ResetNegatives();
            recipeDepth = 0;
        }
        /// <summary>
        /// Subscribes the recipe hooks and event sources; DisposeRecipes removes them in the same
        /// order.
        /// </summary>
        static void InstallRecipes()
        {
            On.RoR2.HealthComponent.TakeDamage += RecipeHurt;
            On.RoR2.HealthComponent.Heal += RecipeHeal;
            On.RoR2.EquipmentSlot.PerformEquipmentAction += RecipeEquipment;
            On.RoR2.CharacterMaster.OnBodyDeath += RecipeRevive;
            On.RoR2.DeathRewards.OnKilledServer += KillGoldScope;
            InstallGoldPenalty();
            On.RoR2.PurchaseInteraction.OnInteractionBegin += RecipePurchase;
            Inventory.onServerItemGiven += Collected;
            On.RoR2.Inventory.GiveItemTemp += RecipeTemporaryItem;
            GlobalEventManager.onServerDamageDealt += RecipeDamageDealt;
            ShrineChanceBehavior.onShrineChancePurchaseGlobal += RecipeShrine;
            Stage.onServerStageBegin += RecipeStage;
            TeleporterInteraction.onTeleporterBeginChargingGlobal += RecipeTeleporter;
            BossGroup.onBossGroupDefeatedServer += RecipeBoss;
        }
        static void DisposeRecipes()
        {
            On.RoR2.HealthComponent.TakeDamage -= RecipeHurt;
            On.RoR2.HealthComponent.Heal -= RecipeHeal;
            On.RoR2.EquipmentSlot.PerformEquipmentAction -= RecipeEquipment;
            On.RoR2.CharacterMaster.OnBodyDeath -= RecipeRevive;
            On.RoR2.DeathRewards.OnKilledServer -= KillGoldScope;
            DisposeGoldPenalty();
            On.RoR2.PurchaseInteraction.OnInteractionBegin -= RecipePurchase;
            Inventory.onServerItemGiven -= Collected;
            On.RoR2.Inventory.GiveItemTemp -= RecipeTemporaryItem;
            GlobalEventManager.onServerDamageDealt -= RecipeDamageDealt;
            ShrineChanceBehavior.onShrineChancePurchaseGlobal -= RecipeShrine;
            Stage.onServerStageBegin -= RecipeStage;
            TeleporterInteraction.onTeleporterBeginChargingGlobal -= RecipeTeleporter;
            BossGroup.onBossGroupDefeatedServer -= RecipeBoss;
            // Also destroys every PinkBodyObserver left on bodies.
            foreach (var observer in UnityEngine.Object.FindObjectsOfType<
                         PinkBodyObserver>()) UnityEngine.Object.Destroy(observer);
        }
        /// <summary>
        /// True only when a run exists and the body is alive, has an enabled inventory and actively
        /// owns the roll. Effects check it continually, so losing the roll or dying stops them.
        /// </summary>
        internal static bool RecipeOwner(CharacterBody body, uint id)
        {
            if (!RoR2.Run.instance || !body || !body.inventory ||
                body.inventory.inventoryDisabled ||
                !body.healthComponent ||
                !body.healthComponent.alive) return false;
            foreach (var item in Owned(body.inventory, true))
                if (item.Id == id) return true;
            return false;
        }
        /// <summary>
        /// True for damage from a pink-generated projectile or from a tagged summon's body.
        /// </summary>
        static bool Generated(DamageInfo info)
        {
            if (info.inflictor &&
                info.inflictor.GetComponentInParent<PinkGeneratedProjectile>())
                return true;
            var attacker = info.attacker
                ? info.attacker.GetComponent<CharacterBody>()
                : null;
            return attacker && attacker.master &&
                   attacker.master.GetComponent<PinkSummonTag>();
        }
        /// <summary>
        /// Recipes fire only on the server, outside recipe actions, for living bodies with a master
        /// that are not tagged summons and not suppressed by TorraRo.ItemAttackScope.
        /// </summary>
        static bool CanDispatch(CharacterBody b) =>
            NetworkServer.active && RoR2.Run.instance && recipeDepth == 0 &&
            b && b.master && b.healthComponent && b.healthComponent.alive &&
            !b.master.GetComponent<PinkSummonTag>() &&
            !TorraRo.ItemAttackScope.Suppressed(b);
        /// <summary>
        /// Feeds an event to every recipe rule of the body's active rolls. The roll list is copied
        /// first because effects may change the inventory. Hit events are rebuilt per rule so each
        /// carries whether the victim had that rule's status at hit time.
        /// </summary>
        static void DispatchEvent(
            CharacterBody body,
            PinkEvent e,
            Vector3 point,
            HealthComponent victim = null,
            float hitDamage = 0f,
            float coefficient = 1f)
        {
            if (!CanDispatch(body)) return;
            foreach (var item in Owned(body.inventory, true).ToArray())
            {
                if (!PinkRecipes.IsRecipe(item)) continue;
                var runtime = StateFor(body, item);
                for (int i = 0; i < item.Recipes.Length; i++)
                {
                    var rule = item.Recipes[i];
                    var dispatched = e;
                    if (e.Kind == PinkEventKind.Hit)
                        dispatched = new PinkEvent(
                            e.Kind,
                            e.Now,
                            0f,
                            0f,
                            0f,
                            1f,
                            1f,
                            e.EnemyHealth,
                            e.Enemy,
                            1,
                            default,
                            e.Critical,
                            false,
                            false,
                            false,
                            false,
                            true,
                            victim && StatusDuringHit(body, victim, rule.Status));
                    ObserveRecipe(
                        body,
                        item,
                        runtime,
                        i,
                        dispatched,
                        point,
                        victim,
                        hitDamage,
                        coefficient);
                }
            }
        }
        /// <summary>
        /// Revive rules are skipped. State.Observe decides whether the event counts toward the
        /// trigger. Hit-trigger chances scale with the proc coefficient (chance .5 at coefficient
        /// .6 rolls 30%), and state.Activate receives the roll result. The effect then runs under a
        /// raised depth and a DamageScope for its rule.
        /// </summary>
        static void ObserveRecipe(
            CharacterBody body,
            PinkRoll item,
            Runtime runtime,
            int i,
            PinkEvent e,
            Vector3 point,
            HealthComponent victim,
            float hitDamage,
            float coefficient)
        {
            var rule = item.Recipes[i];
            if (rule.Negative == 0 && rule.Effect == PinkEffect.Revive ||
                !CanDispatch(body) || !RecipeOwner(body, item.Id)) return;
            var state = runtime.RecipeStates[i];
            if (!state.Observe(rule, e)) return;
            float chance = Mathf.Clamp01(rule.Chance *
                (PinkRecipes.HitTrigger(rule.Trigger) ? coefficient : 1f));
            if (!state.Activate(rule, e.Now, Util.CheckRoll(chance * 100f, body.master))) return;
            SiteServices.Pink(body, rule.Negative != 0);
            recipeDepth++;
            try
            {
                using var _ = new DamageScope(body, item.Id, rule);
                ExecuteRecipe(
                    body,
                    item,
                    i,
                    rule,
                    point,
                    victim,
                    hitDamage);
            }
            finally { recipeDepth--; }
        }
        /// <summary>
        /// Generated damage and nested recipe actions never dispatch hit recipes. A hit sample from
        /// the last .5 s supplies the health fraction recorded when damage was dealt, before it
        /// landed, so thresholds see pre-hit health. Hit damage includes the crit multiplier.
        /// </summary>
        static void DispatchHitRecipes(CharacterBody body, DamageInfo info, HealthComponent victim)
        {
            if (Generated(info) || recipeDepth != 0) return;
            float fraction = victim.fullCombinedHealth > 0f
                ? victim.combinedHealth / victim.fullCombinedHealth
                : 0f;
            if (hitSamples.TryGetValue((body, victim), out var sample) &&
                Time.fixedTime - sample.Time < .5f)
                fraction = sample.Fraction;
            DispatchEvent(
                body,
                new PinkEvent(
                    PinkEventKind.Hit,
                    Time.fixedTime,
                    0f,
                    0f,
                    0f,
                    1f,
                    1f,
                    fraction,
                    victim.GetInstanceID(),
                    1,
                    default,
                    info.crit,
                    false,
                    false,
                    false,
                    false,
                    true),
                victim.body.corePosition,
                victim,
                info.damage * (info.crit ? body.critMultiplier : 1f),
                info.procCoefficient);
        }
        /// <summary>
        /// Lists up to count living enemies within range of the point. The preferred victim is
        /// tried first, then a distance-sorted search that ignores line of sight, each victim at
        /// most once.
        /// </summary>
        static List<HurtBox> RecipeTargets(
            CharacterBody body,
            Vector3 point,
            float range,
            int count,
            HealthComponent preferred)
        {
            var result = new List<HurtBox>();
            var seen = new HashSet<HealthComponent>();
            void add(HurtBox h)
            {
                if (!h || !h.healthComponent || !h.healthComponent.alive ||
                    !h.healthComponent.body || result.Count >= count) return;
                var victim = h.healthComponent;
                if (!TeamManager.IsTeamEnemy(body.teamComponent.teamIndex, victim.body.teamComponent.teamIndex) ||
                    (h.gameObject.transform.position - point).sqrMagnitude > range * range ||
                    !seen.Add(victim)) return;
                result.Add(h);
            }
            if (preferred && preferred.alive && preferred.body)
                add(preferred.body.mainHurtBox);
            var search = new BullseyeSearch
            {
                searchOrigin = point,
                searchDirection = Vector3.up,
                maxAngleFilter = 180f,
                maxDistanceFilter = range,
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex),
                filterByLoS = false,
                sortMode = BullseyeSearch.SortMode.Distance
            };
            search.RefreshCandidates();
            foreach (var target in search.GetResults())
            {
                add(target);
                if (result.Count == count) break;
            }
            return result;
        }
        /// <summary>
        /// Self returns the owner alone, regardless of range. NearestAlly returns the nearest other
        /// teammate in range, or the owner. Otherwise the nearest Targets teammates in range are
        /// returned, the owner included when in range.
        /// </summary>
        static List<CharacterBody> Allies(
            CharacterBody body,
            PinkRecipe r,
            Vector3? center = null)
        {
            var point = center ?? body.corePosition;
            var list = RoR2.CharacterBody.readOnlyInstancesList.Where(b =>
                    b && b.healthComponent && b.healthComponent.alive &&
                    b.teamComponent &&
                    b.teamComponent.teamIndex == body.teamComponent.teamIndex &&
                    (b.corePosition - point).sqrMagnitude <= r.Range * r.Range)
                .OrderBy(b => (b.corePosition - point).sqrMagnitude).ToList();
            if (r.Target == PinkTarget.Self) return new List<CharacterBody> { body };
            if (r.Target == PinkTarget.NearestAlly)
            {
                var target = list.FirstOrDefault(b => b != body);
                return new List<CharacterBody> { target ? target : body };
            }
            return list.Take(r.Targets).ToList();
        }
        /// <summary>
        /// Fixed order primary, secondary, utility, special; slot number i + 1 is the matching
        /// PinkSkill value.
        /// </summary>
        static GenericSkill[] Skills(CharacterBody body)
        {
            var locator = body.skillLocator;
            return !locator
                ? Array.Empty<GenericSkill>()
                : new[] { locator.primary, locator.secondary, locator.utility, locator.special };
        }
        /// <summary>
        /// Only player-controlled bodies get an observer, at most one each.
        /// </summary>
        internal static void AttachRecipeObserver(CharacterBody body)
        {
            if (body.master && body.master.GetComponent<PlayerCharacterMasterController>() &&
                !body.GetComponent<PinkBodyObserver>())
                body.gameObject.AddComponent<PinkBodyObserver>();
        }
        /// <summary>
        /// Records the activation in the recharge ledger, which is later used to accept client
        /// recharge notices, and dispatches a Skill event.
        /// </summary>
        internal static void RecipeSkillActivated(CharacterBody body, GenericSkill skill)
        {
            int slot = Array.IndexOf(Skills(body), skill);
            if (slot < 0) return;
            rechargeLedger.Activated(body.netId.Value, slot + 1);
            DispatchEvent(
                body,
                new PinkEvent(
                    PinkEventKind.Skill,
                    Time.fixedTime,
                    0f,
                    0f,
                    0f,
                    1f,
                    1f,
                    1f,
                    0,
                    1,
                    (PinkSkill)(slot + 1)),
                body.corePosition);
        }
        /// <summary>
        /// Sends each rule a tick event with elapsed time, distance moved, health fraction, shield
        /// and combat, sprint, movement and ground flags. Recharge detection runs only where the
        /// body has authority: a skill whose stock climbed from below max to max, ignoring
        /// recharges of .05 s or less, fires a Recharge event. A change in skill count only resets
        /// the baseline.
        /// </summary>
        static void TickRecipes(
            CharacterBody body,
            PinkRoll item,
            Runtime runtime,
            float elapsed,
            bool moving,
            float now)
        {
            var health = body.healthComponent;
            float distance = moving ? (body.gameObject.transform.position - runtime.LastPosition).magnitude : 0f;
            bool grounded = !body.characterMotor || body.characterMotor.isGrounded;
            var tick = new PinkEvent(
                PinkEventKind.Tick,
                now,
                elapsed,
                distance,
                0f,
                health.fullCombinedHealth > 0f
                    ? health.combinedHealth / health.fullCombinedHealth
                    : 1f,
                health.shield,
                1f,
                0,
                1,
                default,
                false,
                false,
                !body.outOfCombat,
                body.isSprinting,
                moving,
                grounded);
            for (int i = 0; i < item.Recipes.Length; i++)
                ObserveRecipe(body, item, runtime, i, tick, body.corePosition, null, 0f, 1f);
            if (!body.hasEffectiveAuthority) return;
            var skills = Skills(body);
            if (runtime.SkillStocks.Length != skills.Length)
            {
                runtime.SkillStocks = skills.Select(
                    s => s ? s.stock : 0).ToArray();
                return;
            }
            for (int s = 0; s < skills.Length; s++)
            {
                var skill = skills[s];
                if (skill &&
                    skill.CalculateFinalRechargeInterval() > .05f &&
                    runtime.SkillStocks[s] < skill.maxStock &&
                    skill.stock >= skill.maxStock)
                    for (int i = 0; i < item.Recipes.Length; i++)
                        ObserveRecipe(
                            body,
                            item,
                            runtime,
                            i,
                            new PinkEvent(
                                PinkEventKind.Recharge,
                                now,
                                0f,
                                0f,
                                0f,
                                1f,
                                1f,
                                1f,
                                0,
                                1,
                                (PinkSkill)(s + 1)),
                            body.corePosition,
                            null,
                            0f,
                            1f);
                runtime.SkillStocks[s] =
                    skill ? skill.stock : 0;
            }
        }
        /// <summary>
        /// Recipe-side damage hook. Generated damage loses its proc coefficient and raises the
        /// depth. Damage is then capped, blocks may reject the hit, and ordinary enemy hits gain
        /// bonus damage. A Hurt event follows when combined health actually fell. The finally block
        /// restores the damage and depth, so info leaves with the value it entered with.
        /// </summary>
        static void RecipeHurt(
            On.RoR2.HealthComponent.orig_TakeDamage orig,
            HealthComponent victim,
            DamageInfo info)
        {
            bool generated = Generated(info);
            if (generated)
            {
                info.procCoefficient = 0f;
                recipeDepth++;
            }
            float originalDamage = info.damage;
            try
            {
                LimitGeneratedDamage(info);
                if (NetworkServer.active && RoR2.Run.instance && !info.rejected &&
                    info.damage > 0f && victim &&
                    victim.alive && victim.body && !victim.godMode &&
                    !DesktopProtection.Protects(victim.body))
                {
                    // Blocks are spent only by damage without BypassBlock; the hit is then
                    // rejected before the original method runs.
                    if ((info.damageType.damageType & DamageType.BypassBlock) == 0 &&
                        ConsumeBlock(victim.body))
                    {
                        info.rejected = true;
                        return;
                    }
                    var attacker = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null;
                    if (!generated && recipeDepth == 0 && info.procCoefficient > 0f &&
                        attacker && attacker.master &&
                        TeamManager.IsTeamEnemy(attacker.teamComponent.teamIndex,
                            victim.body.teamComponent.teamIndex))
                        info.damage += BonusDamage(attacker, victim, info);
                }
                float before = victim.combinedHealth;
                orig(victim, info);
                if (!generated && recipeDepth == 0 && NetworkServer.active &&
                    !info.rejected && victim && victim.body &&
                    victim.alive &&
                    victim.combinedHealth < before)
                    DispatchEvent(
                        victim.body,
                        new PinkEvent(
                            PinkEventKind.Hurt,
                            Time.fixedTime,
                            0f,
                            0f,
                            before - victim.combinedHealth),
                        victim.body.corePosition);
            }
            finally
            {
                info.damage = originalDamage;
                if (generated) recipeDepth--;
            }
        }
        /// <summary>
        /// Incoming healing is cut by the Healing penalty: 100 at .3 heals 70. A Heal event carries
        /// the fraction of full health actually gained.
        /// </summary>
        static float RecipeHeal(On.RoR2.HealthComponent.orig_Heal orig, HealthComponent health,
            float amount, ProcChainMask mask, bool nonRegen)
        {
            float before = health.health;
            float healed = orig(health,
                amount * (1f - NegativeHealing(health.body)),
                mask,
                nonRegen);
            if (recipeDepth == 0 && NetworkServer.active && health && health.body &&
                health.alive && health.health > before &&
                health.fullHealth > 0f)
                DispatchEvent(
                    health.body,
                    new PinkEvent(
                        PinkEventKind.Heal,
                        Time.fixedTime,
                        0f,
                        0f,
                        (health.health - before) / health.fullHealth),
                    health.body.corePosition);
            return healed;
        }
        /// <summary>
        /// Fires an Equipment event only when the action succeeded on the server.
        /// </summary>
        static bool RecipeEquipment(On.RoR2.EquipmentSlot.orig_PerformEquipmentAction orig,
            EquipmentSlot slot, EquipmentDef def)
        {
            bool result = orig(slot, def);
            if (result && NetworkServer.active && slot.characterBody)
                DispatchEvent(
                    slot.characterBody,
                    new PinkEvent(
                        PinkEventKind.Equipment,
                        Time.fixedTime,
                        0f,
                        0f,
                        0f),
                    slot.characterBody.corePosition);
            return result;
        }
        /// <summary>
        /// Offers a roll revive only when no other revive applies: revive allowed, no seeker
        /// self-revive, no extra life buff, no Dio's items, no revive equipment. The first unspent
        /// Revive roll temporarily grants ExtraLifeBuff so vanilla death handling revives; the buff
        /// being consumed shows it worked. Leftover buff is removed in finally. Success marks the
        /// roll spent, rebinds, broadcasts it and publishes the master.
        /// </summary>
        static void RecipeRevive(On.RoR2.CharacterMaster.orig_OnBodyDeath orig,
            CharacterMaster master, CharacterBody body)
        {
            PinkRoll ready = null;
            var buff = DLC2Content.Buffs.ExtraLifeBuff;
            if (NetworkServer.active && RoR2.Run.instance && master &&
                !(bool)cannotRevive.GetValue(master) &&
                master.inventory && !master.seekerSelfRevive &&
                body && !HasLifeBuff(body, buff) &&
                master.inventory.GetItemCountEffective(RoR2Content.Items.ExtraLife) == 0 &&
                master.inventory.GetItemCountEffective(DLC1Content.Items.ExtraLifeVoid) == 0 &&
                master.inventory.currentEquipmentIndex != DLC2Content.Equipment.HealAndRevive.equipmentIndex)
                foreach (var item in Owned(master.inventory, true))
                {
                    if (!item.ReviveSpent &&
                        item.Recipes.Any(r => r.Effect == PinkEffect.Revive))
                    {
                        ready = item;
                        break;
                    }
                }
            if (ready == null)
            {
                orig(master, body);
                return;
            }
            addLifeBuff.Invoke(body, new object[] { buff, 1 });
            bool revived = false;
            try
            {
                orig(master, body);
                revived = !HasLifeBuff(body, buff);
            }
            finally
            {
                if (body && HasLifeBuff(body, buff))
                    removeLifeBuff.Invoke(body, new object[] { buff, 1 });
            }
            if (!revived) return;
            ready.ReviveSpent = true;
            PinkCatalog.Bind(ready);
            BroadcastRoll(ready);
            Changed(master);
        }
        static void ResetRecipeEvents()
        {
            hitSamples.Clear();
            contributions.Clear();
            stageStarts.Clear();
            stageGoldUses.Clear();
            nextEventPrune = 0f;
            ResetSkillMessages();
        }
        /// <summary>
        /// Records enemy hits: the pre-damage health fraction and statuses, new keys only while
        /// under 2048 entries. For player attackers it adds damage up to the victim's health before
        /// the hit, so overkill is excluded (300 against 120 counts 120).
        /// </summary>
        static void RecipeDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || !RoR2.Run.instance || recipeDepth != 0 ||
                report.damageDealt <= 0f || !report.attackerBody || !report.attackerMaster ||
                !report.victim || !report.victimBody || Generated(report.damageInfo) ||
                TorraRo.ItemAttackScope.Suppressed(report.attackerBody) ||
                !TeamManager.IsTeamEnemy(report.attackerBody.teamComponent.teamIndex,
                    report.victimBody.teamComponent.teamIndex)) return;
            var attacker = report.attackerBody;
            var victim = report.victim;
            if (hitSamples.Count < 2048 || hitSamples.ContainsKey((attacker, victim)))
                hitSamples[(attacker, victim)] = new HitSample
                {
                    Time = Time.fixedTime,
                    Fraction = report.combinedHealthBeforeDamage / Mathf.Max(1f, victim.fullCombinedHealth),
                    Statuses = StatusMask(victim.body)
                };
            if (!attacker.master.GetComponent<PlayerCharacterMasterController>()) return;
            if (!contributions.TryGetValue(victim, out var shares))
            {
                if (contributions.Count >= 512) return;
                contributions[victim] = shares = new Dictionary<CharacterMaster, Contribution>();
            }
            if (!shares.TryGetValue(attacker.master, out var share))
            {
                if (shares.Count >= 64) return;
                shares[attacker.master] = share = new Contribution();
            }
            share.Damage += Mathf.Min(report.damageDealt, Mathf.Max(0f, report.combinedHealthBeforeDamage));
            share.Time = Time.fixedTime;
        }
        /// <summary>
        /// One bit per status value, set when the body currently has that status.
        /// </summary>
        static int StatusMask(CharacterBody body)
        {
            int mask = 0;
            foreach (PinkStatus status in Enum.GetValues(typeof(PinkStatus)))
                if (HasStatus(body, status)) mask |= 1 << (byte)status;
            return mask;
        }
        /// <summary>
        /// Prefers the status mask recorded at the hit within .5 s, falling back on the victim's
        /// current buffs.
        /// </summary>
        static bool StatusDuringHit(CharacterBody owner, HealthComponent victim, PinkStatus status) =>
            hitSamples.TryGetValue((owner, victim), out var sample) &&
            Time.fixedTime - sample.Time < .5f
                ? (sample.Statuses & 1 << (byte)status) != 0
                : HasStatus(victim.body, status);
        /// <summary>
        /// Dispatches Kill, flagged for elite victims, to the killer. Each other player who damaged
        /// the victim within 15 s gets an Assist with their share of the victim's full health. The
        /// contribution entry is removed first, so one death pays out assists once.
        /// </summary>
        static void RecipeKilled(DamageReport report)
        {
            if (!NetworkServer.active || !RoR2.Run.instance || recipeDepth != 0 ||
                !report.victimBody || Generated(report.damageInfo)) return;
            var attacker = report.attackerBody;
            var victim = report.victimBody;
            if (attacker && CanDispatch(attacker) &&
                TeamManager.IsTeamEnemy(attacker.teamComponent.teamIndex, victim.teamComponent.teamIndex))
                DispatchEvent(
                    attacker,
                    new PinkEvent(
                        PinkEventKind.Kill,
                        Time.fixedTime,
                        0f,
                        0f,
                        0f,
                        1f,
                        1f,
                        1f,
                        0,
                        1,
                        PinkSkill.Any,
                        false,
                        victim.isElite,
                        false,
                        false,
                        false,
                        true,
                        false),
                    victim.corePosition,
                    victim.healthComponent,
                    report.damageInfo.damage,
                    1f);
            if (!contributions.TryGetValue(victim.healthComponent, out var shares)) return;
            contributions.Remove(victim.healthComponent);
            foreach (var share in shares)
            {
                if (!share.Key || attacker && share.Key == attacker.master ||
                    Time.fixedTime - share.Value.Time > 15f) continue;
                var helper = share.Key.GetBody();
                if (!helper || !CanDispatch(helper) ||
                    !TeamManager.IsTeamEnemy(helper.teamComponent.teamIndex, victim.teamComponent.teamIndex))
                    continue;
                DispatchEvent(
                    helper,
                    new PinkEvent(
                        PinkEventKind.Assist,
                        Time.fixedTime,
                        0f,
                        0f,
                        share.Value.Damage / Mathf.Max(1f, victim.healthComponent.fullCombinedHealth),
                        1f,
                        1f,
                        1f,
                        0,
                        1,
                        PinkSkill.Any,
                        false,
                        false,
                        false,
                        false,
                        false,
                        true,
                        false),
                    victim.corePosition,
                    victim.healthComponent,
                    0f,
                    1f);
            }
        }
        /// <summary>
        /// A temporary onPurchase listener tells a real purchase by this interactor from a refused
        /// interaction. It is removed in finally, and only a paid purchase dispatches Purchase.
        /// </summary>
        static void RecipePurchase(On.RoR2.PurchaseInteraction.orig_OnInteractionBegin orig,
            PurchaseInteraction purchase, Interactor interactor)
        {
            if (!NetworkServer.active)
            {
                orig(purchase, interactor);
                return;
            }
            bool paid = false;
            UnityEngine.Events.UnityAction<Interactor> listener = who =>
            {
                if (who == interactor) paid = true;
            };
            purchase.onPurchase.AddListener(listener);
            try { orig(purchase, interactor); }
            finally { purchase.onPurchase.RemoveListener(listener); }
            var body = interactor ? interactor.GetComponent<CharacterBody>() : null;
            if (paid && body)
                DispatchEvent(
                    body,
                    new PinkEvent(
                        PinkEventKind.Purchase,
                        Time.fixedTime,
                        0f,
                        0f,
                        0f,
                        1f,
                        1f,
                        1f,
                        0,
                        1,
                        PinkSkill.Any,
                        false,
                        false,
                        false,
                        false,
                        false,
                        true,
                        false),
                    purchase.gameObject.transform.position);
        }
        /// <summary>
        /// Dispatches the gain in temporary item count as a pickup.
        /// </summary>
        static void RecipeTemporaryItem(On.RoR2.Inventory.orig_GiveItemTemp orig, Inventory inv,
            ItemIndex item, float value)
        {
            int before = NetworkServer.active ? inv.GetItemCountTemp(item) : 0;
            orig(inv, item, value);
            if (NetworkServer.active)
                Collected(inv, item, inv.GetItemCountTemp(item) - before);
        }
        /// <summary>
        /// Clippy updates, hidden items, zero gains and recipe-caused grants do not count as
        /// pickups.
        /// </summary>
        static void Collected(Inventory inv, ItemIndex item, int count)
        {
            if (ClippyItem.IsClippy(item) && ClippyItem.Updating(inv)) return;
            if (!NetworkServer.active || count <= 0 || recipeDepth != 0 || !RoR2.Run.instance) return;
            var def = ItemCatalog.GetItemDef(item);
            if (!def || def.hidden) return;
            var master = inv.GetComponent<CharacterMaster>();
            var body = master ? master.GetBody() : null;
            if (body)
                DispatchEvent(
                    body,
                    new PinkEvent(
                        PinkEventKind.Pickup,
                        Time.fixedTime,
                        0f,
                        0f,
                        0f,
                        1f,
                        1f,
                        1f,
                        0,
                        count,
                        PinkSkill.Any,
                        false,
                        false,
                        false,
                        false,
                        false,
                        true,
                        false),
                    body.corePosition);
        }
        static void RecipeShrine(bool failed, Interactor interactor)
        {
            var body = interactor ? interactor.GetComponent<CharacterBody>() : null;
            if (!failed && body)
                DispatchEvent(
                    body,
                    new PinkEvent(
                        PinkEventKind.ShrineSuccess,
                        Time.fixedTime,
                        0f,
                        0f,
                        0f,
                        1f,
                        1f,
                        1f,
                        0,
                        1,
                        PinkSkill.Any,
                        false,
                        false,
                        false,
                        false,
                        false,
                        true,
                        false),
                    body.corePosition);
        }
        /// <summary>
        /// A new stage clears stage-scoped state and queues a stage-entry event for each roll with
        /// a StageEnter rule; TickRecipeEvents delivers it once the body is alive.
        /// </summary>
        static void RecipeStage(Stage stage)
        {
            if (!NetworkServer.active || !RoR2.Run.instance) return;
            rechargeLedger.Clear();
            ClearRecipeStageWorld();
            stageGoldUses.Clear();
            stageStarts.Clear();
            hitSamples.Clear();
            contributions.Clear();
            foreach (var master in CharacterMaster.readOnlyInstancesList)
            {
                if (!master || !master.inventory) continue;
                foreach (var roll in Owned(master.inventory))
                    if (roll.Recipes.Any(r => r.Trigger == PinkTrigger.StageEnter))
                        stageStarts.Add((master, roll.Id, Time.fixedTime));
            }
        }
        /// <summary>
        /// Sends the event to every master's current body; the list is copied because recipes may
        /// spawn or destroy masters.
        /// </summary>
        static void RareEvent(PinkEventKind kind)
        {
            if (!NetworkServer.active || !RoR2.Run.instance) return;
            foreach (var master in CharacterMaster.readOnlyInstancesList.ToArray())
            {
                var body = master ? master.GetBody() : null;
                if (body)
                    DispatchEvent(
                        body,
                        new PinkEvent(
                            kind,
                            Time.fixedTime,
                            0f,
                            0f,
                            0f,
                            1f,
                            1f,
                            1f,
                            0,
                            1,
                            PinkSkill.Any,
                            false,
                            false,
                            false,
                            false,
                            false,
                            true,
                            false),
                        body.corePosition);
            }
        }
        static void RecipeTeleporter(TeleporterInteraction teleporter) =>
            RareEvent(PinkEventKind.Teleporter);
        /// <summary>
        /// Only the teleporter's own boss group counts as a boss defeat.
        /// </summary>
        static void RecipeBoss(BossGroup group)
        {
            if (TeleporterInteraction.instance && TeleporterInteraction.instance.bossGroup == group)
                RareEvent(PinkEventKind.BossDefeated);
        }
        /// <summary>
        /// Stage entries wait while the body is dead or missing, are removed once delivered and use
        /// the recorded stage start time. Every two seconds, hit samples older than 1 s and
        /// contributions older than 15 s or on dead victims are pruned.
        /// </summary>
        static void TickRecipeEvents(float now)
        {
            for (int i = stageStarts.Count - 1; i >= 0; i--)
            {
                var entry = stageStarts[i];
                if (!entry.master)
                {
                    stageStarts.RemoveAt(i);
                    continue;
                }
                var body = entry.master.GetBody();
                if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                var roll = Owned(entry.master.inventory, true).FirstOrDefault(r => r.Id == entry.item);
                stageStarts.RemoveAt(i);
                if (roll == null) continue;
                var state = StateFor(body, roll);
                for (int n = 0; n < roll.Recipes.Length; n++)
                    ObserveRecipe(
                        body,
                        roll,
                        state,
                        n,
                        new PinkEvent(
                            PinkEventKind.Stage,
                            entry.at,
                            0f,
                            0f,
                            0f,
                            1f,
                            1f,
                            1f,
                            0,
                            1,
                            PinkSkill.Any,
                            false,
                            false,
                            false,
                            false,
                            false,
                            true,
                            false),
                        body.corePosition,
                        null,
                        0f,
                        1f);
            }
            if (now < nextEventPrune) return;
            nextEventPrune = now + 2f;
            foreach (var key in hitSamples.Keys
                         .Where(k => !k.Item1 || !k.Item2 || now - hitSamples[k].Time > 1f)
                         .ToArray())
                hitSamples.Remove(key);
            foreach (var victim in contributions.Keys.ToArray())
            {
                if (!victim || !victim.alive)
                {
                    contributions.Remove(victim);
                    continue;
                }
                var entries = contributions[victim];
                foreach (var master in entries.Keys
                             .Where(m => !m || now - entries[m].Time > 15f)
                             .ToArray())
                    entries.Remove(master);
                if (entries.Count == 0) contributions.Remove(victim);
            }
        }
        static bool HasLifeBuff(CharacterBody b, BuffDef buff) =>
            (bool)hasLifeBuff.Invoke(b, new object[] { buff });
        sealed class HitSample
        {
            internal float Time;
            internal float Fraction;
            internal int Statuses;
        }
        sealed class Contribution { internal float Damage; internal float Time; }
        /// <summary>
        /// Per-roll state bound to one body: movement and tick baselines, PinkRules state, recipe
        /// trigger states, skill stock baselines and crowbar marks with expiry times.
        /// </summary>
        sealed class Runtime
        {
            internal CharacterBody Body;
            internal bool WasGrounded;
            internal Vector3 LastPosition;
            internal float LastTick;
            internal readonly PinkState State = new PinkState();
            internal PinkRecipeState[] RecipeStates = Array.Empty<PinkRecipeState>();
            internal int[] SkillStocks = Array.Empty<int>();
            internal readonly Dictionary<HealthComponent, float> Marks = new Dictionary<HealthComponent, float>();
        }
        /// <summary>
        /// Keyed by roll id. Rolls are unique, so one body uses a state at a time, and StateFor
        /// replaces it when the body differs.
        /// </summary>
        static readonly Dictionary<uint, Runtime> runtime = new Dictionary<uint, Runtime>();
        /// <summary>
        /// On the server, the last snapshot sent per master; on clients, the newest received. Both
        /// sides read stats and penalties from it.
        /// </summary>
        static readonly Dictionary<NetworkInstanceId, PinkRuntimeMessage> runtimeSnapshots = new Dictionary<NetworkInstanceId, PinkRuntimeMessage>();
        static uint runtimeSequence;
        const short RuntimeMessageId = 29127;
        const short SkillMessageId = 29130;
        const short RechargeMessageId = 29131;
        /// <summary>
        /// Runtime ticks at most every .1 s; heartbeats resend snapshots every second.
        /// </summary>
        static float nextRuntimeTick;
        static float nextHeartbeat;
        /// <summary>
        /// Delayed extra damage queued by variant 2 Crowbar rolls.
        /// </summary>
        sealed class Echo
        {
            internal CharacterBody Attacker;
            internal HealthComponent Victim;
            internal uint Item;
            internal float At;
            internal float Damage;
            internal bool Critical;
        }
        static readonly List<Echo> echoes = new List<Echo>();
        static void ResetRuntime()
        {
            ResetRecipes();
            runtime.Clear();
            runtimeSnapshots.Clear();
            echoes.Clear();
            nextRuntimeTick = nextHeartbeat = 0f;
            runtimeSequence = 0;
        }
        /// <summary>
        /// A new body, such as after respawn, gets fresh recipe states, skill stocks, grounding and
        /// position baselines, so triggers do not carry across bodies.
        /// </summary>
        static Runtime StateFor(CharacterBody body, PinkRoll roll)
        {
            if (!runtime.TryGetValue(roll.Id, out var state) || state.Body != body)
            {
                state = new Runtime
                {
                    Body = body,
                    RecipeStates = Array.ConvertAll(
                        roll.Recipes,
                        _ => new PinkRecipeState()),
                    SkillStocks = Skills(body).Select(
                        s => s ? s.stock : 0).ToArray(),
                    WasGrounded = body.characterMotor && body.characterMotor.isGrounded,
                    LastPosition = body.gameObject.transform.position,
                    LastTick = Time.fixedTime
                };
                runtime[roll.Id] = state;
            }
            return state;
        }
        /// <summary>
        /// The server sums recipe buffs, negatives and dynamic bonuses of non-recipe rolls. Clients
        /// use the snapshot only if it was made for this exact body. Dead bodies and disabled
        /// inventories get no bonus.
        /// </summary>
        static PinkStats RuntimeBonus(CharacterBody body)
        {
            if (!body.healthComponent || !body.healthComponent.alive ||
                body.inventory && body.inventory.inventoryDisabled)
                return default;
            if (NetworkServer.active)
            {
                var bonus = RecipeBuffs(body) + NegativeStatBonus(body);
                if (body.inventory && !body.inventory.inventoryDisabled)
                    foreach (var roll in Owned(body.inventory, true))
                    {
                        if (PinkRecipes.IsRecipe(roll)) continue;
                        if (runtime.TryGetValue(roll.Id, out var state) && state.Body == body)
                            bonus += PinkRules.Dynamic(roll, state.State, Time.fixedTime);
                    }
                return bonus;
            }
            if (!body.master ||
                !runtimeSnapshots.TryGetValue(body.master.netId, out var snapshot) ||
                snapshot.Body != body.netId) return default;
            return new PinkStats(
                snapshot.Damage,
                snapshot.Attack,
                snapshot.Movement,
                snapshot.Crit,
                snapshot.CritDamage,
                snapshot.Armor,
                snapshot.Rooted);
        }
        /// <summary>
        /// Drops snapshots for other runs, invalid ones and any not newer than the stored sequence,
        /// then recalculates the owner's body.
        /// </summary>
        static void ReceiveRuntime(NetworkMessage message)
        {
            var snapshot = message.ReadMessage<PinkRuntimeMessage>();
            if (NetworkServer.active || !RoR2.Run.instance || snapshot.Run != RoR2.Run.instance.netId || !snapshot.Valid()) return;
            EnsureRun();
            if (runtimeSnapshots.TryGetValue(snapshot.Owner, out var current) && snapshot.Sequence <= current.Sequence) return;
            runtimeSnapshots[snapshot.Owner] = snapshot;
            var owner = Util.FindNetworkObject(snapshot.Owner);
            var master = owner ? owner.GetComponent<CharacterMaster>() : null;
            var body = master ? master.GetBody() : null;
            if (body) body.RecalculateStats();
        }
        /// <summary>
        /// Recipe kill handling runs first; non-recipe rolls of an enemy killer then update their
        /// PinkRules state.
        /// </summary>
        static void Killed(DamageReport report)
        {
            RecipeKilled(report);
            if (TorraRo.ItemAttackScope.Suppressed(report.attackerBody) ||
                !NetworkServer.active ||
                !RoR2.Run.instance ||
                !report.attackerBody || !report.attackerBody.master ||
                !report.victimBody ||
                !TeamManager.IsTeamEnemy(report.attackerBody.teamComponent.teamIndex, report.victimBody.teamComponent.teamIndex)) return;
            foreach (var roll in Owned(report.attackerBody.inventory, true))
            {
                if (PinkRecipes.IsRecipe(roll)) continue;
                PinkRules.Kill(roll, StateFor(report.attackerBody, roll).State, Time.fixedTime);
            }
        }
        /// <summary>
        /// Crowbar hook for enemy, proc-bearing hits. Bonus fractions from Crowbar rolls, using the
        /// health fraction and live marks, scale the damage only for the original call. Rolls above
        /// their threshold, kept in the list named ukuleles, act only if health plus barrier
        /// actually fell: variant 1 marks the victim for Duration, variant 2 queues an echo.
        /// Example: 40 at +.25 becomes 50, and Extra .5 echoes 25 after Interval.
        /// </summary>
        static void Damage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent victim, DamageInfo info)
        {
            var attacker = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null;
            if (!NetworkServer.active || !RoR2.Run.instance || info.rejected || info.procCoefficient <= 0f || info.damage <= 0f || !attacker || !attacker.master ||
                !victim.body || !TeamManager.IsTeamEnemy(attacker.teamComponent.teamIndex, victim.body.teamComponent.teamIndex))
            {
                orig(victim, info);
                return;
            }
            float health = victim.fullCombinedHealth > 0f ? victim.combinedHealth / victim.fullCombinedHealth : 0f;
            float now = Time.fixedTime;
            float bonus = 0f;
            var ukuleles = new List<PinkRoll>();
            foreach (var item in Owned(attacker.inventory, true))
            {
                if (PinkRecipes.IsRecipe(item) || item.Family != PinkFamily.Crowbar) continue;
                var runtime = StateFor(attacker, item);
                bool marked = runtime.Marks.TryGetValue(victim, out float until) && now < until;
                bonus += PinkRules.CrowbarBonus(item, health, marked);
                if (PinkRules.AboveThreshold(item, health)) ukuleles.Add(item);
            }
            if (bonus == 0f && ukuleles.Count == 0) { orig(victim, info); return; }
            float healthBefore = victim.combinedHealth + victim.barrier;
            float originalDamage = info.damage;
            float boosted = originalDamage * (1f + bonus);
            try
            {
                info.damage = boosted;
                orig(victim, info);
            }
            finally { info.damage = originalDamage; }
            if (info.rejected || victim.combinedHealth + victim.barrier >= healthBefore) return;
            foreach (var item in ukuleles)
            {
                if (item.Variant == 1) StateFor(attacker, item).Marks[victim] = now + item.Duration;
                if (item.Variant == 2 && victim.alive)
                    echoes.Add(new Echo
                    {
                        Attacker = attacker,
                        Victim = victim,
                        Item = item.Id,
                        At = now + item.Interval,
                        Damage = boosted * item.Extra,
                        Critical = info.crit
                    });
            }
        }
        static float nextEventPrune;
        /// <summary>
        /// Runs every .1 s: world first, then per-master roll ticks and snapshots, then retires
        /// states of rolls no longer active and resolves due echoes.
        /// </summary>
        static void TickRuntime()
        {
            float now = Time.fixedTime;
            if (now < nextRuntimeTick) return;
            nextRuntimeTick = now + .1f;
            TickRecipeWorld(now);
            bool heartbeat = now >= nextHeartbeat;
            if (heartbeat) nextHeartbeat = now + 1f;
            var active = new HashSet<uint>();
            foreach (var master in RoR2.CharacterMaster.readOnlyInstancesList.ToArray())
            {
                if (!master || !master.inventory) continue;
                var body = master.GetBody();
                bool alive = body && body.healthComponent && body.healthComponent.alive;
                bool ticked = false;
                if (alive)
                    foreach (var roll in Owned(master.inventory, true))
                    {
                        ticked = true;
                        active.Add(roll.Id);
                        var stateRuntime = StateFor(body, roll);
                        var position = body.gameObject.transform.position;
                        float elapsed = Mathf.Clamp(now - stateRuntime.LastTick, 0f, .25f);
                        float distance = (position - stateRuntime.LastPosition).magnitude;
                        // Movement counts between .03 units and max(3, move speed × elapsed × 3),
                        // so teleports are not treated as walking. Example: speed 7 over .1 s
                        // gives a limit of 3.
                        bool moving = body.baseMoveSpeed > 0f &&
                            distance > .03f &&
                            distance < Mathf.Max(3f, body.moveSpeed * elapsed * 3f);
                        if (PinkRecipes.IsRecipe(roll))
                            TickRecipes(body, roll, stateRuntime, elapsed, moving, now);
                        else
                            PinkRules.Move(
                                roll,
                                stateRuntime.State,
                                elapsed,
                                moving,
                                body.isSprinting,
                                now);
                        stateRuntime.LastTick = now;
                        stateRuntime.LastPosition = position;
                        var expired = new List<HealthComponent>();
                        foreach (var mark in stateRuntime.Marks)
                            if (!mark.Key || now >= mark.Value) expired.Add(mark.Key);
                        foreach (var key in expired) stateRuntime.Marks.Remove(key);
                    }
                // Snapshots are kept for masters with active rolls or with benefits, negatives,
                // summons or an earlier snapshot, so the last snapshot can be replaced by one that
                // clears bonuses.
                if (ticked ||
                    (alive && (benefits.Any(b => b.Target == body) ||
                     negatives.Any(b => b.Target == body) ||
                     summons.Any(s => s.Master == master) ||
                     runtimeSnapshots.ContainsKey(master.netId))))
                {
                    var bonus = alive ? RuntimeBonus(body) : default;
                    var body2BodyId = alive ? body.netId : NetworkInstanceId.Invalid;
                    float health = alive ? Penalty(body, PinkNegative.MaximumHealth) : 0f, healing = alive ? Penalty(body, PinkNegative.Healing) : 0f,
                        regen = alive ? Penalty(body, PinkNegative.Regeneration) : 0f, gold = alive ? Penalty(body, PinkNegative.ReducedRewards) : 0f;
                    // A snapshot is sent when any stat, penalty, the body id or rootedness changed,
                    // and otherwise once per heartbeat second. A late joiner or a lost message is
                    // corrected within a second.
                    bool changed = !runtimeSnapshots.TryGetValue(master.netId, out var previous) ||
                        previous.Body != body2BodyId ||
                        previous.Attack != bonus.Attack || previous.Movement != bonus.Movement ||
                        previous.Crit != bonus.Crit || previous.CritDamage != bonus.CritDamage ||
                        previous.Armor != bonus.Armor || previous.Rooted != bonus.Rooted ||
                        previous.Damage != bonus.Damage ||
                        previous.HealthPenalty != health || previous.HealingPenalty != healing ||
                        previous.RegenPenalty != regen || previous.GoldPenalty != gold;
                    if (changed || heartbeat)
                    {
                        var message = new PinkRuntimeMessage
                        {
                            Run = RoR2.Run.instance.netId,
                            Owner = master.netId,
                            Body = body2BodyId,
                            Sequence = ++runtimeSequence,
                            Attack = bonus.Attack,
                            Movement = bonus.Movement,
                            Crit = bonus.Crit,
                            CritDamage = bonus.CritDamage,
                            Armor = bonus.Armor,
                            Rooted = bonus.Rooted,
                            Damage = bonus.Damage,
                            HealthPenalty = health,
                            HealingPenalty = healing,
                            RegenPenalty = regen,
                            GoldPenalty = gold
                        };
                        runtimeSnapshots[master.netId] = message;
                        NetworkServer.SendToAll(RuntimeMessageId, message);
                        if ((changed) && alive) body.RecalculateStats();
                    }
                }
            }
            // States for rolls not ticked this pass are dropped, which also blocks their pending
            // echoes.
            var retired = new List<uint>();
            foreach (var id in runtime.Keys)
                if (!active.Contains(id)) retired.Add(id);
            foreach (var id in retired) runtime.Remove(id);
            for (int i = echoes.Count - 1; i >= 0; i--)
            {
                var e = echoes[i];
                if (now < e.At) continue;
                echoes.RemoveAt(i);
                // An echo lands only if the attacker and victim are alive and enemies and the roll
                // is still active on the same body.
                if (e.Attacker && e.Attacker.healthComponent.alive && e.Victim && e.Victim.alive && e.Victim.body &&
                    TeamManager.IsTeamEnemy(e.Attacker.teamComponent.teamIndex, e.Victim.body.teamComponent.teamIndex) &&
                    active.Contains(e.Item) && runtime.TryGetValue(e.Item, out var state) && state.Body == e.Attacker)
                    e.Victim.TakeDamage(new DamageInfo
                    {
                        attacker = e.Attacker.gameObject,
                        inflictor = e.Attacker.gameObject,
                        damage = e.Damage,
                        crit = e.Critical,
                        procCoefficient = 0f,
                        position = e.Victim.body ? e.Victim.body.corePosition : e.Victim.gameObject.transform.position,
                        damageType = DamageType.Generic
                    });
            }
        }
        /// <summary>
        /// Crit is rolled once for the whole chain. Variant 1 gets a repeat budget from Stacks,
        /// others none.
        /// </summary>
        static void StartLightning(CharacterBody attacker, PinkRoll item, Vector3 origin, HealthComponent victim)
        {
            new LightningContext
            {
                OriginRun = RoR2.Run.instance,
                Body = attacker,
                Item = item,
                Damage = attacker.damage * item.Value,
                Critical = Util.CheckRoll(attacker.crit, attacker.master),
                Budget = new PinkChainBudget(item.Variant == 1 ? item.Stacks : 0)
            }.Start(origin, victim);
        }
        /// <summary>
        /// Server sequence for skill-change messages; clients track the last sequence seen per
        /// body.
        /// </summary>
        static uint skillSequence;
        static readonly PinkRechargeLedger rechargeLedger = new PinkRechargeLedger();
        static readonly Dictionary<NetworkInstanceId, uint> skillSequences = new Dictionary<NetworkInstanceId, uint>();
        static void ResetSkillMessages()
        {
            skillSequence = 0;
            skillSequences.Clear();
            rechargeLedger.Clear();
        }
        /// <summary>
        /// Applies a skill change to matching slots (Any matches all). Penalty 1 delays recharge, 2
        /// removes stock up to what is held, 3 locks the skill. Charge adds stock up to max.
        /// Otherwise recharge advances by a flat amount or, with Fraction, by a share of the
        /// remaining cooldown. Runtime stock baselines are resynced so TickRecipes does not mistake
        /// granted stock for a natural recharge.
        /// </summary>
        static void ApplySkillChange(CharacterBody body, PinkSkillChange message)
        {
            var skills = Skills(body);
            for (int i = 0; i < skills.Length; i++)
            {
                var skill = skills[i];
                if (!skill || message.Slot != PinkSkill.Any && (byte)message.Slot != i + 1) continue;
                if (message.Penalty == 1)
                    skill.RunRecharge(-message.Amount);
                else if (message.Penalty == 2)
                    skill.DeductStock(Math.Min(message.Count, skill.stock));
                else if (message.Penalty == 3)
                    (body.GetComponent<PinkSkillLock>() ?? body.gameObject.AddComponent<PinkSkillLock>())
                        .Lock(skill, message.Duration);
                else if (message.Charge)
                    for (int n = 0; n < message.Count && skill.stock < skill.maxStock; n++)
                        skill.AddOneStock();
                else
                    skill.RunRecharge(message.Fraction
                        ? Mathf.Max(0f, skill.cooldownRemaining) * message.Amount
                        : message.Amount);
            }
            body.GetComponent<PinkBodyObserver>()?.Refresh();
            foreach (var state in runtime.Values)
            {
                if (state.Body != body) continue;
                if (state.SkillStocks.Length != skills.Length) state.SkillStocks = new int[skills.Length];
                for (int i = 0; i < skills.Length; i++)
                    state.SkillStocks[i] = skills[i] ? skills[i].stock : 0;
            }
        }
        /// <summary>
        /// The client tells the server a skill finished recharging, with a sequence used against
        /// replay.
        /// </summary>
        internal static void SendRecharge(CharacterBody body, PinkSkill slot, uint sequence)
        {
            if (client == null || !client.isConnected || !RoR2.Run.instance) return;
            client.Send(RechargeMessageId, new PinkRechargeNotice
            {
                Run = RoR2.Run.instance.netId,
                Body = body.netId,
                Slot = slot,
                Sequence = sequence
            });
        }
        /// <summary>
        /// Accepted only for a body the sender controls, with dispatch allowed and the ledger
        /// accepting the slot and sequence; very short recharges are ignored.
        /// </summary>
        static void ReceiveRecharge(NetworkMessage input)
        {
            var notice = input.ReadMessage<PinkRechargeNotice>();
            if (!NetworkServer.active || !RoR2.Run.instance ||
                notice.Run != RoR2.Run.instance.netId || !notice.Valid()) return;
            var found = Util.FindNetworkObject(notice.Body);
            var body = found ? found.GetComponent<CharacterBody>() : null;
            if (!body || !body.master || !Owns(input.conn, body.master) || !CanDispatch(body) ||
                !rechargeLedger.Accept(notice.Body.Value, (byte)notice.Slot, notice.Sequence)) return;
            var skill = Skills(body)[(byte)notice.Slot - 1];
            if (!skill || skill.CalculateFinalRechargeInterval() <= .05f) return;
            DispatchEvent(
                body,
                new PinkEvent(
                    PinkEventKind.Recharge,
                    Time.fixedTime,
                    0f,
                    0f,
                    0f,
                    1f,
                    1f,
                    1f,
                    0,
                    1,
                    notice.Slot,
                    false,
                    false,
                    false,
                    false,
                    false,
                    true,
                    false),
                body.corePosition);
        }
        /// <summary>
        /// The server applies the change locally and broadcasts it, so the client with authority
        /// over the body applies the same change.
        /// </summary>
        static void ChangeSkills(CharacterBody body, PinkRecipe recipe)
        {
            var message = new PinkSkillChange
            {
                Run = RoR2.Run.instance.netId,
                Body = body.netId,
                Sequence = ++skillSequence,
                Slot = recipe.Skill,
                Charge = recipe.Negative == 0 && recipe.Effect == PinkEffect.SkillCharge,
                Fraction = recipe.Negative == 0 && recipe.Variant == 1,
                Count = recipe.Count,
                Amount = recipe.Amount,
                Penalty = recipe.Negative == PinkNegative.SkillDelay ? (byte)1
                    : recipe.Negative == PinkNegative.SkillCharge ? (byte)2
                    : recipe.Negative == PinkNegative.SkillLock ? (byte)3
                    : (byte)0,
                Duration = recipe.Duration
            };
            ApplySkillChange(body, message);
            NetworkServer.SendToAll(SkillMessageId, message);
        }
        /// <summary>
        /// Clients apply changes only for bodies they control and that are alive, and only when the
        /// sequence is newer than the last one seen for that body.
        /// </summary>
        static void ReceiveSkillChange(NetworkMessage input)
        {
            var change = input.ReadMessage<PinkSkillChange>();
            if (NetworkServer.active || !RoR2.Run.instance ||
                change.Run != RoR2.Run.instance.netId || !change.Valid()) return;
            if (skillSequences.TryGetValue(change.Body, out uint last) && last >= change.Sequence) return;
            var found = Util.FindNetworkObject(change.Body);
            var body = found ? found.GetComponent<CharacterBody>() : null;
            if (!body || !body.hasAuthority || !body.healthComponent.alive) return;
            skillSequences[change.Body] = change.Sequence;
            ApplySkillChange(body, change);
        }
        /// <summary>
        /// Stack-like scope: installs a new ambient origin and restores the previous one on
        /// Dispose, so nested scopes unwind correctly.
        /// </summary>
        sealed class DamageScope : IDisposable
        {
            readonly DamageOrigin previous;
            internal DamageScope(CharacterBody owner, uint item, PinkRecipe rule)
            {
                previous = damageOrigin;
                damageOrigin = new DamageOrigin { Owner = owner, Item = item, Rule = rule };
            }
            public void Dispose() => damageOrigin = previous;
        }
        sealed class Benefit
        {
            internal CharacterBody Owner;
            internal CharacterBody Target;
            internal uint Item;
            internal int Rule;
            internal int Charges;
            internal PinkEffect Kind;
            internal float Amount;
            internal float Until;
            internal bool Debuff;
        }
        sealed class Dot
        {
            internal RoR2.Run Run;
            internal CharacterBody Owner;
            internal HealthComponent Victim;
            internal uint Item;
            internal float Next;
            internal float Interval;
            internal float Damage;
            internal int Ticks;
            internal PinkStatus Status;
            internal PinkRecipe Recipe;
        }
        sealed class Zone
        {
            internal CharacterBody Owner;
            internal uint Item;
            internal int Rule;
            internal PinkRecipe Recipe;
            internal PinkRoll Roll;
            internal Vector3 Point;
            internal Vector3 Previous;
            internal float Until;
            internal float Next;
            internal float Last;
            internal float Start;
            internal bool TrailPatch;
        }
        sealed class Delayed
        {
            internal CharacterBody Owner;
            internal uint Item;
            internal PinkRecipe Recipe;
            internal HealthComponent Victim;
            internal Vector3 Point;
            internal float Damage;
            internal float At;
            internal int Left;
        }
        sealed class Summoned
        {
            internal CharacterBody Owner;
            internal CharacterMaster Master;
            internal uint Item;
            internal float Until;
            internal float DamageFactor = 1f;
        }
        /// <summary>
        /// The heal applies only in the same run and while the owner still holds the roll; the
        /// raised depth keeps the heal from dispatching Heal events.
        /// </summary>
        sealed class RecipeHealOrb : HealOrb
        {
            internal CharacterBody Owner;
            internal uint Item;
            internal RoR2.Run Run;
            public override void OnArrival()
            {
                if (!NetworkServer.active || RoR2.Run.instance != Run || !RecipeOwner(Owner, Item)) return;
                recipeDepth++;
                try { base.OnArrival(); }
                finally { recipeDepth--; }
            }
        }
        /// <summary>
        /// Hits up to Targets distinct enemies one orb at a time. When the chain ends, each
        /// remaining repeat rolls Secondary as a chance to restart from the last point with a fresh
        /// set of hit enemies.
        /// </summary>
        sealed class LightningSequence
        {
            internal CharacterBody Owner;
            internal uint Item;
            internal PinkRecipe Rule;
            internal RoR2.Run Run;
            internal float Damage;
            internal int Repeats;
            internal void Start(Vector3 point, HealthComponent original) =>
                Next(point, new HashSet<HealthComponent>(), Rule.Targets, original);
            internal void Next(
                Vector3 point,
                HashSet<HealthComponent> seen,
                int left,
                HealthComponent preferred = null)
            {
                if (!RecipeOwner(Owner, Item) || RoR2.Run.instance != Run || !OrbManager.instance) return;
                if (left <= 0)
                {
                    if (Repeats > 0 && Util.CheckRoll(Rule.Secondary * 100f, Owner.master))
                    {
                        Repeats--;
                        Start(point, null);
                    }
                    return;
                }
                var target = RecipeTargets(Owner, point, Rule.Range, 256, preferred)
                    .FirstOrDefault(x => !seen.Contains(x.healthComponent));
                // No new target ends the chain through the left ≤ 0 branch, which still offers a
                // repeat.
                if (!target)
                {
                    Next(point, seen, 0);
                    return;
                }
                seen.Add(target.healthComponent);
                OrbManager.instance.AddOrb(new RecipeLightningOrb
                {
                    Sequence = this,
                    Seen = seen,
                    Left = left,
                    origin = point,
                    target = target,
                    attacker = Owner.gameObject,
                    damageValue = Damage,
                    isCrit = false,
                    teamIndex = Owner.teamComponent.teamIndex,
                    bouncesRemaining = 0,
                    bouncedObjects = new List<HealthComponent>(),
                    range = Rule.Range,
                    procCoefficient = 0f,
                    lightningType = LightningOrb.LightningType.Ukulele
                });
            }
        }
        /// <summary>
        /// Damage lands inside a DamageScope and a raised depth, and the chain continues from the
        /// target's position with one fewer left, even if the target died meanwhile.
        /// </summary>
        sealed class RecipeLightningOrb : LightningOrb
        {
            internal LightningSequence Sequence;
            internal HashSet<HealthComponent> Seen;
            internal int Left;
            public override void OnArrival()
            {
                if (!NetworkServer.active || RoR2.Run.instance != Sequence.Run ||
                    !RecipeOwner(Sequence.Owner, Sequence.Item)) return;
                var point = target ? target.gameObject.transform.position : origin;
                recipeDepth++;
                try
                {
                    using (new DamageScope(Sequence.Owner, Sequence.Item, Sequence.Rule))
                        if (target && target.healthComponent && target.healthComponent.alive)
                            base.OnArrival();
                }
                finally { recipeDepth--; }
                Sequence.Next(point, Seen, Left - 1);
            }
        }
        /// <summary>
        /// The chain lives only while the same run continues and the body is alive and actively
        /// owns the roll.
        /// </summary>
        sealed class LightningContext
        {
            internal RoR2.Run OriginRun;
            internal CharacterBody Body;
            internal PinkRoll Item;
            internal PinkChainBudget Budget;
            internal float Damage;
            internal bool Critical;
            internal bool Active =>
                RoR2.Run.instance && RoR2.Run.instance == OriginRun && Body && Body.healthComponent.alive && Body.inventory && !Body.inventory.inventoryDisabled &&
                PinkItems.Owned(Body.inventory, true).Any(r => r.Id == Item.Id);
            /// <summary>
            /// The struck victim is marked visited first, so the chain starts at another enemy.
            /// </summary>
            internal void Start(Vector3 origin, HealthComponent exclude)
            {
                if (!Active) return;
                var visited = new List<HealthComponent>();
                if (exclude) visited.Add(exclude);
                Add(origin, visited, Item.Targets, exclude);
            }
            internal void Add(
                Vector3 origin,
                List<HealthComponent> visited,
                int left,
                HealthComponent fallback = null)
            {
                if (!Active || !OrbManager.instance || left <= 0) return;
                var orb = new CraftedLightning
                {
                    Context = this,
                    Visited = visited,
                    Left = left,
                    attacker = Body.gameObject,
                    origin = origin,
                    damageValue = Damage,
                    isCrit = Critical,
                    teamIndex = Body.teamComponent.teamIndex,
                    bouncesRemaining = 0,
                    bouncedObjects = visited,
                    range = Item.Range,
                    damageCoefficientPerBounce = 1f,
                    procCoefficient = 0f,
                    lightningType = LightningOrb.LightningType.Ukulele
                };
                // The fallback target is used only when PickNextTarget finds nobody.
                orb.target = orb.PickNextTarget(origin);
                if (!orb.target && fallback && fallback.alive && fallback.body && fallback.body.mainHurtBox)
                {
                    orb.target = fallback.body.mainHurtBox;
                    visited.Add(fallback);
                }
                if (orb.target) OrbManager.instance.AddOrb(orb);
            }
        }
        /// <summary>
        /// Missing targets still pass the chain on with one fewer left. Hits on variant 1 rolls may
        /// restart a chain from the victim while the repeat budget allows and the RepeatChance roll
        /// succeeds.
        /// </summary>
        sealed class CraftedLightning : LightningOrb
        {
            internal LightningContext Context;
            internal List<HealthComponent> Visited;
            internal int Left;
            public override void OnArrival()
            {
                if (!NetworkServer.active || !Context.Active) return;
                if (!target)
                {
                    Context.Add(origin, Visited, Left - 1, null);
                    return;
                }
                var victim = target.healthComponent;
                var point = target.gameObject.transform.position;
                bool hit = victim && victim.alive && victim.body &&
                    TeamManager.IsTeamEnemy(
                        Context.Body.teamComponent.teamIndex,
                        victim.body.teamComponent.teamIndex);
                if (hit) base.OnArrival();
                if (!Context.Active) return;
                Context.Add(point, Visited, Left - 1, null);
                var item = Context.Item;
                if (hit && item.Variant == 1 && Context.Budget.Remaining > 0 &&
                    Context.Budget.TryRepeat(Util.CheckRoll(item.RepeatChance * 100f, Context.Body.master)))
                    Context.Start(point, victim);
            }
        }
    }
}
