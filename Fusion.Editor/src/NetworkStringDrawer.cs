/*
 * Edits a NetworkString as a text field by converting between its fixed buffer of UTF-32 code
 * units and a managed string held in _str. Two callbacks go to UpdateFixedBuffer: _write decodes a
 * buffer into _str, and _read encodes _str into a buffer and trims _str to what fit. Each draw
 * first loads the string and shows it; only after an edit are the buffer and the length written
 * back.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEditor;
using UnityEngine;

namespace Fusion.Editor {

  [CustomPropertyDrawer(typeof(NetworkString<>))]
  [FusionPropertyDrawerMeta(HasFoldout = false)]
  internal class NetworkStringDrawer : PropertyDrawerWithErrorHandling {

    private Action<int[], int> _write;
    private Action<int[], int> _read;

    private int _expectedLength;

    private string _str = "";

    public unsafe NetworkStringDrawer() {
      _write = (int[] buffer, int count) => {
        fixed (int* p = buffer) {
          // Each int is one UTF-32 code unit, so the character count is clamped to the buffer size
          // and multiplied by 4 for bytes: a stored length of 20 with count 16 decodes 64 bytes.
          _str = new string((sbyte*)p, 0, Mathf.Clamp(_expectedLength, 0, count) * 4, Encoding.UTF32);
        }
      };

      _read = (int[] buffer, int count) => {
        fixed (int* p = buffer) {
          var strlen = UTF32Tools.Convert(_str, (uint*)p, count).CharacterCount;
          if (strlen < _str.Length) {
            _str = _str.Substring(0, strlen);
          }
        }
      };
    }

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var lengthProp = SerializedPropertyUtilities.FindPropertyRelativeOrThrow(property, nameof(NetworkString<_16>._length));

      var fixedBufferProp = SerializedPropertyUtilities.FindPropertyRelativeOrThrow(property, "_data.Data");

      // This must be set before the buffer is loaded, since _write uses it to know how many
      // characters are valid.
      _expectedLength = lengthProp.intValue;
      SerializedPropertyUtilities.UpdateFixedBuffer(fixedBufferProp, _read, _write, false, false);

      EditorGUI.BeginChangeCheck();
      using (new FusionEditorGUI.ShowMixedValueScope(fixedBufferProp.hasMultipleDifferentValues)) {
        _str = EditorGUI.TextField(position, label, _str);
      }

      if (EditorGUI.EndChangeCheck()) {
        _expectedLength = _str.Length;
        if (SerializedPropertyUtilities.UpdateFixedBuffer(fixedBufferProp, _read, _write, true, fixedBufferProp.hasMultipleDifferentValues)) {
          // The length is stored in UTF-32 units, which is the byte count divided by 4.
          lengthProp.intValue = Encoding.UTF32.GetByteCount(_str) / 4;
          fixedBufferProp.serializedObject.ApplyModifiedProperties();
        }
      }
    }
  }

}
