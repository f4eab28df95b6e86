/*
 * Holds either a reflection Type or a Cecil TypeReference, so methods can take both through the
 * implicit conversions. Only the property matching the constructor is set. ToString prefers the
 * reflection full name, then the Cecil name, and returns "AnyType" when both are null.
 */
using System;
using Mono.Cecil;

namespace Fusion.CodeGen
{
  public class TypeOrTypeRef
  {
    public Type          Type          { get; }
    public TypeReference TypeReference { get; }

    public TypeOrTypeRef(Type type, bool isOut = false)
    {
      Type = type;
    }

    public TypeOrTypeRef(TypeReference type, bool isOut = false)
    {
      TypeReference = type;
    }

    public static implicit operator TypeOrTypeRef(Type          type) => new TypeOrTypeRef(type, false);
    public static implicit operator TypeOrTypeRef(TypeReference type) => new TypeOrTypeRef(type, false);

    public override string ToString()
    {
      if (Type != null)
        return Type.FullName;
      
      if (TypeReference != null)
        return TypeReference.ToString();

      return "AnyType";
    }
  }
}
