/*
 * Turns raw numeric data into a hex string cached as a GUIContent, and draws that string in a text
 * field limited to hex digits and spaces. The data can be a span of unmanaged values, a byte list
 * or an integer array property. Each Refresh overload hashes the leading elements that fit within
 * maxLength. It rebuilds the text only when that hash differs from the last one or no builder
 * exists yet, so calling Refresh every GUI frame costs little while the data is unchanged.
 * GetHeight and Draw read the cached text, and Clear resets the cache so the next Refresh rebuilds
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEditor;
using UnityEngine;

namespace Fusion.Editor {

  /// <summary>
  /// Being a struct, each copy keeps its own cache, so the owner should hold it in a field and call
  /// its methods on that field.
  /// </summary>
  internal struct RawDataDrawer {
    StringBuilder _builder;
    GUIContent    _lastValue;
    int           _lastHash;

    public void Clear() {
      // Nulling the builder forces the next Refresh to rebuild even if the hash matches.
      _builder = null;
      _lastHash = 0;
      _lastValue = GUIContent.none;
    }

    public bool HasContent {
      get {
        // A default struct has a null _lastValue until the first Refresh or Clear.
        if (_lastValue == null) { return false; }
        return _lastValue.text.Length > 0;
      }
    }

    public unsafe void Refresh<T>(Span<T> data, int maxLength = 2048, bool addSpaces = true) where T : unmanaged {
      // Two hex digits per byte, so 8 for an int.
      int itemSize = 2 * sizeof(T);
      
      // update hash
      int hash = 0;
      int expectedLength = 0;
      int count;
      // The length check runs before an item is added, so the last item can overshoot. With bytes
      // and spaces each item costs 3: after 682 items the length is 2046, still under 2048, so a
      // 683rd item is taken.
      for (count = 0; count < data.Length && expectedLength < maxLength; count ++) {
        // Only counted items feed the rolling hash, so changes past the cut-off do not trigger a
        // rebuild.
        hash = (hash * 31) + data[count].GetHashCode();
        expectedLength += itemSize;
        if (addSpaces) { expectedLength += 1; }
      }

      // update string, only if hash changed
      if (_builder == null || hash != _lastHash) {
        // For int with spaces this yields "{0:x8} ", which pads each item to a fixed width.
        string format = "{0:x" + (itemSize.ToString()) + "}" + (addSpaces ? " " : "");
        if (_builder == null) { _builder = new StringBuilder(); }
        _builder.Clear();

        for (int i = 0; i < count; i++) {
          _builder.AppendFormat(format, data[i]);
        }

        // A trailing "..." marks data cut off by maxLength.
        if (count < data.Length) {
          _builder.AppendLine("...");
        }

        _lastHash = hash;
        _lastValue = new GUIContent(_builder.ToString());
      } else {
        Debug.Assert(_lastValue != null);
      }
    }

    public void Refresh(IList<byte> values, int maxLength = 2048) {
      Assert.Check(values       != null);
      int itemSize = 2;
      int length = values.Count;

      // update hash
      int hash = 0;
      int expectedLength = 0;
      int count;
      for (count = 0; count < length && expectedLength < maxLength; count++) {
        // Byte values add to the hash as their own numeric value.
        hash = (hash * 31) + values[count];
        expectedLength += itemSize + 1;
      }

      // update string, only if hash changed
      if (_builder == null || hash != _lastHash) {
        string format = "{0:x" + (itemSize.ToString()) + "} ";
        if (_builder == null) { _builder = new StringBuilder(); }
        _builder.Clear();

        for (int i = 0; i < count; i++) {
          _builder.AppendFormat(format, values[i]);
        }

        if (count < length) {
          _builder.AppendLine("...");
        }

        _lastHash = hash;
        _lastValue = new GUIContent(_builder.ToString());
      } else {
        Debug.Assert(_lastValue != null);
      }
    }

    public void Refresh(SerializedProperty property, int maxLength = 2048) {
      Assert.Check(property != null);
      Assert.Check(property.isArray);
      int itemSize;
      // Sets hex digits per element from the element type name; any other type throws.
      switch (property.arrayElementType) {
        case "sbyte":
        case "byte":
          itemSize = 2;
          break;
        case "short":
        case "ushort":
          itemSize = 4;
          break;
        case "int":
        case "uint":
          itemSize = 8;
          break;
        case "long":
        case "ulong":
          itemSize = 16;
          break;
        default:
          throw new NotImplementedException(property.arrayElementType);
      }

      // update hash
      int hash = 0;
      int expectedLength = 0;
      int count;
      for (count = 0; count < property.arraySize && expectedLength < maxLength; count++) {
        // Every element is read as longValue, whatever its declared size.
        hash = (hash * 31) + property.GetArrayElementAtIndex(count).longValue.GetHashCode();
        expectedLength += itemSize + 1;
      }

      // update string, only if hash changed
      if (_builder == null || hash != _lastHash) {
        string format = "{0:x" + (itemSize.ToString()) + "} ";
        if (_builder == null) { _builder = new StringBuilder(); }
        _builder.Clear();

        for (int i = 0; i < count; i++) {
          long value = property.GetArrayElementAtIndex(i).longValue;
          _builder.AppendFormat(format, value);
        }

        if (count < property.arraySize) {
          _builder.AppendLine("...");
        }

        _lastHash = hash;
        _lastValue = new GUIContent(_builder.ToString());
      } else {
        Debug.Assert(_lastValue != null);
      }
    }

    public float GetHeight(float width) {
      // Falls back to empty content so a struct that was never refreshed can still be measured.
      return FusionEditorSkin.RawDataStyle.Value.CalcHeight(_lastValue ?? GUIContent.none, width);
    }

    public string Draw(Rect position) {
      return Draw(GUIContent.none, position);
    }

    public string Draw(GUIContent label, Rect position) {
      int id = GUIUtility.GetControlID(UnityInternal.EditorGUI.DelayedTextFieldHash, FocusType.Keyboard, position);
      // The field is delayed and accepts only hex digits and spaces. The returned string is the
      // edited text, which this struct neither parses nor stores.
      return UnityInternal.EditorGUI.DelayedTextFieldInternal.Invoke(position, id, label, _lastValue?.text ?? string.Empty, "0123456789abcdefABCDEF ", FusionEditorSkin.RawDataStyle);
    }

    public string DrawLayout() {
      // Takes a fixed 18-pixel, single-line rect regardless of GetHeight.
      var rect = EditorGUILayout.GetControlRect(false, 18f, FusionEditorSkin.RawDataStyle);
      return Draw(rect);
    }
  }
}
