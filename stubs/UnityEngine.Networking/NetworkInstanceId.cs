// Stand-in for UnityEngine.Networking (UNet), not it: NetworkInstanceId, the id of a networked object.
namespace UnityEngine.Networking {
[System.Serializable]
public partial struct NetworkInstanceId {
    readonly uint m_Value;
    public NetworkInstanceId(uint value){m_Value=value;}
    public uint Value=>m_Value;
    public bool IsEmpty()=>m_Value==0;
    public static readonly NetworkInstanceId Invalid=new(uint.MaxValue);
    public static readonly NetworkInstanceId Zero=new(0);
    public override int GetHashCode()=>(int)m_Value;
    public override bool Equals(object obj)=>obj is NetworkInstanceId other&&this==other;
    public static bool operator==(NetworkInstanceId a,NetworkInstanceId b)=>a.m_Value==b.m_Value;
    public static bool operator!=(NetworkInstanceId a,NetworkInstanceId b)=>a.m_Value!=b.m_Value;
    public override string ToString()=>m_Value.ToString();
}
}
