/*
 * Holds capacity defaults for networked members and reads a member's declared capacity, alongside
 * word-count and type-info queries.
 */
using System;
using System.Linq;
using Mono.Cecil;

namespace Fusion.CodeGen {
  using static AssemblyResolver;
  using static CecilExtensions;

  public class NetworkTypeInfoRegistry {
    public const int DefaultContainerCapacity = 1;
    public const int DefaultStringCapacity = 16;

    public int GetTypeWordCount(TypeReference type) {
      return 0;
    }

    public int GetPropertyWordCount(PropertyDefinition property) {
      return 0;
    }

    public int GetMemberWordCount(TypeReference type, ICustomAttributeProvider member, TypeReference declaringType) {
      return 0;
    }

    public NetworkTypeInfo GetInfo<T>() {
      return GetInfo(typeof(T));
    }

    public NetworkTypeInfo GetInfo(Type type) {
      return null;
    }

    public NetworkTypeInfo GetInfo(TypeReference type) {
      return null;
    }

    /// <summary>
    /// Finds NetworkedWeavedAttribute on the member by full name and returns its Capacity named
    /// property. A missing attribute or an unset Capacity falls back to defaultCapacity, so passing
    /// DefaultStringCapacity gives 16.
    /// </summary>
    public static int GetCapacity(ICustomAttributeProvider member, int defaultCapacity) {

      int capacity;
      var attribute = member.CustomAttributes
                .FirstOrDefault(x => x.AttributeType.FullName == typeof(NetworkedWeavedAttribute).FullName);
      if (attribute != null && attribute.TryGetAttributeProperty(nameof(NetworkedWeavedAttribute.Capacity), out capacity)) {
        return capacity;
      }

      return defaultCapacity;
    }

    public delegate int CalculateWordCountDelegate(TypeReference type);
  }
}
