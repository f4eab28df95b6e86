/*
 * Converts prefabs, scenes and ScriptableObject assets into JsonNetworkObjectDB records. Each
 * capture clears the id cache and precomputes GlobalObjectId-based string ids for every network
 * object followed by its networked behaviours. It then consumes that flat id list in the same
 * order while building one record per object. A second pass serializes each behaviour to JSON.
 * References to network objects, behaviours or ScriptableObjects become their ids, and other
 * object references become null. Baked plugin data is spliced in as an extra property. The cache
 * lets those references reuse ids already computed within the same capture.
 */
namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEditor;
  using UnityEngine;
  using UnityEngine.SceneManagement;

  class FusionPluginAssetExporter {
    /// <summary>
    /// Key under which baked plugin data is appended to a behaviour's JSON.
    /// </summary>
    internal const string BakedDataPropertyName = "BakedPluginData";

    /// <summary>
    /// Maps each object to its id string for the current capture only; every capture method clears
    /// it first.
    /// </summary>
    readonly Dictionary<UnityEngine.Object, string> _uniqueIdCache = new Dictionary<UnityEngine.Object, string>();
    List<UnityEngine.Object> _objectBuffer = new List<UnityEngine.Object>();

    public static string GetNetworkedTypeName(Type t) {
      return SerializableType.GetShortAssemblyQualifiedName(t);
    }

    public JsonNetworkObjectDB.PrefabData CapturePrefab(NetworkObject prefab) {
      Assert.Check(prefab);

      _uniqueIdCache.Clear();
      // Id layout: root, root's behaviours, then each nested object followed by its behaviours.
      var uniqueIds = GetUniqueIds(prefab, prefab.NestedObjects);

      // Build the raw data
      JsonNetworkObjectDB.PrefabData result = new() {
        UnityAssetPath = AssetDatabaseUtils.GetAssetPathOrThrow(prefab),
        UnityAssetGuid = AssetDatabaseUtils.GetGUIDAndLocalFileIdentifierOrThrow(prefab).GuidStr
      };

      // Same order as the id layout built above, which the slicing below depends on.
      var allObjects = new[] { prefab }.Concat(prefab.NestedObjects).ToList();
      result.Objects = new JsonNetworkObjectDB.PrefabNetworkObjectData[allObjects.Count];
      for (int i = 0; i < allObjects.Count; ++i) {
        result.Objects[i] = CaptureObject<JsonNetworkObjectDB.PrefabNetworkObjectData>(allObjects[i], uniqueIds);
        // Each object consumes one id for itself plus one per behaviour, e.g. an object with two
        // behaviours consumes three.
        uniqueIds         = uniqueIds.Slice(1 + allObjects[i].NetworkedBehaviours.Length);
      }

      // An empty remainder confirms the records and the id list stayed aligned.
      Assert.Check(uniqueIds.Length == 0);

      // Serialization runs only after all ids are cached, so cross-references within the prefab
      // resolve from the cache.
      foreach (var (obj, data) in allObjects.Zip(result.Objects, (a, b) => (a, b))) {
        data.NestedObjectCount = obj.NestedObjects.Length;
        CaptureObjectData(data, obj);
      }

      return result;
    }

    public JsonNetworkObjectDB.SceneData CaptureScene(Scene scene) {
      Assert.Check(scene.IsValid());

      _uniqueIdCache.Clear();
      var sceneAssetGuid = AssetDatabaseUtils.GetAssetGuidOrThrow(scene.path);

      SceneRef sceneRef;
      // A scene in the build list is referenced by index; otherwise its addressable address is
      // used, and if it has neither the capture fails.
      if (scene.buildIndex >= 0) {
        sceneRef = SceneRef.FromIndex(scene.buildIndex);
      } else {
        var address = AssetDatabaseUtils.GetAddress(sceneAssetGuid);
        if (string.IsNullOrEmpty(address) == false) {
          sceneRef = SceneRef.FromPath(address);
        } else {
          throw new InvalidOperationException($"Could not determine the scene ref for {FusionUnitySceneManagerUtils.Dump(scene)}");
        }
      }

      JsonNetworkObjectDB.SceneData result = new() {
        UnityAssetGuid = sceneAssetGuid,
        SceneRef       = sceneRef.ToString(false, false),
        ScenePath      = scene.path,
      };

      // Sorting by SortKey gives a stable order, and the ids below are generated in that same
      // order.
      var objects  = FusionUnitySceneManagerUtils.GetComponents<NetworkObject>(scene, true).OrderBy(x => x.SortKey).ToArray();
      var uniqueIds = GetUniqueIds(objects: objects);

      // Build the raw data
      result.Objects = new JsonNetworkObjectDB.NetworkObjectData[objects.Length];
      for (int i = 0; i < objects.Length; ++i) {
        result.Objects[i] = CaptureObject<JsonNetworkObjectDB.NetworkObjectData>(objects[i], uniqueIds);
        uniqueIds         = uniqueIds.Slice(1 + objects[i].NetworkedBehaviours.Length);
      }

      Assert.Check(uniqueIds.Length == 0);

      // serialize properties
      foreach (var (obj, data) in objects.Zip(result.Objects, (a, b) => (a, b))) {
        CaptureObjectData(data, obj);
      }

      return result;
    }

    public JsonNetworkObjectDB.ScriptableObjectData CaptureAsset(ScriptableObject obj) {
      _uniqueIdCache.Clear();

      JsonNetworkObjectDB.ScriptableObjectData data = new() {
        Name            = obj.name,
        TypeName        = GetNetworkedTypeName(obj.GetType()),
        Data            = PropertiesToJson(obj),
        Id              = GetUniqueId(obj),
        UnityAssetPath  = AssetDatabase.GetAssetPath(obj)
      };

      // The GUID and local file id together identify this object inside its asset file.
      var assetGuid     = AssetDatabaseUtils.GetGUIDAndLocalFileIdentifierOrThrow(obj);
      data.UnityAssetGuid = assetGuid.GuidStr;
      data.UnityFileId    = assetGuid.FileId;
      return data;
    }

    /// <summary>
    /// Index 0 of the span is the object's id and index i+1 belongs to behaviour i.
    /// </summary>
    T CaptureObject<T>(NetworkObject source, ReadOnlySpan<string> uniqueIds) where T : JsonNetworkObjectDB.NetworkObjectData, new() {
      Assert.Check(uniqueIds.Length >= 1 + source.NetworkedBehaviours.Length);

      var result = new T() {
        Name  = source.name,
        Flags = source.Flags,
        TypeName = GetNetworkedTypeName(source.GetType()),
        Id    = uniqueIds[0],
      };

      for (int i = 0; i < source.NetworkedBehaviours.Length; i++) {
        var nb = source.NetworkedBehaviours[i];
        // An empty entry is still added so the behaviour list stays index-aligned with
        // NetworkedBehaviours, which CaptureObjectData pairs by position.
        if (nb == null) {
          Debug.LogError($"Null behaviour in {source}", source);
          result.NetworkedBehaviours.Add(new() { });
          continue;
        }

        result.NetworkedBehaviours.Add(new() {
          TypeName  = GetNetworkedTypeName(nb.GetType()),
          WordCount = NetworkBehaviourUtils.GetWordCount(nb),
          Id        = uniqueIds[i + 1],
        });
      }

      return result;
    }

    void CaptureObjectData(JsonNetworkObjectDB.NetworkObjectData target, NetworkObject source) {
      // Pairs by position, relying on CaptureObject having added exactly one entry per behaviour.
      foreach (var (behaviour, behaviourData) in source.NetworkedBehaviours.Zip(target.NetworkedBehaviours, (a, b) => (a, b))) {
        behaviourData.Data = PropertiesToJson(behaviour);

        if (behaviour is IPluginBakedDataProvider bakedDataProvider) {
          var context   = default(PluginBakedDataContext);
          var bakedData = bakedDataProvider.Bake(ref context);
          if (bakedData != null) {
            var bakedDataJson = PropertiesToJson(bakedData);
            Assert.Check(behaviourData.Data.EndsWith('}'));
            // Drops the closing brace and appends the baked data as one more property, e.g.
            // {"a":1} becomes {"a":1,"BakedPluginData":{...}}.
            behaviourData.Data = $"{behaviourData.Data.Substring(0, behaviourData.Data.Length - 1)},\"{BakedDataPropertyName}\":{bakedDataJson}}}";
          }
        }
      }
    }

    string PropertiesToJson(object obj) {
      // The callback receives a referenced object's instance id. Missing objects and unsupported
      // types serialize as null, and network types and ScriptableObjects as their quoted unique
      // id.
      return JsonUtilityExtensions.ToJsonWithTypeAnnotation(obj, (_, id) => {
        var unityObject = FusionEditorUtility.IdToObject(id);
        if (!unityObject) {
          return "null";
        }
        if (unityObject is NetworkBehaviour || unityObject is NetworkObject || unityObject is ScriptableObject) {
          return "\"" + GetUniqueId(unityObject) + "\"";
        }
        return "null";
      }, null);
    }

    /// <summary>
    /// Collects optional root and object list into one flat buffer so all ids come from a single
    /// batched GlobalObjectId lookup.
    /// </summary>
    ReadOnlySpan<string> GetUniqueIds(NetworkObject root = null, NetworkObject[] objects = null) {
      var buffer = new List<UnityEngine.Object>();

      if (root) {
        buffer.Add(root);
        foreach (var nb in root.NetworkedBehaviours) {
          buffer.Add(nb);
        }
      }

      if (objects != null) {
        foreach (var o in objects) {
          buffer.Add(o);
          foreach (var nb in o.NetworkedBehaviours) {
            buffer.Add(nb);
          }
        }
      }

      var gids       = new GlobalObjectId[buffer.Count];
      var strings    = new string[buffer.Count];

      UnityEditor.GlobalObjectId.GetGlobalObjectIdsSlow(buffer.ToArray(), gids);

      for (int i = 0; i < gids.Length; ++i) {
        var id      = gids[i];
        strings[i]  = $"Id-{id.identifierType}-{id.assetGUID}-{id.targetObjectId}-{id.targetPrefabId}";
        // TryAdd keeps the first id if the same object appears more than once.
        _uniqueIdCache.TryAdd(buffer[i], strings[i]);
      }

      return strings;
    }

    /// <summary>
    /// Used for references outside the precomputed list, such as other assets; the result is cached
    /// for later references in the same capture.
    /// </summary>
    string GetUniqueId(UnityEngine.Object obj) {
      if (_uniqueIdCache.TryGetValue(obj, out var result)) {
        return result;
      }
      var id = GlobalObjectId.GetGlobalObjectIdSlow(obj);
      Assert.Check(!id.Equals(default));
      result = $"Id-{id.identifierType}-{id.assetGUID}-{id.targetObjectId}-{id.targetPrefabId}";
      _uniqueIdCache.Add(obj, result);
      return result;
    }
  }
}
