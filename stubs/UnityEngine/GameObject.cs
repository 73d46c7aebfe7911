// Stand-in for UnityEngine, not UnityEngine: GameObject, Component, Transform, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

public sealed partial class GameObject : Object {
    internal readonly List<Component> components=new();
    internal bool activeSelfField=true;
    internal int sceneHandle=SceneManager.activeHandle;
    public int layer{get;set;}
    public string tag{get;set;}="Untagged";
    public Transform transform{get;}
    internal GameObject(string name,bool register){objName=name??"";transform=new Transform{gameObject=this};components.Add(transform);if(register)Engine.objects.Add(this);}
    /// <summary>
    /// Named "GameObject" here, while Unity names a parameterless new object "New Game Object".
    /// </summary>
    public GameObject():this("GameObject"){}
    public GameObject(string name):this(name,true){}
    public GameObject(string name,params Type[] components):this(name,true){foreach(var t in components)AddComponent(t);}
    public GameObject gameObject=>this;
    public bool activeSelf=>activeSelfField;
    public bool activeInHierarchy=>activeSelfField&&(transform.parentField==null||transform.parentField.gameObject.activeInHierarchy);
    public Scene scene=>new Scene(transform.root.gameObject.sceneHandle);
    public void SetActive(bool value){if(activeSelfField==value)return;activeSelfField=value;Engine.Refresh(this);}

    public T AddComponent<T>() where T:Component=>(T)AddComponent(typeof(T));
    /// <summary>
    /// DisallowMultipleComponent is not checked, so a second copy is always added. Unity refuses
    /// it, logs an error and returns null.
    /// </summary>
    public Component AddComponent(Type type){
        var c=(Component)Activator.CreateInstance(type,true);c.gameObject=this;components.Add(c);
        if(c is MonoBehaviour b)Engine.Refresh(b,activeInHierarchy);
        return c;
    }
    internal IEnumerable<Component> Live=>components.Where(c=>!c.destroyed);
    public T GetComponent<T>()=>Live.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type)=>Live.FirstOrDefault(type.IsInstanceOfType);
    public T[] GetComponents<T>()=>Live.OfType<T>().ToArray();
    public void GetComponents<T>(List<T> results){results.Clear();results.AddRange(Live.OfType<T>());}
    public Component[] GetComponents(Type type)=>Live.Where(type.IsInstanceOfType).ToArray();
    IEnumerable<GameObject> Below(bool includeInactive){if(!includeInactive&&!activeSelfField)yield break;yield return this;foreach(var t in transform.children.ToArray())foreach(var g in t.gameObject.Below(includeInactive))yield return g;}
    public T GetComponentInChildren<T>()=>GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive)=>Below(includeInactive).SelectMany(g=>g.Live.OfType<T>()).FirstOrDefault();
    public T[] GetComponentsInChildren<T>()=>GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive)=>Below(includeInactive).SelectMany(g=>g.Live.OfType<T>()).ToArray();
    public void GetComponentsInChildren<T>(bool includeInactive,List<T> results){results.Clear();results.AddRange(GetComponentsInChildren<T>(includeInactive));}
    public T GetComponentInParent<T>(){for(var t=transform;t!=null;t=t.parentField)if(t.gameObject.GetComponent<T>() is T c)return c;return default;}

    /// <summary>
    /// The mesh is an empty one named after the type, not Unity's built-in geometry. Plane and Quad
    /// get a BoxCollider here, where Unity gives them a MeshCollider.
    /// </summary>
    public static GameObject CreatePrimitive(PrimitiveType type){
        var go=new GameObject(type.ToString());
        go.AddComponent<MeshFilter>().sharedMesh=new Mesh{name=type.ToString()};
        go.AddComponent<MeshRenderer>();
        if(type==PrimitiveType.Sphere)go.AddComponent<SphereCollider>();
        else if(type==PrimitiveType.Capsule||type==PrimitiveType.Cylinder)go.AddComponent<CapsuleCollider>();
        else go.AddComponent<BoxCollider>();
        return go;
    }
    // A prefab for the stand-in's asset table: it lives under an inactive DontDestroyOnLoad holder, so its
    // components do not wake or tick until Instantiate makes a live copy.
    internal static GameObject NewPrefab(string name){var go=new GameObject(name);go.transform.SetParent(PrefabRoot,false);return go;}
    static Transform prefabRoot;
    internal static Transform PrefabRoot{get{if(!prefabRoot){var h=new GameObject("StandIn prefabs");h.SetActive(false);DontDestroyOnLoad(h);prefabRoot=h.transform;}return prefabRoot;}}
}

public partial class Component : Object {
    public GameObject gameObject{get;internal set;}
    public Transform transform=>gameObject?.transform;
    public string tag{get=>gameObject.tag;set=>gameObject.tag=value;}
    public T GetComponent<T>()=>gameObject.GetComponent<T>();
    public Component GetComponent(Type type)=>gameObject.GetComponent(type);
    public T[] GetComponents<T>()=>gameObject.GetComponents<T>();
    public void GetComponents<T>(List<T> results)=>gameObject.GetComponents(results);
    public T GetComponentInChildren<T>()=>gameObject.GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive)=>gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>()=>gameObject.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive)=>gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>()=>gameObject.GetComponentInParent<T>();
}

public partial class Behaviour : Component {
    internal bool enabledSelf=true;
    public bool enabled{get=>enabledSelf;set{if(enabledSelf==value)return;enabledSelf=value;if(this is MonoBehaviour b&&gameObject!=null)Engine.Refresh(b,gameObject.activeInHierarchy);}}
    public bool isActiveAndEnabled=>enabledSelf&&gameObject!=null&&gameObject.activeInHierarchy;
}

public partial class MonoBehaviour : Behaviour {
    internal bool awoken,onEnabled,started;
    /// <summary>
    /// The first step runs even when the object is inactive, and the coroutine is only ended on the
    /// next Tick. Unity refuses to start it and logs an error.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine){var c=new Coroutine{owner=this};c.stack.Push(routine);Coroutine.all.Add(c);c.Step();return c;}
}

public partial class YieldInstruction {}
public sealed partial class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds){this.seconds=seconds;} }
public sealed partial class Coroutine : YieldInstruction {
    internal static readonly List<Coroutine> all=new();
    internal readonly Stack<IEnumerator> stack=new();
    internal MonoBehaviour owner;internal bool done;internal double resumeAt;internal Coroutine waitFor;
    // Runs to the next yield: null and unknown instructions wait a frame, WaitForSeconds waits by Time.time, an IEnumerator nests.
    internal void Step(){
        while(!done){
            if(stack.Count==0){done=true;break;}
            var top=stack.Peek();
            if(!top.MoveNext()){stack.Pop();continue;}
            switch(top.Current){
                case IEnumerator e:stack.Push(e);continue;
                case WaitForSeconds w:resumeAt=Time.now+w.seconds;return;
                case Coroutine c:waitFor=c;return;
                default:return;
            }
        }
    }
    internal static void Tick(){
        foreach(var c in all.ToArray()){
            if(!c.done&&(!c.owner||!c.owner.gameObject.activeInHierarchy))c.done=true;
            if(c.done||c.resumeAt>Time.now+1e-9||c.waitFor!=null&&!c.waitFor.done)continue;
            c.waitFor=null;c.Step();
        }
        all.RemoveAll(c=>c.done);
    }
}

public partial class Transform : Component, IEnumerable {
    internal Transform parentField;
    internal readonly List<Transform> children=new();
    public Vector3 localPosition{get;set;}
    public Quaternion localRotation{get;set;}=Quaternion.identity;
    public Vector3 localScale{get;set;}=Vector3.one;
    public Transform parent{get=>parentField;set=>SetParent(value,true);}
    public Transform root{get{var t=this;while(t.parentField!=null)t=t.parentField;return t;}}
    public IEnumerator GetEnumerator()=>children.ToList().GetEnumerator();
    public Transform Find(string n){var t=this;foreach(var part in n.Split('/')){t=t.children.FirstOrDefault(c=>c.gameObject.objName==part);if(t==null)return null;}return t;}
    public void SetParent(Transform p)=>SetParent(p,true);
    public void SetParent(Transform p,bool worldPositionStays){SetParentRaw(p,worldPositionStays);Engine.Refresh(gameObject);}
    internal void SetParentRaw(Transform p,bool worldPositionStays){
        if(p==parentField)return;
        Vector3 pos=position,scale=lossyScale;Quaternion rot=rotation;int scene=root.gameObject.sceneHandle;
        Detach();
        if(p!=null){parentField=p;p.children.Add(this);}else gameObject.sceneHandle=scene;
        if(worldPositionStays){position=pos;rotation=rot;var ps=p==null?Vector3.one:p.lossyScale;localScale=new Vector3(Div(scale.x,ps.x),Div(scale.y,ps.y),Div(scale.z,ps.z));}
    }
    static float Div(float a,float b)=>b==0?0:a/b;
    internal void Detach(){if(parentField!=null){gameObject.sceneHandle=root.gameObject.sceneHandle;parentField.children.Remove(this);parentField=null;}}
    public Vector3 position{get=>parentField==null?localPosition:parentField.TransformPoint(localPosition);set=>localPosition=parentField==null?value:parentField.InverseTransformPoint(value);}
    public Quaternion rotation{get=>parentField==null?localRotation:parentField.rotation*localRotation;set=>localRotation=parentField==null?value:Quaternion.Inverse(parentField.rotation)*value;}
    public Vector3 lossyScale=>parentField==null?localScale:Vector3.Scale(parentField.lossyScale,localScale);
    public Vector3 forward{get=>rotation*Vector3.forward;set=>rotation=Quaternion.LookRotation(value);}
    public Vector3 right=>rotation*Vector3.right;
    public Vector3 up=>rotation*Vector3.up;
    public Vector3 TransformPoint(Vector3 p){var v=localPosition+localRotation*Vector3.Scale(localScale,p);return parentField==null?v:parentField.TransformPoint(v);}
    public Vector3 InverseTransformPoint(Vector3 p){var q=parentField==null?p:parentField.InverseTransformPoint(p);var v=Quaternion.Inverse(localRotation)*(q-localPosition);return new Vector3(Div(v.x,localScale.x),Div(v.y,localScale.y),Div(v.z,localScale.z));}
    public Vector3 InverseTransformVector(Vector3 v)=>InverseTransformPoint(v)-InverseTransformPoint(Vector3.zero);
}
}
