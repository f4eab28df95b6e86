/*
 * Describes how the weaver handles one networked type: its static size in 4-byte words, capability
 * flags, and virtual hooks that emit read, write, hash, RPC byte-count and Unity backing-field
 * code. In the base class the hooks emit nothing except a zero RPC byte count, report no capacity
 * and no member words, and return no backing-field type; any hook a subtype leaves alone keeps
 * that behavior.
 */
using System;
using System.Collections.Generic;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Fusion.CodeGen;

namespace Fusion.CodeGen {
  using static ILWeaverOpCodes;

  /// <summary>
  /// Flags combine bitwise, and two are phrased as prohibitions, so a zero value means usable in
  /// structs and RPCs, not trivially copyable, and with a static RPC size.
  /// </summary>
  [Flags]
  public enum NetworkTypeInfoFlags {
    IsTriviallyCopyable = 1 << 0,
    CantBeUsedInStructs = 1 << 1,
    CantBeUsedInRpcs    = 1 << 2,
    HasDynamicRpcSize   = 1 << 3,
  }

  public class NetworkTypeInfo {
    internal delegate int GetCapacityDelegate(ICustomAttributeProvider member);
    internal delegate int GetMemberWordCountDelegate(ICustomAttributeProvider member, TypeReference declaringType);
    internal delegate TypeReference GetUnitySerializableTypeDelegate(bool isSerializable);
    internal delegate void EmitStoreDelegate(PropertyDefinition property, ILProcessor processor, FieldReference field);
    internal delegate void EmitInitDelegate(PropertyDefinition property, ILProcessor processor, TypeReference initType, Action<ILProcessor> emitArg);

    internal delegate void EmitDelegate(ICustomAttributeProvider member, ILProcessor processor, MethodContext context);

    private NetworkTypeInfoFlags _flags;

    public TypeReference TypeRef { get; private set; }
    public TypeReference WrapperType { get; private set; }

    /// <summary>
    /// Size in 4-byte words; null means the size is not static, and StaticByteCount and
    /// StaticWordCount then read 0. Three words give 12 bytes.
    /// </summary>
    public int? ElementWordCount { get; private set; }

    public bool HasStaticSize => ElementWordCount.HasValue;

    public int StaticByteCount => (ElementWordCount.GetValueOrDefault() * 4);
    public int StaticWordCount => (ElementWordCount.GetValueOrDefault());

    public bool HasDynamicRpcSize => _flags.HasFlag(NetworkTypeInfoFlags.HasDynamicRpcSize);

    public bool CanBeUsedInRpc => _flags.HasFlag(NetworkTypeInfoFlags.CantBeUsedInRpcs) == false;

    public bool CanBeUsedInStructs => _flags.HasFlag(NetworkTypeInfoFlags.CantBeUsedInStructs) == false;

    public bool IsTriviallyCopyable => _flags.HasFlag(NetworkTypeInfoFlags.IsTriviallyCopyable);

    internal virtual void EmitUnityInit(PropertyDefinition property, ILProcessor il, TypeReference initType, Action<ILProcessor> emitArg) {
    }

    internal virtual void EmitUnityStore(PropertyDefinition property, ILProcessor il, FieldReference field) {
    }

    internal virtual int GetMemberWordCount(ICustomAttributeProvider member, TypeReference declaringType) {
      return 0;
    }

    internal virtual bool TryGetCapacity(ICustomAttributeProvider member, out int capacity) {
      capacity = 0;
      return false;
    }

    /// <summary>
    /// Pushes exactly one int even in the base, so code emitted after it can always consume a byte
    /// count, here 0.
    /// </summary>
    internal virtual void EmitRpcByteCount(ILProcessor il, MethodContext context, ICustomAttributeProvider member, bool wordAligned) {
      il.Append(Ldc_I4(0));
    }
    internal virtual void EmitWrite(ILProcessor il, MethodContext context, ICustomAttributeProvider member) { }
    internal virtual void EmitGetHashCode(ILProcessor il, MethodContext context, ICustomAttributeProvider member) { }
    internal virtual void EmitRead(ILProcessor il, MethodContext context, ICustomAttributeProvider member) { }

    internal virtual TypeReference GetUnityBackingFieldType(bool isSerializable) => null;
  }
}
