// Stand-in for UnityEngine.Networking (UNet), not it: NetworkServer, the server's handler table, its connections (the host's own is id 0), spawning and remote joins.
using System.Collections.Generic;

namespace UnityEngine.Networking {
public static partial class NetworkServer {
    public static bool active{get;internal set;}
    internal static readonly Dictionary<short,NetworkMessageDelegate> handlers=new();
    internal static readonly List<NetworkConnection> links=new();
    static int lastRemote;
    public static void RegisterHandler(short msgType,NetworkMessageDelegate handler)=>handlers[msgType]=handler;
    public static void UnregisterHandler(short msgType)=>handlers.Remove(msgType);
    public static bool SendToAll(short msgType,MessageBase msg){if(!active)return false;bool sent=true;foreach(var conn in links)sent&=conn.Send(msgType,msg);return sent;}
    public static void Spawn(GameObject obj)=>SpawnWithClientAuthority(obj,null);
    // owner null: the server's object; otherwise owned by that client (only the host's own client, id 0, then has authority here).
    public static bool SpawnWithClientAuthority(GameObject obj,NetworkConnection conn){
        if(!active||!obj)return false;
        var view=obj.GetComponent<NetworkIdentity>();if(!view)view=obj.AddComponent<NetworkIdentity>();
        if(!view.Registered)view.Register();
        view.hasAuthority=conn==null||conn.connectionId==0;view.clientAuthorityOwner=conn;return true;
    }
    // A player object (NetworkUser): its connectionToClient is the client's connection, which handlers see as msg.conn.
    public static bool AddPlayerForConnection(NetworkConnection conn,GameObject player,short playerControllerId){
        if(!SpawnWithClientAuthority(player,conn))return false;
        player.GetComponent<NetworkIdentity>().connectionToClient=conn;return true;
    }
    public static void Destroy(GameObject obj){if(obj)Object.Destroy(obj);}
    // The host's own client: server connection 0 and a NetworkClient in this context.
    internal static NetworkClient StartHost(){
        active=true;
        foreach(var client in NetworkClient.clients)if(client.connection.connectionId==0)return client;
        var (up,down)=NetworkConnection.Wire();links.Add(new NetworkConnection(0,up,down));
        return NetworkClient.Connect(new NetworkConnection(0,down,up));
    }
    // A remote client, which joins with NetworkClient.ConnectRemote(key) from its own load context.
    internal static NetworkConnection AcceptRemote(string key){var (up,down)=NetworkConnection.Wire(key);var conn=new NetworkConnection(++lastRemote,up,down);links.Add(conn);return conn;}
}
}
