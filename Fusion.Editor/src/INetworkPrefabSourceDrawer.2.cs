/*
 * Draws an INetworkPrefabSource managed reference as an optional type thumbnail and a network
 * prefab picker. Picking a prefab builds a new source through NetworkAssetSourceFactory. Clearing
 * the picker stores null. The static helpers accept a null source and are public for use by other
 * drawers.
 */
namespace Fusion.Editor {
  using UnityEditor;
  using UnityEngine;

  [CustomPropertyDrawer(typeof(INetworkPrefabSource), true)]
  class INetworkPrefabSourceDrawer : PropertyDrawerWithErrorHandling {
    const int ThumbnailWidth = 20;

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      using (new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position)) {
        EditorGUI.BeginChangeCheck();
        var source = property.managedReferenceValue as INetworkPrefabSource;
        // With a source present, a 20-pixel thumbnail takes the left edge and the picker gets the
        // rest. Without one, the picker gets the full width.
        position = DrawThumbnailPrefix(position, source);
        source = DrawSourceObjectPicker(position, GUIContent.none, source);
        if (EditorGUI.EndChangeCheck()) {
          property.managedReferenceValue = source;
          property.serializedObject.ApplyModifiedProperties();
        }
      }
    }

    public static Rect DrawThumbnailPrefix(Rect position, INetworkPrefabSource source) {
      if (source == null) {
        return position;
      }

      var rect = position;
      rect.width = ThumbnailWidth;
      FusionEditorGUI.DrawTypeThumbnail(rect, source.GetType(), "NetworkPrefabSource", source.Description);

      position.xMin += ThumbnailWidth;
      return position;
    }
    
    public static void DrawThumbnail(Rect position, INetworkPrefabSource source) {
      if (source == null) {
        return;
      }

      var rect = position;
      // Centres the thumbnail: in a 60-pixel rect it starts 20 pixels in.
      rect.x += (rect.width - ThumbnailWidth) / 2;
      rect.width = ThumbnailWidth;
      FusionEditorGUI.DrawTypeThumbnail(rect, source.GetType(), "NetworkPrefabSource", source.Description);
    }

    public static INetworkPrefabSource DrawSourceObjectPicker(Rect position, GUIContent label, INetworkPrefabSource source) {
      // A null source passes the default guid to the prefab lookup.
      NetworkObjectGuid prefabAssetGuid = source?.AssetGuid ?? default;
      NetworkProjectConfigUtilities.TryGetPrefabEditorInstance(prefabAssetGuid, out var prefab);
      EditorGUI.BeginChangeCheck();
      prefab = NetworkPrefabRefDrawer.DrawNetworkPrefabPicker(position, label, prefab);
      if (EditorGUI.EndChangeCheck()) {
        if (prefab) {
          var factory = new NetworkAssetSourceFactory();
          var context = new NetworkAssetSourceFactoryContext(prefab);
          // Direct references are allowed when the factory builds the source for the picked
          // prefab.
          return factory.TryCreatePrefabSource(in context, canUseDirectReference: true);
        }
        return null;
      }
      // When the picker is unchanged the original source instance is returned, so the caller only
      // stores a new value after a real pick.
      return source;
    }
    
    /// <summary>
    /// The thumbnail and picker share one row, so the height is always a single line.
    /// </summary>
    public override float GetPropertyHeight(SerializedProperty property, GUIContent label) {
      return EditorGUIUtility.singleLineHeight;
    }
  }
}
