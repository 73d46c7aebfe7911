// Stand-in for Risk of Rain 2 (RoR2), not the game: effect definitions, the effect catalog and EffectManager, which instantiates an effect prefab with its EffectData.
using UnityEngine;

namespace RoR2 {
public enum EffectIndex { Invalid = -1 }
public partial class EffectDef {
  public EffectIndex index { get; internal set; } = EffectIndex.Invalid;
  public GameObject prefab;
  public string prefabName => prefab ? prefab.name : null;
  public EffectComponent prefabEffectComponent => prefab ? prefab.GetComponent<EffectComponent>() : null;
  public EffectDef(GameObject effectPrefab) { prefab = effectPrefab; }
}
public static partial class EffectCatalog {
  static EffectDef[] entries = [];
  public static int effectCount => entries.Length;
  public static EffectDef GetEffectDef(EffectIndex effectIndex) => (uint)effectIndex < (uint)entries.Length ? entries[(int)effectIndex] : null;
  internal static void SetEntries(EffectDef[] defs){entries=defs;for(int i=0;i<defs.Length;i++){defs[i].index=(EffectIndex)i;var c=defs[i].prefabEffectComponent;if(c)c.effectIndex=defs[i].index;}}
}
public partial class EffectComponent : MonoBehaviour {
  public EffectIndex effectIndex = EffectIndex.Invalid;
  public EffectData effectData;
}
public partial class VFXAttributes : MonoBehaviour { }
public partial class EffectData {
  public Vector3 origin, start;
  public Quaternion rotation = Quaternion.identity;
  public float scale = 1f, genericFloat;
  public uint genericUInt;
  public bool genericBool;
  public Color32 color = new(255,255,255,255);
  GameObject networkedObject;
  public void SetNetworkedObjectReference(GameObject networkedObject){this.networkedObject=networkedObject;}
  public GameObject ResolveNetworkedObjectReference() => networkedObject ? networkedObject : null;
  public EffectData Clone() => (EffectData)MemberwiseClone();
}
public static partial class EffectManager {
  /// <summary>
  /// transmit is ignored here and the effect is created only locally, while the game sends it to
  /// clients when transmit is true.
  /// </summary>
  public static void SpawnEffect(GameObject effectPrefab,EffectData effectData,bool transmit){
    if(!effectPrefab||effectData==null)return;
    var instance=UnityEngine.Object.Instantiate(effectPrefab,effectData.origin,effectData.rotation);
    var component=instance.GetComponent<EffectComponent>();if(component)component.effectData=effectData.Clone();
  }
}
}
