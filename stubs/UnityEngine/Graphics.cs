// Stand-in for UnityEngine, not UnityEngine: textures, sprites, materials, shaders, meshes, renderers and the camera.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
public enum TextureFormat { Alpha8=1, ARGB4444=2, RGB24=3, RGBA32=4, ARGB32=5, RGB565=7, DXT1=10, DXT5=12, BGRA32=14 }
public enum FilterMode { Point, Bilinear, Trilinear }
public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

public partial class Texture : Object {
    internal int w,h;
    public virtual int width{get=>w;set=>w=value;}
    public virtual int height{get=>h;set=>h=value;}
    public FilterMode filterMode{get;set;}=FilterMode.Bilinear;
    public TextureWrapMode wrapMode{get;set;}
}

public sealed partial class Texture2D : Texture {
    internal Color32[] pixels;
    public TextureFormat format{get;private set;}
    public Texture2D(int width,int height):this(width,height,TextureFormat.RGBA32,true){}
    public Texture2D(int width,int height,TextureFormat textureFormat,bool mipChain){Resize(width,height);format=textureFormat;}
    public Texture2D(int width,int height,TextureFormat textureFormat,bool mipChain,bool linear):this(width,height,textureFormat,mipChain){}
    internal void Resize(int width,int height){w=width;h=height;pixels=new Color32[Math.Max(0,width*height)];}
    static Texture2D white;
    public static Texture2D whiteTexture{get{if(!white){white=new Texture2D(4,4){objName="UnityWhite"};for(int i=0;i<16;i++)white.pixels[i]=new Color32(255,255,255,255);}return white;}}
    int Index(int x,int y){x=wrapMode==TextureWrapMode.Repeat?(x%w+w)%w:Mathf.Clamp(x,0,w-1);y=wrapMode==TextureWrapMode.Repeat?(y%h+h)%h:Mathf.Clamp(y,0,h-1);return y*w+x;}
    public Color GetPixel(int x,int y)=>w*h==0?default:pixels[Index(x,y)];
    public void SetPixel(int x,int y,Color color){if(x>=0&&y>=0&&x<w&&y<h)pixels[y*w+x]=color;}
    public Color[] GetPixels()=>pixels.Select(p=>(Color)p).ToArray();
    public Color32[] GetPixels32()=>(Color32[])pixels.Clone();
    public void SetPixels(Color[] colors){Check(colors.Length);for(int i=0;i<colors.Length;i++)pixels[i]=colors[i];}
    public void SetPixels(int x,int y,int blockWidth,int blockHeight,Color[] colors){for(int j=0;j<blockHeight;j++)for(int i=0;i<blockWidth;i++)SetPixel(x+i,y+j,colors[j*blockWidth+i]);}
    public void SetPixels32(Color32[] colors){Check(colors.Length);colors.CopyTo(pixels,0);}
    void Check(int n){if(n!=pixels.Length)throw new ArgumentException("Array size must be at least width*height");}
    /// <summary>
    /// Does nothing here, and neither do the two overloads below, whose flags are ignored. In
    /// Unity, Apply uploads the changed pixels to the GPU.
    /// </summary>
    public void Apply(){}
    public void Apply(bool updateMipmaps){}
    public void Apply(bool updateMipmaps,bool makeNoLongerReadable){}
}

public sealed partial class Sprite : Object {
    public Texture2D texture{get;private set;}
    public Rect rect{get;private set;}
    public Vector2 pivot{get;private set;}
    public static Sprite Create(Texture2D texture,Rect rect,Vector2 pivot)=>new(){texture=texture,rect=rect,pivot=new Vector2(pivot.x*rect.width,pivot.y*rect.height)};
    /// <summary>
    /// pixelsPerUnit is dropped here, whereas Unity uses it to size the sprite in world units.
    /// </summary>
    public static Sprite Create(Texture2D texture,Rect rect,Vector2 pivot,float pixelsPerUnit)=>Create(texture,rect,pivot);
}

public sealed partial class Shader : Object {
    // The stand-in's shaders carry the property names a material of theirs answers HasProperty for.
    internal readonly HashSet<string> properties=new();
    internal Shader(string name,params string[] props){objName=name;properties.UnionWith(props);}
}

public partial class Material : Object {
    internal readonly Dictionary<string,object> values=new();
    public Shader shader{get;set;}
    public Material(Shader shader){this.shader=shader;}
    public Material(Material source){shader=source.shader;foreach(var kv in source.values)values[kv.Key]=kv.Value;objName=source.objName;}
    public bool HasProperty(string name)=>shader!=null&&shader.properties.Contains(name);
    public Color color{get=>GetColor("_Color");set=>SetColor("_Color",value);}
    public Texture mainTexture{get=>GetTexture("_MainTex");set=>SetTexture("_MainTex",value);}
    public void SetColor(string name,Color value)=>values[name]=value;
    public void SetFloat(string name,float value)=>values[name]=value;
    public void SetTexture(string name,Texture value)=>values[name]=value;
    public Color GetColor(string name)=>values.TryGetValue(name,out var v)&&v is Color c?c:default;
    public Texture GetTexture(string name)=>values.TryGetValue(name,out var v)?v as Texture:null;
}

public sealed partial class MaterialPropertyBlock {
    internal readonly Dictionary<string,object> values=new();
    public void SetColor(string name,Color value)=>values[name]=value;
    public void SetFloat(string name,float value)=>values[name]=value;
    public void SetTexture(string name,Texture value)=>values[name]=value;
    public Color GetColor(string name)=>values.TryGetValue(name,out var v)&&v is Color c?c:default;
}

public sealed partial class Mesh : Object {
    public Vector3[] vertices{get;set;}=new Vector3[0];
    public Vector3[] normals{get;set;}=new Vector3[0];
    public Vector2[] uv{get;set;}=new Vector2[0];
    public int[] triangles{get;set;}=new int[0];
    public Bounds bounds{get;set;}
    public int vertexCount=>vertices.Length;
    public void RecalculateBounds(){if(vertices.Length==0){bounds=default;return;}var b=new Bounds(vertices[0],Vector3.zero);foreach(var v in vertices)b.Encapsulate(v);bounds=b;}
}

public partial class Renderer : Component {
    internal MaterialPropertyBlock block=new();
    public bool enabled{get;set;}=true;
    public bool forceRenderingOff{get;set;}
    public Material[] sharedMaterials{get;set;}=new Material[0];
    public Material sharedMaterial{get=>sharedMaterials.Length>0?sharedMaterials[0]:null;set{if(sharedMaterials.Length==0)sharedMaterials=new Material[1];sharedMaterials[0]=value;}}
    bool instanced;
    public Material material{get{if(!instanced&&sharedMaterial!=null){sharedMaterial=new Material(sharedMaterial){objName=sharedMaterial.objName+" (Instance)"};instanced=true;}return sharedMaterial;}set{sharedMaterial=value;instanced=true;}}
    /// <summary>
    /// Returns the shared array itself. Unity's materials getter instead gives this renderer its
    /// own copies, as the material getter above does for one material.
    /// </summary>
    public Material[] materials{get=>sharedMaterials;set=>sharedMaterials=value;}
    public void SetPropertyBlock(MaterialPropertyBlock properties){block=new MaterialPropertyBlock();foreach(var kv in properties.values)block.values[kv.Key]=kv.Value;}
    public void GetPropertyBlock(MaterialPropertyBlock dest){dest.values.Clear();foreach(var kv in block.values)dest.values[kv.Key]=kv.Value;}
    /// <summary>
    /// The box is centred on the transform's position and scaled only by lossyScale, ignoring
    /// rotation and the mesh's own centre. A renderer without a MeshFilter gets zero size. Unity's
    /// bounds is the world-space box around the rendered geometry.
    /// </summary>
    public Bounds bounds=>new(transform.position,Vector3.Scale(GetComponent<MeshFilter>()?.sharedMesh?.bounds.size??Vector3.zero,transform.lossyScale));
}
public partial class MeshRenderer : Renderer {}
public partial class SpriteRenderer : Renderer {
    public Sprite sprite{get;set;}
    public Color color{get;set;}=Color.white;
}
public partial class MeshFilter : Component {
    public Mesh sharedMesh{get;set;}
    /// <summary>
    /// Reads and writes the shared mesh itself. In Unity, the first read of mesh gives the filter
    /// its own copy of the shared mesh.
    /// </summary>
    public Mesh mesh{get=>sharedMesh;set=>sharedMesh=value;}
}
public partial class LineRenderer : Renderer {
    Vector3[] points=new Vector3[0];
    public bool useWorldSpace{get;set;}=true;
    public bool loop{get;set;}
    public int positionCount{get=>points.Length;set{var p=points;Array.Resize(ref p,value);points=p;}}
    public float startWidth{get;set;}=1;
    public float endWidth{get;set;}=1;
    public Color startColor{get;set;}=Color.white;
    public Color endColor{get;set;}=Color.white;
    public void SetPosition(int index,Vector3 position)=>points[index]=position;
}

public partial class Camera : Behaviour {
    public float fieldOfView{get;set;}=60;
    public Rect rect{get;set;}=new(0,0,1,1);
    public Rect pixelRect=>new(rect.x*Screen.width,rect.y*Screen.height,rect.width*Screen.width,rect.height*Screen.height);
    // The enabled camera of an active object tagged MainCamera, like Unity.
    public static Camera main=>Engine.objects.Where(g=>!g.destroyed&&g.activeInHierarchy&&g.tag=="MainCamera").Select(g=>g.GetComponent<Camera>()).FirstOrDefault(c=>c&&c.enabled);
    public Vector3 WorldToScreenPoint(Vector3 p){
        var d=Quaternion.Inverse(transform.rotation)*(p-transform.position);var pr=pixelRect;
        var f=pr.height/2/Mathf.Tan(fieldOfView*Mathf.Deg2Rad/2);var z=Math.Abs(d.z)<1e-6f?1e-6f:d.z;
        return new Vector3(pr.x+pr.width/2+d.x/z*f,pr.y+pr.height/2+d.y/z*f,d.z);
    }
}
}
