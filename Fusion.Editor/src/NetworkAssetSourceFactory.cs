namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEditor;

  /// <summary>
  /// Makes the prefab source of an asset with the first factory (by Order) that can; the direct
  /// reference factory only when allowed.
  /// </summary>
  public class NetworkAssetSourceFactory {
    static List<INetworkAssetSourceFactory> _factories;

    static List<INetworkAssetSourceFactory> Factories => _factories ??= TypeCache.GetTypesDerivedFrom<INetworkAssetSourceFactory>()
      .Where(t => !t.IsAbstract && !t.IsInterface)
      .Select(t => (INetworkAssetSourceFactory)Activator.CreateInstance(t))
      .OrderBy(f => f.Order)
      .ToList();

    public INetworkPrefabSource TryCreatePrefabSource(in NetworkAssetSourceFactoryContext context, bool canUseDirectReference) {
      foreach (var factory in Factories) {
        if (!canUseDirectReference && factory is NetworkAssetSourceFactoryStatic) {
          continue;
        }
        var source = factory.TryCreatePrefabSource(context);
        if (source != null) {
          return source;
        }
      }
      return null;
    }
  }
}
