// Stand-in for UnityEngine.Networking (UNet), not it: NetworkConnection, one end of a link whose only traffic is bytes (queues that AppDomain data can share across load contexts), and the delivery the frame loop runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace UnityEngine.Networking {
public partial class NetworkConnection {
    public int connectionId=-1;
    // Each queued message: msgType (2 bytes), then what the message's Serialize wrote.
    internal ConcurrentQueue<byte[]> incoming,outgoing;
    static NetworkConnection(){global::StandIn.Game.NetworkDeliver+=Deliver;}
    internal NetworkConnection(int id,ConcurrentQueue<byte[]> incoming,ConcurrentQueue<byte[]> outgoing){connectionId=id;this.incoming=incoming;this.outgoing=outgoing;}
    public virtual bool Send(short msgType,MessageBase msg){
        if(outgoing==null)return false;
        var writer=new NetworkWriter();writer.Write((ushort)msgType);msg.Serialize(writer);outgoing.Enqueue(writer.ToArray());return true;
    }
    // The two queues of a link (up: client to server, down: server to client); a key shares them with another load context through AppDomain.SetData (AppContext's store).
    internal static (ConcurrentQueue<byte[]> up,ConcurrentQueue<byte[]> down) Wire(string key=null){
        if(key==null)return (new(),new());
        var domain=AppDomain.CurrentDomain;
        lock(domain){
            if(!(domain.GetData("StandIn.UNet."+key+".up") is ConcurrentQueue<byte[]> up))domain.SetData("StandIn.UNet."+key+".up",up=new());
            if(!(domain.GetData("StandIn.UNet."+key+".down") is ConcurrentQueue<byte[]> down))domain.SetData("StandIn.UNet."+key+".down",down=new());
            return (up,down);
        }
    }
    // Once a frame: each receiver reads what was queued before this call (what it sends now arrives next frame).
    internal static void Deliver(){
        var batches=new List<(NetworkConnection conn,Dictionary<short,NetworkMessageDelegate> handlers,int count)>();
        foreach(var conn in NetworkServer.links)batches.Add((conn,NetworkServer.handlers,conn.incoming.Count));
        foreach(var client in NetworkClient.clients)batches.Add((client.connection,client.handlers,client.connection.incoming.Count));
        foreach(var (conn,handlers,count) in batches)for(int i=0;i<count&&conn.incoming.TryDequeue(out var bytes);i++){
            var reader=new NetworkReader(bytes);var msg=new NetworkMessage{msgType=(short)reader.ReadUInt16(),conn=conn,reader=reader};
            if((handlers!=NetworkServer.handlers||NetworkServer.active)&&handlers.TryGetValue(msg.msgType,out var handler))
                try{handler(msg);}catch(Exception e){Debug.LogException(e);}
        }
    }
}
}
