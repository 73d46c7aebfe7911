// Stand-in for UnityEngine.Networking (UNet), not it: MessageBase, NetworkMessage and the handler delegate.
namespace UnityEngine.Networking {
public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

public abstract partial class MessageBase {
    public virtual void Deserialize(NetworkReader reader){}
    public virtual void Serialize(NetworkWriter writer){}
}

// One received message: its id, the sender's connection as the receiver sees it, and a reader over its payload.
public partial class NetworkMessage {
    public short msgType;
    public NetworkConnection conn;
    public NetworkReader reader;
    public TMsg ReadMessage<TMsg>() where TMsg:MessageBase,new(){var msg=new TMsg();msg.Deserialize(reader);return msg;}
}
}
