// Stand-in for UnityEngine.Networking (UNet), not it: NetworkIdentity (netId, authority, the registry of spawned objects) and NetworkBehaviour.
using System.Collections.Generic;

namespace UnityEngine.Networking {
public sealed partial class NetworkIdentity : MonoBehaviour {
    static uint lastId;
    static readonly Dictionary<NetworkInstanceId,NetworkIdentity> spawned=new();
    NetworkInstanceId id;
    public NetworkInstanceId netId=>id;
    public bool hasAuthority{get;internal set;}
    public NetworkConnection connectionToClient{get;internal set;}
    public NetworkConnection clientAuthorityOwner{get;internal set;}
    internal bool Registered=>!id.IsEmpty()&&spawned.TryGetValue(id,out var o)&&ReferenceEquals(o,this);
    // Gives this object an id (a new unique one unless the peer's id is given) and makes Find resolve it.
    internal void Register(NetworkInstanceId value=default){if(Registered)spawned.Remove(id);id=value.IsEmpty()?new NetworkInstanceId(++lastId):value;spawned[id]=this;}
    internal static GameObject Find(NetworkInstanceId netId)=>spawned.TryGetValue(netId,out var found)&&found?found.gameObject:null;
    // A copy made by Instantiate carries the original's fields but is not that spawned object.
    void Awake(){if(!Registered){id=default;hasAuthority=false;connectionToClient=clientAuthorityOwner=null;}}
    void OnDestroy(){if(Registered)spawned.Remove(id);}
}

public partial class NetworkBehaviour : MonoBehaviour {
    NetworkIdentity Identity=>GetComponent<NetworkIdentity>();
    public NetworkInstanceId netId{get{var view=Identity;return view?view.netId:NetworkInstanceId.Zero;}}
    public bool hasAuthority{get{var view=Identity;return view&&view.hasAuthority;}}
    public NetworkConnection connectionToClient{get{var view=Identity;return view?view.connectionToClient:null;}}
    public void SetDirtyBit(uint dirtyBit){}
    public virtual bool OnSerialize(NetworkWriter writer,bool initialState)=>false;
    public virtual void OnDeserialize(NetworkReader reader,bool initialState){}
}
}
