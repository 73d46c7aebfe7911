// Stand-in for UnityEngine, not UnityEngine: the math value types (vectors, Quaternion, Color, Rect, Matrix4x4, Bounds), Mathf and Random.
using System;
using System.Globalization;

namespace UnityEngine {
public partial struct Vector2 : IEquatable<Vector2> {
    public float x,y;
    public Vector2(float x,float y){this.x=x;this.y=y;}
    public static Vector2 zero=>new(0,0);public static Vector2 one=>new(1,1);public static Vector2 up=>new(0,1);public static Vector2 down=>new(0,-1);public static Vector2 left=>new(-1,0);public static Vector2 right=>new(1,0);
    public float this[int i]{get=>i==0?x:y;set{if(i==0)x=value;else y=value;}}
    public float sqrMagnitude=>x*x+y*y;
    public float magnitude=>(float)Math.Sqrt(sqrMagnitude);
    public Vector2 normalized{get{var m=magnitude;return m>1e-5f?this/m:zero;}}
    public void Normalize()=>this=normalized;
    public void Set(float nx,float ny){x=nx;y=ny;}
    public static float Dot(Vector2 a,Vector2 b)=>a.x*b.x+a.y*b.y;
    public static float Distance(Vector2 a,Vector2 b)=>(a-b).magnitude;
    public static Vector2 Lerp(Vector2 a,Vector2 b,float t){t=Mathf.Clamp01(t);return a+(b-a)*t;}
    public static Vector2 Scale(Vector2 a,Vector2 b)=>new(a.x*b.x,a.y*b.y);
    public static Vector2 Min(Vector2 a,Vector2 b)=>new(Math.Min(a.x,b.x),Math.Min(a.y,b.y));
    public static Vector2 Max(Vector2 a,Vector2 b)=>new(Math.Max(a.x,b.x),Math.Max(a.y,b.y));
    public static Vector2 operator+(Vector2 a,Vector2 b)=>new(a.x+b.x,a.y+b.y);
    public static Vector2 operator-(Vector2 a,Vector2 b)=>new(a.x-b.x,a.y-b.y);
    public static Vector2 operator*(Vector2 a,Vector2 b)=>new(a.x*b.x,a.y*b.y);
    public static Vector2 operator/(Vector2 a,Vector2 b)=>new(a.x/b.x,a.y/b.y);
    public static Vector2 operator-(Vector2 a)=>new(-a.x,-a.y);
    public static Vector2 operator*(Vector2 a,float d)=>new(a.x*d,a.y*d);
    public static Vector2 operator*(float d,Vector2 a)=>new(a.x*d,a.y*d);
    public static Vector2 operator/(Vector2 a,float d)=>new(a.x/d,a.y/d);
    public static bool operator==(Vector2 a,Vector2 b)=>(a-b).sqrMagnitude<9.99999944E-11f;
    public static bool operator!=(Vector2 a,Vector2 b)=>!(a==b);
    public static implicit operator Vector2(Vector3 v)=>new(v.x,v.y);
    public static implicit operator Vector3(Vector2 v)=>new(v.x,v.y,0);
    public bool Equals(Vector2 o)=>x.Equals(o.x)&&y.Equals(o.y);
    public override bool Equals(object o)=>o is Vector2 v&&Equals(v);
    public override int GetHashCode()=>x.GetHashCode()^(y.GetHashCode()<<2);
    public override string ToString()=>string.Format(CultureInfo.InvariantCulture,"({0:F2}, {1:F2})",x,y);
}

public partial struct Vector3 : IEquatable<Vector3> {
    public float x,y,z;
    public Vector3(float x,float y,float z){this.x=x;this.y=y;this.z=z;}
    public Vector3(float x,float y){this.x=x;this.y=y;z=0;}
    public static Vector3 zero=>new(0,0,0);public static Vector3 one=>new(1,1,1);public static Vector3 up=>new(0,1,0);public static Vector3 down=>new(0,-1,0);
    public static Vector3 left=>new(-1,0,0);public static Vector3 right=>new(1,0,0);public static Vector3 forward=>new(0,0,1);public static Vector3 back=>new(0,0,-1);
    public float this[int i]{get=>i==0?x:i==1?y:z;set{if(i==0)x=value;else if(i==1)y=value;else z=value;}}
    public float sqrMagnitude=>x*x+y*y+z*z;
    public float magnitude=>(float)Math.Sqrt(sqrMagnitude);
    public Vector3 normalized=>Normalize(this);
    public void Normalize()=>this=Normalize(this);
    public void Set(float nx,float ny,float nz){x=nx;y=ny;z=nz;}
    public static Vector3 Normalize(Vector3 v){var m=v.magnitude;return m>1e-5f?v/m:zero;}
    public static float Dot(Vector3 a,Vector3 b)=>a.x*b.x+a.y*b.y+a.z*b.z;
    public static Vector3 Cross(Vector3 a,Vector3 b)=>new(a.y*b.z-a.z*b.y,a.z*b.x-a.x*b.z,a.x*b.y-a.y*b.x);
    public static float Distance(Vector3 a,Vector3 b)=>(a-b).magnitude;
    public static Vector3 Lerp(Vector3 a,Vector3 b,float t)=>a+(b-a)*Mathf.Clamp01(t);
    public static Vector3 MoveTowards(Vector3 c,Vector3 target,float maxDelta){var d=target-c;var m=d.magnitude;return m<=maxDelta||m==0?target:c+d/m*maxDelta;}
    public static Vector3 Scale(Vector3 a,Vector3 b)=>new(a.x*b.x,a.y*b.y,a.z*b.z);
    public static Vector3 Min(Vector3 a,Vector3 b)=>new(Math.Min(a.x,b.x),Math.Min(a.y,b.y),Math.Min(a.z,b.z));
    public static Vector3 Max(Vector3 a,Vector3 b)=>new(Math.Max(a.x,b.x),Math.Max(a.y,b.y),Math.Max(a.z,b.z));
    public static float Angle(Vector3 a,Vector3 b){var d=(float)Math.Sqrt(a.sqrMagnitude*b.sqrMagnitude);return d<1e-15f?0:(float)(Math.Acos(Mathf.Clamp(Dot(a,b)/d,-1,1))*Mathf.Rad2Deg);}
    public static Vector3 operator+(Vector3 a,Vector3 b)=>new(a.x+b.x,a.y+b.y,a.z+b.z);
    public static Vector3 operator-(Vector3 a,Vector3 b)=>new(a.x-b.x,a.y-b.y,a.z-b.z);
    public static Vector3 operator-(Vector3 a)=>new(-a.x,-a.y,-a.z);
    public static Vector3 operator*(Vector3 a,float d)=>new(a.x*d,a.y*d,a.z*d);
    public static Vector3 operator*(float d,Vector3 a)=>new(a.x*d,a.y*d,a.z*d);
    public static Vector3 operator/(Vector3 a,float d)=>new(a.x/d,a.y/d,a.z/d);
    public static bool operator==(Vector3 a,Vector3 b)=>(a-b).sqrMagnitude<9.99999944E-11f;
    public static bool operator!=(Vector3 a,Vector3 b)=>!(a==b);
    public bool Equals(Vector3 o)=>x.Equals(o.x)&&y.Equals(o.y)&&z.Equals(o.z);
    public override bool Equals(object o)=>o is Vector3 v&&Equals(v);
    public override int GetHashCode()=>x.GetHashCode()^(y.GetHashCode()<<2)^(z.GetHashCode()>>2);
    public override string ToString()=>string.Format(CultureInfo.InvariantCulture,"({0:F2}, {1:F2}, {2:F2})",x,y,z);
}

public partial struct Vector4 : IEquatable<Vector4> {
    public float x,y,z,w;
    public Vector4(float x,float y,float z,float w){this.x=x;this.y=y;this.z=z;this.w=w;}
    public static Vector4 zero=>default;
    public static implicit operator Vector4(Vector3 v)=>new(v.x,v.y,v.z,0);
    public static implicit operator Vector3(Vector4 v)=>new(v.x,v.y,v.z);
    public bool Equals(Vector4 o)=>x.Equals(o.x)&&y.Equals(o.y)&&z.Equals(o.z)&&w.Equals(o.w);
    public override bool Equals(object o)=>o is Vector4 v&&Equals(v);
    public override int GetHashCode()=>x.GetHashCode()^(y.GetHashCode()<<2)^(z.GetHashCode()>>2)^(w.GetHashCode()>>1);
}

public partial struct Quaternion : IEquatable<Quaternion> {
    public float x,y,z,w;
    public Quaternion(float x,float y,float z,float w){this.x=x;this.y=y;this.z=z;this.w=w;}
    public static Quaternion identity=>new(0,0,0,1);
    public static Quaternion operator*(Quaternion a,Quaternion b)=>new(a.w*b.x+a.x*b.w+a.y*b.z-a.z*b.y,a.w*b.y+a.y*b.w+a.z*b.x-a.x*b.z,a.w*b.z+a.z*b.w+a.x*b.y-a.y*b.x,a.w*b.w-a.x*b.x-a.y*b.y-a.z*b.z);
    public static Vector3 operator*(Quaternion q,Vector3 v){
        var u=new Vector3(q.x,q.y,q.z);var t=2f*Vector3.Cross(u,v);return v+q.w*t+Vector3.Cross(u,t);
    }
    public static bool operator==(Quaternion a,Quaternion b)=>Dot(a,b)>0.999999f;
    public static bool operator!=(Quaternion a,Quaternion b)=>!(a==b);
    public static float Dot(Quaternion a,Quaternion b)=>a.x*b.x+a.y*b.y+a.z*b.z+a.w*b.w;
    public static Quaternion Inverse(Quaternion q){var n=Dot(q,q);return n==0?q:new(-q.x/n,-q.y/n,-q.z/n,q.w/n);}
    public static Quaternion AngleAxis(float angle,Vector3 axis){axis=axis.normalized;var h=angle*Mathf.Deg2Rad/2;var s=(float)Math.Sin(h);return new(axis.x*s,axis.y*s,axis.z*s,(float)Math.Cos(h));}
    // Unity's order: Z, then X, then Y.
    public static Quaternion Euler(float x,float y,float z)=>AngleAxis(y,Vector3.up)*AngleAxis(x,Vector3.right)*AngleAxis(z,Vector3.forward);
    public static Quaternion Euler(Vector3 e)=>Euler(e.x,e.y,e.z);
    public static Quaternion LookRotation(Vector3 forward)=>LookRotation(forward,Vector3.up);
    public static Quaternion LookRotation(Vector3 forward,Vector3 upwards){
        // A zero forward gives identity silently here. Unity also returns identity but logs that
        // the look rotation viewing vector is zero.
        var f=forward.normalized;if(f==Vector3.zero)return identity;
        var r=Vector3.Cross(upwards,f).normalized;if(r==Vector3.zero)r=Vector3.Cross(Math.Abs(f.y)<0.9f?Vector3.up:Vector3.right,f).normalized;
        var u=Vector3.Cross(f,r);
        float m00=r.x,m01=u.x,m02=f.x,m10=r.y,m11=u.y,m12=f.y,m20=r.z,m21=u.z,m22=f.z,tr=m00+m11+m22;
        if(tr>0){var s=(float)Math.Sqrt(tr+1)*2;return new((m21-m12)/s,(m02-m20)/s,(m10-m01)/s,s/4);}
        if(m00>m11&&m00>m22){var s=(float)Math.Sqrt(1+m00-m11-m22)*2;return new(s/4,(m01+m10)/s,(m02+m20)/s,(m21-m12)/s);}
        if(m11>m22){var s=(float)Math.Sqrt(1+m11-m00-m22)*2;return new((m01+m10)/s,s/4,(m12+m21)/s,(m02-m20)/s);}
        {var s=(float)Math.Sqrt(1+m22-m00-m11)*2;return new((m02+m20)/s,(m12+m21)/s,s/4,(m10-m01)/s);}
    }
    public bool Equals(Quaternion o)=>x.Equals(o.x)&&y.Equals(o.y)&&z.Equals(o.z)&&w.Equals(o.w);
    public override bool Equals(object o)=>o is Quaternion q&&Equals(q);
    public override int GetHashCode()=>x.GetHashCode()^(y.GetHashCode()<<2)^(z.GetHashCode()>>2)^(w.GetHashCode()>>1);
}

public partial struct Color : IEquatable<Color> {
    public float r,g,b,a;
    public Color(float r,float g,float b,float a){this.r=r;this.g=g;this.b=b;this.a=a;}
    public Color(float r,float g,float b):this(r,g,b,1){}
    public static Color red=>new(1,0,0);public static Color green=>new(0,1,0);public static Color blue=>new(0,0,1);public static Color white=>new(1,1,1);
    public static Color black=>new(0,0,0);public static Color yellow=>new(1,0.921568632f,0.0156862754f);public static Color cyan=>new(0,1,1);public static Color magenta=>new(1,0,1);
    public static Color gray=>new(0.5f,0.5f,0.5f);public static Color grey=>gray;public static Color clear=>new(0,0,0,0);
    public static Color operator*(Color c,float d)=>new(c.r*d,c.g*d,c.b*d,c.a*d);
    public static Color operator*(float d,Color c)=>c*d;
    public static Color operator/(Color c,float d)=>new(c.r/d,c.g/d,c.b/d,c.a/d);
    public static Color operator*(Color x,Color y)=>new(x.r*y.r,x.g*y.g,x.b*y.b,x.a*y.a);
    public static Color operator+(Color x,Color y)=>new(x.r+y.r,x.g+y.g,x.b+y.b,x.a+y.a);
    public static Color operator-(Color x,Color y)=>new(x.r-y.r,x.g-y.g,x.b-y.b,x.a-y.a);
    public static bool operator==(Color x,Color y){float dr=x.r-y.r,dg=x.g-y.g,db=x.b-y.b,da=x.a-y.a;return dr*dr+dg*dg+db*db+da*da<9.99999944E-11f;}
    public static bool operator!=(Color x,Color y)=>!(x==y);
    public static Color Lerp(Color x,Color y,float t){t=Mathf.Clamp01(t);return new(x.r+(y.r-x.r)*t,x.g+(y.g-x.g)*t,x.b+(y.b-x.b)*t,x.a+(y.a-x.a)*t);}
    public static implicit operator Vector4(Color c)=>new(c.r,c.g,c.b,c.a);
    public static implicit operator Color(Vector4 v)=>new(v.x,v.y,v.z,v.w);
    public bool Equals(Color o)=>r.Equals(o.r)&&g.Equals(o.g)&&b.Equals(o.b)&&a.Equals(o.a);
    public override bool Equals(object o)=>o is Color c&&Equals(c);
    public override int GetHashCode()=>((Vector4)this).GetHashCode();
    public override string ToString()=>string.Format(CultureInfo.InvariantCulture,"RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})",r,g,b,a);
}

public partial struct Color32 {
    public byte r,g,b,a;
    public Color32(byte r,byte g,byte b,byte a){this.r=r;this.g=g;this.b=b;this.a=a;}
    static byte B(float f)=>(byte)Math.Round(Mathf.Clamp01(f)*255f);
    public static implicit operator Color32(Color c)=>new(B(c.r),B(c.g),B(c.b),B(c.a));
    public static implicit operator Color(Color32 c)=>new(c.r/255f,c.g/255f,c.b/255f,c.a/255f);
    public override string ToString()=>$"RGBA({r}, {g}, {b}, {a})";
}

public static partial class ColorUtility {
    public static bool TryParseHtmlString(string htmlString,out Color color){
        // Only '#' forms with 3, 4, 6 or 8 hex digits are read. Unity also accepts a set of colour
        // names such as red or blue, which give false here.
        color=default;var s=htmlString?.Trim();if(string.IsNullOrEmpty(s)||s[0]!='#')return false;s=s.Substring(1);
        if(s.Length==3||s.Length==4){var t="";foreach(var ch in s)t+=new string(ch,2);s=t;}
        if(s.Length!=6&&s.Length!=8||!uint.TryParse(s,NumberStyles.HexNumber,CultureInfo.InvariantCulture,out var v))return false;
        if(s.Length==6)v=v<<8|0xFF;
        color=new Color32((byte)(v>>24),(byte)(v>>16),(byte)(v>>8),(byte)v);return true;
    }
}

public partial struct Rect : IEquatable<Rect> {
    float m_x,m_y,m_w,m_h;
    public Rect(float x,float y,float width,float height){m_x=x;m_y=y;m_w=width;m_h=height;}
    public Rect(Vector2 position,Vector2 size):this(position.x,position.y,size.x,size.y){}
    public static Rect zero=>default;
    public static Rect MinMaxRect(float xmin,float ymin,float xmax,float ymax)=>new(xmin,ymin,xmax-xmin,ymax-ymin);
    public float x{get=>m_x;set=>m_x=value;}
    public float y{get=>m_y;set=>m_y=value;}
    public float width{get=>m_w;set=>m_w=value;}
    public float height{get=>m_h;set=>m_h=value;}
    public float xMin{get=>m_x;set{var r=xMax;m_x=value;m_w=r-m_x;}}
    public float yMin{get=>m_y;set{var r=yMax;m_y=value;m_h=r-m_y;}}
    public float xMax{get=>m_x+m_w;set=>m_w=value-m_x;}
    public float yMax{get=>m_y+m_h;set=>m_h=value-m_y;}
    public Vector2 position{get=>new(m_x,m_y);set{m_x=value.x;m_y=value.y;}}
    public Vector2 size{get=>new(m_w,m_h);set{m_w=value.x;m_h=value.y;}}
    public Vector2 center{get=>new(m_x+m_w/2f,m_y+m_h/2f);set{m_x=value.x-m_w/2f;m_y=value.y-m_h/2f;}}
    public Vector2 min=>new(xMin,yMin);
    public Vector2 max=>new(xMax,yMax);
    public bool Contains(Vector2 p)=>p.x>=xMin&&p.x<xMax&&p.y>=yMin&&p.y<yMax;
    public bool Contains(Vector3 p)=>Contains((Vector2)p);
    public bool Overlaps(Rect o)=>o.xMax>xMin&&o.xMin<xMax&&o.yMax>yMin&&o.yMin<yMax;
    public static bool operator==(Rect a,Rect b)=>a.m_x==b.m_x&&a.m_y==b.m_y&&a.m_w==b.m_w&&a.m_h==b.m_h;
    public static bool operator!=(Rect a,Rect b)=>!(a==b);
    public bool Equals(Rect o)=>this==o;
    public override bool Equals(object o)=>o is Rect r&&this==r;
    public override int GetHashCode()=>m_x.GetHashCode()^(m_w.GetHashCode()<<2)^(m_y.GetHashCode()>>2)^(m_h.GetHashCode()>>1);
    public override string ToString()=>string.Format(CultureInfo.InvariantCulture,"(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})",m_x,m_y,m_w,m_h);
}

public partial struct Matrix4x4 {
    public float m00,m01,m02,m03,m10,m11,m12,m13,m20,m21,m22,m23,m30,m31,m32,m33;
    public static Matrix4x4 identity=>new(){m00=1,m11=1,m22=1,m33=1};
    public static Matrix4x4 TRS(Vector3 pos,Quaternion q,Vector3 s){
        Vector3 c0=q*new Vector3(s.x,0,0),c1=q*new Vector3(0,s.y,0),c2=q*new Vector3(0,0,s.z);
        return new Matrix4x4{m00=c0.x,m10=c0.y,m20=c0.z,m01=c1.x,m11=c1.y,m21=c1.z,m02=c2.x,m12=c2.y,m22=c2.z,m03=pos.x,m13=pos.y,m23=pos.z,m33=1};
    }
    public static Matrix4x4 operator*(Matrix4x4 a,Matrix4x4 b){
        var r=new Matrix4x4();
        for(int i=0;i<4;i++)for(int j=0;j<4;j++){float s=0;for(int k=0;k<4;k++)s+=a[i,k]*b[k,j];r[i,j]=s;}
        return r;
    }
    public float this[int row,int column]{
        get=>(row*4+column) switch{0=>m00,1=>m01,2=>m02,3=>m03,4=>m10,5=>m11,6=>m12,7=>m13,8=>m20,9=>m21,10=>m22,11=>m23,12=>m30,13=>m31,14=>m32,_=>m33};
        set{switch(row*4+column){case 0:m00=value;break;case 1:m01=value;break;case 2:m02=value;break;case 3:m03=value;break;case 4:m10=value;break;case 5:m11=value;break;case 6:m12=value;break;case 7:m13=value;break;
            case 8:m20=value;break;case 9:m21=value;break;case 10:m22=value;break;case 11:m23=value;break;case 12:m30=value;break;case 13:m31=value;break;case 14:m32=value;break;default:m33=value;break;}}
    }
    public Vector3 MultiplyPoint3x4(Vector3 p)=>new(m00*p.x+m01*p.y+m02*p.z+m03,m10*p.x+m11*p.y+m12*p.z+m13,m20*p.x+m21*p.y+m22*p.z+m23);
}

public partial struct Bounds {
    public Vector3 center,extents;
    public Bounds(Vector3 center,Vector3 size){this.center=center;extents=size*0.5f;}
    public Vector3 size{get=>extents*2;set=>extents=value*0.5f;}
    public Vector3 min=>center-extents;
    public Vector3 max=>center+extents;
    public void SetMinMax(Vector3 mn,Vector3 mx){extents=(mx-mn)*0.5f;center=mn+extents;}
    public void Encapsulate(Vector3 p)=>SetMinMax(Vector3.Min(min,p),Vector3.Max(max,p));
    public void Encapsulate(Bounds b){Encapsulate(b.min);Encapsulate(b.max);}
    public bool Contains(Vector3 p)=>p.x>=min.x&&p.y>=min.y&&p.z>=min.z&&p.x<=max.x&&p.y<=max.y&&p.z<=max.z;
}

public static partial class Mathf {
    public const float PI=(float)Math.PI,Deg2Rad=PI/180f,Rad2Deg=180f/PI,Infinity=float.PositiveInfinity,NegativeInfinity=float.NegativeInfinity;
    public static readonly float Epsilon=float.Epsilon;
    public static float Abs(float f)=>Math.Abs(f);public static int Abs(int v)=>Math.Abs(v);
    public static float Max(float a,float b)=>a>b?a:b;public static int Max(int a,int b)=>a>b?a:b;
    public static float Max(params float[] v){if(v.Length==0)return 0;var m=v[0];foreach(var f in v)if(f>m)m=f;return m;}
    public static int Max(params int[] v){if(v.Length==0)return 0;var m=v[0];foreach(var f in v)if(f>m)m=f;return m;}
    public static float Min(float a,float b)=>a<b?a:b;public static int Min(int a,int b)=>a<b?a:b;
    public static float Min(params float[] v){if(v.Length==0)return 0;var m=v[0];foreach(var f in v)if(f<m)m=f;return m;}
    public static int Min(params int[] v){if(v.Length==0)return 0;var m=v[0];foreach(var f in v)if(f<m)m=f;return m;}
    public static float Clamp(float v,float min,float max)=>v<min?min:v>max?max:v;
    public static int Clamp(int v,int min,int max)=>v<min?min:v>max?max:v;
    public static float Clamp01(float v)=>v<0?0:v>1?1:v;
    public static float Lerp(float a,float b,float t)=>a+(b-a)*Clamp01(t);
    public static float LerpUnclamped(float a,float b,float t)=>a+(b-a)*t;
    public static float MoveTowards(float c,float target,float maxDelta)=>Math.Abs(target-c)<=maxDelta?target:c+Math.Sign(target-c)*maxDelta;
    public static float Sqrt(float f)=>(float)Math.Sqrt(f);
    public static float Pow(float f,float p)=>(float)Math.Pow(f,p);
    public static float Log(float f)=>(float)Math.Log(f);
    public static float Log(float f,float p)=>(float)Math.Log(f,p);
    public static float Sin(float f)=>(float)Math.Sin(f);
    public static float Cos(float f)=>(float)Math.Cos(f);
    public static float Tan(float f)=>(float)Math.Tan(f);
    public static float Floor(float f)=>(float)Math.Floor(f);
    public static float Ceil(float f)=>(float)Math.Ceiling(f);
    public static float Round(float f)=>(float)Math.Round(f);
    public static int FloorToInt(float f)=>(int)Math.Floor(f);
    public static int CeilToInt(float f)=>(int)Math.Ceiling(f);
    public static int RoundToInt(float f)=>(int)Math.Round(f);
}

public static partial class Random {
    /// <summary>
    /// Backed by System.Random, so the numbers drawn after InitState with a given seed differ from
    /// Unity's for that seed.
    /// </summary>
    static System.Random rng=new();
    public static void InitState(int seed)=>rng=new System.Random(seed);
    /// <summary>
    /// Always below 1 here, while Unity's Random.value may also return 1.
    /// </summary>
    public static float value=>(float)rng.NextDouble();
    /// <summary>
    /// NextDouble stays below 1, so max is reached only through float rounding. Unity's float Range
    /// includes max.
    /// </summary>
    public static float Range(float min,float max)=>min+(float)rng.NextDouble()*(max-min);
    public static int Range(int min,int max)=>max>min?rng.Next(min,max):min;
}
}
