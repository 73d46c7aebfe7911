// Stand-in for UnityEngine.Networking (UNet), not it: NetworkClient with its own handler table, and NetworkManager (singleton, client).
using System.Collections.Generic;

namespace UnityEngine.Networking {
public partial class NetworkClient {
    internal static readonly List<NetworkClient> clients=new();
    internal readonly Dictionary<short,NetworkMessageDelegate> handlers=new();
    public NetworkConnection connection{get;private set;}
    public bool isConnected=>connection!=null;
    public void RegisterHandler(short msgType,NetworkMessageDelegate handler)=>handlers[msgType]=handler;
    public void UnregisterHandler(short msgType)=>handlers.Remove(msgType);
    public bool Send(short msgType,MessageBase msg)=>connection!=null&&connection.Send(msgType,msg);
    internal static NetworkClient Connect(NetworkConnection conn){var client=new NetworkClient{connection=conn};clients.Add(client);return client;}
    // The remote peer's side of NetworkServer.AcceptRemote(key), called in the peer's own load context.
    internal static NetworkClient ConnectRemote(string key){var (up,down)=NetworkConnection.Wire(key);return Connect(new NetworkConnection(1,down,up));}
}

public partial class NetworkManager : MonoBehaviour {
    public static NetworkManager singleton;
    public NetworkClient client;
    void Awake(){if(!singleton)singleton=this;}
    public NetworkClient StartHost()=>client=NetworkServer.StartHost();
}
}
