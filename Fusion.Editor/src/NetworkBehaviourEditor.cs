/*
 * Draws the inspector for every NetworkBehaviour so that its fields show live networked state.
 * OnInspectorGUI first saves each valid target's backing fields into the shared _buffer through
 * TransferBackingFields(true). It then copies state into those fields for display, and after an
 * edit it writes the fields back to state on targets with state authority. Its finally block calls
 * TransferBackingFields(false) to restore the saved values, so the two calls must stay paired and
 * walk the same ValidTargets. Fields marked with DefaultForPropertyAttribute get an icon that
 * opens NetworkPropertyPopup, and a warning with add buttons appears when a target lacks a
 * NetworkObject.
 */
namespace Fusion.Editor {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using UnityEngine;
  using Object = UnityEngine.Object;
  using UnityEditor;
  using Button = UnityEngine.UIElements.Button;

  [CustomEditor(typeof(NetworkBehaviour), true)]
  [CanEditMultipleObjects]
  public class NetworkBehaviourEditor : BehaviourEditor {
    internal const string NETOBJ_REQUIRED_WARN_TEXT = "This <b>NetworkBehaviour</b> requires a <b>NetworkObject</b> component to function.";

    const float ICON_SIZE      = 16f;
    const float ICON_SIZE_HALF = 8f;
    const float ICON_PADDING   = 4f;

    const string NETWORK_BOOL_TYPE_NAME = "NetworkBool";

    /// <summary>
    /// Reused between draws and only ever grown; each valid target owns WordCount ints of it, laid
    /// out in ValidTargets order.
    /// </summary>
    [NonSerialized]
    private int[] _buffer = Array.Empty<int>();

    /// <summary>
    /// Only targets whose NetworkObject exists, is valid and is active in the hierarchy take part
    /// in the state copies.
    /// </summary>
    IEnumerable<NetworkBehaviour> ValidTargets => targets.Cast<NetworkBehaviour>().Where(x => x.Object && x.Object.IsValid && x.Object.gameObject.activeInHierarchy);

    public override void OnInspectorGUI() {
      PrepareOnInspectorGUI();
      var changedState = false;
      TransferBackingFields(true);
      try {
        foreach (var item in ValidTargets) {
          item.CopyStateToBackingFields();
        }
        serializedObject.UpdateIfRequiredOrScript();
        EditorGUI.BeginChangeCheck();
        if (EditorHubWidget.DrawNetworkedPropertiesIcon) {
          SerializedProperty networkPropertyIterator = serializedObject.GetIterator();
          // Passing true only on the first NextVisible call steps into the root; later calls skip
          // children, since PropertyField with includeChildren true draws them itself.
          for (bool entered = true; networkPropertyIterator.NextVisible(entered); entered = false) {
            var networkField = UnityInternal.ScriptAttributeUtility.GetFieldInfoFromProperty.Invoke(networkPropertyIterator, out var _);

            if (networkField != null && Attribute.IsDefined(networkField, typeof(DefaultForPropertyAttribute))) {
              DrawNetworkedProperty(networkField, networkPropertyIterator);
            } else {
              EditorGUILayout.PropertyField(networkPropertyIterator, true);
            }
          }
        } else {
          base.DrawDefaultInspector();
        }
        if (EditorGUI.EndChangeCheck()) {
          serializedObject.ApplyModifiedProperties();
          changedState = true;
          foreach (var item in ValidTargets) {
            // Only targets with state authority get the edited values copied into their state.
            if (item.Object.HasStateAuthority) {
              item.CopyBackingFieldsToState(false);
            }
          }
        }
      } finally {
        // Runs even if drawing throws, so the backing fields get back the values saved in _buffer;
        // Update then reloads the serialized view from them.
        TransferBackingFields(false);
        serializedObject.Update();
        if (changedState) {
          serializedObject.ApplyModifiedProperties();
        }
      }
      DrawNetworkObjectCheck();
      DrawEditorButtons();
    }

    void DrawNetworkedProperty(FieldInfo field, SerializedProperty prop) {

      // Reports whether PropertyField will draw a foldout arrow: types with children that are
      // drawn as one compound field, and NetworkBool, return false.
      static bool WillDrawFoldout(SerializedProperty property) {
        if (!property.hasChildren) {
          return false;
        }

        switch (property.propertyType) {
          case SerializedPropertyType.String:
          case SerializedPropertyType.Color:
          case SerializedPropertyType.ObjectReference:
          case SerializedPropertyType.LayerMask:
          case SerializedPropertyType.Vector2:
          case SerializedPropertyType.Vector3:
          case SerializedPropertyType.Vector4:
          case SerializedPropertyType.Rect:
          case SerializedPropertyType.ArraySize:
          case SerializedPropertyType.Character:
          case SerializedPropertyType.Bounds:
          case SerializedPropertyType.Quaternion:
            return false;
          default:
            if (string.Equals(property.type, NETWORK_BOOL_TYPE_NAME, StringComparison.Ordinal)) {
              return false;
            }
            return true;
        }
      }

      bool willDrawFoldout = WillDrawFoldout(prop);

      Rect rect = EditorGUILayout.GetControlRect(true, EditorGUI.GetPropertyHeight(prop, true));
      // The icon is 16 px square, centred on the first line and half outside the field's left
      // edge; with a line height of 18 it sits (18 - 16) * 0.5 = 1 px down.
      Rect buttonRect = new Rect(rect.x - ICON_SIZE_HALF, rect.y + (EditorGUIUtility.singleLineHeight - ICON_SIZE) * 0.5f, ICON_SIZE, ICON_SIZE);

      //adjust the indent and width of the field instead and use a separate button for changing the networked mode
      float xOffset = ICON_SIZE_HALF + ICON_PADDING;
      // The field moves right by 8 + 4 = 12 px, or 24 px when a foldout arrow is drawn, leaving
      // room beside the icon.
      float adjustedXOffset = willDrawFoldout ? xOffset * 2 : xOffset;

      rect.x += adjustedXOffset;
      rect.width -= adjustedXOffset;

      if (GUI.Button(buttonRect, FusionEditorAssetLibrary.Instance.NetworkPropertyIcon, EditorStyles.iconButton)) {
        PopupWindow.Show(buttonRect, new NetworkPropertyPopup(field, prop));
      }

      GUIContent label = new GUIContent(prop.displayName);
      EditorGUI.PropertyField(rect, prop, label, true);

      EditorGUIUtility.AddCursorRect(buttonRect, MouseCursor.Link);

    }

    /// <summary>
    /// With true, it sizes _buffer, then for each target swaps in its slice, runs
    /// CopyBackingFieldsToState and swaps back; with false, it runs CopyStateToBackingFields on the
    /// same slices. It returns whether any InternalCompare found a difference.
    /// </summary>
    private unsafe bool TransferBackingFields(bool backingFieldsToState) {
      int offset = 0;
      bool stateChanged = false;
      // Example: two targets with WordCount 3 and 5 need 8 ints, at offsets 0 and 3.
      int bufferSize = ValidTargets.Sum(x => x.WordCount);
      if (backingFieldsToState) {
        if (_buffer.Length >= bufferSize) {
          // A large enough array is kept and fully zeroed, including words beyond the new total.
          System.Array.Clear(_buffer, 0, _buffer.Length);
        } else {
          _buffer = new int[bufferSize];
        }
      } else if (_buffer.Length < bufferSize) {
        // The restore pass reads slices laid out by the capture pass, so it throws if the valid
        // targets now need more words than that.
        throw new InvalidOperationException("Buffer is too small");
      }
      fixed (int* buffer = _buffer) {
        foreach (var item in ValidTargets) {
          // InternalSwap gets this slice here and, in the finally block, the value it returned, so
          // each target gets back what it had even if a copy throws.
          var itemData = item.InternalSwap(buffer + offset);
          try {
            if (backingFieldsToState) {
              item.CopyBackingFieldsToState(false);
            } else {
              item.CopyStateToBackingFields();
            }
            if (!stateChanged && item.InternalCompare(itemData) != 0) {
              stateChanged = true;
            }
          } finally {
            item.InternalSwap(itemData);
          }
          offset += item.WordCount;
        }
      }
      return stateChanged;
    }

    void DrawNetworkObjectCheck() {
      // Targets for which GetParentComponent finds no NetworkObject from their transform; the
      // warning shows only if there is at least one.
      List<NetworkBehaviour> missingNetworkObject = targets.Cast<NetworkBehaviour>().Where(x => !NestedComponentUtilities.GetParentComponent<NetworkObject>(x.transform)).ToList();
      if (missingNetworkObject.Any()) {
        using (var scope = new FusionEditorGUI.WarningScope(NETOBJ_REQUIRED_WARN_TEXT, 6f)) {

          IEnumerable<GameObject> selectedObjects = null;
          if (GUI.Button(EditorGUILayout.GetControlRect(false, 22f), "Add Network Object")) {
            selectedObjects = missingNetworkObject.Select(x => x.gameObject).Distinct();
          }

          if (GUI.Button(EditorGUILayout.GetControlRect(false, 22f), "Add Network Object to Root")) {
            // Distinct makes behaviours that share a GameObject, or a root, get one NetworkObject;
            // Undo.AddComponent makes each addition undoable.
            selectedObjects = missingNetworkObject.Select(x => x.transform.root.gameObject).Distinct();
          }

          if (selectedObjects != null) {
            foreach (GameObject o in selectedObjects) {
              Undo.AddComponent<NetworkObject>(o);
            }
            return;
          }
        }
      }
    }
  }
}
