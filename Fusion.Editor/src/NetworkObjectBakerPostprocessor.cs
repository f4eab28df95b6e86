namespace Fusion.Editor {
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// Bakes the network objects of every prefab imported, through <see cref="NetworkObjectBakerEditTime"/> and its handlers.
  /// </summary>
  class NetworkObjectBakerPostprocessor : AssetPostprocessor {
    static void OnPostprocessAllAssets(string[] importedAssets, string[] deletedAssets, string[] movedAssets, string[] movedFromAssetPaths) {
      NetworkObjectBakerEditTime baker = null;
      foreach (var path in importedAssets) {
        var go = AssetDatabase.LoadAssetAtPath<GameObject>(path);
        if (go && go.GetComponentInChildren<NetworkObject>(true)) {
          baker ??= new NetworkObjectBakerEditTime();
          baker.Bake(go);
        }
      }
    }
  }
}
