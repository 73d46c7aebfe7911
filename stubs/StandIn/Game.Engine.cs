// Stand-in for the Unity player loop, not Unity: StandIn.Game's frames, input for the next frame, and the record of what OnGUI drew.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StandIn {
// What the last OnGUI Repaint pass drew, in screen pixels (top-left origin).
public sealed partial class Drawn {
    public sealed partial class Text { public readonly string Value;public readonly Rect Rect;public readonly int FontSize;public readonly Color Color;public readonly bool Clipped,Field;
        internal Text(string value,Rect rect,int fontSize,Color color,bool clipped,bool field){Value=value;Rect=rect;FontSize=fontSize;Color=color;Clipped=clipped;Field=field;}
        public Vector2 Center=>Rect.center;public override string ToString()=>$"\"{Value}\" {Rect}{(Clipped?" clipped":"")}"; }
    public sealed partial class Fill { public readonly Rect Rect;public readonly Color Color;public readonly bool Clipped;
        internal Fill(Rect rect,Color color,bool clipped){Rect=rect;Color=color;Clipped=clipped;} public Vector2 Center=>Rect.center; }
    public sealed partial class Picture { public readonly Rect Rect;public readonly Texture Texture;public readonly Rect TexCoords;public readonly Color Color;public readonly bool Clipped;
        internal Picture(Rect rect,Texture texture,Rect texCoords,Color color,bool clipped){Rect=rect;Texture=texture;TexCoords=texCoords;Color=color;Clipped=clipped;} public Vector2 Center=>Rect.center; }
    public readonly List<Text> Texts=new();
    public readonly List<Fill> Fills=new();
    public readonly List<Picture> Textures=new();
    public Text Find(string part)=>Texts.FirstOrDefault(t=>!t.Clipped&&t.Value.Contains(part));
}

public static partial class Game {
    // Set by the UNet stand-in: delivers queued network messages once per frame.
    internal static System.Action NetworkDeliver;
    internal static Drawn drawing;
    public static Drawn Screen{get;private set;}=new();
    static readonly List<UnityEngine.Event> queued=new();
    static readonly HashSet<KeyCode> press=new(),release=new(),tapped=new();

    public static void Frame(int n=1){for(int i=0;i<n;i++)OneFrame();}
    static void OneFrame(){
        Input.down.Clear();Input.up.Clear();
        foreach(var k in release){Input.held.Remove(k);Input.up.Add(k);}
        foreach(var k in press){Input.held.Add(k);Input.down.Add(k);}
        // A tapped key is down for one frame and released at the start of the next. For example,
        // Key(Escape) makes GetKeyDown true in the next Frame and GetKeyUp true in the one after.
        release.Clear();press.Clear();release.UnionWith(tapped);tapped.Clear();
        var events=queued.ToList();queued.Clear();
        const double step=1/60.0;
        // Each frame is exactly 1/60 s of unscaled time, and game time moves by that times
        // timeScale. Unity measures the real time between frames.
        Time.frameCount++;Time.unscaledNow+=step;Time.delta=(float)(step*Time.timeScale);Time.now+=step*Time.timeScale;
        Starts();
        while(Time.fixedNow+Time.fixedDeltaTime<=Time.now+1e-7){Time.fixedNow+=Time.fixedDeltaTime;Time.inFixed=true;try{Send("FixedUpdate");}finally{Time.inFixed=false;}}
        Starts();Send("Update");
        Coroutine.Tick();
        Send("LateUpdate");
        var gui=Behaviours().Where(b=>Engine.Message(b.GetType(),"OnGUI")!=null).ToList();
        // One Layout event comes before all the queued events, whereas Unity sends a Layout event
        // ahead of each one.
        Pass(gui,new UnityEngine.Event{type=EventType.Layout});
        foreach(var e in events)Pass(gui,e);
        drawing=new Drawn();Pass(gui,new UnityEngine.Event{type=EventType.Repaint});Screen=drawing;drawing=null;
        UnityEngine.Event.current=null;
        NetworkDeliver?.Invoke();
        Engine.DestroyPending();
    }
    static IEnumerable<MonoBehaviour> Behaviours()=>Engine.objects.ToArray().Where(g=>!g.destroyed&&g.activeInHierarchy).SelectMany(g=>g.components.OfType<MonoBehaviour>().ToArray());
    static bool Live(MonoBehaviour b)=>!b.destroyed&&b.enabledSelf&&b.gameObject.activeInHierarchy;
    static void Starts(){foreach(var b in Behaviours())if(!b.started&&Live(b)){b.started=true;Engine.Send(b,"Start");}}
    static void Send(string message){foreach(var b in Behaviours()){var m=Engine.Message(b.GetType(),message);if(m!=null&&b.started&&Live(b))Engine.Call(b,m);}}
    static void Pass(List<MonoBehaviour> gui,UnityEngine.Event e){
        e.mousePosition=new Vector2(Input.mousePosition.x,UnityEngine.Screen.height-Input.mousePosition.y);
        foreach(var b in gui)if(Live(b)){UnityEngine.Event.current=e;GUI.Reset();Engine.Send(b,"OnGUI");}
    }

    // Input, applied at the start of the next Frame. Coordinates are GUI ones: top-left origin, y down.
    public static void MouseAt(float x,float y)=>Input.mousePosition=new Vector3(x,UnityEngine.Screen.height-y,0);
    public static void Click(float x,float y,int button=0){
        MouseAt(x,y);Tap(KeyCode.Mouse0+button);
        queued.Add(new UnityEngine.Event{type=EventType.MouseDown,button=button});queued.Add(new UnityEngine.Event{type=EventType.MouseUp,button=button});
    }
    public static void Key(KeyCode key,char character='\0'){Tap(key);queued.Add(new UnityEngine.Event{type=EventType.KeyDown,keyCode=key,character=character});}
    public static void Hold(KeyCode key,bool down){if(down){press.Add(key);release.Remove(key);}else{release.Add(key);press.Remove(key);}}
    public static void Type(string text){foreach(var ch in text)queued.Add(new UnityEngine.Event{type=EventType.KeyDown,character=ch});}
    public static void Wheel(float deltaY)=>queued.Add(new UnityEngine.Event{type=EventType.ScrollWheel,delta=new Vector2(0,deltaY)});
    static void Tap(KeyCode k){press.Add(k);tapped.Add(k);}
}
}
