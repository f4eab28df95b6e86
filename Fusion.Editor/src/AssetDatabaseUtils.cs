namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// Asset database lookups that throw when an object is not an asset.
  /// </summary>
  public static class AssetDatabaseUtils {

    public static string GetAssetPathOrThrow(int instanceID) {
      var result = AssetDatabase.GetAssetPath(instanceID);
      if (string.IsNullOrEmpty(result)) {
        throw new ArgumentException($"Asset with InstanceID {instanceID} not found");
      }
      return result;
    }

    public static (string, long) GetGUIDAndLocalFileIdentifierOrThrow(int instanceID) {
      if (!AssetDatabase.TryGetGUIDAndLocalFileIdentifier(instanceID, out var guid, out long localId)) {
        throw new ArgumentException($"Asset with InstanceID {instanceID} not found");
      }
      return (guid, localId);
    }

    public static bool HasLabel(UnityEngine.Object obj, string label) {
      if (obj is Component component) {
        obj = component.gameObject;
      }
      return AssetDatabase.GetLabels(obj).Contains(label);
    }

    /// <summary>
    /// A game object of a scene, not of an asset.
    /// </summary>
    public static bool IsSceneObject(GameObject go) {
      return string.IsNullOrEmpty(AssetDatabase.GetAssetPath(go.transform.root.gameObject));
    }

    /// <summary>
    /// The build target groups a project can build for.
    /// </summary>
    public static IEnumerable<BuildTargetGroup> ValidBuildTargetGroups =>
      Enum.GetValues(typeof(BuildTargetGroup)).Cast<BuildTargetGroup>().Where(x => x != BuildTargetGroup.Unknown);
  }
}
