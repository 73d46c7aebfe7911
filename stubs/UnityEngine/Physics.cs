// Stand-in for UnityEngine, not UnityEngine: colliders and Physics queries over a flat ground at y=0 plus live box and sphere colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

public partial class Collider : Component {
    public bool enabled{get;set;}=true;
    public bool isTrigger{get;set;}
    internal virtual bool Ray(Vector3 o,Vector3 d,out float t,out Vector3 n){t=0;n=default;return false;}
    internal virtual bool Sphere(Vector3 c,float r)=>false;
}
public partial class BoxCollider : Collider {
    public Vector3 center{get;set;}
    public Vector3 size{get;set;}=Vector3.one;
    // Slab test in the collider's local space; t is shared because the direction is mapped without normalising.
    internal override bool Ray(Vector3 o,Vector3 d,out float t,out Vector3 n){
        var tr=transform;var lo=tr.InverseTransformPoint(o)-center;var ld=tr.InverseTransformVector(d);var e=size*0.5f;
        float near=float.NegativeInfinity,far=float.PositiveInfinity;int axis=0;float sign=0;t=0;n=default;
        for(int i=0;i<3;i++){
            if(Math.Abs(ld[i])<1e-9f){if(Math.Abs(lo[i])>e[i])return false;continue;}
            float a=(-e[i]-lo[i])/ld[i],b=(e[i]-lo[i])/ld[i];float s=-Math.Sign(ld[i]);if(a>b){(a,b)=(b,a);}
            if(a>near){near=a;axis=i;sign=s;}if(b<far)far=b;if(near>far)return false;
        }
        if(far<0)return false;
        if(near<0)return false;
        var ln=Vector3.zero;ln[axis]=sign;t=near;n=(tr.rotation*ln).normalized;return true;
    }
    internal override bool Sphere(Vector3 c,float r){
        var tr=transform;var l=tr.InverseTransformPoint(c)-center;var e=size*0.5f;
        var q=new Vector3(Mathf.Clamp(l.x,-e.x,e.x),Mathf.Clamp(l.y,-e.y,e.y),Mathf.Clamp(l.z,-e.z,e.z));
        return (tr.TransformPoint(q+center)-c).sqrMagnitude<=r*r;
    }
}
public partial class SphereCollider : Collider {
    public Vector3 center{get;set;}
    public float radius{get;set;}=0.5f;
    float WorldRadius{get{var s=transform.lossyScale;return radius*Math.Max(Math.Abs(s.x),Math.Max(Math.Abs(s.y),Math.Abs(s.z)));}}
    internal override bool Ray(Vector3 o,Vector3 d,out float t,out Vector3 n){
        var c=transform.TransformPoint(center);var r=WorldRadius;var m=o-c;float b=Vector3.Dot(m,d),k=m.sqrMagnitude-r*r;t=0;n=default;
        if(k<=0||b>0)return false;var disc=b*b-k;if(disc<0)return false;
        t=-b-(float)Math.Sqrt(disc);n=(o+d*t-c).normalized;return true;
    }
    internal override bool Sphere(Vector3 p,float r)=>(transform.TransformPoint(center)-p).sqrMagnitude<=(r+WorldRadius)*(r+WorldRadius);
}
public partial class CapsuleCollider : Collider {
    /// <summary>
    /// This collider has no Ray or Sphere override, so the base class's false results make raycasts
    /// and CheckSphere pass straight through it here, unlike Unity, where capsule colliders are
    /// hit.
    /// </summary>
    public Vector3 center{get;set;}
}

public partial struct RaycastHit {
    public Vector3 point{get;set;}
    public Vector3 normal{get;set;}
    public float distance{get;set;}
    public Collider collider{get;internal set;}
    public Transform transform=>collider?collider.transform:null;
}

public static partial class Physics {
    public const int DefaultRaycastLayers=-5,AllLayers=-1;
    // The stand-in's ground: the plane y=0 on layer 11 (world), solid below.
    internal const int GroundLayer=11;
    static Collider ground;
    internal static Collider Ground{get{if(!ground){var go=new GameObject("StandIn ground",false){layer=GroundLayer};ground=go.AddComponent<BoxCollider>();}return ground;}}
    static IEnumerable<Collider> Live(int mask,QueryTriggerInteraction q)=>Engine.objects.Where(g=>!g.destroyed&&g.activeInHierarchy&&(mask&(1<<g.layer))!=0)
        .SelectMany(g=>g.GetComponents<Collider>()).Where(c=>c.enabled&&(!c.isTrigger||q!=QueryTriggerInteraction.Ignore));
    static bool Cast(Vector3 origin,Vector3 direction,out RaycastHit hit,float maxDistance,int mask,QueryTriggerInteraction q){
        hit=default;var d=direction.normalized;if(d==Vector3.zero)return false;bool any=false;float best=maxDistance;
        // Unity has no built-in ground, but this stub's raycasts hit the plane y=0 whenever the
        // mask includes layer 11. The ray must start at or above the plane and point downwards,
        // and the hit reports the Ground collider.
        if((mask&(1<<GroundLayer))!=0&&origin.y>=0&&d.y<0){var t=-origin.y/d.y;if(t<=best){best=t;any=true;hit=new RaycastHit{point=new Vector3(origin.x+d.x*t,0,origin.z+d.z*t),normal=Vector3.up,distance=t,collider=Ground};}}
        foreach(var c in Live(mask,q))if(c.Ray(origin,d,out var t,out var n)&&t<=best){best=t;any=true;hit=new RaycastHit{point=origin+d*t,normal=n,distance=t,collider=c};}
        return any;
    }
    public static bool Raycast(Vector3 origin,Vector3 direction)=>Cast(origin,direction,out _,float.PositiveInfinity,DefaultRaycastLayers,QueryTriggerInteraction.UseGlobal);
    public static bool Raycast(Vector3 origin,Vector3 direction,float maxDistance,int layerMask=DefaultRaycastLayers,QueryTriggerInteraction queryTriggerInteraction=QueryTriggerInteraction.UseGlobal)=>Cast(origin,direction,out _,maxDistance,layerMask,queryTriggerInteraction);
    public static bool Raycast(Vector3 origin,Vector3 direction,out RaycastHit hitInfo,float maxDistance=float.PositiveInfinity,int layerMask=DefaultRaycastLayers,QueryTriggerInteraction queryTriggerInteraction=QueryTriggerInteraction.UseGlobal)=>Cast(origin,direction,out hitInfo,maxDistance,layerMask,queryTriggerInteraction);
    public static bool CheckSphere(Vector3 position,float radius,int layerMask=DefaultRaycastLayers,QueryTriggerInteraction queryTriggerInteraction=QueryTriggerInteraction.UseGlobal)=>
        (layerMask&(1<<GroundLayer))!=0&&position.y-radius<=0||Live(layerMask,queryTriggerInteraction).Any(c=>c.Sphere(position,radius));
}
}
