/*
 * Draws fields marked with FixedBufferPropertyAttribute, whose data is stored as a fixed buffer of
 * ints under "Data". A plain float or Vector2–4 field with no other attribute is drawn as compact
 * float fields. The buffer is decoded and encoded in place by one cached surrogate instance per
 * type. Every other field goes through a pooled ScriptableObject wrapper that holds one surrogate
 * per selected object. UpdateSurrogateFromFixedBuffer copies ints between the buffer and that
 * surrogate in both directions. The wrapper's "Surrogate.Data" property is what actually gets
 * drawn and measured. Undo/redo sets a pool flag that forces a full re-read of the buffer on the
 * next pass.
 */
namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Internal;
  using UnityEditor;
  using UnityEngine;
  using Object = UnityEngine.Object;

  [CustomPropertyDrawer(typeof(FixedBufferPropertyAttribute))]
  internal class FixedBufferPropertyAttributeDrawer : PropertyDrawerWithErrorHandling {
    /// <summary>
    /// Name of the fixed buffer child under the drawn property; every lookup in this drawer goes
    /// through it.
    /// </summary>
    public const string FixedBufferFieldName = "Data";
    /// <summary>
    /// Path inside the wrapper's SerializedObject to the surrogate data that gets drawn.
    /// </summary>
    public const string WrapperSurrogateDataPath = "Surrogate.Data";
    /// <summary>
    /// Horizontal step added between vector sub-fields, matching the 2 units reserved per gap in
    /// the width formula.
    /// </summary>
    private const float SpacingSubLabel = 2f;

    private Type ActualFieldType => ((FixedBufferPropertyAttribute)attribute).Type;
    private int Capacity => ((FixedBufferPropertyAttribute)attribute).Capacity;
    private Type SurrogateType => ((FixedBufferPropertyAttribute)attribute).SurrogateType;

    /// <summary>
    /// Height comes from the surrogate's own property when the surrogate path is used, otherwise
    /// one or two plain lines.
    /// </summary>
    public override float GetPropertyHeight(SerializedProperty property, GUIContent label) {

      // Without a surrogate type there is nothing to measure, so a single line is reserved.
      if (SurrogateType == null) {
        return EditorGUIUtility.singleLineHeight;
      }

      SurrogatePool.PropertyEntry entry;
      float height;

      if (NeedsSurrogate(property)) {
        var fixedBufferProp = GetFixedBufferProperty(property);
        // If the first buffer element is not reported as an array element, the drawer treats it as
        // multi-selection and shows only a one-line label.
        var isArrayElement = SerializedPropertyUtilities.IsArrayElement(fixedBufferProp.GetFixedBufferElementAtIndex(0));
        if (!isArrayElement) {
          Debug.Assert(property.serializedObject.targetObjects.Length > 1);
          return EditorGUIUtility.singleLineHeight;
        }

        // Acquire returns the same pooled entry that OnGUIInternal will draw, so height and
        // drawing see the same property.
        entry = _pool.Acquire(fieldInfo, Capacity, property, SurrogateType);
        try {
          height = EditorGUI.GetPropertyHeight(entry.Property);
        } catch (Exception ex) {
          FusionEditorLog.ErrorInspector(string.Format("Error in GetPropertyHeight for {0}: {1}", property.propertyPath, ex));
          // A throwing surrogate drawer still gets one line, so the inspector layout survives.
          height = EditorGUIUtility.singleLineHeight;
        }

      } else {
        var lines = 1;

        if (!EditorGUIUtility.wideMode) {
          // One more line for the label
          lines++;
        }

        // Narrow inspectors put the label on its own line: lines = 2 gives two line heights plus
        // one vertical spacing between them.
        return lines * EditorGUIUtility.singleLineHeight + (lines - 1) * EditorGUIUtility.standardVerticalSpacing;
      }

      return height;
    }

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      // A field without a surrogate type can only be shown as an info label here.
      if (NeedsSurrogate(property)) {
        if (SurrogateType == null) {
          SetInfo($"[Networked] properties of type {ActualFieldType.FullName} in structs are not yet supported");
          EditorGUI.LabelField(position, label, GUIContent.none);
          return;
        }

        var capacity = Capacity;

        var fixedBufferProp = GetFixedBufferProperty(property);

        Array.Resize(ref _buffer, Math.Max(_buffer.Length, fixedBufferProp.fixedBufferSize));

        var isArrayElement = SerializedPropertyUtilities.IsArrayElement(fixedBufferProp.GetFixedBufferElementAtIndex(0));
        if (!isArrayElement) {
          Debug.Assert(property.serializedObject.targetObjects.Length > 1);
          SetInfo("Type does not support multi-edit");
          EditorGUI.LabelField(position, label);
          return;
        }

        // Entries are keyed by surrogate type, property path and selection count, so each distinct
        // multi-selection gets its own wrappers.
        var entry = _pool.Acquire(fieldInfo, Capacity, property, SurrogateType);

        var changed = false;
        var targetObjects = property.serializedObject.targetObjects;
        // With several targets, each object's buffer is read through its own SerializedObject into
        // the surrogate at the same index.
        if (targetObjects.Length > 1) {
          for (var i = 0; i < targetObjects.Length; i++) {
            using (var serializedObject = new SerializedObject(targetObjects[i]))
            using (var sp = SerializedPropertyUtilities.FindPropertyOrThrow(serializedObject, $"{property.propertyPath}.{FixedBufferFieldName}")) {
              // Flush forces a full re-read after undo/redo, even when the leading ints seem
              // unchanged.
              if (UpdateSurrogateFromFixedBuffer(sp, entry.Surrogates[i], write: false, force: _pool.Flush))
                changed = true;
            }
          }

          if (changed) {
            // After any surrogate changed, the drawn property is rebuilt over all wrappers so
            // mixed values and new contents show.
            entry.Property = SerializedPropertyUtilities.FindPropertyOrThrow(new SerializedObject(entry.Wrappers), WrapperSurrogateDataPath);
          }

        } else {
          Debug.Assert(entry.Surrogates.Length == 1);
          // Update makes the wrapper's SerializedObject pick up values just read into the
          // surrogate.
          if (UpdateSurrogateFromFixedBuffer(fixedBufferProp, entry.Surrogates[0], write: false, force: _pool.Flush))
            entry.Property.serializedObject.Update();
        }

        EditorGUI.BeginChangeCheck();
        EditorGUI.BeginProperty(position, label, property);
        try {
          EditorGUI.PropertyField(position, entry.Property, label, true);
        } catch (Exception ex) {
          FusionEditorLog.ErrorInspector(string.Format("Error in OnGUIInternal for {0}: {1}", property.propertyPath, ex));
        }
        EditorGUI.EndProperty();
        // Edits are first applied to the wrapper, then encoded back into the fixed buffer and
        // applied to the real object.
        if (EditorGUI.EndChangeCheck()) {
          entry.Property.serializedObject.ApplyModifiedProperties();
          // Force skips the compare-before-write step unless the selection holds differing buffer
          // values.
          if (UpdateSurrogateFromFixedBuffer(fixedBufferProp, entry.Surrogates[0], write: true, force: !fixedBufferProp.hasMultipleDifferentValues)) {
            fixedBufferProp.serializedObject.ApplyModifiedProperties();
            entry.Property.serializedObject.Update();
          }
        }

      } else {

        // One surrogate per type is created lazily and reused only as an encoder/decoder for the
        // compact fields.
        if (!_optimisedReaderWriters.TryGetValue(SurrogateType, out var readerWriter)) {
          readerWriter = (UnitySurrogateBase)Activator.CreateInstance(SurrogateType);
          _optimisedReaderWriters.Add(SurrogateType, readerWriter);
        }

        if (ActualFieldType == typeof(float)) {
          DoFloatField(position, property, label, (IUnityValueSurrogate<float>)readerWriter);
        } else if (ActualFieldType == typeof(Vector2)) {
          DoFloatVectorProperty(position, property, label, 2, (IUnityValueSurrogate<Vector2>)readerWriter);
        } else if (ActualFieldType == typeof(Vector3)) {
          DoFloatVectorProperty(position, property, label, 3, (IUnityValueSurrogate<Vector3>)readerWriter);
        } else if (ActualFieldType == typeof(Vector4)) {
          DoFloatVectorProperty(position, property, label, 4, (IUnityValueSurrogate<Vector4>)readerWriter);
        }
      }
    }

    /// <summary>
    /// One float stored as a single int: the surrogate decodes it into DataProperty, and an edit is
    /// encoded back into the same int.
    /// </summary>
    unsafe void DoFloatField(Rect position, SerializedProperty property, GUIContent label, IUnityValueSurrogate<float> surrogate) {
      var fixedBufferProp = GetFixedBufferProperty(property);
      Debug.Assert(1 == fixedBufferProp.fixedBufferSize);
      var realProp = fixedBufferProp.GetFixedBufferElementAtIndex(0);
      // The int is copied to a local so the surrogate can work on it through a pointer.
      var n = realProp.intValue;
      surrogate.Read(&n, 1);

      EditorGUI.BeginProperty(position, label, property);
      EditorGUI.BeginChangeCheck();
      surrogate.DataProperty = EditorGUI.FloatField(position, label, surrogate.DataProperty);
      if (EditorGUI.EndChangeCheck()) {
        surrogate.Write(&n, 1);
        realProp.intValue = n;
        property.serializedObject.ApplyModifiedProperties();
      }
      EditorGUI.EndProperty();
    }

    /// <summary>
    /// Vector2–4 drawn as X/Y/Z/W float fields on one line, writing back only the buffer elements
    /// whose component was edited.
    /// </summary>
    unsafe void DoFloatVectorProperty<T>(Rect position, SerializedProperty property, GUIContent label, int count, IUnityValueSurrogate<T> readerWriter) where T : unmanaged {
      EditorGUI.BeginProperty(position, label, property);
      try {
        var fixedBufferProp = GetFixedBufferProperty(property);
        Debug.Assert(count == fixedBufferProp.fixedBufferSize);

        // Stack scratch holding one int per component, filled from the fixed buffer before
        // decoding.
        int* readValues = stackalloc int[count];
        for (int i = 0; i < count; i++) {
          readValues[i] = fixedBufferProp.GetFixedBufferElementAtIndex(i).intValue;
        }
        // Capacity 1: the whole buffer encodes a single value of T.
        readerWriter.Read(readValues, 1);

        var dirty = 0;
        var valueStorage = readerWriter.DataProperty;
        // The decoded vector is addressed as consecutive floats, so values[j] is component j.
        var values = (float*)&valueStorage;

        int multiFieldPrefixId = _multiFieldPrefixId;

        int controlID = GUIUtility.GetControlID(multiFieldPrefixId, FocusType.Keyboard, position);

        // The prefix label is drawn first; the returned rect is the space left for the sub-fields.
        position = UnityInternal.EditorGUI.MultiFieldPrefixLabel.Invoke(position, controlID, label, count);

        // When the label leaves no usable width, no sub-fields are drawn and nothing can change.
        if (position.width > 1.0f) {
          // Indentation is zeroed so the sub-fields are not shifted a second time inside the
          // already indented rect.
          using (new EditorGUI.IndentLevelScope(-EditorGUI.indentLevel)) {
            // Example: count 3, width 98 gives (98 − 4) / 3 ≈ 31.3 per field.
            float width = (position.width - (count - 1) * 2) / (float)count;
            var valRect = new Rect(position) { width = width };

            for (int j = 0; j < count; j++) {
              var content = _vectorProperties[j];
              float num = EditorStyles.label.CalcSize(content).x;
              // Label width shrinks to the letter's text width so the float box gets the remaining
              // space.
              using (new FusionEditorGUI.LabelWidthScope(num)) {
                EditorGUI.BeginChangeCheck();

                float newValue = content != GUIContent.none ? EditorGUI.FloatField(valRect, content, values[j]) : EditorGUI.FloatField(valRect, values[j]);
                if (EditorGUI.EndChangeCheck()) {
                  // Each edited component sets its bit; editing Y of a Vector3 gives dirty =
                  // 0b010.
                  dirty |= 1 << j;
                  values[j] = newValue;
                }
              }

              valRect.x += width + SpacingSubLabel;
            }
          }
        }

        if (dirty != 0) {
          readerWriter.DataProperty = valueStorage;
          // Write re-encodes all components, but only the flagged buffer elements are stored
          // below.
          readerWriter.Write(readValues, 1);

          for (int i = 0; i < count; i++) {
            if ((dirty & (1 << i)) != 0) {
              fixedBufferProp.GetFixedBufferElementAtIndex(i).intValue = readValues[i];
            }
          }

          // ApplyModifiedProperties runs only when a component changed.
          property.serializedObject.ApplyModifiedProperties();
        }

      } finally {
        EditorGUI.EndProperty();
      }
    }

    /// <summary>
    /// Throws when the "Data" child is absent and asserts that it really is a fixed buffer.
    /// </summary>
    SerializedProperty GetFixedBufferProperty(SerializedProperty prop) {
      var fixedBufferProp = SerializedPropertyUtilities.FindPropertyRelativeOrThrow(prop, FixedBufferFieldName);
      Debug.Assert(fixedBufferProp.isFixedBuffer);
      return fixedBufferProp;
    }

    /// <summary>
    /// Result per property path is computed once per drawer instance and cached.
    /// </summary>
    bool NeedsSurrogate(SerializedProperty property) {
      if (_needsSurrogateCache.TryGetValue(property.propertyPath, out bool value))
        return value;

      value = true;

      if (ActualFieldType == typeof(float) || ActualFieldType == typeof(Vector2) || ActualFieldType == typeof(Vector3) ||
          ActualFieldType == typeof(Vector4)) {
        // Any attribute on the field besides this drawer's own sends it through the surrogate
        // path. Only fields with no other attribute use the compact fields.
        List<PropertyAttribute> attributes = UnityInternal.ScriptAttributeUtility.GetFieldAttributes.Invoke(fieldInfo);
        if (attributes == null || attributes.Count <= 1) {
          value = false;
        }
      }

      // A cache hit returns early, so Add never sees an existing key.
      _needsSurrogateCache.Add(property.propertyPath, value);

      return value;
    }

    /// <summary>
    /// Reads/Writes a surrogate instance using SerializedProperty. Use write=false before editing the surrogate, then use write = true if the surrogate contents changes to write it back into the property.
    /// </summary>
    unsafe bool UpdateSurrogateFromFixedBuffer(SerializedProperty sp, UnitySurrogateBase surrogate, bool write, bool force) {
      // Each buffer element is one int, so len is also the scratch size needed.
      var len = sp.fixedBufferSize;

      // The shared scratch only grows, keeping the largest size seen by any drawer.
      Array.Resize(ref _buffer, Math.Max(_buffer.Length, len));

      // A copy is iterated so the caller's property keeps its position.
      var its = sp.Copy();
      its.Next(true); // Mask
      its.Next(true); // Size
      its.Next(true); // Array

      fixed (int* pbuffer = _buffer) {
        // Zeroing up to len keeps leftovers from a larger earlier buffer out of the comparison.
        Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemClear(pbuffer, len * sizeof(int));

        try {
          // The surrogate's current state is encoded into the scratch; if that throws, an error is
          // shown and the zeroed data is used.
          surrogate.Write(pbuffer, Capacity);
        } catch (Exception e) {
          SetError($"Failed writing: {e}");
        }

        // dirty ends at the first index where the property differs from the encoded surrogate.
        // Example: len 4, indices 0 and 1 match, index 2 differs, so dirty = 2 and only indices 2
        // and 3 are copied.
        var dirty = 0;
        if (!force) {
          for (; dirty < len; dirty++) {
            Debug.Assert(its.propertyType == SerializedPropertyType.Integer);
            if (its.intValue != pbuffer[dirty])
              break;
            its.Next(true);
          }
        }

        // No difference found means the surrogate and buffer agree, and false is returned without
        // touching either.
        if (dirty < len) {
          // write copies surrogate ints into the property; otherwise property ints overwrite the
          // scratch.
          if (write) {
            for (; dirty < len; dirty++) {
              its.intValue = pbuffer[dirty];
              its.Next(true);
            }
          } else {
            for (; dirty < len; dirty++) {
              pbuffer[dirty] = its.intValue;
              its.Next(true);
            }
          }

          // Decoding the merged scratch brings the surrogate into line with what the buffer now
          // holds.
          surrogate.Read(pbuffer, Capacity);

          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Keyed by property path, so the same path on a different field type within one drawer
    /// instance would reuse the cached answer.
    /// </summary>
    Dictionary<string, bool> _needsSurrogateCache = new Dictionary<string, bool>();

    /// <summary>
    /// Control ID hint for the multi-field prefix label of vector fields.
    /// </summary>
    static readonly int _multiFieldPrefixId = "MultiFieldPrefixId".GetHashCode();

    /// <summary>
    /// Per drawer instance, indexed by surrogate type.
    /// </summary>
    Dictionary<Type, UnitySurrogateBase> _optimisedReaderWriters = new Dictionary<Type, UnitySurrogateBase>();

    /// <summary>
    /// Static scratch shared by every drawer instance, used for encoding and decoding.
    /// </summary>
    static int[] _buffer = Array.Empty<int>();

    /// <summary>
    /// A single pool shared by all instances, so wrappers survive drawer recreation.
    /// </summary>
    static SurrogatePool _pool = new SurrogatePool();

    static readonly GUIContent[] _vectorProperties = {
      new GUIContent("X"),
      new GUIContent("Y"),
      new GUIContent("Z"),
      new GUIContent("W")
    };

    /// <summary>
    /// Lends ScriptableObject wrappers, each holding a surrogate, to properties and reclaims them
    /// when they stop being drawn.
    /// </summary>
    class SurrogatePool {
      /// <summary>
      /// An entry left unacquired for 11 update ticks in which the pool was used (TTL 10 counts
      /// down to −1) is recycled.
      /// </summary>
      private const int MaxTTL = 10;
      /// <summary>
      /// True from undo/redo until the next editor update, forcing surrogates to re-read their
      /// buffers.
      /// </summary>
      public bool Flush { get; private set; }
      public bool WasUsed { get; private set; }

      System.Reflection.FieldInfo _surrogateField = typeof(FusionUnitySurrogateBaseWrapper).GetField(nameof(FusionUnitySurrogateBaseWrapper.Surrogate));
      /// <summary>
      /// Live entries, keyed by surrogate type, property path and number of selected objects.
      /// </summary>
      Dictionary<(Type SurrogateType, string Path, int TargetsCount), PropertyEntry> _used = new Dictionary<(Type, string, int), PropertyEntry>();
      Dictionary<Type, Stack<FusionUnitySurrogateBaseWrapper>> _wrappersPool = new Dictionary<Type, Stack<FusionUnitySurrogateBaseWrapper>>();

      public SurrogatePool() {
        // After undo/redo, stored buffers may differ from what surrogates hold, so the next pass
        // re-reads everything.
        Undo.undoRedoPerformed += () => { Flush = true; };

        // Each editor tick clears Flush and, only if Acquire ran since the last tick, ages every
        // entry.
        EditorApplication.update += () => {
          Flush = false;

          if (WasUsed == false) {
            return;
          }

          WasUsed = false;

          var removeKeys = new List<(Type SurrogateType, string Path, int TargetsCount)>();

          foreach (var kvp in _used) {
            var prop = kvp.Value;

            // Acquire resets TTL to MaxTTL, so only entries that stop being drawn run out.
            if (--prop.TTL >= 0) {
              continue;
            }

            removeKeys.Add(kvp.Key);

            // Expired wrappers go back to the stack for their surrogate's type.
            foreach (var wrappers in prop.Wrappers) {
              // recycle
              _wrappersPool[wrappers.Surrogate.GetType()].Push(wrappers);
            }
          }

          foreach (var key in removeKeys) {
            _used.Remove(key);
          }
        };

        // After recompilation every pooled and live wrapper is destroyed; Acquire later notices
        // the destroyed objects and rebuilds.
        UnityEditor.Compilation.CompilationPipeline.compilationFinished += (obj) => {
          foreach (var item in _wrappersPool.Values.SelectMany(x => x).Concat(_used.Values.SelectMany(x => x.Wrappers))) {
            UnityEngine.Object.DestroyImmediate(item);
          }
        };
      }

      /// <summary>
      /// One wrapper and surrogate per selected object, plus the drawable property over all
      /// wrappers.
      /// </summary>
      public class PropertyEntry {
        public SerializedProperty Property;
        public UnitySurrogateBase[] Surrogates;
        public int TTL;
        public FusionUnitySurrogateBaseWrapper[] Wrappers;
      }

      /// <summary>
      /// Returns the cached entry for this property when all its wrappers are still alive,
      /// otherwise builds one from pooled or new wrappers.
      /// </summary>
      public PropertyEntry Acquire(System.Reflection.FieldInfo field, int capacity, SerializedProperty property, Type type) {
        WasUsed = true;
        var dirty = false;
        var key = (type, property.propertyPath, TargetsCount: property.serializedObject.targetObjects.Length);

        if (_used.TryGetValue(key, out var entry)) {
          // The Unity object truth test counts wrappers that still exist; any shortfall drops the
          // entry.
          var destroyed = entry.Wrappers.Count(x => x);
          if (destroyed != entry.Wrappers.Length) {
            // pool item destroy but still cached
            Debug.Assert(destroyed == 0);
            _used.Remove(key);
            dirty = true;
          } else {
            entry.TTL = MaxTTL;
            return entry;
          }
        }

        // One wrapper per selected object, in targetObjects order.
        var wrappers = new FusionUnitySurrogateBaseWrapper[key.TargetsCount];

        if (!_wrappersPool.TryGetValue(type, out var poolStack)) {
          poolStack = new Stack<FusionUnitySurrogateBaseWrapper>();
          _wrappersPool.Add(type, poolStack);
        }

        // Destroyed wrappers at the top of the stack are discarded and mark the pool dirty before
        // one is reused.
        for (var i = 0; i < wrappers.Length; i++) {

          // truncate all destroyed items
          while (poolStack.Count > 0 && !poolStack.Peek()) {
            poolStack.Pop();
            dirty = true;
          }

          // A popped wrapper came from the stack for this type.
          if (poolStack.Count > 0) {
            wrappers[i] = poolStack.Pop();
          } else {
            wrappers[i] = ScriptableObject.CreateInstance<FusionUnitySurrogateBaseWrapper>();
          }

          // dirty check
          if (wrappers[i].SurrogateType != type) {
            // A wrapper whose SurrogateType differs from the requested type gets a new surrogate
            // initialised to the field's capacity.
            wrappers[i].Surrogate = (UnitySurrogateBase)Activator.CreateInstance(type);
            wrappers[i].Surrogate.Init(capacity);
            wrappers[i].SurrogateType = type;
          }
        }

        // The SerializedObject spans all wrappers, so multi-editing shows them as one property.
        entry = new PropertyEntry {
          Property = SerializedPropertyUtilities.FindPropertyOrThrow(new SerializedObject(wrappers), WrapperSurrogateDataPath),
          Surrogates = wrappers.Select(x => x.Surrogate).ToArray(),
          TTL = MaxTTL,
          Wrappers = wrappers
        };

        _used.Add(key, entry);

        // When destroyed wrappers were dropped, the current GUI pass is ended by ExitGUI; the new
        // entry is already stored for the next pass.
        if (dirty) {
          GUIUtility.ExitGUI();
        }

        return entry;
      }
    }
  }
}
