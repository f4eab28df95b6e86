/*
 * Factory at order int.MaxValue that references the prefab directly instead of by path. Component
 * types are fetched from the GameObject behind the instance ID, and other types are wrapped in a
 * lazy reference by that ID. Its TryCreateInternal always returns true.
 */
namespace Fusion.Editor {
	using UnityEditor;
	using UnityEngine;

	public class NetworkAssetSourceFactoryStatic : INetworkAssetSourceFactory {
		public const int Order = int.MaxValue;

		int INetworkAssetSourceFactory.Order => Order;

		protected bool TryCreateInternal<TSource, TAsset>(in NetworkAssetSourceFactoryContext context, out TSource result)
			where TSource : NetworkAssetSourceStaticLazy<TAsset>, new()
			where TAsset : UnityEngine.Object {

			if (typeof(TAsset).IsSubclassOf(typeof(Component))) {
				// The cast assumes the instance ID belongs to a GameObject; any other object type
				// makes it throw.
				var go = (GameObject)EditorUtility.InstanceIDToObject(context.InstanceID);
				result = new TSource {
					Object = go.GetComponent<TAsset>()
				};
			} else {
				result = new TSource {
					Object = new LazyLoadReference<TAsset>(context.InstanceID)
				};
			}
			return true;
		}

		public INetworkPrefabSource TryCreatePrefabSource(in NetworkAssetSourceFactoryContext context) {
			if (TryCreateInternal<NetworkPrefabSourceStaticLazy, NetworkObject>(context, out var prefabSource)) {
				prefabSource.AssetGuid = NetworkObjectGuid.Parse(context.AssetGuid);
			}
			return prefabSource;
		}
	}
}
