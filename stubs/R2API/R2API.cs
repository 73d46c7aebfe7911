// Stand-in for R2API, not R2API: LanguageAPI (tokens and overlays), PrefabAPI (named clones, network prefabs) and the Utils compatibility attribute.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace R2API {
public static partial class LanguageAPI {
  static readonly Dictionary<string,string> added = [];
  static readonly List<LanguageOverlay> overlays = [];
  public static void Add(string key,string value){if(key!=null)added[key]=value;}
  public static LanguageOverlay AddOverlay(Dictionary<string,string> tokenDictionary){var o=new LanguageOverlay(new(tokenDictionary));overlays.Add(o);return o;}
  internal static bool TryGet(string token,out string text){
    for(int i=overlays.Count-1;i>=0;i--)if(overlays[i].tokens.TryGetValue(token,out text))return true;
    return added.TryGetValue(token,out text);
  }
  public partial class LanguageOverlay {
    internal readonly Dictionary<string,string> tokens;
    internal LanguageOverlay(Dictionary<string,string> tokens){this.tokens=tokens;}
    public void Remove()=>overlays.Remove(this);
  }
}
public static partial class PrefabAPI {
  static GameObject holder;
  internal static readonly List<GameObject> networkPrefabs = [];
  public static GameObject InstantiateClone(this GameObject g,string nameToSet,bool registerNetwork=true){
    if(!holder){holder=new GameObject("ModdedPrefabs");holder.SetActive(false);UnityEngine.Object.DontDestroyOnLoad(holder);}
    var clone=UnityEngine.Object.Instantiate(g,holder.transform);clone.name=nameToSet;
    if(registerNetwork)RegisterNetworkPrefab(clone);
    return clone;
  }
  public static void RegisterNetworkPrefab(GameObject prefab){if(prefab&&!networkPrefabs.Contains(prefab))networkPrefabs.Add(prefab);}
}
}
namespace R2API.Utils {
public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod, BreaksMultiplayer }
public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }
[AttributeUsage(AttributeTargets.Assembly|AttributeTargets.Class)]
public partial class NetworkCompatibility : Attribute {
  public CompatibilityLevel CompatibilityLevel { get; }
  public VersionStrictness VersionStrictness { get; }
  public NetworkCompatibility(CompatibilityLevel compatibility=CompatibilityLevel.EveryoneMustHaveMod,VersionStrictness versionStrictness=VersionStrictness.EveryoneNeedSameModVersion){CompatibilityLevel=compatibility;VersionStrictness=versionStrictness;}
}
}
