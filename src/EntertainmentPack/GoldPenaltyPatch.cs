/*
 * Inserts a call to filter at a method's start, passing the instance and the first argument. The
 * result is stored into the method's only uint parameter, so later code sees the filtered amount.
 */
using System;
using System.Linq;
using MonoMod.Cil;

namespace EntertainmentPack;

internal static class GoldPenaltyPatch
{
    internal static void Apply<T>(ILContext il, Func<T, uint, uint> filter) where T : class
    {
        var amount = il.Method.Parameters.Single(parameter => parameter.ParameterType.MetadataType == Mono.Cecil.MetadataType.UInt32);
        var cursor = new ILCursor(il);
        cursor.Emit(Mono.Cecil.Cil.OpCodes.Ldarg_0);
        cursor.Emit(Mono.Cecil.Cil.OpCodes.Ldarg_1);
        cursor.EmitDelegate(filter);
        cursor.Emit(Mono.Cecil.Cil.OpCodes.Starg, amount);
    }
}
