// Stand-in for Risk of Rain 2 (RoR2), not the game: scene definitions (the stages and their destinations) and the scene catalog.
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2 {
public enum SceneIndex { Invalid = -1 }
public enum SceneType { Invalid = -1, Menu, Stage, Cutscene, Intermission, UntitledScene }
public partial class SceneDef : ScriptableObject {
  public SceneIndex sceneDefIndex { get; internal set; } = SceneIndex.Invalid;
  public string cachedName => name;
  public string nameToken;
  public SceneType sceneType;
  public int stageOrder;
  public bool isFinalStage, isOfflineScene;
  public AssetReferenceTexture previewTextureReference;
  public SceneDef[] destinations = [];
  /// <summary>
  /// Each destination gets a weight of 1 here, while in the game a scene's destinations come from a
  /// scene collection whose entries carry their own weights.
  /// </summary>
  public void AddDestinationsToWeightedSelection(WeightedSelection<SceneDef> dest,Func<SceneDef,bool> canAdd=null){
    foreach(var d in destinations)if(d&&(canAdd==null||canAdd(d)))dest.AddChoice(d,1f);
  }
}
public static partial class SceneCatalog {
  static SceneDef[] indexToSceneDef = [];
  public static SceneDef mostRecentSceneDef { get; internal set; }
  public static int sceneDefCount => indexToSceneDef.Length;
  public static SceneDef GetSceneDef(SceneIndex sceneIndex) => (uint)sceneIndex < (uint)indexToSceneDef.Length ? indexToSceneDef[(int)sceneIndex] : null;
  internal static void SetSceneDefs(SceneDef[] defs){indexToSceneDef=defs;for(int i=0;i<defs.Length;i++)defs[i].sceneDefIndex=(SceneIndex)i;}
  internal static void Reset(){indexToSceneDef=[];mostRecentSceneDef=null;}
}
}
