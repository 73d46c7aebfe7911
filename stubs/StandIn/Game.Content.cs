// Stand-in for BepInEx's chainloader and the game's content load, not them: StandIn.Game.Start (plug-ins, base content, providers, catalogs, onLoad) and Quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn {
public static partial class Game {
  static readonly List<GameObject> plugins = [];
  // The base content: name|tier|English name|tags; name|cooldown|English name|e (Enigma-compatible); name|flags (s stacks, d debuff); scene|type|stage|English name|destinations.
  const string ItemTable = "Crowbar|Tier1|Crowbar|Damage;Syringe|Tier1|Soldier's Syringe|Damage;Hoof|Tier1|Paul's Goat Hoof|Utility;CritGlasses|Tier1|Lens-Maker's Glasses|Damage;Bear|Tier1|Tougher Times|Utility;"
    + "ChainLightning|Tier2|Ukulele|Damage;Feather|Tier2|Hopoo Feather|Utility;Missile|Tier2|AtG Missile Mk. 1|Damage;ExtraLife|Tier3|Dio's Best Friend|Utility;Behemoth|Tier3|Brilliant Behemoth|Damage;"
    + "Knurl|Boss|Titanic Knurl|Healing;BeetleGland|Boss|Queen's Gland|Utility;ExtraLifeVoid|VoidTier3|Pluripotent Larva|Utility;ScrapWhite|Tier1|Item Scrap, White|Scrap;ScrapGreen|Tier2|Item Scrap, Green|Scrap;ScrapRed|Tier3|Item Scrap, Red|Scrap";
  const string EquipmentTable = "CommandMissile|45|Disposable Missile Launcher|e;BFG|140|Preon Accumulator|e;Fruit|45|Foreign Fruit|e;Lightning|20|Royal Capacitor|e;HealAndRevive|70|Seed of Life|";
  const string BuffTable = "Bleeding|sd;OnFire|sd;Slow50|d;Slow60|d;Slow80|d;Entangle|d;Nullified|d;DeathMark|d;Pulverized|d;Fracture|sd;ExtraLifeBuff|";
  const string SceneTable = "golemplains|Stage|1|Titanic Plains|goolake foggyswamp;blackbeach|Stage|1|Distant Roost|goolake foggyswamp;goolake|Stage|2|Abandoned Aqueduct|frozenwall wispgraveyard;"
    + "foggyswamp|Stage|2|Wetland Aspect|frozenwall wispgraveyard;frozenwall|Stage|3|Rallypoint Delta|dampcavesimple shipgraveyard;wispgraveyard|Stage|3|Scorched Acres|dampcavesimple shipgraveyard;"
    + "dampcavesimple|Stage|4|Abyssal Depths|skymeadow;shipgraveyard|Stage|4|Siren's Call|skymeadow;skymeadow|Stage|5|Sky Meadow|golemplains blackbeach;moon2|Stage|6|Commencement|;bazaar|Intermission|0|Hidden Realm: Bazaar Between Time|";
  static readonly Type[] contentHolders = [typeof(RoR2Content.Items), typeof(DLC1Content.Items), typeof(RoR2Content.Equipment), typeof(DLC2Content.Equipment), typeof(RoR2Content.Buffs), typeof(DLC1Content.Buffs), typeof(DLC2Content.Buffs)];

  // What BepInEx and the game do at start: each plug-in on its own object (Awake), then the content load and RoR2Application.onLoad.
  public static void Start(params Type[] pluginTypes){
    if(plugins.Count>0)Quit();
    // Plug-ins are added in the order given, each on its own object that survives scene loads.
    // BepInEx's chainloader sorts them by their declared dependencies and puts them all on one
    // manager object.
    foreach(var type in pluginTypes){var go=new GameObject(type.FullName);Object.DontDestroyOnLoad(go);plugins.Add(go);go.AddComponent(type);}
    var packs=new List<ContentPack>{BaseContent()};
    GameAssets.Register();
    var providers=ContentManager.CollectProviders();
    foreach(var p in providers)Drive(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
    foreach(var p in providers){var args=new GetContentPackAsyncArgs();Drive(p.GenerateContentPackAsync(args));packs.Add(args.output);}
    foreach(var p in providers)Drive(p.FinalizeAsync(new FinalizeAsyncArgs()));
    ItemCatalog.SetItemDefs(All(packs,p=>p.itemDefs));EquipmentCatalog.SetEquipmentDefs(All(packs,p=>p.equipmentDefs));BuffCatalog.SetBuffDefs(All(packs,p=>p.buffDefs));
    SkillCatalog.SetSkillDefs(All(packs,p=>p.skillDefs));EffectCatalog.SetEntries(packs.SelectMany(p=>p.effectDefs).Where(d=>d!=null&&d.prefab).Distinct().ToArray());
    PickupCatalog.Build();
    RoR2Application.Loaded();
  }
  // Ends a run, destroys the plug-ins (OnDestroy) and forgets the content, so that a later Start begins afresh.
  public static void Quit(){
    if(Run.instance)EndRun();
    foreach(var go in plugins)if(go)Object.DestroyImmediate(go);
    plugins.Clear();Engine.DestroyPending();ContentManager.Reset();RoR2Application.Reset();EntryFilters.Reset();
    ItemCatalog.SetItemDefs([]);EquipmentCatalog.SetEquipmentDefs([]);BuffCatalog.SetBuffDefs([]);SkillCatalog.SetSkillDefs([]);EffectCatalog.SetEntries([]);PickupCatalog.Reset();SceneCatalog.Reset();Language.english.Clear();
    // The static fields of the content holder classes are set back to null after their assets are
    // destroyed, so a later BaseContent fills them again.
    foreach(var holder in contentHolders)foreach(var f in holder.GetFields(BindingFlags.Public|BindingFlags.Static)){if(f.GetValue(null) is Object o&&o)Object.DestroyImmediate(o);f.SetValue(null,null);}
  }
  static T[] All<T>(List<ContentPack> packs,Func<ContentPack,NamedAssetCollection<T>> of) where T:Object=>packs.SelectMany(of).Where(d=>d).Distinct().ToArray();
  // One yield is one frame; a yielded IEnumerator runs to its end first, like a nested coroutine.
  static void Drive(IEnumerator work){
    var stack=new Stack<IEnumerator>();stack.Push(work);int frames=0;
    while(stack.Count>0){var top=stack.Peek();if(!top.MoveNext()){stack.Pop();continue;}if(top.Current is IEnumerator inner){stack.Push(inner);continue;}
      if(++frames>100000)throw new TimeoutException("A content pack provider never finished.");Frame();}
  }
  static IEnumerable<string[]> Rows(string table)=>table.Split(';').Select(r=>r.Split('|'));
  /// <summary>
  /// Each icon is a 4x4 texture of one colour, in place of the game's art.
  /// </summary>
  static Sprite Icon(Color color,string name){var t=new Texture2D(4,4,TextureFormat.RGBA32,false){name="tex"+name+"Icon"};t.SetPixels(Enumerable.Repeat(color,16).ToArray());t.Apply();return Sprite.Create(t,new Rect(0,0,4,4),new Vector2(.5f,.5f));}
  static ContentPack BaseContent(){
    var pack=new ContentPack();
    var items=Rows(ItemTable).ToDictionary(r=>r[0]);var equipment=Rows(EquipmentTable).ToDictionary(r=>r[0]);var buffs=Rows(BuffTable).ToDictionary(r=>r[0]);
    foreach(var holder in contentHolders)foreach(var f in holder.GetFields(BindingFlags.Public|BindingFlags.Static)){
      string key=f.Name.ToUpperInvariant();
      // A field with no table row still gets a def, unlike the game's authored ones. Such an item
      // has no tier and no tags, such an equipment has no cooldown and can't drop, and such a buff
      // neither stacks nor is a debuff.
      if(f.FieldType==typeof(ItemDef)){items.TryGetValue(f.Name,out var row);var d=ScriptableObject.CreateInstance<ItemDef>();d.name=f.Name;
        d.nameToken="ITEM_"+key+"_NAME";d.pickupToken="ITEM_"+key+"_PICKUP";d.descriptionToken="ITEM_"+key+"_DESC";d.loreToken="ITEM_"+key+"_LORE";
        d.deprecatedTier=row==null?ItemTier.NoTier:(ItemTier)Enum.Parse(typeof(ItemTier),row[1]);d.tags=row==null?[]:row[3].Split(' ').Select(t=>(ItemTag)Enum.Parse(typeof(ItemTag),t)).ToArray();
        d.pickupIconSprite=Icon(ColorCatalog.TierColor(d.tier),f.Name);Language.english[d.nameToken]=row?[2]??f.Name;pack.itemDefs.Add([d]);f.SetValue(null,d);}
      else if(f.FieldType==typeof(EquipmentDef)){equipment.TryGetValue(f.Name,out var row);var d=ScriptableObject.CreateInstance<EquipmentDef>();d.name=f.Name;
        d.nameToken="EQUIPMENT_"+key+"_NAME";d.pickupToken="EQUIPMENT_"+key+"_PICKUP";d.descriptionToken="EQUIPMENT_"+key+"_DESC";d.loreToken="EQUIPMENT_"+key+"_LORE";
        d.cooldown=row==null?0:float.Parse(row[1]);d.canDrop=row!=null;d.enigmaCompatible=row?[3]=="e";d.pickupIconSprite=Icon(ColorCatalog.GetColor(d.colorIndex),f.Name);Language.english[d.nameToken]=row?[2]??f.Name;pack.equipmentDefs.Add([d]);f.SetValue(null,d);}
      else if(f.FieldType==typeof(BuffDef)){buffs.TryGetValue(f.Name,out var row);var d=ScriptableObject.CreateInstance<BuffDef>();d.name=f.Name;
        d.canStack=row!=null&&row[1].Contains('s');d.isDebuff=row!=null&&row[1].Contains('d');pack.buffDefs.Add([d]);f.SetValue(null,d);}
    }
    var scenes=Rows(SceneTable).Select(r=>{var d=ScriptableObject.CreateInstance<SceneDef>();d.name=r[0];d.nameToken="MAP_"+r[0].ToUpperInvariant()+"_TITLE";Language.english[d.nameToken]=r[3];
      d.sceneType=(SceneType)Enum.Parse(typeof(SceneType),r[1]);d.stageOrder=int.Parse(r[2]);d.isFinalStage=r[4].Length==0&&d.sceneType==SceneType.Stage;
      d.previewTextureReference=GameAssets.Preview(r[0]);return d;}).ToArray();
    foreach(var (d,r) in scenes.Zip(Rows(SceneTable),(d,r)=>(d,r)))d.destinations=r[4].Split(new[]{' '},StringSplitOptions.RemoveEmptyEntries).Select(n=>Array.Find(scenes,s=>s.name==n)).ToArray();
    SceneCatalog.SetSceneDefs(scenes);
    return pack;
  }
}
}
