/*
 * Builds single Mono.Cecil IL instructions for the weaver, one static factory per opcode or opcode
 * family, each returning a new Instruction that the caller inserts into a method body itself. Most
 * methods wrap Instruction.Create with a fixed opcode. A few choose the opcode from their
 * argument: the local-variable and integer-constant helpers pick compact encodings for small
 * indices and values, and the array and indirect load/store helpers pick a typed opcode from the
 * type's MetadataType. The class holds no state and none of its methods change a method body, so
 * order matters only in how the caller places the results.
 */
using System;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Fusion.CodeGen {
	
	/// <summary>
	/// Each call builds a new Instruction, so two calls with the same arguments give two distinct
	/// objects, each of which can sit at its own position in a body.
	/// </summary>
	internal static class ILWeaverOpCodes {
	  public static Instruction Nop() {
	    return Instruction.Create(OpCodes.Nop);
	  }

	  public static Instruction Ret() {
	    return Instruction.Create(OpCodes.Ret);
	  }

	  public static Instruction Dup() {
	    return Instruction.Create(OpCodes.Dup);
	  }

	  public static Instruction Pop() {
	    return Instruction.Create(OpCodes.Pop);
	  }

	  public static Instruction Ldnull() {
	    return Instruction.Create(OpCodes.Ldnull);
	  }
	  
	  public static Instruction Throw() {
	    return Instruction.Create(OpCodes.Throw);
	  }
	  
	  public static Instruction Cast(TypeReference type) {
	    return Instruction.Create(OpCodes.Castclass, type);
	  }

	  /// <summary>
	  /// The operand is the target Instruction object itself, and Cecil works out the offset from
	  /// where that same instance sits in the body, so the target passed here must be the instance
	  /// that is actually inserted.
	  /// </summary>
	  public static Instruction Brfalse(Instruction target) {
	    return Instruction.Create(OpCodes.Brfalse, target);
	  }

	  public static Instruction Brtrue(Instruction target) {
	    return Instruction.Create(OpCodes.Brtrue, target);
	  }

	  /// <summary>
	  /// The _S branch forms encode a signed one-byte offset, so the target must lie within -128 to
	  /// 127 bytes of the end of the branch; the long forms such as Brfalse and Br take a four-byte
	  /// offset.
	  /// </summary>
	  public static Instruction Brfalse_S(Instruction target) {
	    return Instruction.Create(OpCodes.Brfalse_S, target);
	  }

	  public static Instruction Brtrue_S(Instruction target) {
	    return Instruction.Create(OpCodes.Brtrue_S, target);
	  }

	  public static Instruction Br_S(Instruction target) {
	    return Instruction.Create(OpCodes.Br_S, target);
	  }

	  public static Instruction Br(Instruction target) {
	    return Instruction.Create(OpCodes.Br, target);
	  }

	  /// <summary>
	  /// Pops two values and jumps when the first pushed is less than the second; for example,
	  /// pushing 2 then 5 takes the branch.
	  /// </summary>
	  public static Instruction Blt_S(Instruction target) {
	    return Instruction.Create(OpCodes.Blt_S, target);
	  }

	  public static Instruction Ble_S(Instruction target) {
	    return Instruction.Create(OpCodes.Ble_S, target);
	  }

	  public static Instruction Beq(Instruction target) {
	    return Instruction.Create(OpCodes.Beq, target);
	  }

	  /// <summary>
	  /// As an unsigned or unordered comparison, this also branches when either floating-point
	  /// operand is NaN.
	  /// </summary>
	  public static Instruction Bne_Un_S(Instruction target) {
	    return Instruction.Create(OpCodes.Bne_Un_S, target);
	  }

	  public static Instruction Beq_S(Instruction target) {
	    return Instruction.Create(OpCodes.Beq_S, target);
	  }

	  public static Instruction Add() {
	    return Instruction.Create(OpCodes.Add);
	  }

	  public static Instruction Sub() {
	    return Instruction.Create(OpCodes.Sub);
	  }

	  public static Instruction Mul() {
	    return Instruction.Create(OpCodes.Mul);
	  }

	  public static Instruction Div() {
	    return Instruction.Create(OpCodes.Div);
	  }

	  public static Instruction And() {
	    return Instruction.Create(OpCodes.And);
	  }

	  /// <summary>
	  /// Expects an address on the stack and pushes a copy of the value of the given type stored
	  /// there.
	  /// </summary>
	  public static Instruction Ldobj(TypeReference type) {
	    return Instruction.Create(OpCodes.Ldobj, type);
	  }

	  /// <summary>
	  /// Expects an address and then a value on the stack, and stores the value of the given type
	  /// through that address.
	  /// </summary>
	  public static Instruction Stobj(TypeReference type) {
	    return Instruction.Create(OpCodes.Stobj, type);
	  }

	  /// <summary>
	  /// Runs the constructor on the arguments already pushed and leaves the new object on the
	  /// stack.
	  /// </summary>
	  public static Instruction Newobj(MethodReference constructor) {
	    return Instruction.Create(OpCodes.Newobj, constructor);
	  }

	  /// <summary>
	  /// Pops an element count and pushes a new zero-based one-dimensional array of the given
	  /// element type.
	  /// </summary>
	  public static Instruction Newarr(TypeReference type) {
	    return Instruction.Create(OpCodes.Newarr, type);
	  }

	  /// <summary>
	  /// Takes an address rather than a value and zeroes the storage of the given type at that
	  /// address.
	  /// </summary>
	  public static Instruction Initobj(TypeReference type) {
	    return Instruction.Create(OpCodes.Initobj, type);
	  }

	  public static Instruction Box(TypeReference type) {
	    return Instruction.Create(OpCodes.Box, type);
	  }

	  // fields

	  public static Instruction Ldflda(FieldReference field) {
	    // Pushes the field's address, so a struct field can be changed in place or passed by ref,
	    // where Ldfld would push a copy.
	    return Instruction.Create(OpCodes.Ldflda, field);
	  }

	  public static Instruction Ldfld(FieldReference field) {
	    return Instruction.Create(OpCodes.Ldfld, field);
	  }

	  public static Instruction Stfld(FieldReference field) {
	    return Instruction.Create(OpCodes.Stfld, field);
	  }

	  /// <summary>
	  /// The static field forms take no instance from the stack.
	  /// </summary>
	  public static Instruction Ldsfld(FieldReference field) {
	    return Instruction.Create(OpCodes.Ldsfld, field);
	  }

	  public static Instruction Stsfld(FieldReference field) {
	    return Instruction.Create(OpCodes.Stsfld, field);
	  }

    // locals

    public static Instruction Ldloc_or_const(VariableDefinition var, int val) {
      // A null variable lets the constant stand in, so (null, 4) gives ldc.i4.4; a non-null
      // variable ignores val.
      return var == null ? Ldc_I4(val) : Ldloc(var);
    }

	  public static Instruction Ldloc(VariableDefinition var, MethodDefinition method) {
	    // The variable's position in this body picks the encoding, for example position 2 gives
	    // ldloc.2. A variable that is not in this body gives -1 from IndexOf, which falls to the
	    // default branch and indexes Variables with -1.
	    return Ldloc(method.Body, method.Body.Variables.IndexOf(var));
	  }

	  public static Instruction Ldloc(VariableDefinition var) {
	    return Instruction.Create(OpCodes.Ldloc, var);
	  }

	  public static Instruction Ldloca(VariableDefinition var) {
	    return Instruction.Create(OpCodes.Ldloca, var);
	  }

	  /// <summary>
	  /// The short form holds a one-byte local index, so it only fits locals at index 255 or below.
	  /// </summary>
	  public static Instruction Ldloca_S(VariableDefinition var) {
	    return Instruction.Create(OpCodes.Ldloca_S, var);
	  }

	  public static Instruction Stloc(VariableDefinition var) {
	    return Instruction.Create(OpCodes.Stloc, var);
	  }

	  /// <summary>
	  /// The operandless forms name a local only by its position, so they are correct only in a
	  /// body whose local at that index is the one intended.
	  /// </summary>
	  public static Instruction Stloc_0() {
	    return Instruction.Create(OpCodes.Stloc_0);
	  }

	  public static Instruction Stloc_1() {
	    return Instruction.Create(OpCodes.Stloc_1);
	  }

	  public static Instruction Stloc_2() {
	    return Instruction.Create(OpCodes.Stloc_2);
	  }

	  public static Instruction Stloc_3() {
	    return Instruction.Create(OpCodes.Stloc_3);
	  }

	  public static Instruction Ldloc_0() {
	    return Instruction.Create(OpCodes.Ldloc_0);
	  }

	  public static Instruction Ldloc_1() {
	    return Instruction.Create(OpCodes.Ldloc_1);
	  }

	  public static Instruction Ldloc_2() {
	    return Instruction.Create(OpCodes.Ldloc_2);
	  }

	  public static Instruction Ldloc_3() {
	    return Instruction.Create(OpCodes.Ldloc_3);
	  }

	  public static Instruction Stloc(MethodBody body, int index) {
	    // Indices 0 to 3 have one-byte opcodes with no operand; for example, index 2 gives
	    // stloc.2, while index 7 gives stloc with body.Variables[7] as its operand.
	    switch (index) {
	      case 0:
	        return ILWeaverOpCodes.Stloc_0();
	      case 1:
	        return ILWeaverOpCodes.Stloc_1();
	      case 2:
	        return ILWeaverOpCodes.Stloc_2();
	      case 3:
	        return ILWeaverOpCodes.Stloc_3();
	      default:
	        return ILWeaverOpCodes.Stloc(body.Variables[index]);
	    }
	  }

	  public static Instruction Ldloc(MethodBody body, int index) {
	    // The same split as Stloc(body, index): index 1 gives ldloc.1, and index 4 gives ldloc
	    // with body.Variables[4].
	    switch (index) {
	      case 0:
	        return ILWeaverOpCodes.Ldloc_0();
	      case 1:
	        return ILWeaverOpCodes.Ldloc_1();
	      case 2:
	        return ILWeaverOpCodes.Ldloc_2();
	      case 3:
	        return ILWeaverOpCodes.Ldloc_3();
	      default:
	        return ILWeaverOpCodes.Ldloc(body.Variables[index]);
	    }
	  }

	  // args

	  public static Instruction Ldarg(ParameterDefinition arg) {
	    return Instruction.Create(OpCodes.Ldarg, arg);
	  }

	  /// <summary>
	  /// In an instance method, argument 0 is this, so the first declared parameter is then loaded
	  /// by Ldarg_1.
	  /// </summary>
	  public static Instruction Ldarg_0() {
	    return Instruction.Create(OpCodes.Ldarg_0);
	  }

	  public static Instruction Ldarg_1() {
	    return Instruction.Create(OpCodes.Ldarg_1);
	  }

	  public static Instruction Ldarg_2() {
	    return Instruction.Create(OpCodes.Ldarg_2);
	  }

	  public static Instruction Ldarg_3() {
	    return Instruction.Create(OpCodes.Ldarg_3);
	  }

	  /// <summary>
	  /// Pushes the parameter's address instead of its value; as a short form it only fits
	  /// parameter indices up to 255.
	  /// </summary>
	  public static Instruction Ldarga_S(ParameterDefinition p) {
	    return Instruction.Create(OpCodes.Ldarga_S, p);
	  }

	  public static Instruction Starg_S(ParameterDefinition arg) {
	    return Instruction.Create(OpCodes.Starg_S, arg);
	  }

    // array
	  
	  public static Instruction Ldlen() {
	    // Pushes the array length as a native unsigned int, which Conv_I4 turns into an int32.
	    return Instruction.Create(OpCodes.Ldlen);
	  }

	  public static Instruction Ldelem(TypeReference type) {
	    // The loaded value is widened to 32 bits on the stack, so signed and unsigned types need
	    // different opcodes: a byte 0xFF loads as 255 with ldelem.u1 but as -1 with ldelem.i1.
	    // UInt64 and Int64 share ldelem.i8 because 64-bit loads need no widening.
	    switch (type.MetadataType) {
	      case MetadataType.Byte:
	        return Instruction.Create(OpCodes.Ldelem_U1);
	      case MetadataType.SByte:
	        return Instruction.Create(OpCodes.Ldelem_I1);
	      case MetadataType.UInt16:
	        return Instruction.Create(OpCodes.Ldelem_U2);
	      case MetadataType.Int16:
	        return Instruction.Create(OpCodes.Ldelem_I2);
	      case MetadataType.UInt32:
	        return Instruction.Create(OpCodes.Ldelem_U4);
	      case MetadataType.Int32:
	        return Instruction.Create(OpCodes.Ldelem_I4);
	      case MetadataType.UInt64:
	        return Instruction.Create(OpCodes.Ldelem_I8);
	      case MetadataType.Int64:
	        return Instruction.Create(OpCodes.Ldelem_I8);
	      case MetadataType.Single:
	        return Instruction.Create(OpCodes.Ldelem_R4);
	      case MetadataType.Double:
	        return Instruction.Create(OpCodes.Ldelem_R8);
	      default:
	        // Any other value type, including structs, needs ldelem.any with the type token, while
	        // reference types use ldelem.ref, which takes no operand.
	        return type.IsValueType ? Instruction.Create(OpCodes.Ldelem_Any, type) : Instruction.Create(OpCodes.Ldelem_Ref);
	    }
	  }

	  public static Instruction Stelem(TypeReference type) {
	    // Storing truncates to the element width and writes the same bits whatever the sign, so
	    // signed and unsigned types share one opcode per width.
	    switch (type.MetadataType) {
	      case MetadataType.SByte:
	      case MetadataType.Byte:
	        return Instruction.Create(OpCodes.Stelem_I1);
	      case MetadataType.Int16:
	      case MetadataType.UInt16:
	        return Instruction.Create(OpCodes.Stelem_I2);
	      case MetadataType.Int32:
	      case MetadataType.UInt32:
	        return Instruction.Create(OpCodes.Stelem_I4);
	      case MetadataType.Int64:
	      case MetadataType.UInt64:
	        return Instruction.Create(OpCodes.Stelem_I8);
	      case MetadataType.Single:
	        return Instruction.Create(OpCodes.Stelem_R4);
	      case MetadataType.Double:
	        return Instruction.Create(OpCodes.Stelem_R8);
	      default:
	        // Value types outside the listed cases use stelem.any with the type token, and
	        // reference types use stelem.ref.
	        return type.IsValueType ? Instruction.Create(OpCodes.Stelem_Any, type) : Instruction.Create(OpCodes.Stelem_Ref);
	    }
	  }

	  /// <summary>
	  /// Pushes the address of an array element rather than its value; the type operand is the
	  /// element type.
	  /// </summary>
	  public static Instruction Ldelema(TypeReference arg) {
	    return Instruction.Create(OpCodes.Ldelema, arg);
	  }

	  // conv

	  public static Instruction Conv_R4() {
	    return Instruction.Create(OpCodes.Conv_R4);
	  }

	  public static Instruction Conv_I4() {
	    return Instruction.Create(OpCodes.Conv_I4);
	  }

	  public static Instruction Conv_U() {
	    return Instruction.Create(OpCodes.Conv_U);
	  }

	  // call

	  public static Instruction Call(MethodReference method) {
	    return Instruction.Create(OpCodes.Call, method);
	  }

	  public static Instruction Callvirt(MethodReference method) {
	    return Instruction.Create(OpCodes.Callvirt, method);
	  }

	  public static Instruction Ldftn(MethodReference method) {
	    return Instruction.Create(OpCodes.Ldftn, method);
	  }

	  // loads

	  public static Instruction Ldstr(string value) {
	    return Instruction.Create(OpCodes.Ldstr, value);
	  }

	  public static Instruction Ldc_R4(float value) {
	    return Instruction.Create(OpCodes.Ldc_R4, value);
	  }

	  public static Instruction Ldc_R8(float value) {
	    // The cast selects Cecil's double overload of Instruction.Create, which ldc.r8 requires;
	    // passing the float as it is would pick the float overload.
	    return Instruction.Create(OpCodes.Ldc_R8, (double)value);
	  }

	  public static Instruction Ldc_I4(Int32 value) {
	    // Values 0 to 8 have one-byte opcodes that carry no operand; for example, 5 gives
	    // ldc.i4.5.
	    switch (value) {
	      case 0:
	        return Instruction.Create(OpCodes.Ldc_I4_0);
	      case 1:
	        return Instruction.Create(OpCodes.Ldc_I4_1);
	      case 2:
	        return Instruction.Create(OpCodes.Ldc_I4_2);
	      case 3:
	        return Instruction.Create(OpCodes.Ldc_I4_3);
	      case 4:
	        return Instruction.Create(OpCodes.Ldc_I4_4);
	      case 5:
	        return Instruction.Create(OpCodes.Ldc_I4_5);
	      case 6:
	        return Instruction.Create(OpCodes.Ldc_I4_6);
	      case 7:
	        return Instruction.Create(OpCodes.Ldc_I4_7);
	      case 8:
	        return Instruction.Create(OpCodes.Ldc_I4_8);
	      default:
	        // Every other value, including negatives, uses ldc.i4 with a four-byte operand; for
	        // example, 9 or -1.
	        return Instruction.Create(OpCodes.Ldc_I4, value);
	    }
	  }

	  // modifications

	  public static Instruction Stind_I4() {
	    return Instruction.Create(OpCodes.Stind_I4);
	  }

	  public static Instruction Ldind_I4() {
	    return Instruction.Create(OpCodes.Ldind_I4);
	  }

	  public static Instruction Stind_R4() {
	    return Instruction.Create(OpCodes.Stind_R4);
	  }

	  public static Instruction Ldind_R4() {
	    return Instruction.Create(OpCodes.Ldind_R4);
	  }

	  public static Instruction Stind_or_Stobj(TypeReference type) {
	    // Primitive types use a typed stind opcode, and any other type uses stobj with the type
	    // token.
	    return type.IsPrimitive ? Stind(type) : Stobj(type);
	  }

	  public static Instruction Ldind_or_Ldobj(TypeReference type) {
	    // Mirrors Stind_or_Stobj for loads: primitives use Ldind, and any other type uses ldobj
	    // with the type token.
	    return type.IsPrimitive ? Ldind(type) : Ldobj(type);
	  }

	  public static Instruction Stind(TypeReference type) {
	    // As with Stelem, a store writes the same bits whatever the sign, so each width has one
	    // opcode for both signed and unsigned types.
	    switch (type.MetadataType) {
	      case MetadataType.SByte:
	      case MetadataType.Byte:
	        return Instruction.Create(OpCodes.Stind_I1);
	      case MetadataType.Int16:
	      case MetadataType.UInt16:
	        return Instruction.Create(OpCodes.Stind_I2);
	      case MetadataType.Int32:
	      case MetadataType.UInt32:
	        return Instruction.Create(OpCodes.Stind_I4);
	      case MetadataType.Int64:
	      case MetadataType.UInt64:
	        return Instruction.Create(OpCodes.Stind_I8);
	      case MetadataType.Single:
	        return Instruction.Create(OpCodes.Stind_R4);
	      case MetadataType.Double:
	        return Instruction.Create(OpCodes.Stind_R8);
	      // Any MetadataType not listed has no typed stind opcode here, so the weaver stops with
	      // an ILWeaverException that names the type.
	      default: throw new ILWeaverException("Unknown primitive type " + type.FullName);
	    }
	  }

	  public static Instruction Ldind(TypeReference type) {
	    // As with Ldelem, the load widens the value on the stack, so signed and unsigned types get
	    // different opcodes, except the 64-bit pair, which shares ldind.i8.
	    switch (type.MetadataType) {
	      case MetadataType.Byte:
	        return Instruction.Create(OpCodes.Ldind_U1);
	      case MetadataType.SByte:
	        return Instruction.Create(OpCodes.Ldind_I1);
	      case MetadataType.UInt16:
	        return Instruction.Create(OpCodes.Ldind_U2);
	      case MetadataType.Int16:
	        return Instruction.Create(OpCodes.Ldind_I2);
	      case MetadataType.UInt32:
	        return Instruction.Create(OpCodes.Ldind_U4);
	      case MetadataType.Int32:
	        return Instruction.Create(OpCodes.Ldind_I4);
	      case MetadataType.UInt64:
	        return Instruction.Create(OpCodes.Ldind_I8);
	      case MetadataType.Int64:
	        return Instruction.Create(OpCodes.Ldind_I8);
	      case MetadataType.Single:
	        return Instruction.Create(OpCodes.Ldind_R4);
	      case MetadataType.Double:
	        return Instruction.Create(OpCodes.Ldind_R8);
	      default: throw new ILWeaverException("Unknown primitive type " + type.FullName);
	    }
	  }
	}
}
