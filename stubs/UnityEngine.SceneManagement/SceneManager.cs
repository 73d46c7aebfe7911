// Stand-in for UnityEngine.SceneManagement, not it: scenes as handles; the stand-in loads a new one by destroying the old scene's roots.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {
public partial struct Scene {
    public int handle{get;}
    internal Scene(int handle){this.handle=handle;}
    public string name=>SceneManager.names.TryGetValue(handle,out var n)?n:null;
    public bool IsValid()=>SceneManager.names.ContainsKey(handle);
    public GameObject[] GetRootGameObjects(){var h=handle;return Engine.objects.Where(g=>!g.destroyed&&g.transform.parent==null&&g.sceneHandle==h).ToArray();}
    public static bool operator==(Scene a,Scene b)=>a.handle==b.handle;
    public static bool operator!=(Scene a,Scene b)=>a.handle!=b.handle;
    public override bool Equals(object o)=>o is Scene s&&s.handle==handle;
    public override int GetHashCode()=>handle;
}
public enum LoadSceneMode { Single, Additive }

public static partial class SceneManager {
    internal const int dontDestroyHandle=-1;
    internal static int activeHandle=1;
    internal static readonly Dictionary<int,string> names=new(){[dontDestroyHandle]="DontDestroyOnLoad",[1]="title"};
    public static Scene GetActiveScene()=>new(activeHandle);
    public static void MoveGameObjectToScene(GameObject go,Scene scene){if(go&&go.transform.parent==null&&scene.IsValid())go.sceneHandle=scene.handle;}
    // The stand-in's scene load: destroys every root of the active scene (not DontDestroyOnLoad ones) and makes a new active scene.
    internal static void LoadStandIn(string name){
        foreach(var go in GetActiveScene().GetRootGameObjects())Engine.DestroyNow(go);
        activeHandle=names.Keys.Max()+1;names[activeHandle]=name;
    }
}
}
