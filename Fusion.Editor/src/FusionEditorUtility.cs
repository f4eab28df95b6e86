namespace Fusion.Editor {
  using System;
  using System.Linq;
  using UnityEditor;
  using UnityEngine;
  using UnityEngine.SceneManagement;

  /// <summary>
  /// Editor hooks and lookups by object id.
  /// </summary>
  public static class FusionEditorUtility {
    /// <summary>
    /// Raised for each row the hierarchy window draws.
    /// </summary>
    public static event Action<EntityId, Rect> hierarchyWindowItemOnGUI;

    public static UnityEngine.Object IdToObject(EntityId id) => EditorUtility.InstanceIDToObject(id);

    public static void DrawHierarchyItem(EntityId id, Rect position) => hierarchyWindowItemOnGUI?.Invoke(id, position);

    /// <summary>
    /// True when the scene is listed in the build settings.
    /// </summary>
    public static bool IsAddedToBuildSettings(this Scene scene) {
      return EditorBuildSettings.scenes.Any(x => x.path == scene.path);
    }
  }
}
