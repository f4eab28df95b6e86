/*
 * Factory that describes a prefab by its load path relative to a Resources folder, at order 1000.
 * Assets outside any such folder make TryCreatePrefabSource return null.
 */
namespace Fusion.Editor {
	using System;
	using UnityEngine;

	public class NetworkAssetSourceFactoryResource : INetworkAssetSourceFactory {
		public const int Order = 1000;

		int INetworkAssetSourceFactory.Order => Order;

		protected bool TryCreateInternal<TSource, TAsset>(in NetworkAssetSourceFactoryContext context, out TSource result)
			where TSource : NetworkAssetSourceResource<TAsset>, new()
			where TAsset : UnityEngine.Object {

			if (!PathUtils.TryMakeRelativeToFolder(context.AssetPath, "/Resources/", out var path)) {
				result = null;
				return false;
			}

			var resourcePath = PathUtils.GetPathWithoutExtension(path);

			result = new TSource {
				ResourcePath = resourcePath,
				SubObjectName = context.IsMainAsset ? string.Empty : context.AssetName,
			};
			return true;
		}

		public INetworkPrefabSource TryCreatePrefabSource(in NetworkAssetSourceFactoryContext context) {
			if (TryCreateInternal<NetworkPrefabSourceResource, NetworkObject>(context, out var prefabSource)) {
				prefabSource.AssetGuid = NetworkObjectGuid.Parse(context.AssetGuid);
			}
			// Null when the path check failed, since the out value is set to null in that case.
			return prefabSource;
		}
	}
}
