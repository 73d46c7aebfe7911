// Stand-in for UnityEngine, not UnityEngine: Time, Input, KeyCode, Debug, Application, Screen, Cursor, LayerMask and attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
public enum KeyCode { None=0,Backspace=8,Delete=127,Tab=9,Clear=12,Return=13,Pause=19,Escape=27,Space=32,Keypad0=256,Keypad1,Keypad2,Keypad3,Keypad4,Keypad5,Keypad6,Keypad7,Keypad8,Keypad9,KeypadPeriod,KeypadDivide,KeypadMultiply,KeypadMinus,KeypadPlus,KeypadEnter,KeypadEquals,UpArrow,DownArrow,RightArrow,LeftArrow,Insert,Home,End,PageUp,PageDown,F1,F2,F3,F4,F5,F6,F7,F8,F9,F10,F11,F12,Alpha0=48,Alpha1,Alpha2,Alpha3,Alpha4,Alpha5,Alpha6,Alpha7,Alpha8,Alpha9,Comma=44,Minus,Period,Slash,Semicolon=59,Equals=61,LeftBracket=91,Backslash,RightBracket,BackQuote=96,A=97,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z,RightShift=303,LeftShift,RightControl,LeftControl,RightAlt,LeftAlt,Mouse0=323,Mouse1,Mouse2,Mouse3,Mouse4,Mouse5,Mouse6 }
public enum CursorLockMode { None, Locked, Confined }

// Advanced by StandIn.Game.Frame: 1/60 s per frame (scaled by timeScale), FixedUpdate steps of fixedDeltaTime.
public static partial class Time {
    internal static double now,unscaledNow,fixedNow;internal static float delta;internal static bool inFixed;
    public static float time=>(float)(inFixed?fixedNow:now);
    public static float unscaledTime=>(float)unscaledNow;
    public static float deltaTime=>inFixed?fixedDeltaTime:delta;
    /// <summary>
    /// Defaults to 1/60 s here, while Unity's default fixed timestep is 0.02 s.
    /// </summary>
    public static float fixedDeltaTime{get;set;}=1/60f;
    public static float fixedTime=>(float)fixedNow;
    public static int frameCount{get;internal set;}
    public static float timeScale{get;set;}=1;
}

// Fed by StandIn.Game's input calls for the next frame.
public static partial class Input {
    internal static readonly HashSet<KeyCode> held=new(),down=new(),up=new();
    public static Vector3 mousePosition{get;internal set;}
    public static bool GetKey(KeyCode key)=>held.Contains(key);
    public static bool GetKeyDown(KeyCode key)=>down.Contains(key);
    public static bool GetKeyUp(KeyCode key)=>up.Contains(key);
    public static bool GetMouseButton(int button)=>held.Contains(KeyCode.Mouse0+button);
    public static bool GetMouseButtonDown(int button)=>down.Contains(KeyCode.Mouse0+button);
}

public static partial class Debug {
    public static void Log(object message)=>Console.WriteLine(message);
    /// <summary>
    /// The context object is ignored. Messages go to standard output with a prefix, not to Unity's
    /// console.
    /// </summary>
    public static void Log(object message,Object context)=>Log(message);
    public static void LogWarning(object message)=>Console.WriteLine("Warning: "+message);
    public static void LogWarning(object message,Object context)=>LogWarning(message);
    public static void LogError(object message)=>Console.WriteLine("Error: "+message);
    public static void LogError(object message,Object context)=>LogError(message);
    public static void LogException(Exception exception)=>Console.WriteLine("Exception: "+exception);
    public static void LogException(Exception exception,Object context)=>LogException(exception);
}

public static partial class Application {
    public static bool isFocused{get;internal set;}=true;
    public static bool isBatchMode{get;internal set;}
    /// <summary>
    /// A StandInData folder under the working directory, created on every read, in place of Unity's
    /// per-user platform folder.
    /// </summary>
    public static string persistentDataPath{get{var p=Path.Combine(Directory.GetCurrentDirectory(),"StandInData");Directory.CreateDirectory(p);return p;}}
}

public static partial class Screen {
    public static int width{get;internal set;}=1920;
    public static int height{get;internal set;}=1080;
}

public static partial class Cursor {
    public static CursorLockMode lockState{get;set;}
    public static bool visible{get;set;}=true;
}

public partial struct LayerMask {
    int mask;
    public int value{get=>mask;set=>mask=value;}
    public static implicit operator int(LayerMask m)=>m.mask;
    public static implicit operator LayerMask(int v)=>new(){mask=v};
}

[AttributeUsage(AttributeTargets.Field)] public sealed partial class SerializeField : Attribute {}
[AttributeUsage(AttributeTargets.Field)] public sealed partial class HideInInspector : Attribute {}
[AttributeUsage(AttributeTargets.Class,AllowMultiple=true)] public sealed partial class RequireComponent : Attribute { public RequireComponent(Type type){} }
[AttributeUsage(AttributeTargets.Class)] public sealed partial class DisallowMultipleComponent : Attribute {}
}
