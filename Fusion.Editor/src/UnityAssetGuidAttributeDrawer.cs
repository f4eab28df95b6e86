/*
 * Edits an asset GUID stored either as a string or as a fixed buffer of two longs. Next to it sits
 * a 40 px Ping button, and a message reports whether the GUID parses and resolves to an asset. The
 * buffer form is read as raw bytes and reordered with CopyAndMangleGuid into a System.Guid for
 * display. Edited text is parsed and written back through the same reordering. Both forms return
 * the displayed text, which is then checked with the editor's GUID parser and AssetDatabase.
 */
namespace Fusion.Editor {
  using System;
  using UnityEditor;
  using UnityEngine;
  
  [CustomPropertyDrawer(typeof(UnityAssetGuidAttribute))]
  [FusionPropertyDrawerMeta(HasFoldout = false)]
  unsafe class UnityAssetGuidAttributeDrawer : PropertyDrawerWithErrorHandling {
    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      // This frees the room for the Ping button, which is placed at the right end of the field
      // later.
      position.width -= 40;

      string guid;
      // Only this raw form and strings are supported; any other property type throws.
      if ((int) property.propertyType == -1) {
        guid = DrawMangledRawGuid(position, property, label);
      } else if (property.propertyType == SerializedPropertyType.String) {
        using (var scope = new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position))
        {
          EditorGUI.PropertyField(position, property, GUIContent.none, false);
          guid = property.stringValue;
        }
      } else {
        throw new InvalidOperationException();
      }

      var path = string.Empty;
      bool valid;
      {
        valid = GUID.TryParse(guid, out _);
        if (valid) {
          // Clears any earlier message before the checks below set a new one.
          ClearError();
          path = AssetDatabase.GUIDToAssetPath(guid);
        }

        using (new FusionEditorGUI.EnabledScope(!string.IsNullOrEmpty(path))) {
          position.x += position.width;
          position.width = 40;

          if (GUI.Button(position, "Ping")) {
            EditorGUIUtility.PingObject(AssetDatabase.LoadMainAssetAtPath(path));
          }
        }
        
        // error handling, displayed after ping button was displayed
        if (string.IsNullOrEmpty(path)) {
          // An unparsable non-empty GUID shows an error. A valid GUID with no asset path shows a
          // warning. A path whose asset no longer loads shows an error. Otherwise the path is
          // shown as info.
          if (!valid && !string.IsNullOrEmpty(guid)) {
            SetError("Invalid GUID: " + guid);
            return;
          } else if (!string.IsNullOrEmpty(guid)) {
            SetWarning("GUID not found");
            return;
          }
        }
        else {
          if (AssetDatabase.LoadMainAssetAtPath(path) == null) {
            SetError("Asset with this guid does not exist. Last path:\n" + path);
            return;
          } else {
            SetInfo($"Asset path:\n" + path);
          }
        }
      }
    }


    string DrawMangledRawGuid(Rect position, SerializedProperty property, GUIContent label) {
      // Works on a copy so that stepping into children does not move the caller's iterator.
      // Next(true) enters the first child, which must be a direct child fixed buffer of exactly
      // two elements.
      var rawGuidProperty = property.Copy();
      rawGuidProperty.Next(true);
      if (rawGuidProperty.depth != property.depth + 1 || rawGuidProperty.isFixedBuffer == false || rawGuidProperty.fixedBufferSize != 2) {
        throw new InvalidOperationException();
      }
      
      var element0 = rawGuidProperty.GetFixedBufferElementAtIndex(0);
      var element1 = rawGuidProperty.GetFixedBufferElementAtIndex(1);

      string guidString;
      
      // The 16 bytes of the two longs, in buffer order, are the source for the reorder into a
      // Guid.
      long* raw = stackalloc long[2] {
        element0.longValue,
        element1.longValue,
      };
      Guid guid = default;
      CopyAndMangleGuid((byte*) raw, (byte*) &guid);

      using (new FusionEditorGUI.PropertyScope(position, label, property)) {
        EditorGUI.BeginChangeCheck();

        // "N" formats the Guid as 32 hex digits without hyphens.
        guidString = EditorGUI.TextField(position, label, guid.ToString("N"));

        if (EditorGUI.EndChangeCheck()) {
          // Text that does not parse leaves the stored longs untouched and only sets an error.
          if (Guid.TryParse(guidString, out guid)) {
            CopyAndMangleGuid((byte*) &guid, (byte*) raw);

            element0.longValue = *raw;
            element1.longValue = *(raw + 1);
          } else {
            SetError($"Unable to parse {guidString}");
          }
        }
      }

      return guidString;
    }

    /// <summary>
    /// Reverses bytes 0–3, swaps 4–5 and 6–7, and copies bytes 8–15 unchanged. Applying it twice
    /// restores the input, so the same routine serves both directions. src and dst must each hold
    /// 16 bytes and must not overlap, because writing in place would overwrite bytes before they
    /// are read.
    /// </summary>
    public static void CopyAndMangleGuid(byte* src, byte* dst) {
      // undo the Guid ctor mangle
      *(dst + 0) = *(src + 3);
      *(dst + 1) = *(src + 2);
      *(dst + 2) = *(src + 1);
      *(dst + 3) = *(src + 0);
      *(dst + 4) = *(src + 5);
      *(dst + 5) = *(src + 4);
      *(dst + 6) = *(src + 7);
      *(dst + 7) = *(src + 6);
      *(dst + 8) = *(src + 8);
      *(dst + 9) = *(src + 9);
      *(dst + 10) = *(src + 10);
      *(dst + 11) = *(src + 11);
      *(dst + 12) = *(src + 12);
      *(dst + 13) = *(src + 13);
      *(dst + 14) = *(src + 14);
      *(dst + 15) = *(src + 15);
    }
    public bool HasFoldout(SerializedProperty property) => false;
  }
}
