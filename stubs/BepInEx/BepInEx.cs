// Stand-in for BepInEx, not BepInEx: the plug-in base class (its Config file and Logger), plug-in attributes, paths and log sources.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
public abstract partial class BaseUnityPlugin : MonoBehaviour {
  public ConfigFile Config { get; }
  protected ManualLogSource Logger { get; }
  protected BaseUnityPlugin(){
    // A plug-in class without BepInPlugin falls back to its type name here, whereas BepInEx's
    // constructor throws.
    var meta=GetType().GetCustomAttribute<BepInPlugin>();
    Logger=new ManualLogSource(meta?.Name??GetType().Name);
    Config=new ConfigFile(Path.Combine(Paths.ConfigPath,(meta?.GUID??GetType().FullName)+".cfg"),false,meta);
  }
}
[AttributeUsage(AttributeTargets.Class)]
public partial class BepInPlugin : Attribute {
  public string GUID { get; } public string Name { get; } public Version Version { get; }
  public BepInPlugin(string GUID,string Name,string Version){this.GUID=GUID;this.Name=Name;this.Version=new Version(Version);}
}
[AttributeUsage(AttributeTargets.Class,AllowMultiple=true)]
public partial class BepInDependency : Attribute {
  [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
  public string DependencyGUID { get; } public DependencyFlags Flags { get; }
  public BepInDependency(string DependencyGUID,DependencyFlags Flags=DependencyFlags.HardDependency){this.DependencyGUID=DependencyGUID;this.Flags=Flags;}
}
public static partial class Paths {
  public static string BepInExRootPath => Path.GetFullPath("BepInEx");
  public static string ConfigPath => Path.Combine(BepInExRootPath,"config");
}
}
namespace BepInEx.Logging {
public partial class ManualLogSource {
  public string SourceName { get; }
  public ManualLogSource(string sourceName){SourceName=sourceName;}
  /// <summary>
  /// Messages are written straight to the console here; BepInEx raises a log event for its
  /// listeners instead.
  /// </summary>
  void Log(string level,object data)=>Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
  public void LogError(object data)=>Log("Error",data);
  public void LogWarning(object data)=>Log("Warning",data);
  public void LogInfo(object data)=>Log("Info",data);
}
}
