/*
 * Immutable record of a prefab id, an optional pointer to its object header, and a synchronous
 * flag, with pointer access to data after that header.
 */
using System.Runtime.CompilerServices;

namespace Fusion {
  public readonly struct NetworkPrefabInfo {
    public readonly NetworkPrefabId Prefab;
    public readonly unsafe NetworkObjectHeader* Header;
    public readonly bool   IsSynchronous;

    internal unsafe NetworkPrefabInfo(NetworkPrefabId prefab, NetworkObjectHeader* header, bool synchronous) {
      Prefab         = prefab;
      Header         = header;
      IsSynchronous  = synchronous;
    }

    public unsafe bool HasHeader => Header != default;

    /// <summary>
    /// Casting to int* makes the offset count ints, so Data points 20 ints (80 bytes) past Header;
    /// a null header throws instead of yielding a bogus address.
    /// </summary>
    public unsafe int* Data => HasHeader ? (int*)Header + 20 : throw new System.InvalidOperationException();
  }
}
