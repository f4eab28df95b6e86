/*
 * Draws a string property as a text field with a "..." folder-picker button, and shows an error
 * whenever the stored path does not resolve to an existing directory. The picker runs later from
 * EditorApplication.delayCall, so its result is not written right away. Instead it is parked in
 * the static _awaitingProperty pair of property path and relative folder, and the next OnGUI call
 * for the property with that path writes it. A second delayCall clears the pair if nothing used
 * it. ExpandAndMakeAbsoluteSafe resolves stored values both for the picker's starting folder and
 * for the existence check.
 */
using System;
using System.IO;
using Fusion.Editor;
using UnityEditor;
using UnityEngine;

namespace Fusion.Editor {
  
  [CustomPropertyDrawer(typeof(DirectoryPathAttribute))]
  class DirectoryPathAttributeDrawer : PropertyDrawerWithErrorHandling {
    
    private static readonly GUIContent ButtonContent = new GUIContent("...");
    /// <summary>
    /// Below this width in pixels no button is drawn and only the plain field is shown.
    /// </summary>
    private const int MinWidthRequired = 150;

    /// <summary>
    /// Pending picker result shared by every instance of this drawer; a default pair means nothing
    /// is pending.
    /// </summary>
    private static (string, string) _awaitingProperty;
    
    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      if (property.propertyType != SerializedPropertyType.String) {
        throw new InvalidOperationException("Only applicable on string properties");
      }

      if (position.width >= MinWidthRequired) {
        var buttonSize = EditorStyles.miniButton.CalcSize(ButtonContent);
        // Shrinks the field so the button fits at its right edge, starting at the reduced xMax.
        position.width -= buttonSize.x;

        if (GUI.Button(new Rect(position.xMax, position.y, buttonSize.x, EditorGUIUtility.singleLineHeight), ButtonContent)) {
          var propertyPath = property.propertyPath; // This is more robust than holding on to SerializedProperty object

          var initialFolder = ExpandAndMakeAbsoluteSafe(property.stringValue);

          // Empty, unresolvable or missing folders all fail Directory.Exists, so the picker then
          // opens at "Assets".
          if (!Directory.Exists(initialFolder)) {
            initialFolder = "Assets";
          }

          // Interesting thing happens if this happens during layout pass, as somehow the previous property is undone
          EditorApplication.delayCall += () => {
            var relPath = EditorUtility.OpenFolderPanel("", initialFolder, "");
            // A cancelled panel returns an empty string and leaves the property untouched.
            if (string.IsNullOrEmpty(relPath)) {
              return;
            }

            // The chosen folder is stored relative to the process working directory; a folder
            // outside it gets ".." segments.
            relPath = Path.GetRelativePath(".", relPath);

            relPath = PathUtils.Normalize(relPath);

            _awaitingProperty = (propertyPath, relPath);

            // Now clear the queued one
            EditorApplication.delayCall += () => { _awaitingProperty = default; };
          };
        }
      }

      EditorGUI.PropertyField(position, property, label);

      // Default state has a null Item1, which gives null and then false through the "== true"
      // check.
      if (_awaitingProperty.Item1?.Equals(property.propertyPath) == true) {
        property.stringValue = _awaitingProperty.Item2;
        property.serializedObject.ApplyModifiedProperties();

        // Cleared right after applying so the value is written only once.
        _awaitingProperty = default;
      }

      // Runs on every draw, so values typed by hand are checked too.
      if (!Directory.Exists(ExpandAndMakeAbsoluteSafe(property.stringValue))) {
        SetError("Folder does not exist");
      } else {
        ClearError();
      }
    }

    /// <summary>
    /// Returns an empty string when the expanded path is empty or Path.GetFullPath throws, so
    /// callers simply see a failing Directory.Exists.
    /// </summary>
    private static string ExpandAndMakeAbsoluteSafe(string path) {
      var expanded = Environment.ExpandEnvironmentVariables(path);
      
      if (string.IsNullOrEmpty(expanded)) {
        return string.Empty;
      }

      try {
        return Path.GetFullPath(expanded);
      } catch {
        return string.Empty;
      }
    }
  }
}
