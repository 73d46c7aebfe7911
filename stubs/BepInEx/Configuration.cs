// Stand-in for BepInEx.Configuration, not BepInEx: a plug-in's .cfg file and its bound entries.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration {
public partial class ConfigFile {
  readonly Dictionary<(string,string),ConfigEntryBase> entries = [];
  readonly Dictionary<(string,string),string> stored = [];
  readonly BepInPlugin owner;
  public string ConfigFilePath { get; }
  public bool SaveOnConfigSet { get; set; } = true;
  public ConfigFile(string configPath,bool saveOnInit):this(configPath,saveOnInit,null){}
  public ConfigFile(string configPath,bool saveOnInit,BepInPlugin ownerMetadata){owner=ownerMetadata;ConfigFilePath=Path.GetFullPath(configPath);if(File.Exists(ConfigFilePath))Reload();else if(saveOnInit)Save();}
  public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,string description=null){
    if(entries.TryGetValue((section,key),out var old))return (ConfigEntry<T>)old;
    var entry=new ConfigEntry<T>(this,section,key,defaultValue,description);entries[(section,key)]=entry;
    if(stored.TryGetValue((section,key),out var text))try{entry.value=(T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);}catch(Exception){}
    // Every new binding saves the file here, whereas BepInEx saves after a bind only when
    // SaveOnConfigSet is true.
    Save();return entry;
  }
  public void Reload(){
    stored.Clear();string section="";
    foreach(var raw in File.ReadAllLines(ConfigFilePath)){var line=raw.Trim();if(line.Length==0||line[0]=='#')continue;
      if(line[0]=='['&&line.EndsWith("]")){section=line.Substring(1,line.Length-2).Trim();continue;}
      int eq=line.IndexOf('=');if(eq>0)stored[(section,line.Substring(0,eq).Trim())]=line.Substring(eq+1).Trim();}
    foreach(var e in entries)if(stored.TryGetValue(e.Key,out var text))e.Value.SetSerializedValue(text);
  }
  public void Save(){
    foreach(var e in entries)stored[e.Key]=e.Value.GetSerializedValue();
    var text=new StringBuilder();if(owner!=null)text.Append($"## Settings file was created by plugin {owner.Name} v{owner.Version}\n## Plugin GUID: {owner.GUID}\n\n");
    foreach(var group in stored.GroupBy(p=>p.Key.Item1)){text.Append($"[{group.Key}]\n\n");
      foreach(var p in group){if(entries.TryGetValue(p.Key,out var e)){if(!string.IsNullOrEmpty(e.Description))text.Append($"## {e.Description}\n");text.Append($"# Setting type: {e.SettingType.Name}\n# Default value: {e.DefaultValueText}\n");}text.Append($"{p.Key.Item2} = {p.Value}\n\n");}}
    Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));File.WriteAllText(ConfigFilePath,text.ToString());
  }
  internal void Changed(){if(SaveOnConfigSet)Save();}
}
public abstract partial class ConfigEntryBase {
  public ConfigFile ConfigFile { get; } public string Section { get; } public string Key { get; } public string Description { get; } public Type SettingType { get; }
  protected ConfigEntryBase(ConfigFile file,string section,string key,Type type,string description){ConfigFile=file;Section=section;Key=key;SettingType=type;Description=description;}
  public abstract object BoxedValue { get; set; }
  internal abstract string DefaultValueText { get; }
  public string GetSerializedValue()=>TypeDescriptor.GetConverter(SettingType).ConvertToInvariantString(BoxedValue);
  /// <summary>
  /// Text that fails to convert is dropped silently here, whereas BepInEx logs a warning before
  /// ignoring it.
  /// </summary>
  public void SetSerializedValue(string value){try{BoxedValue=TypeDescriptor.GetConverter(SettingType).ConvertFromInvariantString(value);}catch(Exception){}}
}
public sealed partial class ConfigEntry<T> : ConfigEntryBase {
  internal T value;
  public T DefaultValue { get; }
  internal ConfigEntry(ConfigFile file,string section,string key,T defaultValue,string description):base(file,section,key,typeof(T),description){DefaultValue=value=defaultValue;}
  /// <summary>
  /// No SettingChanged event is raised and no acceptable-value range clamps the value here, unlike
  /// BepInEx's ConfigEntry.
  /// </summary>
  public T Value { get => value; set { if(Equals(this.value,value))return; this.value=value; ConfigFile.Changed(); } }
  public override object BoxedValue { get => Value; set => Value = (T)value; }
  internal override string DefaultValueText => TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(DefaultValue);
}
}
