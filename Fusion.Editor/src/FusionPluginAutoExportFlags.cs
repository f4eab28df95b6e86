/*
 * Single-bit flags 1, 2, 4 and 8 that combine by bitwise OR.
 */
namespace Fusion.Editor {
  using UnityEditor;

  [System.Flags]
  public enum FusionPluginAutoExportFlags {
    Prefabs = 1 << 0,
    ScriptableObjects = 1 << 1,
    Scenes = 1 << 2,
    Code = 1 << 3,
  }
}
