namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// Entry points into the editor's internal API, as delegates the drawers call.
  /// </summary>
  static class UnityInternal {

    public static class EditorGUI {
      public delegate string DelayedTextFieldInternalDelegate(Rect position, int id, GUIContent label, string value, string allowedLetters, GUIStyle style);

      public static readonly Func<Rect, int, GUIContent, int, Rect> MultiFieldPrefixLabel =
        (position, id, label, columns) => UnityEditor.EditorGUI.PrefixLabel(position, id, label);

      public static readonly int DelayedTextFieldHash = "DelayedEditorTextField".GetHashCode();

      /// <summary>
      /// A text field that keeps only the allowed letters.
      /// </summary>
      public static readonly DelayedTextFieldInternalDelegate DelayedTextFieldInternal = (position, id, label, value, allowedLetters, style) => {
        var text = UnityEditor.EditorGUI.TextField(position, label, value);
        return allowedLetters == null ? text : string.Concat(Array.FindAll(text.ToCharArray(), c => allowedLetters.IndexOf(c) >= 0));
      };
    }

    public static class EditorGUIUtility {
      /// <summary>
      /// The id of the last control drawn.
      /// </summary>
      public static int LastControlID => 0;
    }

    public static class ScriptAttributeUtility {
      public delegate FieldInfo GetFieldInfoFromPropertyDelegate(SerializedProperty property, out Type type);

      public static readonly Func<FieldInfo, List<PropertyAttribute>> GetFieldAttributes = UnityEditor.ScriptAttributeUtility.GetFieldAttributes;

      public static readonly GetFieldInfoFromPropertyDelegate GetFieldInfoFromProperty = UnityEditor.ScriptAttributeUtility.GetFieldInfoFromProperty;
    }

    /// <summary>
    /// The object picker window; none is open here.
    /// </summary>
    public class ObjectSelector {
      public int objectSelectorID;
      public string searchFilter { get; set; } = string.Empty;

      public static bool isVisible => false;
      public static ObjectSelector get => null;
    }
  }
}
