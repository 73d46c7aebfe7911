// Stand-in for UnityEngine, not UnityEngine: Object (fake null, ids, Destroy, Instantiate, Find) and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
public enum HideFlags { None=0, HideInHierarchy=1, HideInInspector=2, DontSaveInEditor=4, NotEditable=8, DontSaveInBuild=16, DontUnloadUnusedAsset=32, DontSave=52, HideAndDontSave=61 }

public partial class Object {
    static int lastId;
    internal int instanceId=++lastId;
    internal bool destroyed;
    internal string objName="";
    public HideFlags hideFlags{get;set;}
    public string name{get=>this is Component c&&c.gameObject!=null?c.gameObject.objName:objName;set{if(this is Component c&&c.gameObject!=null)c.gameObject.objName=value;else objName=value;}}
    public int GetInstanceID()=>instanceId;
    public override int GetHashCode()=>instanceId;
    public override bool Equals(object other)=>other is Object o?this==o:other==null&&destroyed;
    public override string ToString()=>$"{name} ({GetType().FullName})";
    static bool Dead(Object o)=>(object)o==null||o.destroyed;
    public static implicit operator bool(Object o)=>!Dead(o);
    public static bool operator==(Object x,Object y){bool a=Dead(x),b=Dead(y);return a||b?a&&b:ReferenceEquals(x,y);}
    public static bool operator!=(Object x,Object y)=>!(x==y);

    public static void Destroy(Object obj)=>Destroy(obj,0f);
    public static void Destroy(Object obj,float t){if(obj)Engine.pendingDestroy.Add((obj,Time.now+t));}
    public static void DestroyImmediate(Object obj)=>Engine.DestroyNow(obj);
    public static void DestroyImmediate(Object obj,bool allowDestroyingAssets)=>Engine.DestroyNow(obj);
    public static void DontDestroyOnLoad(Object target){var go=target as GameObject??(target as Component)?.gameObject;if(go)go.transform.root.gameObject.sceneHandle=SceneManager.dontDestroyHandle;}

    public static T[] FindObjectsOfType<T>() where T:Object=>FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
    public static Object[] FindObjectsOfType(Type type){
        if(typeof(Component).IsAssignableFrom(type)||type==typeof(GameObject))return Engine.objects.Where(g=>!g.destroyed&&g.activeInHierarchy).SelectMany(g=>type==typeof(GameObject)?new Object[]{g}:g.components.Where(c=>!c.destroyed&&type.IsInstanceOfType(c)).Cast<Object>()).ToArray();
        return Engine.assets.Where(o=>!o.destroyed&&type.IsInstanceOfType(o)).ToArray();
    }

    public static T Instantiate<T>(T original) where T:Object=>(T)Engine.Clone(original,null,false,null,null);
    public static T Instantiate<T>(T original,Transform parent) where T:Object=>(T)Engine.Clone(original,parent,false,null,null);
    public static T Instantiate<T>(T original,Transform parent,bool worldPositionStays) where T:Object=>(T)Engine.Clone(original,parent,worldPositionStays,null,null);
    public static T Instantiate<T>(T original,Vector3 position,Quaternion rotation) where T:Object=>(T)Engine.Clone(original,null,true,position,rotation);
    public static T Instantiate<T>(T original,Vector3 position,Quaternion rotation,Transform parent) where T:Object=>(T)Engine.Clone(original,parent,true,position,rotation);
    public static Object Instantiate(Object original)=>Engine.Clone(original,null,false,null,null);
    public static Object Instantiate(Object original,Transform parent)=>Engine.Clone(original,parent,false,null,null);
    public static Object Instantiate(Object original,Vector3 position,Quaternion rotation)=>Engine.Clone(original,null,true,position,rotation);
    public static Object Instantiate(Object original,Vector3 position,Quaternion rotation,Transform parent)=>Engine.Clone(original,parent,true,position,rotation);
}

public partial class ScriptableObject : Object {
    public ScriptableObject(){Engine.assets.Add(this);}
    public static T CreateInstance<T>() where T:ScriptableObject=>(T)CreateInstance(typeof(T));
    public static ScriptableObject CreateInstance(Type type){var s=(ScriptableObject)Activator.CreateInstance(type,true);Engine.Send(s,"Awake");Engine.Send(s,"OnEnable");return s;}
}

// The engine's object bookkeeping: message dispatch, activation, destruction, cloning.
internal static class Engine {
    internal static readonly List<GameObject> objects=new();
    internal static readonly List<Object> assets=new();
    internal static readonly List<(Object obj,double at)> pendingDestroy=new();
    static readonly Dictionary<(Type,string),MethodInfo> messages=new();
    const BindingFlags All=BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly;

    internal static MethodInfo Message(Type t,string name){
        if(messages.TryGetValue((t,name),out var m))return m;
        for(var b=t;m==null&&b!=null&&b!=typeof(MonoBehaviour)&&b!=typeof(ScriptableObject);b=b.BaseType)m=b.GetMethod(name,All,null,Type.EmptyTypes,null);
        return messages[(t,name)]=m;
    }
    internal static void Send(object target,string name){var m=Message(target.GetType(),name);if(m!=null)Call(target,m);}
    internal static void Call(object target,MethodInfo m){try{m.Invoke(target,null);}catch(TargetInvocationException e){Debug.LogException(e.InnerException);}}

    // Brings every MonoBehaviour under go in line with its activity: Awake once when first active, OnEnable/OnDisable on change.
    internal static void Refresh(GameObject go){
        if(go.destroyed)return;
        bool active=go.activeInHierarchy;
        foreach(var c in go.components.ToArray())if(c is MonoBehaviour b)Refresh(b,active);
        foreach(var t in go.transform.children.ToArray())Refresh(t.gameObject);
    }
    internal static void Refresh(MonoBehaviour b,bool active){
        if(b.destroyed)return;
        if(active&&!b.awoken){b.awoken=true;Send(b,"Awake");if(b.destroyed)return;}
        bool on=active&&b.enabledSelf;
        if(on&&!b.onEnabled){b.onEnabled=true;Send(b,"OnEnable");}
        else if(!on&&b.onEnabled){b.onEnabled=false;Send(b,"OnDisable");}
    }

    internal static void DestroyNow(Object obj){
        if(!obj)return;
        switch(obj){
            case GameObject go:
                foreach(var c in go.components.ToArray())if(c is MonoBehaviour b&&b.onEnabled){b.onEnabled=false;Send(b,"OnDisable");}
                foreach(var t in go.transform.children.ToArray())DestroyNow(t.gameObject);
                foreach(var c in go.components.ToArray())DestroyComponent(c);
                go.transform.Detach();go.destroyed=true;objects.Remove(go);break;
            // Destroying a Transform here destroys its whole GameObject, children included, unlike
            // Unity, which refuses to destroy a Transform component and only logs an error.
            case Transform t:DestroyNow(t.gameObject);break;
            case Component c:DestroyComponent(c);c.gameObject.components.Remove(c);break;
            default:if(obj is ScriptableObject){Send(obj,"OnDisable");Send(obj,"OnDestroy");}obj.destroyed=true;assets.Remove(obj);break;
        }
    }
    static void DestroyComponent(Component c){
        if(c.destroyed)return;
        if(c is MonoBehaviour b){if(b.onEnabled){b.onEnabled=false;Send(b,"OnDisable");}if(b.awoken)Send(b,"OnDestroy");}
        c.destroyed=true;
    }
    internal static void DestroyPending(){
        var due=pendingDestroy.Where(p=>p.at<=Time.now+1e-9).ToList();
        pendingDestroy.RemoveAll(p=>p.at<=Time.now+1e-9);
        foreach(var p in due)DestroyNow(p.obj);
    }

    // Instantiate: copies the hierarchy (or a non-scene object), remapping references that point inside it.
    internal static Object Clone(Object original,Transform parent,bool worldStays,Vector3? position,Quaternion? rotation){
        if(!original)throw new ArgumentException("The Object you want to instantiate is null.");
        var map=new Dictionary<object,object>();
        if(!(original is GameObject)&&!(original is Component)){
            var copy=(Object)Activator.CreateInstance(original.GetType(),true);
            map[original]=copy;CopyFields(original,copy,map);copy.objName=original.objName+"(Clone)";copy.hideFlags=original.hideFlags;
            if(copy is ScriptableObject){Send(copy,"Awake");Send(copy,"OnEnable");}
            return copy;
        }
        var source=original as GameObject??((Component)original).gameObject;
        var root=CloneTree(source,map);
        foreach(var kv in map.ToArray())if(kv.Key is Component c&&!(c is Transform))CopyFields(c,kv.Value,map);
        root.objName=source.objName+"(Clone)";
        var tr=root.transform;
        if(parent!=null)tr.SetParentRaw(parent,false);
        if(position.HasValue){tr.position=position.Value;tr.rotation=rotation.Value;}
        else if(parent!=null&&worldStays){tr.position=source.transform.position;tr.rotation=source.transform.rotation;}
        objects.Add(root);foreach(var g in map.Values.OfType<GameObject>())if(g!=root)objects.Add(g);
        Refresh(root);
        return (Object)map[original];
    }
    static GameObject CloneTree(GameObject src,Dictionary<object,object> map){
        var go=new GameObject(src.objName,false){layer=src.layer,tag=src.tag,activeSelfField=src.activeSelfField,hideFlags=src.hideFlags};
        map[src]=go;map[src.transform]=go.transform;
        var st=src.transform;var t=go.transform;t.localPosition=st.localPosition;t.localRotation=st.localRotation;t.localScale=st.localScale;
        foreach(var c in src.components)if(!(c is Transform)&&!c.destroyed){
            var n=(Component)Activator.CreateInstance(c.GetType(),true);n.gameObject=go;n.objName=c.objName;if(n is Behaviour b)b.enabledSelf=((Behaviour)c).enabledSelf;
            go.components.Add(n);map[c]=n;
        }
        foreach(var ch in st.children){var cg=CloneTree(ch.gameObject,map);cg.transform.parentField=t;t.children.Add(cg.transform);}
        return go;
    }

    static readonly Dictionary<Type,FieldInfo[]> fields=new();
    static FieldInfo[] Fields(Type type){
        if(fields.TryGetValue(type,out var f))return f;
        var list=new List<FieldInfo>();
        for(var b=type;b!=null&&b!=typeof(MonoBehaviour)&&b!=typeof(Behaviour)&&b!=typeof(Component)&&b!=typeof(ScriptableObject)&&b!=typeof(Object);b=b.BaseType)
            foreach(var x in b.GetFields(All))if(!typeof(Delegate).IsAssignableFrom(x.FieldType)&&(b.Assembly==typeof(Engine).Assembly||Serialized(x)))list.Add(x);
        return fields[type]=list.ToArray();
    }
    // The plug-in's own types copy like Unity serializes them; the stand-in's own fields all copy.
    static bool Serialized(FieldInfo f)=>(f.IsPublic||f.IsDefined(typeof(SerializeField),true))&&!f.IsNotSerialized&&!f.IsInitOnly&&SerializableType(f.FieldType);
    static bool SerializableType(Type t)=>t.IsPrimitive||t.IsEnum||t==typeof(string)||typeof(Object).IsAssignableFrom(t)||t.Assembly==typeof(Engine).Assembly
        ||t.IsArray&&SerializableType(t.GetElementType())||t.IsGenericType&&t.GetGenericTypeDefinition()==typeof(List<>)&&SerializableType(t.GetGenericArguments()[0])
        ||Custom(t);
    static bool Custom(Type t)=>t.IsDefined(typeof(SerializableAttribute),false)&&!t.IsGenericType&&t.Namespace?.StartsWith("System")!=true;
    internal static void CopyFields(object from,object to,Dictionary<object,object> map){foreach(var f in Fields(from.GetType()))f.SetValue(to,CopyValue(f.GetValue(from),map));}
    static object CopyValue(object v,Dictionary<object,object> map){
        switch(v){
            case null:return null;
            case Object o:return map.TryGetValue(o,out var m)?m:o;
            case Array a:{var n=(Array)a.Clone();for(int i=0;i<n.Length;i++)n.SetValue(CopyValue(a.GetValue(i),map),i);return n;}
            case IList l when v.GetType().IsGenericType&&v.GetType().GetGenericTypeDefinition()==typeof(List<>):{var n=(IList)Activator.CreateInstance(v.GetType());foreach(var e in l)n.Add(CopyValue(e,map));return n;}
        }
        var t=v.GetType();
        if(t.IsGenericType&&t.Namespace=="System.Collections.Generic"&&(t.Name.StartsWith("Dictionary")||t.Name.StartsWith("HashSet")))return Activator.CreateInstance(t,v);
        if(!t.IsValueType&&Custom(t)&&!(v is Delegate)&&t.GetConstructor(Type.EmptyTypes)!=null){var n=Activator.CreateInstance(t);CopyFields(v,n,map);return n;}
        return v;
    }
}
}
