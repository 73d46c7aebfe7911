// Stand-in for MonoMod's IL patching, not MonoMod: the code that ILHooks emitted at a stand-in method's entry, run by that method on its own arguments.
using System;
using System.Collections.Generic;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;

namespace StandIn;

internal static partial class EntryFilters {
  static readonly Dictionary<string,ModuleDefinition> modules = [];
  static readonly List<(ILHook hook,ILContext il)> filters = [];
  internal static MethodDefinition Definition(MethodBase method){
    var path=method.Module.Assembly.Location;
    if(!modules.TryGetValue(path,out var module))modules[path]=module=ModuleDefinition.ReadModule(path,new ReaderParameters{ReadingMode=ReadingMode.Immediate,InMemory=true});
    return module.LookupToken(method.MetadataToken) as MethodDefinition??throw new MissingMethodException(method.DeclaringType?.FullName,method.Name);
  }
  internal static void Add(ILHook hook,ILContext il)=>filters.Add((hook,il));
  internal static void Remove(ILHook hook)=>filters.RemoveAll(f=>f.hook==hook);
  internal static void Reset()=>filters.Clear();
  static bool Same(MethodBase a,MethodBase b)=>a.MetadataToken==b.MetadataToken&&a.Module==b.Module;
  internal static uint Apply(MethodBase target,object self,uint amount){var args=new object[]{self,amount};Run(target,args);return (uint)args[1];}
  // A later hook's entry code runs before an earlier one's, as each is inserted ahead of the body it was given.
  internal static void Run(MethodBase target,object[] args){
    for(int i=filters.Count-1;i>=0;i--){if(!Same(filters[i].hook.Method,target))continue;var stack=new Stack<object>();
      foreach(var (op,operand) in filters[i].il.emitted){
        if(op==OpCodes.Ldarg_0)stack.Push(args[0]);else if(op==OpCodes.Ldarg_1)stack.Push(args[1]);else if(op==OpCodes.Ldarg_2)stack.Push(args[2]);else if(op==OpCodes.Ldarg_3)stack.Push(args[3]);
        else if((op==OpCodes.Ldarg||op==OpCodes.Ldarg_S)&&operand is ParameterDefinition load)stack.Push(args[load.Sequence]);
        else if((op==OpCodes.Starg||op==OpCodes.Starg_S)&&operand is ParameterDefinition store)args[store.Sequence]=stack.Pop();
        else if(op==OpCodes.Call&&operand is Delegate d){var invoke=d.GetType().GetMethod("Invoke");var ps=new object[invoke.GetParameters().Length];for(int k=ps.Length-1;k>=0;k--)ps[k]=stack.Pop();var r=d.DynamicInvoke(ps);if(invoke.ReturnType!=typeof(void))stack.Push(r);}
        else throw new NotSupportedException("IL at a stand-in method's entry: "+op);
      }}
  }
}
