/*
 * Factory helpers that each return one new Cecil Instruction and never append it, so emitting code
 * can write il.Append(Ldfld(field)) or keep an instruction to use as a branch target. Most are
 * one-line wrappers over Instruction.Create. The rest pick an encoding: the short, _S or general
 * form of a local, argument or constant access, chosen from its index or value; or an indirect
 * load or store opcode, chosen from a type's size or metadata kind, with Ldobj/Stobj as the
 * fallback for anything unmatched.
 */
using System;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Fusion.CodeGen {
  using static OpCodes;
  using static CecilExtensions;
  internal static class ILWeaverOpCodes {
    public static Instruction Nop() => Instruction.Create(OpCodes.Nop);
    public static Instruction Ret() => Instruction.Create(OpCodes.Ret);
    public static Instruction Dup() => Instruction.Create(OpCodes.Dup);
    public static Instruction Pop() => Instruction.Create(OpCodes.Pop);
    public static Instruction Ldnull() => Instruction.Create(OpCodes.Ldnull);
    public static Instruction Throw() => Instruction.Create(OpCodes.Throw);

    public static Instruction Cast(TypeReference type) => Instruction.Create(Castclass, type);
    /// <summary>
    /// Branch helpers take the target instruction, which may be created now and appended later; the
    /// _S forms encode only a signed one-byte offset, so their targets must lie within that
    /// distance of the branch.
    /// </summary>
    public static Instruction Brfalse(Instruction target) => Instruction.Create(OpCodes.Brfalse, target);
    public static Instruction Brtrue(Instruction target) => Instruction.Create(OpCodes.Brtrue, target);
    public static Instruction Brfalse_S(Instruction target) => Instruction.Create(OpCodes.Brfalse_S, target);
    public static Instruction Brtrue_S(Instruction target) => Instruction.Create(OpCodes.Brtrue_S, target);
    public static Instruction Br_S(Instruction target) => Instruction.Create(OpCodes.Br_S, target);
    public static Instruction Br(Instruction target) => Instruction.Create(OpCodes.Br, target);
    public static Instruction Blt_S(Instruction target) => Instruction.Create(OpCodes.Blt_S, target);
    public static Instruction Ble_S(Instruction target) => Instruction.Create(OpCodes.Ble_S, target);
    public static Instruction Beq(Instruction target) => Instruction.Create(OpCodes.Beq, target);
    public static Instruction Bne_Un_S(Instruction target) => Instruction.Create(OpCodes.Bne_Un_S, target);
    public static Instruction Beq_S(Instruction target) => Instruction.Create(OpCodes.Beq_S, target);

    public static Instruction Add() => Instruction.Create(OpCodes.Add);
    public static Instruction Sub() => Instruction.Create(OpCodes.Sub);
    public static Instruction Mul() => Instruction.Create(OpCodes.Mul);
    public static Instruction Div() => Instruction.Create(OpCodes.Div);
    public static Instruction And() => Instruction.Create(OpCodes.And);

    public static Instruction Ldobj(TypeReference type) => Instruction.Create(OpCodes.Ldobj, type);

    public static Instruction Stobj(TypeReference type) => Instruction.Create(OpCodes.Stobj, type);

    public static Instruction Newobj(MethodReference constructor) => Instruction.Create(OpCodes.Newobj, constructor);

    public static Instruction Newarr(TypeReference type) => Instruction.Create(OpCodes.Newarr, type);

    public static Instruction Initobj(TypeReference type) => Instruction.Create(OpCodes.Initobj, type);

    public static Instruction Box(TypeReference type) => Instruction.Create(OpCodes.Box, type);

    public static Instruction Ldflda(FieldReference field) => Instruction.Create(OpCodes.Ldflda, field);

    public static Instruction Ldfld(FieldReference field) => Instruction.Create(OpCodes.Ldfld, field);
    public static Instruction Stfld(FieldReference field) => Instruction.Create(OpCodes.Stfld, field);

    public static Instruction Ldsfld(FieldReference field) => Instruction.Create(OpCodes.Ldsfld, field);

    public static Instruction Stsfld(FieldReference field) => Instruction.Create(OpCodes.Stsfld, field);

    /// <summary>
    /// Pushes val as a constant when it fits a compact encoding, and otherwise loads var. Values -1
    /// through 8 get their dedicated opcodes and other values in -128..127 get Ldc_I4_S; anything
    /// wider falls through to Ldloc(var). For example, val 100 emits ldc.i4.s 100, while val 1000
    /// emits ldloc var and the instruction reads var instead of val.
    /// </summary>
    public static Instruction Ldloc_or_const(VariableDefinition var, int val) {
      if (val == -1)
        return Instruction.Create(Ldc_I4_M1);

      switch (val) {
        case 0: return Instruction.Create(Ldc_I4_0);
        case 1: return Instruction.Create(Ldc_I4_1);
        case 2: return Instruction.Create(Ldc_I4_2);
        case 3: return Instruction.Create(Ldc_I4_3);
        case 4: return Instruction.Create(Ldc_I4_4);
        case 5: return Instruction.Create(Ldc_I4_5);
        case 6: return Instruction.Create(Ldc_I4_6);
        case 7: return Instruction.Create(Ldc_I4_7);
        case 8: return Instruction.Create(Ldc_I4_8);
        default: if (val >= sbyte.MinValue && val <= sbyte.MaxValue) return Instruction.Create(Ldc_I4_S, (sbyte)val);
          break;
      }
      return Ldloc(var);
    }

    /// <summary>
    /// Finds var's position in method's local list and delegates to Ldloc(body, index) for the
    /// shortest encoding; var must already be in that list, since IndexOf gives -1 otherwise and
    /// the Variables lookup fails.
    /// </summary>
    public static Instruction Ldloc(VariableDefinition var, MethodDefinition method) {
      var index = method.Body.Variables.IndexOf(var);
      return Ldloc(method.Body, index);
    }
    public static Instruction Ldloc(VariableDefinition var) => Instruction.Create(OpCodes.Ldloc, var);
    public static Instruction Ldloca(VariableDefinition var) => Instruction.Create(OpCodes.Ldloca, var);
    public static Instruction Ldloca_S(VariableDefinition var) => Instruction.Create(OpCodes.Ldloca_S, var);

    public static Instruction Stloc(VariableDefinition var) => Instruction.Create(OpCodes.Stloc, var);
    public static Instruction Stloc_0() => Instruction.Create(OpCodes.Stloc_0);
    public static Instruction Stloc_1() => Instruction.Create(OpCodes.Stloc_1);
    public static Instruction Stloc_2() => Instruction.Create(OpCodes.Stloc_2);
    public static Instruction Stloc_3() => Instruction.Create(OpCodes.Stloc_3);

    public static Instruction Ldloc_0() => Instruction.Create(OpCodes.Ldloc_0);
    public static Instruction Ldloc_1() => Instruction.Create(OpCodes.Ldloc_1);
    public static Instruction Ldloc_2() => Instruction.Create(OpCodes.Ldloc_2);
    public static Instruction Ldloc_3() => Instruction.Create(OpCodes.Ldloc_3);

    /// <summary>
    /// Picks the shortest store for the local at index: 0-3 use the operand-free stloc.0..3, 4-255
    /// use Stloc_S with the local as operand, and larger indexes use the general Stloc. Index 5
    /// gives stloc.s V_5 and index 300 gives stloc V_300.
    /// </summary>
    public static Instruction Stloc(MethodBody body, int index) {
      switch (index) {
          case 0: return Instruction.Create(OpCodes.Stloc_0);
          case 1: return Instruction.Create(OpCodes.Stloc_1);
          case 2: return Instruction.Create(OpCodes.Stloc_2);
          case 3: return Instruction.Create(OpCodes.Stloc_3);
      }

      // Stloc_S holds the index in one unsigned byte, hence the 256 bound.
      if (index < 256) {
        return Instruction.Create(Stloc_S, body.Variables[index]);
      }
      return Instruction.Create(OpCodes.Stloc, body.Variables[index]);
    }

    /// <summary>
    /// Load counterpart of Stloc(body, index), with the same bands: 0-3 use the short opcodes,
    /// indexes below 256 use Ldloc_S, and the rest use Ldloc.
    /// </summary>
    public static Instruction Ldloc(MethodBody body, int index) {
      switch (index) {
          case 0: return Instruction.Create(OpCodes.Ldloc_0);
          case 1: return Instruction.Create(OpCodes.Ldloc_1);
          case 2: return Instruction.Create(OpCodes.Ldloc_2);
          case 3: return Instruction.Create(OpCodes.Ldloc_3);
      }

      if (index < 256) {
        return Instruction.Create(Ldloc_S, body.Variables[index]);
      }
      return Instruction.Create(OpCodes.Ldloc, body.Variables[index]);
    }

    /// <summary>
    /// Chooses by the parameter's Index: 0-3 map to the operand-free ldarg.0..3, 4-255 to Ldarg_S,
    /// and any other index to the general Ldarg with the parameter as operand.
    /// </summary>
    public static Instruction Ldarg(ParameterDefinition arg) {
      switch (arg.Index) {
        case 0: return Instruction.Create(OpCodes.Ldarg_0);
        case 1: return Instruction.Create(OpCodes.Ldarg_1);
        case 2: return Instruction.Create(OpCodes.Ldarg_2);
        case 3: return Instruction.Create(OpCodes.Ldarg_3);
      }

      if (arg.Index > 0 && arg.Index < 256)
        return Instruction.Create(Ldarg_S, arg);
      return Instruction.Create(OpCodes.Ldarg, arg);
    }

    public static Instruction Ldarg_0() => Instruction.Create(OpCodes.Ldarg_0);
    public static Instruction Ldarg_1() => Instruction.Create(OpCodes.Ldarg_1);
    public static Instruction Ldarg_2() => Instruction.Create(OpCodes.Ldarg_2);
    public static Instruction Ldarg_3() => Instruction.Create(OpCodes.Ldarg_3);

    public static Instruction Ldarga_S(ParameterDefinition p) => Instruction.Create(OpCodes.Ldarga_S, p);

    public static Instruction Starg_S(ParameterDefinition arg) => Instruction.Create(OpCodes.Starg_S, arg);

    public static Instruction Ldlen() => Instruction.Create(OpCodes.Ldlen);

    public static Instruction Ldelem(TypeReference type) => Instruction.Create(OpCodes.Ldelem_Any, type);

    public static Instruction Stelem(TypeReference type) => Instruction.Create(Stelem_Any, type);

    public static Instruction Ldelema(TypeReference arg) => Instruction.Create(OpCodes.Ldelema, arg);

    public static Instruction Conv_R4() => Instruction.Create(OpCodes.Conv_R4);
    public static Instruction Conv_I4() => Instruction.Create(OpCodes.Conv_I4);
    public static Instruction Conv_U() => Instruction.Create(OpCodes.Conv_U);

    public static Instruction Call(Mono.Cecil.MethodReference method) => Instruction.Create(OpCodes.Call, method);
    public static Instruction Callvirt(Mono.Cecil.MethodReference method) => Instruction.Create(OpCodes.Callvirt, method);

    public static Instruction Ldftn(MethodReference method) => Instruction.Create(OpCodes.Ldftn, method);

    public static Instruction Ldstr(string value) => Instruction.Create(OpCodes.Ldstr, value);
    public static Instruction Ldc_R4(float value) => Instruction.Create(OpCodes.Ldc_R4, value);
    /// <summary>
    /// The float argument is widened to double, so the constant carries only float precision: 0.1f
    /// becomes 0.100000001490116 rather than the double 0.1.
    /// </summary>
    public static Instruction Ldc_R8(float value) => Instruction.Create(OpCodes.Ldc_R8, (double)value);
    /// <summary>
    /// Values 0-8 use their operand-free opcodes; every other value, including -1 and small
    /// negatives, takes the full Ldc_I4 with a four-byte operand.
    /// </summary>
    public static Instruction Ldc_I4(int value) {
      switch (value) {
        case 0: return Instruction.Create(Ldc_I4_0);
        case 1: return Instruction.Create(Ldc_I4_1);
        case 2: return Instruction.Create(Ldc_I4_2);
        case 3: return Instruction.Create(Ldc_I4_3);
        case 4: return Instruction.Create(Ldc_I4_4);
        case 5: return Instruction.Create(Ldc_I4_5);
        case 6: return Instruction.Create(Ldc_I4_6);
        case 7: return Instruction.Create(Ldc_I4_7);
        case 8: return Instruction.Create(Ldc_I4_8);
        default: return Instruction.Create(OpCodes.Ldc_I4, value);
      }
    }

    public static Instruction Stind_I4() => Instruction.Create(OpCodes.Stind_I4);
    public static Instruction Ldind_I4() => Instruction.Create(OpCodes.Ldind_I4);

    public static Instruction Stind_R4() => Instruction.Create(OpCodes.Stind_R4);
    public static Instruction Ldind_R4() => Instruction.Create(OpCodes.Ldind_R4);

    /// <summary>
    /// Chooses the store from the size GetUncheckedSize reports: 1, 2, 4 and 8 bytes map to
    /// Stind_I1, I2, I4 and I8. An unknown size (null, read as 0) or any other size uses Stobj with
    /// the type, so a 12-byte struct gets stobj.
    /// </summary>
    public static Instruction Stind_or_Stobj(TypeReference type) {
      switch (type.GetUncheckedSize().GetValueOrDefault()) {
        case 1: return Instruction.Create(OpCodes.Stind_I1);
        case 2: return Instruction.Create(OpCodes.Stind_I2);
        case 4: return Instruction.Create(OpCodes.Stind_I4);
        case 8: return Instruction.Create(OpCodes.Stind_I8);
        default: return Instruction.Create(OpCodes.Stobj, type);
      }
    }

    /// <summary>
    /// Load counterpart of Stind_or_Stobj. For 1, 2 and 4 bytes it picks the unsigned opcode
    /// whenever the type's full name contains a capital U anywhere, so System.UInt16 gives Ldind_U2
    /// and System.Int16 gives Ldind_I2. Size 8 always uses Ldind_I8, because a 64-bit load needs no
    /// widening. Other or unknown sizes use Ldobj.
    /// </summary>
    public static Instruction Ldind_or_Ldobj(TypeReference type) {
      switch (type.GetUncheckedSize().GetValueOrDefault()) {
        case 1: return Instruction.Create(type?.FullName.Contains("U") == true ? OpCodes.Ldind_U1 : OpCodes.Ldind_I1);
        case 2: return Instruction.Create(type?.FullName.Contains("U") == true ? OpCodes.Ldind_U2 : OpCodes.Ldind_I2);
        case 4: return Instruction.Create(type?.FullName.Contains("U") == true ? OpCodes.Ldind_U4 : OpCodes.Ldind_I4);
        case 8: return Instruction.Create(OpCodes.Ldind_I8);
        default: return Instruction.Create(OpCodes.Ldobj, type);
      }
    }

    /// <summary>
    /// Chooses the store from the metadata kind rather than a computed size, and only for
    /// primitives and pointers. Value types, references and any primitive kind not listed below
    /// fall through to Stobj with the type.
    /// </summary>
    public static Instruction Stind(TypeReference type) {
      if (type.IsPrimitive || type.IsPointer) {
        switch (type.MetadataType) {
          case MetadataType.Boolean:
          case MetadataType.Byte: return Instruction.Create(Stind_I1);
          case MetadataType.Char:
          case MetadataType.UInt16:
          case MetadataType.Int16: return Instruction.Create(Stind_I2);
          case MetadataType.UIntPtr:
          case MetadataType.Pointer:
          case MetadataType.IntPtr:
          case MetadataType.UInt32:
          case MetadataType.Int32: return Instruction.Create(OpCodes.Stind_I4);
          case MetadataType.UInt64:
          case MetadataType.Int64: return Instruction.Create(Stind_I8);
          case MetadataType.Single: return Instruction.Create(OpCodes.Stind_R4);
          case MetadataType.Double: return Instruction.Create(Stind_R8);
        }
      }
      return Instruction.Create(OpCodes.Stobj, type);
    }

    /// <summary>
    /// Load counterpart of Stind. Sign matters here, because a sub-word load widens to a 32-bit
    /// stack slot: Byte uses Ldind_U1, so 0xFF reads as 255, while SByte uses Ldind_I1, so the same
    /// byte reads as -1.
    /// </summary>
    public static Instruction Ldind(TypeReference type) {
      if (type.IsPrimitive || type.IsPointer) {
        switch (type.MetadataType) {
          case MetadataType.Byte: return Instruction.Create(Ldind_U1);
          case MetadataType.Boolean:
          case MetadataType.SByte: return Instruction.Create(Ldind_I1);
          case MetadataType.UInt16: return Instruction.Create(Ldind_U2);
          case MetadataType.Char:
          case MetadataType.Int16: return Instruction.Create(Ldind_I2);
          case MetadataType.IntPtr:
          case MetadataType.UIntPtr:
          case MetadataType.Pointer:
          case MetadataType.UInt32:
          case MetadataType.Int32: return Instruction.Create(OpCodes.Ldind_I4);
          case MetadataType.UInt64:
          case MetadataType.Int64: return Instruction.Create(Ldind_I8);
          case MetadataType.Single: return Instruction.Create(OpCodes.Ldind_R4);
          case MetadataType.Double: return Instruction.Create(Ldind_R8);
        }
      }
      return Instruction.Create(OpCodes.Ldobj, type);
    }
  }
}
