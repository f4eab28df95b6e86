namespace Fusion.Editor {
  using System.Linq;
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// The global NetworkProjectConfig asset: its path, its prefab table, saving it.
  /// </summary>
  public static class NetworkProjectConfigUtilities {

    public static string GetGlobalConfigPath() {
      return NetworkProjectConfigAsset.TryGetGlobal(out var global) ? AssetDatabase.GetAssetPath(global) : string.Empty;
    }

    /// <summary>
    /// The prefab asset with the given GUID.
    /// </summary>
    public static bool TryGetPrefabEditorInstance(NetworkObjectGuid guid, out NetworkObject prefab) {
      var path = AssetDatabase.GUIDToAssetPath(guid.ToString());
      var go = string.IsNullOrEmpty(path) ? null : AssetDatabase.LoadAssetAtPath<GameObject>(path);
      prefab = go ? go.GetComponent<NetworkObject>() : null;
      return prefab != null;
    }

    /// <summary>
    /// The source the global config's prefab table holds for the GUID.
    /// </summary>
    public static bool TryGetGlobalPrefabSource<T>(NetworkObjectGuid guid, out T source) where T : class, INetworkPrefabSource {
      source = null;
      if (NetworkProjectConfigAsset.TryGetGlobal(out var global)) {
        source = global.Prefabs.OfType<T>().FirstOrDefault(x => x.AssetGuid.Equals(guid));
      }
      return source != null;
    }

    /// <summary>
    /// Rebuilds the global prefab table from the spawnable prefabs labelled FusionPrefab.
    /// </summary>
    public static void RebuildPrefabTable() {
      if (!NetworkProjectConfigAsset.TryGetGlobal(out var global)) {
        return;
      }
      var factory = new NetworkAssetSourceFactory();
      global.Prefabs.Clear();
      foreach (var guid in AssetDatabase.FindAssets("l:FusionPrefab")) {
        var go = AssetDatabase.LoadAssetAtPath<GameObject>(AssetDatabase.GUIDToAssetPath(guid));
        var prefab = go ? go.GetComponent<NetworkObject>() : null;
        if (prefab && !prefab.Flags.IsIgnored()) {
          var source = factory.TryCreatePrefabSource(new NetworkAssetSourceFactoryContext(go), false);
          if (source != null) {
            global.Prefabs.Add(source);
          }
        }
      }
      EditorUtility.SetDirty(global);
    }

    public static void SaveGlobalConfig(NetworkProjectConfig config) {
      var global = NetworkProjectConfigAsset.Global;
      global.Config = config;
      EditorUtility.SetDirty(global);
      AssetDatabase.SaveAssets();
    }
  }
}
