// Stand-in for UnityEngine.Networking (UNet), not it: NetworkWriter and NetworkReader, a little-endian byte round trip (strings: ushort UTF-8 length, then the bytes).
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking {
public partial class NetworkWriter {
    byte[] data=new byte[64];int length;
    public NetworkWriter(){}
    Span<byte> Grow(int count){if(length+count>data.Length)Array.Resize(ref data,Math.Max(data.Length*2,length+count));var span=new Span<byte>(data,length,count);length+=count;return span;}
    public void Write(byte value)=>Grow(1)[0]=value;
    public void Write(bool value)=>Write((byte)(value?1:0));
    public void Write(ushort value)=>BinaryPrimitives.WriteUInt16LittleEndian(Grow(2),value);
    public void Write(int value)=>BinaryPrimitives.WriteInt32LittleEndian(Grow(4),value);
    public void Write(uint value)=>BinaryPrimitives.WriteUInt32LittleEndian(Grow(4),value);
    public void Write(ulong value)=>BinaryPrimitives.WriteUInt64LittleEndian(Grow(8),value);
    public void Write(float value)=>Write(BitConverter.SingleToInt32Bits(value));
    public void Write(double value)=>Write((ulong)BitConverter.DoubleToInt64Bits(value));
    public void Write(string value){
        if(value==null){Write((ushort)0);return;}
        var bytes=Encoding.UTF8.GetBytes(value);
        if(bytes.Length>=32768)throw new IndexOutOfRangeException("Serialize(string) too long: "+bytes.Length);
        Write((ushort)bytes.Length);Write(bytes,bytes.Length);
    }
    public void Write(byte[] buffer,int count)=>new ReadOnlySpan<byte>(buffer,0,count).CopyTo(Grow(count));
    public void Write(Vector3 value){Write(value.x);Write(value.y);Write(value.z);}
    public void Write(NetworkInstanceId value)=>Write(value.Value);
    public byte[] ToArray()=>new ReadOnlySpan<byte>(data,0,length).ToArray();
}

public partial class NetworkReader {
    readonly byte[] data;int position;
    public NetworkReader(byte[] buffer){data=buffer;}
    public uint Position=>(uint)position;
    ReadOnlySpan<byte> Take(int count){
        if(count<0||position+count>data.Length)throw new IndexOutOfRangeException("NetworkReader: reading "+count+" bytes at "+position+" of "+data.Length);
        var span=new ReadOnlySpan<byte>(data,position,count);position+=count;return span;
    }
    public byte ReadByte()=>Take(1)[0];
    public bool ReadBoolean()=>ReadByte()==1;
    public ushort ReadUInt16()=>BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
    public int ReadInt32()=>BinaryPrimitives.ReadInt32LittleEndian(Take(4));
    public uint ReadUInt32()=>BinaryPrimitives.ReadUInt32LittleEndian(Take(4));
    public ulong ReadUInt64()=>BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
    public float ReadSingle()=>BitConverter.Int32BitsToSingle(ReadInt32());
    public double ReadDouble()=>BitConverter.Int64BitsToDouble((long)ReadUInt64());
    public string ReadString(){int count=ReadUInt16();return count==0?"":Encoding.UTF8.GetString(Take(count));}
    public byte[] ReadBytes(int count)=>Take(count).ToArray();
    public Vector3 ReadVector3()=>new Vector3(ReadSingle(),ReadSingle(),ReadSingle());
    public NetworkInstanceId ReadNetworkId()=>new NetworkInstanceId(ReadUInt32());
}
}
