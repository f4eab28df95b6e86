/*
 * Inspector drawer for fields marked with FixedBufferPropertyAttribute, whose serialized form is a
 * fixed int buffer named Data. Plain float and Vector2–4 fields carrying no other attribute take a
 * fast path: a cached surrogate decodes the ints, the values are drawn as float fields, and only
 * edited ints are written back. Every other field goes through SurrogatePool. The pool lends
 * ScriptableObject wrappers with one surrogate per selected object, fills them from the buffers,
 * and draws them with PropertyField. Edits are then encoded back into the buffer.
 * GetPropertyHeight and OnGUIInternal both call Acquire for the same property, and the pool hands
 * them the same entry.
 */
namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using Internal;
  using Unity.Collections.LowLevel.Unsafe;
  using UnityEditor;
  using UnityEngine;
  using Debug = UnityEngine.Debug;

  [CustomPropertyDrawer(typeof(FixedBufferPropertyAttribute))]
  class FixedBufferPropertyAttributeDrawer : PropertyDrawerWithErrorHandling {
    /// <summary>
    /// Name of the fixed buffer field, looked up relative to the drawn property.
    /// </summary>
    public const string FixedBufferFieldName = "Data";
    /// <summary>
    /// Evaluates to "Surrogate.Data", the buffer path inside a wrapper's serialized object.
    /// </summary>
    public const string WrapperSurrogateDataPath = nameof(FusionUnitySurrogateBaseWrapper.Surrogate) + "." + FixedBufferFieldName;
    const float SpacingSubLabel = 2.0f;

    /// <summary>
    /// Filled once per property path by NeedsSurrogate and never cleared for the life of the
    /// drawer.
    /// </summary>
    private Dictionary<string, bool> _needsSurrogateCache = new Dictionary<string, bool>();
    /// <summary>
    /// One surrogate per surrogate type, used on the fast path only to convert between ints and the
    /// value.
    /// </summary>
    private Dictionary<Type, UnitySurrogateBase> _optimisedReaderWriters = new Dictionary<Type, UnitySurrogateBase>();
    static readonly int _multiFieldPrefixId = "MultiFieldPrefixId".GetHashCode();
    /// <summary>
    /// Shared scratch space, grown to the largest fixed buffer seen so far and never shrunk.
    /// </summary>
    static int[] _buffer = Array.Empty<int>();
    /// <summary>
    /// Static, so every drawer instance shares the same wrappers and entries.
    /// </summary>
    private static SurrogatePool _pool = new SurrogatePool();
    /// <summary>
    /// Indexed by component number, which limits the vector path to at most four components.
    /// </summary>
    private static GUIContent[] _vectorProperties = new[] {
      new GUIContent("X"), new GUIContent("Y"), new GUIContent("Z"), new GUIContent("W")
    };

    /// <summary>
    /// Lends and recycles wrappers. Entries are keyed by surrogate type, property path and
    /// selection size, and are aged on editor updates. Expired entries return their wrappers to a
    /// per-type stack.
    /// </summary>
    class SurrogatePool {
      /// <summary>
      /// An entry expires on the 11th aging tick after its last Acquire (10, 9, ..., 0, -1). Ticks
      /// happen only on updates after some Acquire, so nothing ages while nothing is drawn.
      /// </summary>
      const int MaxTTL = 10;
      readonly FieldInfo _surrogateField = typeof(FusionUnitySurrogateBaseWrapper).GetField(nameof(FusionUnitySurrogateBaseWrapper.Surrogate));

      /// <summary>
      /// Wrappers and Surrogates are parallel arrays with one slot per selected object. Property is
      /// the Data property spanning all the wrappers.
      /// </summary>
      public class PropertyEntry {
        public FusionUnitySurrogateBaseWrapper[] Wrappers;
        public SerializedProperty             Property;
        public UnitySurrogateBase[]           Surrogates;
        public int                          TTL;
      }

      /// <summary>
      /// Set by undo/redo and cleared on the next editor update, so for that frame the surrogates
      /// are reloaded from the buffers without comparison.
      /// </summary>
      public bool              Flush   { get; private set; }
      public bool              WasUsed { get; private set; }

      /// <summary>
      /// The third key item is the number of selected objects, so the same path in a
      /// different-sized selection gets a separate entry.
      /// </summary>
      readonly Dictionary<ValueTuple<Type, string, int>, PropertyEntry>                  _used         = new Dictionary<ValueTuple<Type, string, int>, PropertyEntry>();
      readonly Dictionary<Type, Stack<FusionUnitySurrogateBaseWrapper>> _wrappersPool = new Dictionary<Type, Stack<FusionUnitySurrogateBaseWrapper>>();
      public SurrogatePool() {
        Undo.undoRedoPerformed += () => Flush = true;
        EditorApplication.update += () => {
          Flush = false;

          if (!WasUsed) {
            return;
          }
          WasUsed = false;

          List<ValueTuple<Type, string, int>> removeKeys = new List<ValueTuple<Type, string, int>>();
          foreach (KeyValuePair<ValueTuple<Type, string, int>, PropertyEntry> entry in _used) {
            var propertyEntry = entry.Value;
            // Expired keys are only collected here, because removing from _used while enumerating
            // it would throw.
            if (--propertyEntry.TTL < 0) {
              removeKeys.Add(entry.Key);
              foreach (FusionUnitySurrogateBaseWrapper item in propertyEntry.Wrappers) {
                // A wrapper's surrogate was created for the key's type, whose stack Acquire
                // already added, so this lookup finds it.
                _wrappersPool[item.Surrogate.GetType()].Push(item);
              }
            }
          }

          foreach (ValueTuple<Type, string, int> key in removeKeys) {
            _used.Remove(key);
          }
        };

        // After a recompile every wrapper is destroyed. Entries still in _used are rebuilt by
        // Acquire once it sees their wrappers are dead.
        UnityEditor.Compilation.CompilationPipeline.compilationFinished += obj => {
          foreach (FusionUnitySurrogateBaseWrapper wrapper in _wrappersPool.Values.SelectMany(x => x)
                     .Concat(_used.Values.SelectMany(x => x.Wrappers))) {
            UnityEngine.Object.DestroyImmediate(wrapper);
          }
        };
      }

      /// <summary>
      /// Acquires properties for a surrogate. Will reuse if possible.
      /// When acquiring a property that is still in use (e.g. property drawer will draw both
      /// fields values the exact same way, a conscious design decision). Since properties are tracked by target type,
      /// the same instance will be returned. It's OK to modify value of such an instance, especially before the ExitGUI,
      /// because when first used it will be populated with fresh data.
      /// </summary>
      public PropertyEntry Acquire(FieldInfo field, int capacity, SerializedProperty property, Type type) {
        WasUsed = true;
        var createdNew = false;

        // The inferred tuple element names make key.Length the selected-object count used below.
        var key       = (type, property.propertyPath, property.serializedObject.targetObjects.Length);

        PropertyEntry cachedPropertyEntry;
        if (_used.TryGetValue(key, out cachedPropertyEntry)) {
          // Unity's implicit bool conversion counts only wrappers that have not been destroyed.
          int aliveWrapperCount = cachedPropertyEntry.Wrappers.Count(x => x);
          // Dead wrappers are expected all at once, after compilation. The entry is dropped and
          // rebuilt, and the GUI pass is abandoned below.
          if (aliveWrapperCount != cachedPropertyEntry.Wrappers.Length) {
            Debug.Assert(aliveWrapperCount == 0);
            _used.Remove(key);
            createdNew = true;
          } else {
            cachedPropertyEntry.TTL = MaxTTL;
            return cachedPropertyEntry;
          }
        }

        FusionUnitySurrogateBaseWrapper[] wrappers = new FusionUnitySurrogateBaseWrapper[key.Length];

        if (!_wrappersPool.TryGetValue(type, out var pool)) {
          pool = new Stack<FusionUnitySurrogateBaseWrapper>();
          _wrappersPool.Add(type, pool);
        }

        for (int i = 0; i < wrappers.Length; ++i) {
          // Destroyed wrappers left in the stack are discarded, and this also forces an ExitGUI.
          while (pool.Count > 0 && !pool.Peek()) {
            pool.Pop();
            createdNew = true;
          }

          if (pool.Count > 0) {
            wrappers[i] = pool.Pop();
          } else {
            wrappers[i] = ScriptableObject.CreateInstance<FusionUnitySurrogateBaseWrapper>();
          }

          // A wrapper that already holds a surrogate of this type is reused as is. Otherwise it
          // gets a new surrogate sized to the attribute's capacity.
          if (wrappers[i].SurrogateType != type) {
            wrappers[i].Surrogate = (UnitySurrogateBase)Activator.CreateInstance(type);
            wrappers[i].Surrogate.Init(capacity);
            wrappers[i].SurrogateType = type;
          }
        }

        // One SerializedObject over all wrappers makes the surrogate data a multi-object property,
        // so differing values show as mixed.
        PropertyEntry returnValue = new PropertyEntry {
          Property =  new SerializedObject(wrappers).FindPropertyOrThrow(WrapperSurrogateDataPath),
          Surrogates    = wrappers.Select(x => x.Surrogate).ToArray(),
          TTL        = MaxTTL,
          Wrappers     = wrappers!,
        };

        _used.Add(key, returnValue);

        // ExitGUI throws to end the current GUI pass. The entry is already stored, so the next
        // pass reuses it with fresh wrappers.
        if (createdNew) {
          GUIUtility.ExitGUI();
        }

        return returnValue;
      }
    }

    private Type  ActualFieldType => ((FixedBufferPropertyAttribute)attribute).Type;
    private int   Capacity         => ((FixedBufferPropertyAttribute)attribute).Capacity;
    private Type  SurrogateType   => ((FixedBufferPropertyAttribute)attribute).SurrogateType;
    /// <summary>
    /// Returns one line when there is no surrogate type or for an unsupported multi-edit. On the
    /// surrogate path it returns the wrapper property's full height. The fast path needs two lines
    /// when not in wide mode, because labels sit above the fields: with height 18 and spacing 2
    /// that gives 2*18 + 1*2 = 38.
    /// </summary>
    public override float GetPropertyHeight(SerializedProperty property, GUIContent label) {
      if (SurrogateType == null) {
        return EditorGUIUtility.singleLineHeight;
      }

      if (NeedsSurrogate(property)) {
        var bufferProperty = GetFixedBufferProperty(property);
        // Element 0 not being an array element is treated as a multi-object selection the drawer
        // cannot edit.
        if (!bufferProperty.GetFixedBufferElementAtIndex(0).IsArrayElement()) {
          Debug.Assert(property.serializedObject.targetObjects.Length > 1);
          return EditorGUIUtility.singleLineHeight;
        }

        var entry = _pool.Acquire(fieldInfo, Capacity, property, SurrogateType);

        float result;
        try {
          // A throwing surrogate drawer is logged and falls back to one line instead of breaking
          // the inspector.
          result = EditorGUI.GetPropertyHeight(entry.Property);
        } catch (Exception e) {
          FusionEditorLog.ErrorInspector($"Error in GetPropertyHeight for {property.propertyPath}: {e}");
          result = EditorGUIUtility.singleLineHeight;
        }

        return result;
      } else {
        int visibleCount = 1;
        if(!EditorGUIUtility.wideMode) {
          visibleCount++;
        }

        return (visibleCount * EditorGUIUtility.singleLineHeight) + ((visibleCount - 1) * EditorGUIUtility.standardVerticalSpacing);
      }
    }

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      if (NeedsSurrogate(property)) {
        if (SurrogateType == null) {
          SetInfo("[Networked] properties of type " + ActualFieldType.FullName + " in structs are not yet supported");
          EditorGUI.LabelField(position, label, GUIContent.none);
          return;
        }
        
        var capacity      = Capacity;
        var bufferProperty = GetFixedBufferProperty(property);
        // Growing here ensures _buffer fits this buffer before the surrogate updates below.
        Array.Resize(ref _buffer, Math.Max(_buffer.Length, bufferProperty.fixedBufferSize));

        if (!bufferProperty.GetFixedBufferElementAtIndex(0).IsArrayElement()) {
          Debug.Assert(property.serializedObject.targetObjects.Length > 1);
          SetInfo("Type does not support multi-edit");
          EditorGUI.LabelField(position, label);
          return;
        }

        var entry = _pool.Acquire(fieldInfo, capacity, property, SurrogateType);
        
        bool wasChanged = false;
        var targetObjects = property.serializedObject.targetObjects;

        if (targetObjects.Length > 1) {
          // if multi edit - copy values from all targets
          for (int i = 0; i < targetObjects.Length; i++) {
            // Each target is read through its own SerializedObject so its values reach its own
            // surrogate slot, instead of the merged view of the shared property.
            using (var serializedObject = new SerializedObject(targetObjects[i])) {
              using (var bufferProp = serializedObject.FindPropertyOrThrow(property.propertyPath + "." + FixedBufferFieldName)) {
                if (UpdateSurrogateFromFixedBuffer(bufferProp, entry.Surrogates[i], writeBack: false, force: _pool.Flush)) {
                  wasChanged = true;
                }
              }
            }
          }

          if (wasChanged) {
            // Rebuilt so the wrapper property picks up the new surrogate values from all wrappers.
            entry.Property = new SerializedObject(entry.Wrappers).FindPropertyOrThrow(WrapperSurrogateDataPath);
          }
        } else {
          // single object - single value
          Debug.Assert(entry.Surrogates.Length == 1);
          if (UpdateSurrogateFromFixedBuffer(bufferProperty, entry.Surrogates[0], writeBack: false, force: _pool.Flush)) {
            // Pulls the surrogate's new values into the wrapper's serialized state before drawing.
            entry.Property.serializedObject.Update();
          }
        }
        
        EditorGUI.BeginChangeCheck();
        EditorGUI.BeginProperty(position, label, property);
        try {
          EditorGUI.PropertyField(position, entry.Property, label, true );
        } catch (Exception e) {
          FusionEditorLog.ErrorInspector($"Error in OnGUIInternal for {property.propertyPath}: {e}");
        }
        EditorGUI.EndProperty();
        if (EditorGUI.EndChangeCheck()) {
          // Pushes the inspector edit into the wrapper surrogates.
          entry.Property.serializedObject.ApplyModifiedProperties();

          // this makes instant writeback possilbe by comparing to surrogate values
          if (UpdateSurrogateFromFixedBuffer(bufferProperty, entry.Surrogates[0], writeBack: true, !bufferProperty.hasMultipleDifferentValues)) {
            bufferProperty.serializedObject.ApplyModifiedProperties();

            // .. and then set back displayed values to surrogate values
            entry.Property.serializedObject.Update();
          }
        }
      } else {
        if (!_optimisedReaderWriters.TryGetValue(SurrogateType, out var surrogate)) {
          _optimisedReaderWriters.Add(SurrogateType, surrogate = (UnitySurrogateBase)Activator.CreateInstance(SurrogateType));
        }
        
        // NeedsSurrogate returns false only for these four types, so one branch always runs on
        // this path.
        if (ActualFieldType == typeof(float)) {
          DoFloatField(position, property, label, (IUnityValueSurrogate<float>)surrogate);
        } else if (ActualFieldType == typeof(Vector2)) {
          DoFloatVectorProperty(position, property, label, 2, (IUnityValueSurrogate<Vector2>)surrogate);
        } else if (ActualFieldType == typeof(Vector3)) {
          DoFloatVectorProperty(position, property, label, 3, (IUnityValueSurrogate<Vector3>)surrogate);
        } else if (ActualFieldType == typeof(Vector4)) {
          DoFloatVectorProperty(position, property, label, 4, (IUnityValueSurrogate<Vector4>)surrogate);
        }
      }
    }

    /// <summary>
    /// The buffer holds exactly one int. Read decodes it into DataProperty, and after an edit Write
    /// re-encodes it into iVal, which is stored back.
    /// </summary>
    unsafe void DoFloatField(Rect position, SerializedProperty property, GUIContent label, IUnityValueSurrogate<float> surrogate) {
      var            fixedBufferProperty = GetFixedBufferProperty(property);
      Debug.Assert(1 == fixedBufferProperty.fixedBufferSize);

      var fixedBufferElementProperty = fixedBufferProperty.GetFixedBufferElementAtIndex(0);
      
      var iVal = fixedBufferElementProperty.intValue;
      surrogate.Read(&iVal, 1);
      EditorGUI.BeginProperty(position, label, property);
      EditorGUI.BeginChangeCheck();
      
      surrogate.DataProperty = EditorGUI.FloatField(position, label, surrogate.DataProperty);
      
      if (EditorGUI.EndChangeCheck()) {
        surrogate.Write(&iVal, 1);
        fixedBufferElementProperty.intValue = iVal;
        property.serializedObject.ApplyModifiedProperties();
      }

      EditorGUI.EndProperty();
    }

    /// <summary>
    /// T must be count consecutive floats, because its bytes are reinterpreted as a float array.
    /// Edited components are tracked as bits in dirty: changing Y sets dirty to 2, so only ints[1]
    /// is stored and the other components keep their per-object values in a multi-selection.
    /// </summary>
    unsafe void DoFloatVectorProperty<T>(Rect position, SerializedProperty property, GUIContent label, int count, IUnityValueSurrogate<T> readerWriter)
      where T : unmanaged {
      EditorGUI.BeginProperty(position, label, property);

      try {
        var fixedBufferProperty = GetFixedBufferProperty(property);
        Debug.Assert(count == fixedBufferProperty.fixedBufferSize);
        int* ints = stackalloc int[count];
        for (int i = 0; i < count; i++) {
          ints[i] = fixedBufferProperty.GetFixedBufferElementAtIndex(i).intValue;
        }

        readerWriter.Read(ints, 1);

        int dirty = 0;
        T dataProperty = readerWriter.DataProperty;
        var values = (float*)&dataProperty;

        var id = GUIUtility.GetControlID(_multiFieldPrefixId, FocusType.Keyboard, position);
        position = UnityInternal.EditorGUI.MultiFieldPrefixLabel(position, id, label, count);

        // At a width of 1 pixel or less no fields are drawn, and dirty stays 0.
        if (position.width > 1.0f) {
          using (new EditorGUI.IndentLevelScope(-EditorGUI.indentLevel)) {
            // be a little careful, floats are inclusive, so we need to be conservative with the width
            float width = ((position.width - (float)(count - 1) * SpacingSubLabel) / (float)count);
            Rect valRect = new Rect(position) {width = width,};
            for (int i = 0; i < count; i++) {
              GUIContent element = _vectorProperties[i];
              float labelWidth = EditorStyles.label.CalcSize(element).x;
              using (new FusionEditorGUI.LabelWidthScope(labelWidth)) {
                EditorGUI.BeginChangeCheck();
                float newValue = EditorGUI.FloatField(valRect, label: element!, value: values[i]);
                if (EditorGUI.EndChangeCheck()) {
                  dirty |= 1 << i;
                  values[i] = newValue;
                }
              }

              valRect.x += width + SpacingSubLabel;
            }
          }
        }

        if (dirty != 0) {
          readerWriter.DataProperty = dataProperty;
          readerWriter.Write(ints, 1);
          for(int i = 0; i < count; ++i) {
            if((dirty & (1 << i)) != 0) {
              fixedBufferProperty.GetFixedBufferElementAtIndex(i).intValue = ints[i];
            }
          }

          property.serializedObject.ApplyModifiedProperties();
        }
      }
      finally {
        // In finally so BeginProperty stays paired even when a GUI call throws, as ExitGUI does.
        EditorGUI.EndProperty();
      }
    }


    private SerializedProperty GetFixedBufferProperty(SerializedProperty prop) {
      var result = prop.FindPropertyRelativeOrThrow(FixedBufferFieldName);
      Debug.Assert(result.isFixedBuffer);
      return result;
    }

    /// <summary>
    /// Returns false only for float and Vector2–4 fields with at most one field attribute. Any
    /// further attribute sends the field through the surrogate path. The result is cached per
    /// property path.
    /// </summary>
    private bool NeedsSurrogate(SerializedProperty property) {
      if (_needsSurrogateCache.TryGetValue(property.propertyPath, out var needs)) {
        return needs;
      }

      needs = true;
      if (ActualFieldType == typeof(float) || ActualFieldType == typeof(Vector2) || ActualFieldType == typeof(Vector3) || ActualFieldType == typeof(Vector4)) {
        var list = UnityInternal.ScriptAttributeUtility.GetFieldAttributes(fieldInfo);
        if (list == null || list.Count <= 1) {
          needs = false;
        }
      } 

      _needsSurrogateCache.Add(property.propertyPath, needs);
      return needs;
    }

    /// <summary>
    /// Encodes the surrogate into _buffer and compares it with the serialized ints up to the first
    /// difference. From that index it either writes the encoded ints into the property (writeBack)
    /// or copies the property's ints over the buffer. It then decodes the buffer back into the
    /// surrogate. Example: with len 4 and a mismatch at index 2, ints 2 and 3 are exchanged. The
    /// method returns true if anything differed or force was set, and false when all ints match.
    /// </summary>
    private unsafe bool UpdateSurrogateFromFixedBuffer(SerializedProperty sp, UnitySurrogateBase surrogate, bool writeBack, bool force) {
      var len = sp.fixedBufferSize;
      Array.Resize(ref _buffer, Math.Max(_buffer.Length, len));

      SerializedProperty bufferProperty = sp.Copy(); // skip Data property
      bufferProperty.Next(true);                     // skip fixed size
      bufferProperty.Next(true);                     // skip array
      bufferProperty.Next(true);                     // skip array size
      
      fixed (int* ints = _buffer) {
        
        // Clears len*4 bytes, four per int, so ints the surrogate does not write compare as zero.
        UnsafeUtility.MemClear(ints, len * 4);
        try {
          surrogate.Write(ints, Capacity);
        } catch (Exception e) {
          // The error is shown but the comparison continues with whatever the buffer holds.
          SetError($"Failed writing: {e}");
        }

        int i = 0;
        if (!force) {
          while (i < len) {
            Debug.Assert(bufferProperty.propertyType == SerializedPropertyType.Integer);
            if (bufferProperty.intValue != ints[i]) {
              break;
            }

            i++;
            bufferProperty.Next(true);
          }
        }

        if (i < len) {
          if (writeBack) {
            while (i < len) {
              bufferProperty.intValue = ints[i];
              i++;
              bufferProperty.Next(true);
            }
          } else {
            while (i < len) {
              ints[i] = bufferProperty.intValue;
              i++;
              bufferProperty.Next(true);
            }
          }

          // Decoding the merged buffer makes the surrogate match the serialized data, whichever
          // direction was chosen.
          surrogate.Read(ints, Capacity);

          return true;
        }
      }

      return false;
    }
  }
}
