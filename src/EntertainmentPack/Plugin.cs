/*
 * Wires a mod into the game's startup and shutdown, and defines standalone rules for chest costs,
 * shop keepers, damage totals and travel booking. Awake reads the speech volume config and
 * subscribes a content pack provider and an onLoad handler. ExplorerContent loads the large chest
 * prefab and several asset sets, then calls Plugin.Build to fill one shared ContentPack a single
 * time. Once the game has loaded, Loaded installs each subsystem and sets ready, so Update starts
 * ticking them every frame. OnDestroy unsubscribes both events and disposes the subsystems only if
 * they were installed.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Items;
using RoR2.Networking;
using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;
using EntertainmentPack;
using Object = UnityEngine.Object;
using ExplorerContent = EntertainmentPack.ExplorerContent;

namespace EntertainmentPack
{
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [R2API.Utils.NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(Guid,"TorraRo",Version)]
    public sealed class Plugin:BaseUnityPlugin
    {
        /// <summary>
        /// Serves both as the BepInEx plugin id and as the content pack identifier, so changing it
        /// changes both.
        /// </summary>
        public const string Guid = "local.talvaza.explorer";
        public const string Version = "0.7.4";
        /// <summary>
        /// Stays at the default of 50 only until ExplorerContent.Load reads the real cost from the
        /// large chest prefab; RunDifficulty.LargeChestCost scales whatever value is here.
        /// </summary>
        internal static int LargeChestBaseCost = 50;
        internal static Sprite Icon;
        internal static Material ComputerMaterialTemplate;
        internal static float BonziVolume;
        /// <summary>
        /// Stays false until Loaded runs; Update and OnDestroy check it so they never tick or
        /// dispose subsystems that were not installed.
        /// </summary>
        bool ready;

        void Awake()
        {
            // The configured value is clamped to 0..1, so a setting of 1.5 is used as 1 and -0.2
            // as 0.
            BonziVolume=Mathf.Clamp01(Config.Bind("Audio","BonziSpeechVolume",0.8f,"Bundled shop dialogue volume.").Value);
            // The same method references are removed in OnDestroy, which is why they are named
            // methods rather than lambdas.
            ContentManager.collectContentPackProviders+=Provider;
            RoR2Application.onLoad+=Loaded;
        }
        void Provider(ContentManager.AddContentPackProviderDelegate add)=>add(new ExplorerContent(this));
        void Loaded()
        {
            // ready is set before the installs, so Update begins ticking on the next frame.
            // AuthoredContent loads first and sends its messages to this plugin's logger.
            ready=true; AuthoredContent.Load(message=>Logger.LogInfo(message)); ArcadeNetwork.Tick(); ArcadeView.Install(); PinkCatalog.Initialize(); BonziErrands.Install();
            SiteServices.Install(); PinkEquipment.Initialize(); PinkEquipment.Install(); PinkItems.Install(); ComputerTerminals.Install(); DesktopHealth.Install(); DesktopTargeting.Install(); PortableComputer.Install();
            TorraRo.ItemAttackScope.Install();
            Logger.LogInfo("TorraRo ready; independent desktop content, no survivor registered.");
        }
        /// <summary>
        /// Nothing is ticked until Loaded has run; after that the subsystems are ticked in this
        /// fixed order every frame.
        /// </summary>
        void Update(){if(!ready)return;ArcadeNetwork.Tick();BuddyNetwork.Tick();SiteServices.Tick();ComputerTerminals.Tick();TorraRo.DigitalProjectiles.Tick();PinkItems.Tick();ArcadeView.Tick();}

        internal void StartupStep(string message)
        {
            Logger.LogInfo(message);
        }
        /// <summary>
        /// Called from ExplorerContent.Load only after the chest prefab and the asset loaders have
        /// finished. PortableComputer.Definition must already exist here, because its pickup sprite
        /// becomes the shared Icon passed to later builders.
        /// </summary>
        internal static void Build(ContentPack pack)
        {
            // The hidden lock buff is created and added to the pack before any other builder runs.
            DesktopProtection.Locked=ScriptableObject.CreateInstance<BuffDef>();
            DesktopProtection.Locked.name="TalvazaDesktopLock";DesktopProtection.Locked.isHidden=true;pack.buffDefs.Add(new[]{DesktopProtection.Locked});
            BonziErrands.Build(pack);
            ComputerShrineModel.Build(pack);
            Icon=PortableComputer.Definition.pickupIconSprite;
            PinkCatalog.Build(pack,Icon);
            TorraRo.CursorIcons.Build();
            TorraRo.ToolbarIcons.Build();
            ClippyItem.Build(pack);
            PinkRecipeAssets.Build(pack,Icon);
            PinkLockedSkillDef.Build(pack);
            LanguageAPI.Add("EP_COMPUTER_NAME","SHRINE OF THE DESKTOP");
            LanguageAPI.Add("EP_COMPUTER_CONTEXT","BROWSE TALVAZA");
        }
        void OnDestroy()
        {
            ContentManager.collectContentPackProviders-=Provider;
            RoR2Application.onLoad-=Loaded;
            if(ready)
            {
                BuddyNetwork.Dispose();BonziErrands.Dispose();SiteServices.Dispose();PinkEquipment.Dispose();
                ComputerTerminals.Dispose();DesktopHealth.Dispose();DesktopTargeting.Dispose();PortableComputer.Dispose();ComputerShrineModel.Dispose();PinkItems.Dispose();ArcadeView.Uninstall();ArcadeNetwork.Shutdown();TorraRo.ItemAttackScope.Shutdown();TorraRo.DigitalProjectiles.Shutdown();
            }
        }
    }

    /// <summary>
    /// The pack and the built, loading and failure flags are static, so the content is built at
    /// most once even if several provider instances are created. A failure is kept and raised again
    /// on later attempts.
    /// </summary>
    internal sealed class ExplorerContent:IContentPackProvider
    {
        static readonly ContentPack pack=new ContentPack();
        readonly Plugin owner;
        static bool built,loading;
        static Exception failure;
        static Plugin sharedOwner;
        public string identifier=>Plugin.Guid;
        /// <summary>
        /// Each new instance overwrites sharedOwner; Load passes the latest one to DroneStore.
        /// </summary>
        internal ExplorerContent(Plugin owner){this.owner=owner;sharedOwner=owner;}
        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            var work=Ensure(); while(work.MoveNext())yield return work.Current; args.ReportProgress(1);
        }
        /// <summary>
        /// A first caller runs Load. A caller arriving while loading waits one frame at a time
        /// until built is set or a failure is recorded. Once built, callers return at once; after a
        /// failure, callers get an InvalidOperationException wrapping it.
        /// </summary>
        internal static IEnumerator Ensure()
        {
            if(built)yield break;
            if(failure!=null)throw new InvalidOperationException("Talvaza content failed",failure);
            if(loading){while(!built){if(failure!=null)throw new InvalidOperationException("Talvaza content failed",failure);yield return null;}yield break;}
            loading=true;var work=Load();
            // MoveNext is stepped by hand because C# does not allow yield return inside a try that
            // has a catch. Clearing loading before rethrowing stops later callers from waiting
            // forever.
            while(true){bool moved;try{moved=work.MoveNext();}catch(Exception ex){failure=ex;loading=false;throw;}if(!moved)break;yield return work.Current;}
            built=true;loading=false;
        }
        static IEnumerator Load()
        {
            // Waits one frame at a time until the Addressables load finishes; a failed status or a
            // null result throws.
            var chest=Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Chest2/Chest2.prefab");while(!chest.IsDone)yield return null;
            if(chest.Status!=UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded||!chest.Result)throw new InvalidOperationException("Talvaza material unavailable");
            // Both the renderer material and the purchase cost are taken from the prefab, so cost
            // changes in the game's own large chest carry over.
            Plugin.ComputerMaterialTemplate=chest.Result.GetComponentInChildren<Renderer>(true).sharedMaterial;Plugin.LargeChestBaseCost=chest.Result.GetComponent<PurchaseInteraction>().cost;
            // Each sub-loader runs to completion, in this order, before the next starts, and their
            // yields are passed up to the content manager.
            var bonzi=BonziErrands.Load();while(bonzi.MoveNext())yield return bonzi.Current;var drones=DroneStore.Load(sharedOwner);while(drones.MoveNext())yield return drones.Current;var pink=PinkRecipeAssets.Load();while(pink.MoveNext())yield return pink.Current;
            Plugin.Build(pack);
        }
        /// <summary>
        /// Copies the static pack that LoadStaticContentAsync already filled into the output.
        /// </summary>
        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args){ContentPack.Copy(pack,args.output);args.ReportProgress(1);yield break;}
        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args){args.ReportProgress(1);yield break;}
    }

    internal static class PortableComputer
    {
        internal static EquipmentDef Definition;
        static Sprite icon;static Texture2D texture;static GameObject model,modelOwner;
        /// <summary>
        /// The icon texture starts at 2x2; LoadImage resizes it to the embedded image. The model is
        /// active but sits under an inactive owner that survives scene loads, so the template stays
        /// hidden while copies of it spawn active.
        /// </summary>
        internal static void Build(ContentPack pack,Mesh mesh,Material material)
        {
            texture=new Texture2D(2,2,TextureFormat.RGBA32,false){name="Portable Computer rendered icon"};texture.filterMode=FilterMode.Bilinear;texture.wrapMode=TextureWrapMode.Clamp;
            // Throws InvalidDataException if the embedded resource is missing or cannot be
            // decoded.
            using(var source=typeof(PortableComputer).Assembly.GetManifestResourceStream("EntertainmentPack.Computer.icon")??throw new InvalidDataException("Portable Computer icon missing"))
            using(var image=new System.IO.MemoryStream()){source.CopyTo(image);if(!ImageConversion.LoadImage(texture,image.ToArray(),false))throw new InvalidDataException("Invalid Portable Computer icon");}
            icon=Sprite.Create(texture,new Rect(0,0,texture.width,texture.height),new Vector2(.5f,.5f),128);
            model=new GameObject("PickupPortableComputer");model.SetActive(false);var graphic=new GameObject("Retro-computer by garvonex");graphic.transform.SetParent(model.transform,false);graphic.transform.localPosition=Vector3.down*.35f;graphic.transform.localScale=Vector3.one*.5f;
            graphic.AddComponent<MeshFilter>().sharedMesh=mesh;graphic.AddComponent<MeshRenderer>().sharedMaterial=material;var pose=model.AddComponent<ModelPanelParameters>();pose.minDistance=1f;pose.maxDistance=3f;
            var focus=new GameObject("Focus");focus.transform.SetParent(model.transform,false);pose.focusPointTransform=focus.transform;
            var camera=new GameObject("Camera");camera.transform.SetParent(model.transform,false);camera.transform.localPosition=new Vector3(1.5f,.6f,2);pose.cameraPositionTransform=camera.transform;
            modelOwner=new GameObject("Portable Computer templates");modelOwner.SetActive(false);UnityEngine.Object.DontDestroyOnLoad(modelOwner);model.transform.SetParent(modelOwner.transform,false);model.SetActive(true);
            Definition=ScriptableObject.CreateInstance<EquipmentDef>();Definition.name="EP_PortableComputer";Definition.nameToken="EP_PORTABLE_COMPUTER_NAME";Definition.pickupToken="EP_PORTABLE_COMPUTER_PICKUP";Definition.descriptionToken="EP_PORTABLE_COMPUTER_DESC";
            Definition.loreToken="EP_PORTABLE_COMPUTER_LORE";Definition.pickupModelPrefab=model;Definition.pickupIconSprite=icon;Definition.cooldown=10;Definition.canDrop=true;Definition.appearsInSinglePlayer=true;Definition.appearsInMultiPlayer=true;Definition.canBeRandomlyTriggered=false;Definition.enigmaCompatible=false;Definition.colorIndex=ColorCatalog.ColorIndex.Equipment;
            LanguageAPI.Add(Definition.nameToken,"Portable Computer");LanguageAPI.Add(Definition.pickupToken,"Open the desktop anywhere. You cannot take damage or heal while browsing.");
            LanguageAPI.Add(Definition.descriptionToken,"Open the <style=cIsUtility>desktop browser</style> anywhere. While browsing, you are <style=cIsUtility>untargetable and invulnerable</style>, but <style=cIsHealth>cannot heal or replenish shields or barrier</style>. Close with X or Escape to resume play.");
            LanguageAPI.Add(Definition.loreToken,"All the comforts of home. All the cables, too.");
            pack.equipmentDefs.Add(new[]{Definition});
        }
        internal static void Install()=>On.RoR2.EquipmentSlot.PerformEquipmentAction+=Activate;
        /// <summary>
        /// Other equipment goes to the original method. For the computer, activation only happens
        /// on the server, with a body and inventory present and equipment not disabled;
        /// ComputerTerminals.Open decides whether the use counts.
        /// </summary>
        static bool Activate(On.RoR2.EquipmentSlot.orig_PerformEquipmentAction orig,EquipmentSlot slot,EquipmentDef equipment)
        {
            if(equipment!=Definition)return orig(slot,equipment);
            return NetworkServer.active&&slot.characterBody&&slot.characterBody.inventory&&!slot.characterBody.inventory.GetEquipmentDisabled()&&ComputerTerminals.Open(slot.characterBody,null);
        }
        /// <summary>
        /// Spawns the equipment pickup at the body's core and has the body's interactor take it
        /// straight away. Returns false if there is no server, body, inventory, living health,
        /// definition, interactor or created pickup.
        /// </summary>
        internal static bool Deliver(CharacterBody body)
        {
            if(!NetworkServer.active||!body||!body.inventory||!body.healthComponent.alive||!Definition)return false;
            var interactor=body.GetComponent<Interactor>();if(!interactor)return false;var pickup=PickupCatalog.FindPickupIndex(Definition.equipmentIndex);
            var info=new GenericPickupController.CreatePickupInfo{pickup=new UniquePickup{pickupIndex=pickup},position=body.corePosition,rotation=Quaternion.identity};
            var panel=GenericPickupController.CreatePickup(ref info);if(!panel)return false;
            // An exception from the interaction is only logged, so the taken check below still
            // runs and can clean up the pickup.
            try{panel.OnInteractionBegin(interactor);}catch(Exception ex){UnityEngine.Debug.LogError("TORRARO: computer equipment delivery: "+ex.Message);}
            // Counts as taken when the pickup is gone, now holds another item (a swap) or the body
            // holds the computer (a granted pickup is destroyed only at the frame's end); an
            // untouched pickup is destroyed so nothing is left lying on the ground.
            bool taken=!panel||panel.pickup.pickupIndex!=pickup||body.inventory.currentEquipmentIndex==Definition.equipmentIndex;if(!taken&&panel)NetworkServer.Destroy(panel.gameObject);return taken;
        }
        /// <summary>
        /// Unhooks the equipment hook and destroys the template owner, sprite, texture and
        /// definition, skipping any that are already gone.
        /// </summary>
        internal static void Dispose()
        {
            On.RoR2.EquipmentSlot.PerformEquipmentAction-=Activate;
            if(modelOwner)UnityEngine.Object.Destroy(modelOwner);if(icon)UnityEngine.Object.Destroy(icon);if(texture)UnityEngine.Object.Destroy(texture);if(Definition)UnityEngine.Object.Destroy(Definition);
        }
    }

    internal static class RunDifficulty
    {
        static readonly System.Reflection.FieldInfo levels=typeof(RoR2.UI.DifficultyBarController).GetField("levelsPerSegment",System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public);
        /// <summary>
        /// Base cost 25 is scaled by the stage's entry difficulty, falling back to the run's
        /// current difficulty and then to 1. Outside a run it returns 25 unscaled.
        /// </summary>
        internal static uint NormalChestCost=>(uint)Mathf.Max(0,Run.instance?Run.instance.GetDifficultyScaledCost(25,Stage.instance?Stage.instance.entryDifficultyCoefficient:Run.instance?Run.instance.difficultyCoefficient:1):25);
        /// <summary>
        /// Same rule as NormalChestCost, using the cost read from the large chest prefab.
        /// </summary>
        internal static uint LargeChestCost=>(uint)Mathf.Max(0,Run.instance?Run.instance.GetDifficultyScaledCost(Plugin.LargeChestBaseCost,Stage.instance?Stage.instance.entryDifficultyCoefficient:Run.instance?Run.instance.difficultyCoefficient:1):Plugin.LargeChestBaseCost);
        /// <summary>
        /// Travel booking costs this many normal chests.
        /// </summary>
        internal const double TravelPriceMultiplier=5;
    }
    public static class ShopRules
    {
        public const int Clippy=0,Bonzi=1,Corrupted=2;
        public static int BonziKeeper(double roll)=>roll<.01?Corrupted:Bonzi;
        /// <summary>
        /// roll below 0.01 gives Corrupted, 0.01 up to 0.06 gives Clippy, and anything else gives
        /// Bonzi. For example, 0.03 gives Clippy and 0.5 gives Bonzi.
        /// </summary>
        public static int Keeper(double roll)=>roll<.01?Corrupted:roll<.06?Clippy:Bonzi;
        public static uint UpgradePrice(uint largeChest)=>Scale(largeChest,2);
        /// <summary>
        /// Rounds half away from zero, then raises the result to at least 1 unless basis is 0, and
        /// caps it at uint.MaxValue. For example, 3×0.5=1.5 gives 2, and 1×0.2=0.2 is raised to 1.
        /// </summary>
        public static uint Scale(uint basis,double multiplier)=>(uint)Math.Min(uint.MaxValue,Math.Max(basis==0?0:1,Math.Round(basis*multiplier,MidpointRounding.AwayFromZero)));
        /// <summary>
        /// roll is clamped to 0..1 and mapped linearly onto 0.2..2.0, so 0.5 gives 1.1 and values
        /// above 1 give 2.0.
        /// </summary>
        public static double CorruptMultiplier(double roll)=>.2+1.8*Math.Max(0,Math.Min(1,roll));
        /// <summary>
        /// roll is clamped to 0..2, so the gain is always 1 to 3.
        /// </summary>
        public static int CorruptGain(int roll)=>1+Math.Max(0,Math.Min(2,roll));
        /// <summary>
        /// Returns 106 characters, with a space at every 18th position (indexes 17, 35, ...) and
        /// random symbols elsewhere. The same seed gives the same string from System.Random.
        /// </summary>
        public static string Garble(int seed)
        {
            var random=new System.Random(seed);const string alphabet="!@#$%&*+-=[]{}?/\\0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";var output=new char[106];
            for(int i=0;i<output.Length;i++)output[i]=i%18==17?' ':alphabet[random.Next(alphabet.Length)];
            return new string(output);
        }
    }
    public sealed class CombatLedger
    {
        public readonly Dictionary<string,double> Sources=new Dictionary<string,double>(StringComparer.Ordinal);
        public double Dealt,Taken,Healing;public int Kills,Pinks,Drawbacks;
        /// <summary>
        /// Accepts only finite, non-negative values up to 1e30.
        /// </summary>
        public static bool Valid(double value)=>value>=0&&!double.IsNaN(value)&&!double.IsInfinity(value)&&value<=1e30;
        /// <summary>
        /// Ignores invalid or zero damage, and totals are capped at 1e30. Once 63 names exist, any
        /// new name is merged into "Other sources". That key itself can become the 64th entry, so
        /// the dictionary holds at most 64 keys.
        /// </summary>
        public void Hit(double damage,string source)
        {
            if(!Valid(damage)||damage<=0)return;Dealt=Math.Min(1e30,Dealt+damage);
            if(Sources.Count>=63&&!Sources.ContainsKey(source))source="Other sources";
            Sources.TryGetValue(source,out double old);Sources[source]=Math.Min(1e30,old+damage);
        }
        /// <summary>
        /// Returns at most 12 sources, highest damage first, with ties ordered by ordinal name.
        /// </summary>
        public (string Name,double Damage)[] Top()=>Sources.OrderByDescending(p=>p.Value).ThenBy(p=>p.Key,StringComparer.Ordinal).Take(12).Select(p=>(p.Key,p.Value)).ToArray();
    }
    public static class TravelRules
    {
        /// <summary>
        /// Every flag must hold, no booking may be pending, and debit must cover price. For
        /// example, debit 99 against price 100 refuses the booking.
        /// </summary>
        public static bool Book(bool alive,bool browser,bool sameRun,bool sameRevision,bool available,bool pending,uint debit,uint price)=>alive&&browser&&sameRun&&sameRevision&&available&&!pending&&debit>=price;
    }
}
