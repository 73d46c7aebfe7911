// Stand-in for Risk of Rain 2 (RoR2.ContentManagement), not the game: content pack providers, their load arguments and content packs.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RoR2.Skills;

namespace RoR2.ContentManagement {
public static partial class ContentManager {
  public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
  public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);
  public static event CollectContentPackProvidersDelegate collectContentPackProviders;
  internal static List<IContentPackProvider> CollectProviders(){var list=new List<IContentPackProvider>();collectContentPackProviders?.Invoke(p=>{if(p!=null)list.Add(p);});return list;}
  internal static void Reset()=>collectContentPackProviders=null;
}
public interface IContentPackProvider {
  string identifier { get; }
  IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
  IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
  IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
}
public partial class LoadStaticContentAsyncArgs { internal float progress; public void ReportProgress(float progress){this.progress=Mathf.Clamp01(progress);} }
public partial class GetContentPackAsyncArgs { internal float progress; public readonly ContentPack output=new(); public void ReportProgress(float progress){this.progress=Mathf.Clamp01(progress);} }
public partial class FinalizeAsyncArgs { internal float progress; public void ReportProgress(float progress){this.progress=Mathf.Clamp01(progress);} }

public sealed partial class ContentPack {
  /// <summary>
  /// The stub's ContentPack has only these nine collections, and Copy copies only these. The game's
  /// ContentPack also holds others, such as survivor and scene definitions.
  /// </summary>
  public readonly NamedAssetCollection<GameObject> bodyPrefabs=new(),masterPrefabs=new(),projectilePrefabs=new(),networkedObjectPrefabs=new();
  public readonly NamedAssetCollection<SkillDef> skillDefs=new();
  public readonly NamedAssetCollection<ItemDef> itemDefs=new();
  public readonly NamedAssetCollection<EquipmentDef> equipmentDefs=new();
  public readonly NamedAssetCollection<BuffDef> buffDefs=new();
  public readonly NamedAssetCollection<EffectDef> effectDefs=new();
  public static void Copy(ContentPack src,ContentPack dest){
    dest.bodyPrefabs.CopyFrom(src.bodyPrefabs);dest.masterPrefabs.CopyFrom(src.masterPrefabs);dest.projectilePrefabs.CopyFrom(src.projectilePrefabs);dest.networkedObjectPrefabs.CopyFrom(src.networkedObjectPrefabs);
    dest.skillDefs.CopyFrom(src.skillDefs);dest.itemDefs.CopyFrom(src.itemDefs);dest.equipmentDefs.CopyFrom(src.equipmentDefs);dest.buffDefs.CopyFrom(src.buffDefs);dest.effectDefs.CopyFrom(src.effectDefs);
  }
}
public partial class NamedAssetCollection<TAsset> : IEnumerable<TAsset> {
  readonly List<TAsset> assets=[];
  public int Length=>assets.Count;
  public void Add(TAsset[] newAssets){foreach(var a in newAssets)if(a!=null&&!assets.Contains(a))assets.Add(a);}
  public void CopyFrom(NamedAssetCollection<TAsset> other){assets.Clear();assets.AddRange(other.assets);}
  public IEnumerator<TAsset> GetEnumerator()=>assets.GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator()=>GetEnumerator();
}
}
