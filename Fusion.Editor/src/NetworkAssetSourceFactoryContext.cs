/*
 * Immutable bundle of an asset's GUID, instance ID, name and main-asset flag, passed to asset
 * source factories. It can be built from raw values, from a project-window hierarchy entry or from
 * a live object.
 */
namespace Fusion.Editor {
	using System;
	using UnityEditor;
	using UnityEngine;

	public readonly struct NetworkAssetSourceFactoryContext {

		public readonly int    InstanceID;
		public readonly string AssetGuid;
		public readonly string AssetName;
		public readonly bool   IsMainAsset;

		/// <summary>
		/// Resolved on every read from the instance ID, so it can throw if the ID no longer maps to
		/// an asset.
		/// </summary>
		public string AssetPath => AssetDatabaseUtils.GetAssetPathOrThrow(InstanceID);

		public NetworkAssetSourceFactoryContext(string assetGuid, int instanceID, string assetName, bool isMainAsset) {
			AssetGuid = assetGuid;
			InstanceID = instanceID;
			AssetName = assetName;
			IsMainAsset = isMainAsset;
		}

		public NetworkAssetSourceFactoryContext(HierarchyProperty hierarchyProperty) {
			AssetGuid = hierarchyProperty.guid;
			InstanceID = hierarchyProperty.instanceID;
			AssetName = hierarchyProperty.name;
			IsMainAsset = hierarchyProperty.isMainRepresentation;
		}

		public NetworkAssetSourceFactoryContext(UnityEngine.Object obj) {
			if (!obj) {
				throw new ArgumentNullException(nameof(obj));
			}

			var instanceID = obj.GetInstanceID();
			// Throws for objects that are not stored assets; only the GUID half of the pair is
			// kept.
			var pair = AssetDatabaseUtils.GetGUIDAndLocalFileIdentifierOrThrow(instanceID);

			AssetGuid = pair.Item1;
			InstanceID = instanceID;
			AssetName = obj.name;
			IsMainAsset = AssetDatabase.IsMainAsset(instanceID);
		}
	}

}
