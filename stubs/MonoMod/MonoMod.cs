// Stand-in for MonoMod (MonoMod.Cil, MonoMod.RuntimeDetour), not MonoMod: an ILHook runs its manipulator on the target read with Mono.Cecil; what the cursor emits is applied at the target's entry by StandIn.EntryFilters.
using System;
using System.Collections.Generic;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MonoMod.Cil {
public partial class ILContext {
  public delegate void Manipulator(ILContext il);
  public MethodDefinition Method { get; }
  internal readonly List<(OpCode opCode,object operand)> emitted = [];
  public ILContext(MethodDefinition method){Method=method;}
  public void Invoke(Manipulator manip)=>manip(this);
}
public partial class ILCursor {
  public ILContext Context { get; }
  public int Index { get; set; }
  public ILCursor(ILContext context){Context=context;}
  ILCursor Add(OpCode opCode,object operand){Context.emitted.Insert(Index++,(opCode,operand));return this;}
  public ILCursor Emit(OpCode opcode)=>Add(opcode,null);
  public ILCursor Emit(OpCode opcode,ParameterDefinition parameter)=>Add(opcode,parameter);
  /// <summary>
  /// The delegate object is kept as the call operand itself, whereas MonoMod emits IL that fetches
  /// and invokes it.
  /// </summary>
  public ILCursor EmitDelegate<T>(T cb) where T:Delegate=>Add(OpCodes.Call,cb);
}
}
namespace MonoMod.RuntimeDetour {
using MonoMod.Cil;
public partial class ILHook : IDisposable {
  public MethodBase Method { get; }
  public ILContext.Manipulator Manipulator { get; }
  public bool IsApplied { get; private set; }
  public ILHook(MethodBase from,ILContext.Manipulator manipulator){Method=from;Manipulator=manipulator;Apply();}
  public void Apply(){if(IsApplied)return;var il=new ILContext(StandIn.EntryFilters.Definition(Method));Manipulator(il);StandIn.EntryFilters.Add(this,il);IsApplied=true;}
  public void Undo(){StandIn.EntryFilters.Remove(this);IsApplied=false;}
  public void Dispose()=>Undo();
}
}
