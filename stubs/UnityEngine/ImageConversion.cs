// Stand-in for UnityEngine, not UnityEngine: ImageConversion.LoadImage, a real PNG decoder (non-interlaced; gray, RGB, palette, gray+alpha, RGBA).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
public static partial class ImageConversion {
    public static bool LoadImage(this Texture2D tex,byte[] data)=>LoadImage(tex,data,false);
    /// <summary>
    /// Only PNG data is read here, and markNonReadable is ignored. Unity also loads JPG data, and
    /// with markNonReadable true it frees the texture's CPU-side pixel copy.
    /// </summary>
    public static bool LoadImage(this Texture2D tex,byte[] data,bool markNonReadable){
        Color32[] px;int w,h;
        try{if(!DecodePng(data,out w,out h,out px))return false;}catch(Exception e)when(e is IOException||e is InvalidDataException||e is IndexOutOfRangeException||e is ArgumentException){return false;}
        tex.w=w;tex.h=h;tex.pixels=px;return true;
    }
    static uint BE(byte[] b,int i)=>(uint)(b[i]<<24|b[i+1]<<16|b[i+2]<<8|b[i+3]);
    // Pixels come out bottom row first, like Unity's textures.
    static bool DecodePng(byte[] d,out int w,out int h,out Color32[] px){
        w=h=0;px=null;
        byte[] sig={137,80,78,71,13,10,26,10};
        if(d==null||d.Length<33)return false;for(int i=0;i<8;i++)if(d[i]!=sig[i])return false;
        int depth=0,type=0,interlace=0;byte[] pal=null,trns=null;var idat=new MemoryStream();
        for(int p=8;p+8<=d.Length;){
            int len=(int)BE(d,p);string t=System.Text.Encoding.ASCII.GetString(d,p+4,4);int at=p+8;if(len<0||at+len>d.Length)return false;
            if(t=="IHDR"){w=(int)BE(d,at);h=(int)BE(d,at+4);depth=d[at+8];type=d[at+9];interlace=d[at+12];}
            else if(t=="PLTE"){pal=new byte[len];Array.Copy(d,at,pal,0,len);}
            else if(t=="tRNS"){trns=new byte[len];Array.Copy(d,at,trns,0,len);}
            else if(t=="IDAT")idat.Write(d,at,len);
            else if(t=="IEND")break;
            p=at+len+4;
        }
        int channels=type switch{0=>1,2=>3,3=>1,4=>2,6=>4,_=>0};
        if(w<=0||h<=0||channels==0||interlace!=0||type==3&&pal==null||!(depth==8||depth==16||depth<8&&(type==0||type==3)&&(depth==1||depth==2||depth==4)))return false;
        int bits=channels*depth,bpp=Math.Max(1,bits/8),stride=(w*bits+7)/8;
        var raw=new byte[(stride+1)*h];
        using(var z=new DeflateStream(new MemoryStream(idat.ToArray(),2,(int)idat.Length-2),CompressionMode.Decompress)){int n=0,r;while(n<raw.Length&&(r=z.Read(raw,n,raw.Length-n))>0)n+=r;if(n<raw.Length)return false;}
        var cur=new byte[stride];var prev=new byte[stride];px=new Color32[w*h];
        for(int y=0;y<h;y++){
            int f=raw[y*(stride+1)];Array.Copy(raw,y*(stride+1)+1,cur,0,stride);
            for(int i=0;i<stride;i++){
                int a=i>=bpp?cur[i-bpp]:0,b=prev[i],c=i>=bpp?prev[i-bpp]:0;
                cur[i]=(byte)(cur[i]+f switch{0=>0,1=>a,2=>b,3=>(a+b)/2,4=>Paeth(a,b,c),_=>throw new InvalidDataException()});
            }
            for(int x=0;x<w;x++){
                int S(int k){if(depth==16)return cur[(x*channels+k)*2];if(depth==8)return cur[x*channels+k];int per=8/depth;int v=cur[x/per]>>(8-depth*(x%per+1))&((1<<depth)-1);return type==3?v:v*255/((1<<depth)-1);}
                Color32 o;
                switch(type){
                    case 0:{var g=(byte)S(0);o=new Color32(g,g,g,255);if(trns!=null&&trns.Length>=2&&S(0)==(depth==16?trns[0]:trns[1]*(depth<8?255/((1<<depth)-1):1)))o.a=0;break;}
                    case 2:o=new Color32((byte)S(0),(byte)S(1),(byte)S(2),255);if(trns!=null&&trns.Length>=6&&depth==8&&S(0)==trns[1]&&S(1)==trns[3]&&S(2)==trns[5])o.a=0;break;
                    case 3:{int i=S(0);o=new Color32(pal[i*3],pal[i*3+1],pal[i*3+2],trns!=null&&i<trns.Length?trns[i]:(byte)255);break;}
                    case 4:{var g=(byte)S(0);o=new Color32(g,g,g,(byte)S(1));break;}
                    default:o=new Color32((byte)S(0),(byte)S(1),(byte)S(2),(byte)S(3));break;
                }
                px[(h-1-y)*w+x]=o;
            }
            (prev,cur)=(cur,prev);
        }
        return true;
    }
    static int Paeth(int a,int b,int c){int p=a+b-c,pa=Math.Abs(p-a),pb=Math.Abs(p-b),pc=Math.Abs(p-c);return pa<=pb&&pa<=pc?a:pb<=pc?b:c;}
}
}
