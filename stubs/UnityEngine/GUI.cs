// Stand-in for UnityEngine, not UnityEngine: IMGUI (GUI, GUIStyle, Event) drawing into StandIn.Game.Screen instead of pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine {
public enum EventType { MouseDown=0, MouseUp=1, MouseMove=2, MouseDrag=3, KeyDown=4, KeyUp=5, ScrollWheel=6, Repaint=7, Layout=8, Ignore=11, Used=12 }
public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

public sealed partial class Event {
    public EventType type{get;set;}
    public int button{get;set;}
    public KeyCode keyCode{get;set;}
    public char character{get;set;}
    public Vector2 delta{get;set;}
    public Vector2 mousePosition{get;set;}
    public static Event current{get;set;}
    public void Use(){if(type!=EventType.Repaint&&type!=EventType.Layout)type=EventType.Used;}
}

public partial class GUIContent {
    public string text{get;set;}
    public Texture image{get;set;}
    public GUIContent(){}
    public GUIContent(string text){this.text=text;}
    public static GUIContent none=>new("");
}

public partial class GUIStyleState {
    public Color textColor{get;set;}=Color.black;
    public Texture2D background{get;set;}
    internal GUIStyleState Copy()=>(GUIStyleState)MemberwiseClone();
}

public partial class GUIStyle {
    public GUIStyleState normal{get;set;}=new();
    public GUIStyleState hover{get;set;}=new();
    public GUIStyleState active{get;set;}=new();
    public GUIStyleState focused{get;set;}=new();
    public GUIStyleState onNormal{get;set;}=new();
    public GUIStyleState onHover{get;set;}=new();
    public GUIStyleState onActive{get;set;}=new();
    public GUIStyleState onFocused{get;set;}=new();
    public int fontSize{get;set;}
    public TextAnchor alignment{get;set;}
    public bool wordWrap{get;set;}
    public bool richText{get;set;}
    public FontStyle fontStyle{get;set;}
    public string name{get;set;}="";
    public GUIStyle(){}
    public GUIStyle(GUIStyle other){
        fontSize=other.fontSize;alignment=other.alignment;wordWrap=other.wordWrap;richText=other.richText;fontStyle=other.fontStyle;name=other.name;
        normal=other.normal.Copy();hover=other.hover.Copy();active=other.active.Copy();focused=other.focused.Copy();
        onNormal=other.onNormal.Copy();onHover=other.onHover.Copy();onActive=other.onActive.Copy();onFocused=other.onFocused.Copy();
    }
    public static GUIStyle none=>new();
    // A fixed-width estimate: a character is .56 of the font size wide, a line 1.25 of it high.
    internal int Size=>fontSize>0?fontSize:13;
    public Vector2 CalcSize(GUIContent content){var lines=(content?.text??"").Split('\n');int w=0;foreach(var l in lines)w=Math.Max(w,l.Length);return new Vector2(Mathf.Ceil(w*Size*.56f),Mathf.Ceil(lines.Length*Size*1.25f));}
    public float CalcHeight(GUIContent content,float width){
        int fits=Math.Max(1,(int)(width/(Size*.56f))),lines=0;
        foreach(var l in (content?.text??"").Split('\n'))lines+=wordWrap?Math.Max(1,(l.Length+fits-1)/fits):1;
        return Mathf.Ceil(lines*Size*1.25f);
    }
}

public sealed partial class GUISkin : ScriptableObject {
    public GUIStyle label{get;set;}=new(){wordWrap=true};
    public GUIStyle button{get;set;}=new(){alignment=TextAnchor.MiddleCenter};
    public GUIStyle box{get;set;}=new(){alignment=TextAnchor.UpperCenter};
    public GUIStyle textField{get;set;}=new();
}

public static partial class GUI {
    static GUISkin defaultSkin;
    public static GUISkin skin{get=>defaultSkin??=CreateSkin();set=>defaultSkin=value;}
    static GUISkin CreateSkin(){var s=ScriptableObject.CreateInstance<GUISkin>();foreach(var st in new[]{s.label,s.button,s.box,s.textField})st.normal.textColor=new Color(.9f,.9f,.9f);return s;}
    public static Color color{get;set;}=Color.white;
    /// <summary>
    /// Stored only: TextField still edits and nothing is dimmed when false, while Unity greys out
    /// disabled controls and ignores their input.
    /// </summary>
    public static bool enabled{get;set;}=true;
    public static bool changed{get;set;}
    public static Matrix4x4 matrix{get;set;}=Matrix4x4.identity;
    // Group stack: offset of the current group and its clip, both in GUI coordinates before the matrix.
    static readonly Stack<(Vector2 offset,Rect clip)> groups=new();
    static Vector2 offset;static Rect clip=new(-1e6f,-1e6f,2e6f,2e6f);
    internal static void Reset(){color=Color.white;enabled=true;changed=false;matrix=Matrix4x4.identity;groups.Clear();offset=Vector2.zero;clip=new(-1e6f,-1e6f,2e6f,2e6f);}
    public static void BeginGroup(Rect position){groups.Push((offset,clip));var r=new Rect(position.position+offset,position.size);clip=Rect.MinMaxRect(Math.Max(clip.xMin,r.xMin),Math.Max(clip.yMin,r.yMin),Math.Min(clip.xMax,r.xMax),Math.Min(clip.yMax,r.yMax));offset=r.position;}
    public static void EndGroup(){if(groups.Count>0)(offset,clip)=groups.Pop();}
    static bool Painting=>Event.current?.type==EventType.Repaint&&StandIn.Game.drawing!=null;
    // The rect in screen pixels after the groups and GUI.matrix, and whether its centre falls outside the group clip.
    static (Rect,bool) Place(Rect r){
        var g=new Rect(r.position+offset,r.size);var m=matrix;
        var a=m.MultiplyPoint3x4(new Vector3(g.xMin,g.yMin));var b=m.MultiplyPoint3x4(new Vector3(g.xMax,g.yMax));
        // Unity clips the drawn pixels at the group's edge, but here a whole element is only
        // flagged, by where its centre lies.
        return (Rect.MinMaxRect(Math.Min(a.x,b.x),Math.Min(a.y,b.y),Math.Max(a.x,b.x),Math.Max(a.y,b.y)),!clip.Contains(g.center));
    }
    static void Text(Rect position,string text,GUIStyle style,bool field){
        if(!Painting)return;var (r,c)=Place(position);style??=skin.label;
        StandIn.Game.drawing.Texts.Add(new StandIn.Drawn.Text(text??"",r,style.Size,style.normal.textColor*color,c,field));
    }
    public static void Label(Rect position,string text)=>Text(position,text,skin.label,false);
    public static void Label(Rect position,string text,GUIStyle style)=>Text(position,text,style,false);
    public static void Label(Rect position,GUIContent content,GUIStyle style)=>Text(position,content?.text,style,false);
    /// <summary>
    /// A box here is a plain fill in GUI.color with its text in skin.box, where Unity draws
    /// skin.box's background image.
    /// </summary>
    public static void Box(Rect position,string text){DrawTexture(position,Texture2D.whiteTexture);if(!string.IsNullOrEmpty(text))Text(position,text,skin.box,false);}
    public static void DrawTexture(Rect position,Texture image)=>DrawTexture(position,image,ScaleMode.StretchToFill,true);
    public static void DrawTexture(Rect position,Texture image,ScaleMode scaleMode)=>DrawTexture(position,image,scaleMode,true);
    public static void DrawTexture(Rect position,Texture image,ScaleMode scaleMode,bool alphaBlend)=>DrawTexture(position,image,scaleMode,alphaBlend,0);
    /// <summary>
    /// scaleMode, alphaBlend and imageAspect are ignored. The whole texture always stretches over
    /// the rect, where Unity keeps the aspect for ScaleToFit and crops for ScaleAndCrop.
    /// </summary>
    public static void DrawTexture(Rect position,Texture image,ScaleMode scaleMode,bool alphaBlend,float imageAspect)=>Picture(position,image,new Rect(0,0,1,1));
    public static void DrawTextureWithTexCoords(Rect position,Texture image,Rect texCoords)=>Picture(position,image,texCoords);
    public static void DrawTextureWithTexCoords(Rect position,Texture image,Rect texCoords,bool alphaBlend)=>Picture(position,image,texCoords);
    static void Picture(Rect position,Texture image,Rect uv){
        if(!Painting||!image)return;var (r,c)=Place(position);var d=StandIn.Game.drawing;
        if(image==Texture2D.whiteTexture)d.Fills.Add(new StandIn.Drawn.Fill(r,color,c));
        else d.Textures.Add(new StandIn.Drawn.Picture(r,image,uv,color,c));
    }
    // Typed printable characters (up to maxLength) and Backspace edit the text; Return is left for the caller.
    public static string TextField(Rect position,string text)=>TextField(position,text,-1,skin.textField);
    public static string TextField(Rect position,string text,int maxLength)=>TextField(position,text,maxLength,skin.textField);
    public static string TextField(Rect position,string text,GUIStyle style)=>TextField(position,text,-1,style);
    public static string TextField(Rect position,string text,int maxLength,GUIStyle style){
        text??="";var e=Event.current;
        // Every text field drawn takes the key event, with no keyboard focus or caret, so typing
        // always edits at the end. In Unity only the focused field edits.
        if(e!=null&&e.type==EventType.KeyDown){
            if(e.keyCode==KeyCode.Backspace){if(text.Length>0)text=text.Substring(0,text.Length-1);changed=true;e.Use();}
            else if(e.character>=' '&&e.character!=127&&e.keyCode!=KeyCode.Return&&e.keyCode!=KeyCode.KeypadEnter){if(maxLength<0||text.Length<maxLength)text+=e.character;changed=true;e.Use();}
        }
        Text(position,text,style,true);
        return text;
    }
}
}
