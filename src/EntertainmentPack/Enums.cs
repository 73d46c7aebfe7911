/*
 * Declares the value sets shared across the plug-in: pink roll effects, triggers, drawbacks,
 * statuses, targets and families, event kinds, arcade and web view states, digital weapon kinds,
 * bank transfers, market rarities and buddy parts. Most of them are byte-backed, so each value
 * fits in one byte, and every value's number comes from its place in the declaration unless it is
 * set explicitly.
 */
namespace EntertainmentPack;

/// <summary>
/// The 40 effects take 0 to 39 in declaration order, so inserting one anywhere but the end
/// renumbers every later effect's byte.
/// </summary>
public enum PinkEffect:byte { AttackSpeed,MovementSpeed,CriticalChance,Opener,Bleed,Lightning,Explosion,Heal,Revive,Missiles,Daggers,ProjectileVolley,LightningStrike,DamagePool,DamageTrail,DamageOverTime,SpreadStatus,Slow,Root,ArmorBreak,Pull,Push,Mark,RepeatHit,HealingOrbs,Barrier,ShieldRestore,Armor,Regeneration,SkillCooldown,SkillCharge,EquipmentCooldown,Drone,Monster,HealingZone,BuffZone,WalletGold,DamageOrbit,Block,UseEquipment }
/// <summary>Passive is 0 and never drawn: PinkRecipes.Triggers is every value in order.</summary>
public enum PinkTrigger:byte { Passive,Hit,CriticalHit,HitStreak,SameEnemyHits,DifferentEnemyHits,Kill,EliteKill,AssistKill,AboveHealthHit,BelowHealthHit,StatusHit,Travel,Sprint,Stationary,Landing,Skill,Equipment,SkillRecharge,Hurt,ShieldBreak,LowHealth,RecoverHealth,HealingReceived,AvoidDamage,Purchase,ItemPickup,ShrineSuccess,StageEnter,TeleporterStart,TeleporterBossKill,CombatInterval }
/// <summary>1 to 6 are the timed stat drawbacks.</summary>
public enum PinkNegative:byte { None,Damage,AttackSpeed,MovementSpeed,CriticalChance,Armor,MaximumHealth,HealthCost,Bleed,Burn,Backlash,Healing,Regeneration,ShieldDrain,BarrierDrain,SkillDelay,SkillCharge,SkillLock,Root,Recoil,AttractEnemies,EnemyHeal,EnemyBarrier,EnemyHaste,EnemyDamage,EnemyArmor,HostileSummons,GoldLoss,ReducedRewards }
/// <summary>The first three deal damage.</summary>
public enum PinkStatus:byte { Bleed,Burn,Collapse,Slow,Root,ArmorBreak,Mark }
public enum PinkTarget:byte { Self,NearestAlly,NearbyAllies }
public enum PinkFamily:byte { Crowbar,Syringe,Hoof,Glasses,Ukulele }
/// <summary>
/// Recharge and Pickup are second names for SkillRecharge and ItemPickup, not new values, so a
/// switch cannot list both names of one value and Enum.GetValues yields those two values twice.
/// </summary>
public enum PinkEventKind { Tick,Hit,Kill,Assist,Hurt,Heal,Skill,SkillRecharge,Equipment,Purchase,ItemPickup,ShrineSuccess,Stage,Teleporter,BossDefeated,Recharge=SkillRecharge,Pickup=ItemPickup }
public enum ArcadePhase { Waiting,Browser }
/// <summary>Sent as a tile.</summary>
public enum ArcadeMessage:short { Close=-11 }
public enum WebAction { None,EShop,MarketBuying,MarketSelling }
public enum WebTemplate { Article,Directory,Marketplace,Shop,Clippy,Handcrafted,Travel,CombatReport,DesktopStore,Bank,Drones,Authored,Forum }
/// <summary>Toolbars are 1, 5 and 6; the rest are cursors.</summary>
public enum DigitalWeaponKind:byte { Cursor=0,Toolbar=1,SecondaryCursor=2,ScrollCursor=3,SecondaryToolbar=5,BrowserToolbar=6 }
public enum BankTransfer:byte { WalletToDebit,DebitToWallet,OffshoreToDebit,WalletToOffshore,DebitToOffshore }
/// <summary>
/// These values index ArcadeMarket's multipliers {1,2,16,4}, so White is priced at 1 chest, Green
/// at 2, Legendary at 16 and Yellow at 4; reordering the names changes prices.
/// </summary>
public enum MarketRarity:byte { White,Green,Legendary,Yellow }
public enum BuddyPartKind { Trigger,Effect,Icon,Negative }
