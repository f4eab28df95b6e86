/*
 * Reads and writes a NetworkObjectGuid through a SerializedProperty as the two long elements of
 * its RawGuidValue fixed buffer.
 */
namespace Fusion.Editor {
  using UnityEditor;

  internal partial class NetworkObjectGuidDrawer {

    /// <summary>
    /// Reads a NetworkObjectGuid (or a struct holding one, as NetworkPrefabRef) from its two raw longs.
    /// </summary>
    public static NetworkObjectGuid GetValue(SerializedProperty property) {
      var raw = GetRawGuidProperty(property);
      return new NetworkObjectGuid(raw.GetFixedBufferElementAtIndex(0).longValue, raw.GetFixedBufferElementAtIndex(1).longValue);
    }

    public static unsafe void SetValue(SerializedProperty property, NetworkObjectGuid guid) {
      var raw = GetRawGuidProperty(property);
      // Elements 0 and 1 map to RawGuidValue[0] and [1], the same order GetValue reads them in.
      raw.GetFixedBufferElementAtIndex(0).longValue = guid.RawGuidValue[0];
      raw.GetFixedBufferElementAtIndex(1).longValue = guid.RawGuidValue[1];
    }

    static SerializedProperty GetRawGuidProperty(SerializedProperty property) {
      var raw = property.FindPropertyRelativeOrThrow(nameof(NetworkObjectGuid.RawGuidValue));
      // If the found property is not the fixed buffer itself, the property was a wrapper holding a
      // guid, so the same name is looked up one level deeper; a missing name throws.
      return raw.isFixedBuffer ? raw : raw.FindPropertyRelativeOrThrow(nameof(NetworkObjectGuid.RawGuidValue));
    }
  }
}
