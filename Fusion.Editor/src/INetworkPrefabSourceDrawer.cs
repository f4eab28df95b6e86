/*
 * Draws a managed-reference INetworkPrefabSource on one line. It shows a type thumbnail, followed
 * by a picker of network prefabs. The picker starts from the prefab that matches the current
 * source's asset guid. Choosing a prefab builds a new source through NetworkAssetSourceFactory,
 * and clearing it stores null. The static helpers are public, so other drawers can reuse the
 * thumbnail and picker.
 */
namespace Fusion.Editor {
  using Internal;
  using UnityEditor;
  using UnityEngine;
  using Object = UnityEngine.Object;

  [CustomPropertyDrawer(typeof(INetworkPrefabSource), true)]
  internal class INetworkPrefabSourceDrawer : PropertyDrawerWithErrorHandling {
    private const int ThumbnailWidth = 20;


    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {

      // The prefix label scope hands back the rect left for the thumbnail and picker.
      using (var scope = new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position)) {
        EditorGUI.BeginChangeCheck();

        var source = property.managedReferenceValue as INetworkPrefabSource;

        position = DrawThumbnailPrefix(position, source);
        source = DrawSourceObjectPicker(position, GUIContent.none, source);

        if (EditorGUI.EndChangeCheck()) {
          // The chosen source replaces the managed reference only when the picker changed.
          property.managedReferenceValue = source;
          property.serializedObject.ApplyModifiedProperties();
        }
      }
    }

    /// <summary>
    /// Without a source no thumbnail is drawn and the full rect is returned; otherwise the returned
    /// rect starts 20 units to the right.
    /// </summary>
    public static Rect DrawThumbnailPrefix(Rect position, INetworkPrefabSource source) {
      if (source == null) {
        return position;
      }
      var thumbnailRect = position;
      thumbnailRect.width = ThumbnailWidth;
      FusionEditorGUI.DrawTypeThumbnail(thumbnailRect, source.GetType(), "NetworkPrefabSource", source.Description);
      position.xMin += ThumbnailWidth;
      return position;
    }

    public static void DrawThumbnail(Rect position, INetworkPrefabSource source) {
      if (source == null) {
        return;
      }

      var thumbnailRect = position;
      // Centres a 20-unit thumbnail: in a 100-unit rect it starts at x + 40.
      thumbnailRect.x += (thumbnailRect.width - ThumbnailWidth) / 2;
      thumbnailRect.width = ThumbnailWidth;
      FusionEditorGUI.DrawTypeThumbnail(thumbnailRect, source.GetType(), "NetworkPrefabSource", source.Description);
    }

    public static INetworkPrefabSource DrawSourceObjectPicker(Rect position, GUIContent label, INetworkPrefabSource source) {
      NetworkObject sourcePrefab;

      // A null source looks up the default guid; a failed lookup leaves the picker empty.
      if (NetworkProjectConfigUtilities.TryGetPrefabEditorInstance(source?.AssetGuid ?? default, out sourcePrefab) == false) {
        sourcePrefab = null;
      }

      EditorGUI.BeginChangeCheck();
      sourcePrefab = (NetworkObject)NetworkPrefabRefDrawer.DrawNetworkPrefabPicker(position, label, sourcePrefab);
      if (EditorGUI.EndChangeCheck()) {
        if(sourcePrefab) {
          var factory = new NetworkAssetSourceFactory();
          var context = new NetworkAssetSourceFactoryContext(sourcePrefab);
          // A new source is created from the picked prefab; the old source object is not reused.
          source = factory.TryCreatePrefabSource(context, true);
        } else {
          source = null;
        }
      }

      return source;
    }

    public override float GetPropertyHeight(SerializedProperty property, GUIContent label) {
      return EditorGUIUtility.singleLineHeight;
    }
  }
}
