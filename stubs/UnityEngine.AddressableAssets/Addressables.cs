// Stand-in for Unity Addressables, not it: LoadAssetAsync answers at once from the stand-in's asset table; AssetReference keys.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets {
public static partial class Addressables {
    // Filled by the stand-in (StandIn.GameAssets.Register): key -> asset.
    internal static readonly Dictionary<string,Object> Assets=new();
    /// <summary>
    /// Returns a handle that is already finished, where Addressables loads asynchronously; a
    /// missing, destroyed or wrongly typed asset gives a failed handle holding InvalidKeyException.
    /// </summary>
    public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key){
        var k=key as string??(key as IKeyEvaluator)?.RuntimeKey as string;
        if(k!=null&&Assets.TryGetValue(k,out var asset)&&asset&&asset is TObject t)return new AsyncOperationHandle<TObject>(t,AsyncOperationStatus.Succeeded,null);
        return new AsyncOperationHandle<TObject>(default,AsyncOperationStatus.Failed,new InvalidKeyException(key));
    }
    /// <summary>
    /// Does nothing, where Addressables releases the handle's reference to the asset.
    /// </summary>
    public static void Release<TObject>(AsyncOperationHandle<TObject> handle){}
}
public partial class InvalidKeyException : Exception { public object Key{get;} public InvalidKeyException(object key):base($"No asset at key '{key}'."){Key=key;} }
public partial interface IKeyEvaluator { object RuntimeKey{get;} bool RuntimeKeyIsValid(); }

public partial class AssetReference : IKeyEvaluator {
    public AssetReference(){}
    public AssetReference(string guid){AssetGUID=guid;}
    public string AssetGUID{get;set;}="";
    public virtual object RuntimeKey=>AssetGUID;
    /// <summary>
    /// Any non-empty key passes, where Addressables requires the GUID to parse.
    /// </summary>
    public virtual bool RuntimeKeyIsValid()=>!string.IsNullOrEmpty(AssetGUID);
    public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()=>Addressables.LoadAssetAsync<TObject>(RuntimeKey);
    public override string ToString()=>"[" + AssetGUID + "]";
}
public partial class AssetReferenceT<TObject> : AssetReference where TObject:Object {
    public AssetReferenceT(string guid):base(guid){}
    public AsyncOperationHandle<TObject> LoadAssetAsync()=>LoadAssetAsync<TObject>();
}
public partial class AssetReferenceGameObject : AssetReferenceT<GameObject> { public AssetReferenceGameObject(string guid):base(guid){} }
public partial class AssetReferenceTexture : AssetReferenceT<Texture> { public AssetReferenceTexture(string guid):base(guid){} }
public partial class AssetReferenceTexture2D : AssetReferenceT<Texture2D> { public AssetReferenceTexture2D(string guid):base(guid){} }
}

namespace UnityEngine.ResourceManagement.AsyncOperations {
public enum AsyncOperationStatus { None, Succeeded, Failed }
public partial struct AsyncOperationHandle<TObject> : IEnumerator {
    readonly TObject result;readonly AsyncOperationStatus status;readonly Exception error;
    internal AsyncOperationHandle(TObject result,AsyncOperationStatus status,Exception error){this.result=result;this.status=status;this.error=error;}
    public bool IsDone=>status!=AsyncOperationStatus.None;
    public bool IsValid()=>status!=AsyncOperationStatus.None;
    public AsyncOperationStatus Status=>status;
    public TObject Result=>result;
    public event Action<AsyncOperationHandle<TObject>> Completed{add=>value?.Invoke(this);remove{}}
    object IEnumerator.Current=>null;
    bool IEnumerator.MoveNext()=>!IsDone;
    void IEnumerator.Reset(){}
}
}
