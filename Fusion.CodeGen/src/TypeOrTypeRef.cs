/*
 * Holds either a CLR Type or a Cecil TypeReference, with implicit conversions from both. ToString
 * prefers the CLR type.
 */
namespace Fusion.CodeGen {
  using System;
  using Mono.Cecil;

  public partial class TypeOrTypeRef {
    public Type Type { get; }
    public TypeReference TypeReference { get; }

    public static implicit operator TypeOrTypeRef(Type type) => new TypeOrTypeRef(type);
    public static implicit operator TypeOrTypeRef(TypeReference type) => new TypeOrTypeRef(type);

    public override string ToString() => this.Type != null
      ? this.Type.ToString()
      : this.TypeReference.ToString();
  }
}
