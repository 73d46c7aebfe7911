using System;
using System.Linq;
using EntertainmentPack;
using RoR2;
using RoR2.CharacterAI;
using StandIn;
using UnityEngine;
using Xunit;

// J20 to J26: pink items bought from Ukeletsy or built as Bonzi's builder builds them, acting in a run on stand-in
// monsters, skills, equipment, pickups, stages and the teleporter; then the rules their engine rests on (triggers,
// budgets, the recharge ledger).
public class PinkTests
{
    // A crafted roll like the builder's: the recipe and a passive crit part sized so it prices at a whole budget, bought
    // through the server's pink purchase.
    static PinkRoll Own(CharacterBody body, PinkRecipe recipe)
    {
        // Without a negative, crit is ten times the gap between cost and (floor(1.1·cost)+1)/1.1,
        // so cost 2 gives floor(2.2)=2, 3/1.1≈2.727 and crit≈7.27; with a negative, crit is ten
        // times what cost falls short of 1.
        float cost = PinkRecipes.Cost(recipe), crit = recipe.Negative == 0 ? 10 * ((MathF.Floor(cost * 1.1f) + 1) / 1.1f - cost) : 10 * (1 - cost);
        var roll = new PinkRoll { Id = PinkItems.NextCraftId(), BaseItem = (int)RoR2Content.Items.Crowbar.itemIndex, Crafted = true, Name = "Pink " + recipe.Effect, Recipes = [recipe, new() { Effect = PinkEffect.CriticalChance, Amount = crit }] };
        // The .001 slack keeps a value a float error above a whole number from being rounded up a
        // further unit.
        roll.BudgetCSV = (int)Math.Ceiling(PinkRecipes.Value(roll) - .001f);
        Assert.True(PinkRecipes.Valid(roll));
        // The listing costs 0 and 0 money is offered, so only the roll's validity and uniqueness
        // can refuse it.
        Assert.True(PinkItems.Purchase(body.master, new MarketListing(roll.BaseItem, MarketRarity.Legendary, 0, false), roll, 0, out _));
        return roll;
    }
    /// <summary>
    /// Each recipe gets cooldown 5, duration 4 and range 20, and the tests change these where a
    /// case needs it.
    /// </summary>
    static PinkRecipe R(PinkTrigger trigger, PinkEffect effect, float amount, PinkNegative negative = 0, PinkSkill skill = 0, float value = 0) => new() { Trigger = trigger, Effect = effect, Negative = negative, Amount = amount, Skill = skill, TriggerValue = value, Cooldown = 5, Duration = 4, Range = 20 };
    static CharacterBody Dummy(string master, float x, float z = 0) { var m = Game.SpawnMonster(master, new Vector3(x, 0, z)); m.GetComponent<BaseAI>().enabled = false; return m.GetBody(); }
    /// <summary>
    /// Proc coefficient 1 lets on-hit recipes fire from this hit.
    /// </summary>
    static void Hit(CharacterBody attacker, CharacterBody victim, float damage) => victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker.gameObject, inflictor = attacker.gameObject, damage = damage, position = victim.corePosition, procCoefficient = 1 });
    static void Near(float expected, float actual) => Assert.Equal(expected, actual, 2);
    // A Rewired button of the first player, held for one frame: 6 equipment, 7 to 10 the skills.
    static void PickUp(CharacterBody body, ItemIndex item)
    {
        // Spawns the pickup at the body's core and interacts with it at once, instead of walking
        // to it.
        var info = new GenericPickupController.CreatePickupInfo { pickup = new UniquePickup(PickupCatalog.FindPickupIndex(item)), position = body.corePosition };
        body.GetComponent<Interactor>().AttemptInteraction(GenericPickupController.CreatePickup(ref info).gameObject);
    }
    /// <summary>
    /// Only masters carrying PinkSummonTag count, which separates pink summons from monsters
    /// spawned by the test.
    /// </summary>
    static CharacterMaster[] Summons() => CharacterMaster.readOnlyInstancesList.Where(m => m.GetComponent<PinkSummonTag>()).ToArray();

    [Fact]
    public void UkeletsyPinkItemIsUniqueAndClippyAbsorbsIt()
    {
        Host.Run(2);
        var (one, two) = (Game.Players[0].master, Game.Players[1].master);
        var market = ArcadeMarket.For(one); var listing = market.Crafting[0]; var roll = market.CraftRolls[0];
        // Offering 5 over the price leaves a balance of 5.
        Assert.True(PinkItems.Purchase(one, listing, roll, listing.Price + 5, out uint balance));
        var slot = PinkCatalog.Definition(roll);
        Assert.Equal((5u, true, 1), (balance, listing.Completed, one.inventory.GetItemCountPermanent(slot.itemIndex)));
        Assert.Equal(roll.Name, Language.GetString(slot.nameToken));
        // A second copy is refused however it comes: bought again, given, or picked up by the other player.
        Assert.False(PinkItems.Purchase(two, new MarketListing(listing.Item, MarketRarity.Legendary, 0, false), roll, 0, out _));
        // Extra copies are given to both players, and player two also picks one up.
        one.inventory.GiveItemPermanent(slot.itemIndex, 2); two.inventory.GiveItemPermanent(slot.itemIndex, 1);
        PickUp(two.GetBody(), slot.itemIndex);
        // Player one keeps a single copy, player two holds none, and the refused pickup stays in
        // the world.
        Assert.Equal((1, 0), (one.inventory.GetItemCountPermanent(slot.itemIndex), two.inventory.GetItemCountPermanent(slot.itemIndex)));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<GenericPickupController>());
        // Clippy takes the item in and keeps its roll, one Clippy per stored roll.
        one.inventory.GiveItemPermanent(ClippyItem.Definition.itemIndex, 1);
        // One given plus one for the stored roll gives two ClippyItem, and the pink item is gone.
        Assert.Equal((0, 2), (one.inventory.GetItemCountPermanent(slot.itemIndex), one.inventory.GetItemCountPermanent(ClippyItem.Definition.itemIndex)));
        Assert.Equal(roll.Id, Assert.Single(PinkItems.For(one).Items).Id);
        // Copies given to anyone later are still removed.
        two.inventory.GiveItemPermanent(slot.itemIndex, 1);
        Assert.Equal(0, two.inventory.GetItemCountPermanent(slot.itemIndex));
    }

    [Fact]
    public void HitAndKillRecipesStrikeStandInMonsters()
    {
        var body = Host.Run();
        // The lemurian stands at x=5 and the beetle at x=8, so both are within the 20 m range.
        var (l, b) = (Dummy("LemurianMaster", 5), Dummy("BeetleMaster", 8));
        var burn = R(PinkTrigger.Hit, PinkEffect.DamageOverTime, 1); burn.Status = PinkStatus.Burn;
        foreach (var r in new[] { R(PinkTrigger.Hit, PinkEffect.Explosion, 1), R(PinkTrigger.Hit, PinkEffect.Lightning, 1), R(PinkTrigger.Hit, PinkEffect.LightningStrike, 1), R(PinkTrigger.Kill, PinkEffect.Missiles, 1), burn, R(PinkTrigger.Hit, PinkEffect.Slow, .5f) }) Own(body, r);
        Game.Frame(2);
        Hit(body, l, 10);
        // The lemurian (armor 20) takes the hit and the explosion at once, the beetle (armor 0) the explosion; it burns and is slowed.
        Near(80 - 22 / 1.2f, l.healthComponent.health); Near(68, b.healthComponent.health);
        Assert.True(l.HasBuff(RoR2Content.Buffs.OnFire) && l.HasBuff(PinkRecipeAssets.Slow));
        // The 0.5 slow recipe sets the lemurian's move speed to 3.5.
        Assert.Equal(3.5f, l.moveSpeed);
        // The lightning orb arrives with the hit's damage, the strike falls on both with the owner's, then the burn ticks.
        Game.Frame(10);
        // In those ten frames the lightning adds the hit's 10 and the strike the owner's 12,
        // making 44 on the lemurian, and the beetle drops 68 − 12 = 56.
        Near(80 - 44 / 1.2f, l.healthComponent.health); Near(56, b.healthComponent.health);
        Game.Frame(60);
        // The burn adds 3 more to the lemurian's damage, 47 before armor.
        Near(80 - 47 / 1.2f, l.healthComponent.health);
        Hit(body, l, 1000);
        // The kill fires the Kill recipe, which shows as one PinkGeneratedProjectile.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<PinkGeneratedProjectile>());
        Game.Frame(30);
        // The missile takes the owner's 12 from the beetle, so 56 − 12 = 44.
        Assert.Equal(44f, b.healthComponent.health);
    }

    [Fact]
    public void SelfRecipesAnswerSkillsEquipmentHurtRechargesAndPickups()
    {
        var body = Host.Run(); var health = body.healthComponent;
        body.inventory.SetEquipmentIndex(RoR2Content.Equipment.CommandMissile.equipmentIndex);
        var fruit = R(PinkTrigger.Skill, PinkEffect.UseEquipment, 1, 0, PinkSkill.Special); fruit.Equipment = (int)RoR2Content.Equipment.Fruit.equipmentIndex; fruit.Secondary = 45;
        var block = R(PinkTrigger.Equipment, PinkEffect.Block, 1); block.Duration = 10;
        foreach (var r in new[] { R(PinkTrigger.Skill, PinkEffect.AttackSpeed, .5f, 0, PinkSkill.Secondary), R(PinkTrigger.SkillRecharge, PinkEffect.Heal, .1f, 0, PinkSkill.Secondary),
            R(PinkTrigger.ItemPickup, PinkEffect.SkillCharge, 1, 0, PinkSkill.Utility), fruit, R(PinkTrigger.Hurt, PinkEffect.Barrier, .2f, 0, 0, 5), block }) Own(body, r);
        // Five seconds of frames pass before any trigger is used.
        Game.Frame(300);
        Host.Press(8, 1);
        // Using the secondary adds the recipe's 0.5 to the base attack speed of 1.
        Assert.Equal(1.5f, body.attackSpeed);
        var monster = Dummy("LemurianMaster", 5);
        Hit(monster, body, 50);
        // Full health of 110 less the 50 hit leaves 60, and 0.2 × 110 gives the 22 barrier.
        Near(60, health.health); Near(22, health.barrier);
        // The secondary skill's recharge heals a tenth of full health.
        float before = health.health; int frames = 6;
        // Counts frames until the secondary recharges, capped at 600, starting the count at 6 for
        // the frames added afterwards.
        for (; body.skillLocator.secondary.stock == 0 && frames < 600; frames++) Game.Frame();
        Game.Frame(6);
        // The recharge heals a tenth of 110, which is 11, and frames/60 allows one health of
        // regeneration per second waited.
        Near(before + 11 + frames / 60f, health.health);
        // The special skill uses a Foreign Fruit; the missile launcher's use arms a block that rejects the next hit.
        Host.Press(10, 1);
        Assert.Equal(health.fullHealth, health.health);
        Host.Press(6, 1);
        float combined = health.combinedHealth; Hit(monster, body, 20);
        // The armed block rejects the 20 hit entirely, so the combined health does not change.
        Assert.Equal(combined, health.combinedHealth);
        // Emptying the utility stock first shows that the Hoof pickup restored exactly one charge.
        body.skillLocator.utility.stock = 0;
        PickUp(body, RoR2Content.Items.Hoof.itemIndex);
        Assert.Equal((1, 1), (body.inventory.GetItemCountPermanent(RoR2Content.Items.Hoof), body.skillLocator.utility.stock));
    }

    [Fact]
    public void ZonesAndSummonsFollowTravelTheTeleporterAndTheNextStage()
    {
        var body = Host.Run();
        // The recipe fires on every 10 m travelled and lays a pool with a 4 m radius.
        var pool = R(PinkTrigger.Travel, PinkEffect.DamagePool, 1, 0, 0, 10); pool.Range = 4;
        var monster = R(PinkTrigger.StageEnter, PinkEffect.Monster, .5f, 0, 0, 1); monster.Duration = 20;
        var drone = R(PinkTrigger.TeleporterStart, PinkEffect.Drone, .5f); drone.Duration = 20;
        foreach (var r in new[] { pool, monster, drone }) Own(body, r);
        // The beetle stands at z=12, in the path of the forward run.
        var beetle = Dummy("BeetleMaster", 0, 12);
        Game.Frame(2);
        // Ten metres run lay a pool that keeps hurting the beetle standing there.
        body.inputBank.moveVector = Vector3.forward; Game.Frame(120); body.inputBank.moveVector = Vector3.zero;
        float hurt = beetle.healthComponent.health;
        Game.Frame(60);
        // In the second after the run, the pool has taken at least 10 more, and the beetle stays
        // alive at or below 79.
        Assert.InRange(beetle.healthComponent.health, 1, Mathf.Min(79, hurt - 10));
        // Starting the teleporter summons a drone, the next stage a beetle, each dealing half the owner's damage.
        body.GetComponent<Interactor>().AttemptInteraction(TeleporterInteraction.instance.gameObject);
        Game.Frame(10);
        var summon = Assert.Single(Summons());
        // The drone's 6 damage is half the owner's 12.
        Assert.Equal(("Drone1Master(Clone)", TeamIndex.Player, 6f), (summon.name, summon.teamIndex, summon.GetBody().damage));
        Game.NextStage(); Game.Frame(90);
        summon = Assert.Single(Summons());
        Assert.Equal(("BeetleMaster(Clone)", TeamIndex.Player, 6f), (summon.name, summon.teamIndex, summon.GetBody().damage));
    }

    [Fact]
    public void DrawbacksHurtSlowAndJamTheirOwner()
    {
        var body = Host.Run(); var health = body.healthComponent; var skills = body.skillLocator;
        // A hurt of at least 5 locks the utility skill for one second.
        var jam = R(PinkTrigger.Hurt, 0, .5f, PinkNegative.SkillLock, PinkSkill.Utility, 5); jam.Duration = 1;
        var burn = R(PinkTrigger.Hit, 0, .5f, PinkNegative.Burn); burn.Duration = 2;
        foreach (var r in new[] { R(PinkTrigger.Skill, 0, .3f, PinkNegative.MaximumHealth, PinkSkill.Secondary), R(PinkTrigger.Skill, 0, 5, PinkNegative.Recoil, PinkSkill.Special),
            jam, R(PinkTrigger.Hurt, 0, .5f, PinkNegative.SkillCharge, PinkSkill.Secondary, 5), burn }) Own(body, r);
        var monster = Dummy("LemurianMaster", 5);
        Game.Frame(2);
        Host.Press(8, 1);
        // The 0.3 maximum health penalty leaves 70% of 110, which is 77.
        Assert.Equal((77f, 77f), (body.maxHealth, health.health));
        // The special skill throws its user back 5 m/s, less two frames of braking.
        Host.Press(10, 1);
        // The expected velocity is −5 plus two frames of 80/60 braking, about −2.33.
        Near(-5 + 2 * 80 / 60f, body.characterMotor.velocity.z);
        Game.Frame(300);
        // After five seconds the four-second penalty has run out and maximum health is back to
        // 110.
        Assert.Equal(110f, body.maxHealth);
        Hit(monster, body, 20);
        // The 20 hit drained the secondary stock and swapped the utility for the locked skill.
        Assert.Equal((0, false), (skills.secondary.stock, skills.utility.CanExecute()));
        Assert.Same(PinkLockedSkillDef.Definition, skills.utility.skillDef);
        Game.Frame(90);
        // After 1.5 seconds the one-second lock is over and the original utility is back.
        Assert.Equal("CommandoUtility", skills.utility.skillDef.name);
        // The burn: half the owner's natural damage over two seconds, with regeneration running.
        float before = health.health;
        Hit(body, monster, 5);
        Assert.True(body.HasBuff(RoR2Content.Buffs.OnFire));
        Game.Frame(150);
        // The self-burn costs half of 12, which is 6, while 150 frames regenerate 2.5.
        Near(before - 6 + 2.5f, health.health);
    }

    [Fact]
    public void DrawbacksFeedEnemiesAndCostGold()
    {
        var body = Host.Run(); var master = body.master;
        foreach (var r in new[] { R(PinkTrigger.Hit, 0, .5f, PinkNegative.GoldLoss), R(PinkTrigger.Hit, 0, .5f, PinkNegative.ReducedRewards), R(PinkTrigger.Kill, 0, .5f, PinkNegative.HostileSummons),
            R(PinkTrigger.Hit, 0, .25f, PinkNegative.EnemyHeal), R(PinkTrigger.Hit, 0, 20, PinkNegative.EnemyArmor) }) Own(body, r);
        var monster = Dummy("LemurianMaster", 5);
        Game.Frame(2);
        master.money = 100;
        Hit(body, monster, 10);
        // Gold drops by the chest cost scaled by 0.5, armor gains 20 to make 40, and the lemurian
        // is healed back to the 80 it started with.
        Assert.Equal((100 - ShopRules.Scale(RunDifficulty.NormalChestCost, .5), 40f, 80f), (master.money, monster.armor, monster.healthComponent.health));
        // The lemurian's 8 gold come halved through GiveMoney, and a hostile beetle comes out.
        uint money = master.money;
        Hit(body, monster, 1000);
        // The lemurian's 8 gold, halved, adds 4.
        Assert.Equal(money + 4, master.money);
        var summon = Assert.Single(Summons());
        Assert.Equal(TeamIndex.Monster, summon.teamIndex);
    }

    [Fact]
    public void ReviveRecipeBringsThePlayerBackOnce()
    {
        var body = Host.Run(); var master = body.master;
        var roll = PinkRecipes.RollWithEffect(PinkItems.NextCraftId(), (int)RoR2Content.Items.Crowbar.itemIndex, 0, 20, 7, PinkEffect.Revive);
        Assert.True(PinkItems.Purchase(master, new MarketListing(roll.BaseItem, MarketRarity.Legendary, 0, false), roll, 0, out _));
        var monster = Dummy("LemurianMaster", 5);
        Hit(monster, body, 10000);
        Game.Frame(150);
        // The first fatal hit is survived once the revive sets ReviveSpent.
        Assert.True(master.GetBody().healthComponent.alive && roll.ReviveSpent);
        Hit(monster, master.GetBody(), 10000);
        Game.Frame(150);
        // With the revive spent, the second fatal hit leaves no body and ends the run.
        Assert.True(!master.GetBody() && Run.instance.isGameOverServer);
    }

    [Fact]
    public void RecalculateStatsAppliesBonusesAndPenalties()
    {
        var body = Host.Run();
        // Recipes[1] is the crit part added by Own, and its amounts add to the base crit of 1.
        float crit = Own(body, new PinkRecipe { Effect = PinkEffect.AttackSpeed, Amount = .5f }).Recipes[1].Amount;
        var penalty = R(PinkTrigger.Skill, 0, .3f, PinkNegative.Damage, PinkSkill.Secondary); penalty.Duration = 2;
        crit += Own(body, penalty).Recipes[1].Amount;
        Game.Frame();
        Assert.Equal((1.5f, 1 + crit, 12f), (body.attackSpeed, body.crit, body.damage));
        Host.Press(8, 1);
        // The 0.3 damage penalty makes 12 × 0.7 = 8.4 for its 2 seconds.
        Assert.Equal(8.4f, body.damage);
        Game.Frame(130);
        Assert.Equal(12f, body.damage);
    }

    [Fact]
    public void ScrappingAPinkItemEarnsABuddyCoin()
    {
        var body = Host.Run();
        var slot = PinkCatalog.Definition(Own(body, new PinkRecipe { Effect = PinkEffect.AttackSpeed, Amount = .5f }));
        // A bare scrapper with a state machine is enough for BeginScrapping.
        var scrapper = new GameObject("Scrapper").AddComponent<ScrapperController>(); scrapper.gameObject.AddComponent<EntityStateMachine>();
        scrapper.AssignPotentialInteractor(body.GetComponent<Interactor>());
        scrapper.BeginScrapping(new UniquePickup(PickupCatalog.FindPickupIndex(slot.itemIndex)));
        var book = BuddyNetwork.Book(body.master);
        // Scrapping the pink item removes it, drops no scrap pickup, and credits one buddy coin
        // with its status line.
        Assert.Equal((0, 1, "PINK SCRAPPED / BUDDY COIN EARNED"), (body.inventory.GetItemCountPermanent(slot.itemIndex), book.Coins, book.Status));
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<GenericPickupController>());
    }

    [Fact]
    public void PinkItemIconsAreTinted()
    {
        var body = Host.Run();
        var slot = PinkCatalog.Definition(Own(body, new PinkRecipe { Effect = PinkEffect.AttackSpeed, Amount = .5f }));
        body.inventory.GiveItemPermanent(RoR2Content.Items.Syringe.itemIndex, 1);
        Game.Frame(3);
        var icons = UnityEngine.Object.FindObjectsOfType<RoR2.UI.ItemIcon>();
        var pink = Assert.Single(icons, i => i.itemIndex == slot.itemIndex);
        Assert.Equal((PinkCatalog.DarkColor, PinkCatalog.Color, slot.pickupIconSprite.texture), (pink.glowImage.color, pink.tooltipProvider.titleColor, pink.image.texture));
        // A normal item keeps its own title colour, which shows the tint is applied to pink items
        // only.
        Assert.NotEqual(PinkCatalog.Color, Assert.Single(icons, i => i.itemIndex == RoR2Content.Items.Syringe.itemIndex).tooltipProvider.titleColor);
    }

    [Fact]
    public void TriggersCountInTheirWindowWaitOutCooldownsAndWeighWhatAHitTook()
    {
        var rule = new PinkRecipe { Trigger = PinkTrigger.HitStreak, TriggerCount = 3, Window = 4, Cooldown = 10 };
        var state = new PinkRecipeState();
        // A hit counts only if it is observed and the recipe can also activate at that time.
        bool HitAt(float t) => state.Observe(rule, new PinkEvent(PinkEventKind.Hit, t)) && state.Activate(rule, t, true);
        // A gap longer than the window starts the count again; a streak met during the cooldown fires once it is over.
        Assert.Equal([false, false, false, false, true], new[] { 0f, 1, 6, 7, 8 }.Select(HitAt));
        // Hits at 11, 14 and 17 are each within 4 of the one before, but the streak completes
        // during the cooldown, so it fires at 18.
        Assert.Equal([false, false, false, true], new[] { 11f, 14, 17, 18 }.Select(HitAt));
        // Health thresholds compare with the tick before, so the first tick never fires.
        var low = new PinkRecipe { Trigger = PinkTrigger.LowHealth, TriggerValue = .5f };
        var ticks = new PinkRecipeState();
        // The first tick at 0.2 has no tick before it, 0.8 is above 0.5, and 0.3 crosses below 0.5
        // after 0.8 and fires.
        Assert.Equal([false, false, true], new[] { .2f, .8f, .3f }.Select(h => ticks.Observe(low, new PinkEvent(PinkEventKind.Tick, 30, health: h))));
        // Hurt weighs the health, shield and barrier a hit took, barrier counted once: 3 into barrier is under 5.
        var body = Host.Run(); var health = body.healthComponent;
        // Cooldown 0 lets the hurt fire at once, and duration 0.5 ends its bonus quickly.
        var hurt = R(PinkTrigger.Hurt, PinkEffect.AttackSpeed, .5f, 0, 0, 5); hurt.Cooldown = 0; hurt.Duration = .5f;
        Own(body, hurt);
        var monster = Dummy("LemurianMaster", 5);
        Game.Frame(2);
        health.AddBarrier(10);
        // The 3 taken into the 10 barrier is under the threshold of 5, while the 6 that follows
        // meets it.
        Hit(monster, body, 3); Game.Frame();
        Assert.Equal(1f, body.attackSpeed);
        Hit(monster, body, 6); Game.Frame();
        Assert.Equal(1.5f, body.attackSpeed);
    }

    [Fact]
    public void BudgetsCapPinkDamageAndSelfDamage()
    {
        var bucket = new PinkRateBudget();
        // With 10 and 2 the bucket holds 20, so NaN spends nothing and 25 spends 20, after which
        // nothing is left; half a second refills 5, and a negative request spends nothing.
        Assert.Equal([0f, 20, 0, 5, 0], new[] { (0f, float.NaN), (0, 25), (0, 5), (.5f, 25), (.5f, -1) }.Select(x => bucket.Spend(x.Item1, x.Item2, 10, 2)));
        // An explosion asking for 50 times the owner's 12 damage deals the rule's budget: 70 a second over its 5 s cooldown.
        var body = Host.Run();
        Own(body, R(PinkTrigger.Hit, PinkEffect.Explosion, 50));
        Own(body, R(PinkTrigger.Skill, 0, 3, PinkNegative.HealthCost, PinkSkill.Secondary));
        var monster = Dummy("BeetleMaster", 5);
        // Twenty Knurls give the beetle enough health to survive a capped explosion.
        monster.inventory.GiveItemPermanent(RoR2Content.Items.Knurl.itemIndex, 20);
        Game.Frame(2);
        float before = monster.healthComponent.health;
        Hit(body, monster, 1);
        // The 1 hit plus the 70 × 5 = 350 budget.
        Near(before - 351, monster.healthComponent.health);
        // A health cost of three natural hits takes what the self-damage budget holds: 15 a second.
        Host.Press(8, 1);
        // The health cost is capped at 15, with two frames of regeneration at one a second added
        // back.
        Near(body.healthComponent.fullHealth - 15 + 2 / 60f, body.healthComponent.health);
    }

    [Fact]
    public void RechargeLedgerAcceptsNewerReportsAfterAnActivation()
    {
        var ledger = new PinkRechargeLedger();
        // A report with no activation recorded is refused.
        Assert.False(ledger.Accept(7, 2, 1));
        ledger.Activated(7, 2); ledger.Activated(7, 5);
        // After the activations, reports 0 and 1 are refused, 2 is accepted, and 3 is refused,
        // since only one report is accepted per activation.
        Assert.Equal([false, false, true, false], new[] { (2, 0u), (5, 1u), (2, 2u), (2, 3u) }.Select(x => ledger.Accept(7, x.Item1, x.Item2)));
        ledger.Activated(7, 2);
        Assert.False(ledger.Accept(7, 2, 2));
        // After the next activation, the already-accepted 2 is refused and only a newer report, 3,
        // passes.
        Assert.True(ledger.Accept(7, 2, 3));
        ledger.Activated(7, 2); ledger.Clear();
        // Clear drops the activation, so even a newer report is refused.
        Assert.False(ledger.Accept(7, 2, 4));
    }
}
