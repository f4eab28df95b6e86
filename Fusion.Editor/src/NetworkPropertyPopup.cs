namespace Fusion.Editor {
  using System.Reflection;
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// The popup of a [Networked] property: which property its backing field holds, and its words.
  /// </summary>
  class NetworkPropertyPopup : PopupWindowContent {
    readonly FieldInfo _field;
    readonly SerializedProperty _property;

    public NetworkPropertyPopup(FieldInfo field, SerializedProperty property) {
      _field = field;
      _property = property;
    }

    public override void OnGUI(Rect rect) {
      var attr = _field.GetCustomAttribute<DefaultForPropertyAttribute>();
      EditorGUILayout.LabelField("Networked Property", attr.PropertyName);
      EditorGUILayout.LabelField("Word Offset", attr.WordOffset.ToString());
      EditorGUILayout.LabelField("Word Count", attr.WordCount.ToString());
    }
  }
}
