/*
 * Custom inspector drawers for Fusion network types. Prefab fields (through
 * NetworkPrefabAttribute) and NetworkPrefabRef values are drawn as asset-only GameObject pickers.
 * When the object selector is open for that picker, "l:FusionPrefab" is added to its search
 * filter. The choice is stored as an object reference or as a prefab guid. NetworkString values
 * are edited in a text field that round-trips through a fixed int buffer of UTF-32 code units.
 * Rect fields marked with NormalizedRectAttribute get a canvas where the rect, in 0..1
 * coordinates, can be moved, resized, drawn anew or typed as four numbers.
 */
namespace Fusion.Editor {
  using System;
  using System.Text;
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// Picker for GameObject or NetworkObject-derived fields. The serialized value keeps the field's
  /// own type, so for component fields the picked GameObject is converted back into that component
  /// before it is written.
  /// </summary>
  [CustomPropertyDrawer(typeof(NetworkPrefabAttribute))]
  [FusionPropertyDrawerMeta(HasFoldout = false)]
  class NetworkPrefabAttributeDrawer : PropertyDrawerWithErrorHandling {

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      // The type checks below use the leaf type returned here, not fieldInfo.FieldType directly.
      var fieldType = ReflectionUtils.GetUnityLeafType(fieldInfo.FieldType);

      // Any other type only shows an error and draws nothing. NetworkObject subclasses pass here
      // and are checked later with GetComponent(fieldType).
      if (fieldType != typeof(GameObject) && fieldType != typeof(NetworkObject) && !fieldType.IsSubclassOf(typeof(NetworkObject))) {
        SetError($"{nameof(NetworkPrefabAttribute)} only works for {typeof(GameObject)} and {typeof(NetworkObject)} fields");
        return;
      }

      using (var scope = new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position)) {
        GameObject go;
        // The picker always works on a GameObject. A null component reference becomes a null
        // GameObject through Unity's null comparison.
        if (fieldType == typeof(GameObject)) {
          go = (GameObject)property.objectReferenceValue;
        } else {
          var networkObject = (NetworkObject)property.objectReferenceValue;
          go = networkObject != null ? networkObject.gameObject : null;
        }

        // The change check spans the ObjectField and the filter tweak. Passing allowSceneObjects
        // as false below limits the choice to project assets.
        EditorGUI.BeginChangeCheck();

        // restrict to prefabs
        go = (GameObject)EditorGUI.ObjectField(position, go, typeof(GameObject), false);
        if (UnityInternal.ObjectSelector.isVisible) {
          var selector = UnityInternal.ObjectSelector.get;
          // only filter the selector if it's been opened for this property
          if (selector.objectSelectorID == UnityInternal.EditorGUIUtility.LastControlID) {
            // Prepends the label search term unless it is already present. For example, "Player"
            // becomes "l:FusionPrefab Player" and an empty filter becomes just "l:FusionPrefab".
            // The filter is written back only when it changes, so the user's own search text is
            // kept on later repaints.
            string filter = selector.searchFilter;
            if (!filter.Contains("l:FusionPrefab")) {
              if (string.IsNullOrEmpty(filter)) {
                filter = "l:FusionPrefab";
              } else {
                filter = "l:FusionPrefab " + filter;
              }
              selector.searchFilter = filter;
            }
          }
        }

        // A pick that lacks the field's component type sets an error and returns before writing,
        // so the property keeps its previous value.
        if (EditorGUI.EndChangeCheck()) {
          if (go) {
            if (fieldType != typeof(GameObject)) {
              if (!go.GetComponent(fieldType)) {
                SetError($"Prefab {go} does not have a {fieldType} component");
                return;
              }
            }
          }

          // GameObject fields store the GameObject itself. Component fields store the fieldType
          // component found on it. Clearing the picker writes null in both cases.
          property.objectReferenceValue = (go != null && fieldType != typeof(GameObject)) ? (UnityEngine.Object)go.GetComponent(fieldType) : go;
          property.serializedObject.ApplyModifiedProperties();
        }

        // These checks run on every repaint, not only after a change, so an invalid existing value
        // is flagged as soon as it is drawn.
        if (go) {
          if (!go.GetComponent<NetworkObject>()) {
            SetError($"Prefab {go} does not have a {nameof(NetworkObject)} component");
          }

          if (!AssetDatabaseUtils.HasLabel(go, "FusionPrefab")) {
            SetError($"Prefab {go} is not tagged as a Fusion prefab. Try reimporting.");
          }
        }
      }
    }
  }

  /// <summary>
  /// Stores a prefab as a guid, read and written through NetworkObjectGuidDrawer, and resolves that
  /// guid to an editor prefab instance only for display and validation.
  /// </summary>
  [CustomPropertyDrawer(typeof(NetworkPrefabRef))]
  [FusionPropertyDrawerMeta(HasFoldout = false)]
  class NetworkPrefabRefDrawer : PropertyDrawerWithErrorHandling {

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var guid = NetworkObjectGuidDrawer.GetValue(property);

      using (var scope = new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position)) {

        NetworkObject prefab = null;
        // Only a valid guid is looked up, so a default guid draws an empty picker with no error. A
        // failed lookup sets an error, but the picker is still drawn.
        if (guid.IsValid && !NetworkProjectConfigUtilities.TryGetPrefabEditorInstance(guid, out prefab)) {
          SetError($"Prefab with guid {guid} not found.");
        }

        EditorGUI.BeginChangeCheck();

        // The label is GUIContent.none because the prefix label was already drawn by the scope.
        prefab = DrawNetworkPrefabPicker(position, GUIContent.none, prefab);

        if (EditorGUI.EndChangeCheck()) {
          if (prefab) {
            // Clearing the picker writes the default guid, which the IsValid check above treats as
            // "no prefab".
            guid = NetworkObjectEditor.GetPrefabGuid(prefab);
          } else {
            guid = default;
          }

          NetworkObjectGuidDrawer.SetValue(property, guid);
          property.serializedObject.ApplyModifiedProperties();
        }

        // The guid is shown as info text, including one written by an edit in this same pass.
        SetInfo($"{guid}");

        // Three cross-checks on the resolved prefab, of which only the first failing one is
        // reported: its guid must match the stored one, that guid must be valid, and the asset
        // must carry the FusionPrefab label.
        if (prefab) {
          var prefabGuid = NetworkObjectEditor.GetPrefabGuid(prefab);
          if (!guid.Equals(prefabGuid)) {
            // Unity seems to sometimes return the wrong asset, happens when there are multiple prefab assets with the same name (e.g. prefab and prefab_1).
            SetError($"Resolved {prefab} has a different guid ({prefabGuid}) than expected ({guid}). " +
              $"This can happen if prefabs are incorrectly resolved, e.g. when there are multiple resources of the same name.");
          } else if (!prefabGuid.IsValid) {
            SetError($"Prefab {prefab} needs to be reimported.");
          } else if (!AssetDatabaseUtils.HasLabel(prefab, "FusionPrefab")) {
            SetError($"Prefab {prefab} is not tagged as a Fusion prefab. Try reimporting.");
          }
        }
      }
    }

    /// <summary>
    /// Draws the netobj prefab picker field control
    /// </summary>
    public static NetworkObject DrawNetworkPrefabPicker(Rect position, GUIContent label, NetworkObject prefab) {
      // The same asset-only picker and selector filter as the attribute drawer above.
      var go = (GameObject)EditorGUI.ObjectField(position, label, prefab ? prefab.gameObject : null, typeof(GameObject), false);
      if (UnityInternal.ObjectSelector.isVisible) {
        var selector = UnityInternal.ObjectSelector.get;
        // only filter the selector if it's been opened for this property
        if (selector.objectSelectorID == UnityInternal.EditorGUIUtility.LastControlID) {
          string filter = selector.searchFilter;
          if (!filter.Contains("l:FusionPrefab")) {
            if (string.IsNullOrEmpty(filter)) {
              filter = "l:FusionPrefab";
            } else {
              filter = "l:FusionPrefab " + filter;
            }
            selector.searchFilter = filter;
          }
        }
      }

      // Returns the NetworkObject on the picked GameObject. Picking a prefab without one yields
      // null, so the ref drawer then stores the default guid.
      if (go) {
        return go.GetComponent<NetworkObject>();
      }

      return null;
    }
  }

  /// <summary>
  /// Edits NetworkString&lt;&gt; through its "_length" field and the "_data.Data" fixed buffer,
  /// which holds one UTF-32 code unit per int. _str carries the decoded text between the buffer
  /// callbacks and the text field.
  /// </summary>
  [CustomPropertyDrawer(typeof(NetworkString<>))]
  [FusionPropertyDrawerMeta(HasFoldout = false)]
  class NetworkStringDrawer : PropertyDrawerWithErrorHandling {
    /// <summary>
    /// Number of code units to decode. It is set from "_length" before the first buffer update and
    /// from the edited text's length before the second.
    /// </summary>
    private int _expectedLength;
    private string _str = "";

    /// <summary>
    /// _write decodes the buffer into _str, and _read encodes _str into the buffer. Both are
    /// created once per drawer instance and act on its fields.
    /// </summary>
    private Action<int[], int> _write;
    private Action<int[], int> _read;

    public NetworkStringDrawer() : base() {
      _write = (int[] buffer, int charCount) => {
        unsafe {
          fixed (int* charsPtr = buffer) {
            // Reads 4 bytes per int, clamped to the buffer. For example, _length 5 in a 16-int
            // buffer decodes 20 bytes, while a length of 40 would be cut to 16 code units.
            _str = new string((sbyte*)charsPtr, 0, Mathf.Clamp( _expectedLength, 0, charCount ) * 4, Encoding.UTF32);
          }
        }
      };
      _read = (int[] buffer, int charCount) => {
        unsafe {
          fixed (int* charsPtr = buffer) {
            // Encodes at most charCount units. If the text does not fit, _str is cut to the
            // reported character count so the field shows what is actually stored.
            var charsWritten = UTF32Tools.Convert( _str, (uint*)charsPtr, charCount ).CharacterCount;
            if (charsWritten < _str.Length) {
              _str = _str.Substring(0, charsWritten);
            }
          }
        }
      };
    }

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var encodedLength = property.FindPropertyRelativeOrThrow("_length");
      var encodedData = property.FindPropertyRelativeOrThrow("_data.Data");

      // The first update runs with allowSwap and ignoreValue both false, and refreshes _str from
      // serialized data before the text field draws it.
      _expectedLength = encodedLength.intValue;
      encodedData.UpdateFixedBuffer(_read, _write, allowSwap: false, ignoreValue: false);

      EditorGUI.BeginChangeCheck();
      // With several selected objects holding different strings, the field shows the mixed-value
      // state.
      using (new FusionEditorGUI.ShowMixedValueScope(encodedData.hasMultipleDifferentValues)) {
        _str = EditorGUI.TextField(position, label, _str);
      }
      if (EditorGUI.EndChangeCheck()) {
        _expectedLength = _str.Length;
        // encode if the expected length is different, BUT only if there's either a single value or a swapped value was written
        if (encodedData.UpdateFixedBuffer(_read, _write, allowSwap: true, ignoreValue: encodedData.hasMultipleDifferentValues)) {
          // The length is stored in UTF-32 units: for example, "héllo" gives 20 bytes, so 5 units.
          // A surrogate pair counts as one unit here but as two in _str.Length. This runs after
          // _read may have shortened _str.
          encodedLength.intValue = Encoding.UTF32.GetByteCount(_str) / 4;
          encodedData.serializedObject.ApplyModifiedProperties();
        }
      }
    }
  }

  /// <summary>
  /// Edits a Rect in normalized 0..1 space on an inspector canvas. The expanded canvas is fitted to
  /// an aspect ratio and shows corner thumbs. The collapsed canvas still allows moving the whole
  /// rect. Drag state lives in instance fields because a single gesture spans many OnGUI calls.
  /// </summary>
  [CustomPropertyDrawer(typeof(NormalizedRectAttribute))]
  public class NormalizedRectAttributeDrawer : PropertyDrawer {

    /// <summary>
    /// Heights returned by GetPropertyHeight for the expanded and collapsed canvas, including the
    /// label row.
    /// </summary>
    const float EXPANDED_HEIGHT = 140;
    const float COLLAPSE_HEIGHT = 48;

    /// <summary>
    /// Set by a mouse-down inside the expanded canvas but outside the rect. Later drags then span a
    /// new rect from mouseDownStart.
    /// </summary>
    bool isDragNewRect;

    /// <summary>
    /// Per-edge drag flags. Each corner thumb sets one X flag and one Y flag.
    /// </summary>
    bool isDragXMin;
    bool isDragXMax;
    bool isDragYMin;
    bool isDragYMax;

    /// <summary>
    /// Moves the rect without changing its size.
    /// </summary>
    bool isDragAll;

    /// <summary>
    /// Arrow, the enum's default, means no drag is in progress. Any other value is applied as the
    /// cursor over the whole canvas while dragging.
    /// </summary>
    MouseCursor lockCursorStyle;

    /// <summary>
    /// Holds pixels for a new-rect drag, but a normalized offset from the rect's start point for a
    /// move drag.
    /// </summary>
    Vector2 mouseDownStart;

    /// <summary>
    /// Created lazily on the first OnGUI and shared by all instances.
    /// </summary>
    static GUIStyle _compactLabelStyle;
    static GUIStyle _compactValueStyle;

    /// <summary>
    /// Non-Rect properties get the default height so the fallback PropertyField fits.
    /// </summary>
    public override float GetPropertyHeight(SerializedProperty property, GUIContent label) {
      if (property.propertyType == SerializedPropertyType.Rect) {

        if (!property.isExpanded) {
          return COLLAPSE_HEIGHT;
        }

        return EXPANDED_HEIGHT;
      } else {
        return base.GetPropertyHeight(property, label);
      }
    }

    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label) {

      EditorGUI.BeginProperty(position, label, property);
      bool shouldRepaint = false;

      var rect = new Rect(position) {
        height = 17,
      };

      Rect innerRect;
      EditorGUI.LabelField(rect, label);
      // Read before the type check; it is only used in the Rect branch.
      innerRect = property.rectValue;

      if (property.propertyType == SerializedPropertyType.Rect) {
        // The canvas sits below the label row, with 16+3 pixels on top and 2 at the bottom.
        rect = new Rect(position) {
          yMin = position.yMin + 16 + 3,
          yMax = position.yMax - 2,
        };

        var canvas = rect;

        GUI.Box(canvas, GUIContent.none, EditorStyles.helpBox);

        // The foldout in the canvas corner drives isExpanded, which switches GetPropertyHeight
        // between 140 and 48.
        property.isExpanded = GUI.Toggle(new Rect(position) {
          xMin = canvas.xMin + 2,
          yMin = canvas.yMin + 2,
          width = 12,
          height = 16,
        }, property.isExpanded, GUIContent.none, EditorStyles.foldout);

        bool isExpanded = property.isExpanded;

        // Leaves 18 pixels on the left for the foldout and an inset on the other three sides.
        float inset = isExpanded ? 4 : 2;
        Rect viewRect = canvas;
        viewRect.xMin += 18;
        viewRect.yMin += inset;
        viewRect.xMax -= inset;
        viewRect.yMax -= inset;


        if (isExpanded) {

          // For the case where in the editor the aspect ratio is not set
          float aspectRatio = ((NormalizedRectAttribute)attribute).AspectRatio;
          // An AspectRatio of 0 falls back to the main game view's width divided by its height.
          if (aspectRatio == 0) {
            var gameViewSize = UnityEditor.Handles.GetMainGameViewSize();
            aspectRatio = gameViewSize.x / gameViewSize.y;
          }

          // Fit the area to the aspect ratio
          float sideSize = viewRect.height * aspectRatio;
          // Only narrows the view. For example, height 100 at 16:9 gives sideSize 177.8; in a
          // width of 300 the offset is 61, so x shifts by 61 and width becomes 177. A view
          // narrower than sideSize keeps its full width.
          if (sideSize < viewRect.width) {
            float centerOffset = (viewRect.width - sideSize) / 2;
            viewRect.x = viewRect.xMin + (int)centerOffset;
            viewRect.width = (int)sideSize;
          }
        }

        GUI.Box(viewRect, GUIContent.none, EditorStyles.helpBox);

        // Conversions
        var invertY = ((NormalizedRectAttribute)attribute).InvertY;
        Event current = Event.current;

        // NormalizedToPoint puts y = 0 at the top. With InvertY the stored y is flipped, so stored
        // yMin 0.2 is drawn 80% of the way down the view.
        Vector2 startPoint = new Vector2(innerRect.xMin, invertY ? (1f - innerRect.yMin) : innerRect.yMin);
        Vector2 endPoint = new Vector2(innerRect.xMax, invertY ? (1f - innerRect.yMax) : innerRect.yMax);

        Vector2 minPos = Rect.NormalizedToPoint(viewRect, startPoint);
        Vector2 maxPos = Rect.NormalizedToPoint(viewRect, endPoint);

        // Thumbs are 8-pixel squares inside the rect's corners. With InvertY, minPos lies on the
        // bottom edge on screen, so the vertical offsets swap sides.
        Rect left_thumb = new Rect(minPos.x, minPos.y - (invertY ? 8 : 0), 8f, 8f);
        Rect right_thumb = new Rect(maxPos.x - 8f, maxPos.y - (invertY ? 0 : 8), 8f, 8f);
        Rect bottomleft_thumb = new Rect(minPos.x, maxPos.y - (invertY ? 0 : 8), 8f, 8f);
        Rect topright_thumb = new Rect(maxPos.x - 8f, minPos.y - (invertY ? 8 : 0), 8f, 8f);

        // On-screen rect of the stored area, built with the smaller screen y first in either mode.
        Rect middle_drag = Rect.MinMaxRect(minPos.x, invertY ? maxPos.y : minPos.y, maxPos.x, invertY ? minPos.y : maxPos.y);

        // Check cursor state
        if (lockCursorStyle == MouseCursor.Arrow) {
          if (isExpanded) {
            EditorGUIUtility.AddCursorRect(left_thumb, MouseCursor.Link);
            EditorGUIUtility.AddCursorRect(right_thumb, MouseCursor.Link);
            EditorGUIUtility.AddCursorRect(bottomleft_thumb, MouseCursor.Link);
            EditorGUIUtility.AddCursorRect(topright_thumb, MouseCursor.Link);
          }
          EditorGUIUtility.AddCursorRect(middle_drag, MouseCursor.MoveArrow);

        } else {
          EditorGUIUtility.AddCursorRect(viewRect, lockCursorStyle);
        }

        EditorGUI.DrawRect(left_thumb, Color.yellow);
        EditorGUI.DrawRect(right_thumb, Color.yellow);
        EditorGUI.DrawRect(bottomleft_thumb, Color.yellow);
        EditorGUI.DrawRect(topright_thumb, Color.yellow);

        Vector2 mousePosition = current.mousePosition;

        // Only left-button presses and releases are handled. Releasing clears every drag flag and
        // forces a final write below.
        if (current.button == 0) {

          if (current.type == EventType.MouseUp) {
            isDragXMin = false;
            isDragYMin = false;
            isDragXMax = false;
            isDragYMax = false;
            isDragAll = false;
            lockCursorStyle = MouseCursor.Arrow;
            isDragNewRect = false;
            shouldRepaint = true;
          }

          if (current.type == EventType.MouseDown) {
            // Hit tests run in priority order, so a thumb wins over the body it overlaps.
            // left_thumb drags xMin/yMin, right_thumb drags xMax/yMax, and the other two corners
            // mix them.
            if (isExpanded && left_thumb.Contains(mousePosition)) {
              isDragXMin = true;
              isDragYMin = true;
              lockCursorStyle = MouseCursor.Link;
            } else if (isExpanded && right_thumb.Contains(mousePosition)) {
              isDragXMax = true;
              isDragYMax = true;
              lockCursorStyle = MouseCursor.Link;
            } else if (isExpanded && bottomleft_thumb.Contains(mousePosition)) {
              isDragXMin = true;
              isDragYMax = true;
              lockCursorStyle = MouseCursor.Link;
            } else if (isExpanded && topright_thumb.Contains(mousePosition)) {
              isDragXMax = true;
              isDragYMin = true;
              lockCursorStyle = MouseCursor.Link;
            } else if (middle_drag.Contains(mousePosition)) {
              isDragAll = true;
              // Stores the offset from the rect's start point so the rect does not jump to the
              // cursor.
              mouseDownStart = Rect.PointToNormalized(viewRect, mousePosition) - startPoint;
              lockCursorStyle = MouseCursor.MoveArrow;

            } else if (isExpanded && viewRect.Contains(mousePosition)) {

              mouseDownStart = mousePosition;
              isDragNewRect = true;
            }
          }
        }

        // Drag events are not filtered by button; only the flags set on mouse-down decide what
        // changes.
        if (current.type == EventType.MouseDrag) {
          if (isDragNewRect) {
            Vector2 downStartNormalized = Rect.PointToNormalized(viewRect, mouseDownStart);
            Vector2 mouseNormalized = Rect.PointToNormalized(viewRect, current.mousePosition);

            Rect thisRect;
            if (invertY) {
              // Takes the min/max of both points and clamps them to 0..1. For example, down
              // (0.2,0.3) and mouse (0.6,0.1) give y 0.1..0.3, or 0.7..0.9 with InvertY because
              // each y is flipped.
              thisRect = Rect.MinMaxRect(Math.Max(0, Math.Min(downStartNormalized.x, mouseNormalized.x)), Math.Max(0, 1f - Math.Max(downStartNormalized.y, mouseNormalized.y)), Math.Min(1, Math.Max(downStartNormalized.x, mouseNormalized.x)), Math.Min(1, 1f - Math.Min(downStartNormalized.y, mouseNormalized.y)));
            } else {
              thisRect = Rect.MinMaxRect(Math.Max(0, Math.Min(downStartNormalized.x, mouseNormalized.x)), Math.Max(0, Math.Min(downStartNormalized.y, mouseNormalized.y)), Math.Min(1, Math.Max(downStartNormalized.x, mouseNormalized.x)), Math.Min(1, Math.Max(downStartNormalized.y, mouseNormalized.y)));
            }
            property.rectValue = thisRect;

            shouldRepaint = true;

          } else if (isDragAll) {

            Vector2 mouseNormalized = Rect.PointToNormalized(viewRect, current.mousePosition);

            // Keeps innerRect's size and places x and y from mouse minus offset, floored at 0.
            Rect thisRect = new Rect(innerRect) {
              x = Math.Max((mouseNormalized.x - mouseDownStart.x), 0f),
              y = Math.Max((invertY ? (1f - mouseNormalized.y + mouseDownStart.y) : (mouseNormalized.y - mouseDownStart.y)), 0f),
            };

            // Pushes back from the far edge. For example, width 0.4 with x 0.8 gives xMax 1.2, so
            // x becomes 0.6.
            if (thisRect.xMax > 1f) {
              thisRect = new Rect(thisRect) {
                x = thisRect.x + (1f - thisRect.xMax),
              };
            }

            if (thisRect.yMax > 1f) {
              thisRect = new Rect(thisRect) {
                y = thisRect.y + (1f - thisRect.yMax),
              };
            }

            property.rectValue = thisRect;
            shouldRepaint = true;

          } else if (isDragXMin || isDragXMax || isDragYMin || isDragYMax) {
            Vector2 mouseNormalized = Rect.PointToNormalized(viewRect, current.mousePosition);
            // The minimum size is 0.05 horizontally and 0.2 vertically (min_size * 4). For
            // example, dragging xMin past an xMax of 0.5 stops at 0.45.
            const float min_size = 0.05f;

            Rect thisRect;
            if (invertY) {
              thisRect = Rect.MinMaxRect(
                isDragXMin ? Math.Min(mouseNormalized.x, innerRect.xMax - min_size) : innerRect.xMin,
                isDragYMin ? Math.Min(1f - mouseNormalized.y, innerRect.yMax - min_size * 4f) : innerRect.yMin,
                isDragXMax ? Math.Max(mouseNormalized.x, innerRect.xMin + min_size) : innerRect.xMax,
                isDragYMax ? Math.Max(1f - mouseNormalized.y, innerRect.yMin + min_size * 4f) : innerRect.yMax);
            } else {
              thisRect = Rect.MinMaxRect(
                isDragXMin ? Math.Min(mouseNormalized.x, innerRect.xMax - min_size) : innerRect.xMin,
                isDragYMin ? Math.Min(mouseNormalized.y, innerRect.yMax - min_size * 4f) : innerRect.yMin,
                isDragXMax ? Math.Max(mouseNormalized.x, innerRect.xMin + min_size) : innerRect.xMax,
                isDragYMax ? Math.Max(mouseNormalized.y, innerRect.yMin + min_size * 4f) : innerRect.yMax);
            }
            property.rectValue = thisRect;
            shouldRepaint = true;
          }
        }

        float labelWidth = EditorGUIUtility.labelWidth;
        // Four equal columns right of the label width minus 12. For example, width 400 with
        // labelWidth 150 gives 59.5 each.
        float singleLabelSize = (position.width - labelWidth - 12f) * 0.25f;

        // Below 340 pixels the L/R/T/B labels are dropped and values are rounded to 2 decimals
        // instead of 3.
        bool shrink = position.width < 340f;

        Rect numberRect = new Rect(position) {
          xMin = position.xMin + labelWidth,
          height = 16,
          width = singleLabelSize - (shrink ? 0 : 16),
        };

        // Only _compactValueStyle is tested, but both styles are created together.
        if (_compactValueStyle == null) {
          _compactLabelStyle = new GUIStyle(EditorStyles.miniLabel) {
            fontSize = 9,
            alignment = TextAnchor.MiddleLeft,
            padding = new RectOffset(2, 0, 1, 0)
          };
          _compactValueStyle = new GUIStyle(EditorStyles.miniTextField) {
            fontSize = 9,
            alignment = TextAnchor.MiddleLeft,
            padding = new RectOffset(2, 0, 1, 0)
          };
        }

        GUIStyle valueStyle = _compactValueStyle;
        if (!shrink) {
          GUI.Label(new Rect(numberRect) {
            x = (numberRect.xMin + 0 * (singleLabelSize + 4)),
          }, "L:", _compactLabelStyle);
          GUI.Label(new Rect(numberRect) {
            x = (numberRect.xMin + 1 * (singleLabelSize + 4)),
          }, "R:", _compactLabelStyle);
          GUI.Label(new Rect(numberRect) {
            x = (numberRect.xMin + 2 * (singleLabelSize + 4)),
          }, "T:", _compactLabelStyle);
          GUI.Label(new Rect(numberRect) {
            x = (numberRect.xMin + 3 * (singleLabelSize + 4)),
          }, "B:", _compactLabelStyle);
        }
        // Each value box is offset by 16 pixels for its label when not shrunk, plus a 4-pixel gap
        // per preceding column.
        Rect valueRect0 = new Rect(numberRect) {
          x = (numberRect.xMin + 0 * singleLabelSize + (shrink ? 0 : 16)),
        };

        Rect valueRect1 = new Rect(numberRect) {
          x = (numberRect.xMin + 1 * singleLabelSize + (shrink ? 0 : 16) + 4),
        };

        Rect valueRect2 = new Rect(numberRect) {
          x = (numberRect.xMin + 2 * singleLabelSize + (shrink ? 0 : 16) + 8),
        };

        Rect valueRect3 = new Rect(numberRect) {
          x = (numberRect.xMin + 3 * singleLabelSize + (shrink ? 0 : 16) + 12)
        };

        using (EditorGUI.ChangeCheckScope changeScope = new EditorGUI.ChangeCheckScope()) {
          float xMin, xMax, yMin, yMax;

          // With InvertY the third box shows yMax and the fourth yMin, so T and B stay top and
          // bottom.
          if (invertY) {
            xMin = EditorGUI.DelayedFloatField(valueRect0, (float)Math.Round(innerRect.xMin, (shrink) ? 2 : 3), valueStyle);
            xMax = EditorGUI.DelayedFloatField(valueRect1, (float)Math.Round(innerRect.xMax, (shrink) ? 2 : 3), valueStyle);
            yMax = EditorGUI.DelayedFloatField(valueRect2, (float)Math.Round(innerRect.yMax, (shrink) ? 2 : 3), valueStyle);
            yMin = EditorGUI.DelayedFloatField(valueRect3, (float)Math.Round(innerRect.yMin, (shrink) ? 2 : 3), valueStyle);

          } else {
            xMin = EditorGUI.DelayedFloatField(valueRect0, (float)Math.Round(innerRect.xMin, (shrink) ? 2 : 3), valueStyle);
            xMax = EditorGUI.DelayedFloatField(valueRect1, (float)Math.Round(innerRect.xMax, (shrink) ? 2 : 3), valueStyle);
            yMin = EditorGUI.DelayedFloatField(valueRect2, (float)Math.Round(innerRect.yMin, (shrink) ? 2 : 3), valueStyle);
            yMax = EditorGUI.DelayedFloatField(valueRect3, (float)Math.Round(innerRect.yMax, (shrink) ? 2 : 3), valueStyle);
          }

          // Each edited edge is clamped to stay 0.05 from its opposite; for example, xMin 0.9
          // typed against xMax 0.6 becomes 0.55. Fields are compared to unrounded values, so an
          // untouched 0.12345 shown as 0.123 is also written as 0.123.
          if (changeScope.changed) {
            // Adherent increment
            const float min_size = 0.05f;

            if (xMin != innerRect.xMin) {
              innerRect.xMin = Math.Min(xMin, innerRect.xMax - min_size);
            }

            if (xMax != innerRect.xMax) {
              innerRect.xMax = Math.Max(xMax, innerRect.xMin + min_size);
            }

            if (yMax != innerRect.yMax) {
              innerRect.yMax = Math.Max(yMax, innerRect.yMin + min_size);
            }

            if (yMin != innerRect.yMin) {
              innerRect.yMin = Math.Min(yMin, innerRect.yMax - min_size);
            }

            property.rectValue = innerRect;
            property.serializedObject.ApplyModifiedProperties();
          }
        }

        //Borders
        Vector2 borderStart = new Vector2(innerRect.xMin, invertY ? (1f - innerRect.yMin) : innerRect.yMin);
        Vector2 borderEnd = new Vector2(innerRect.xMax, invertY ? (1f - innerRect.yMax) : innerRect.yMax);

        // Uses innerRect, so typed edits show this frame. Drag edits went only to the property and
        // show on the next repaint.
        Vector2 borderStartPos = Rect.NormalizedToPoint(viewRect, borderStart);
        Vector2 borderEndPos = Rect.NormalizedToPoint(viewRect, borderEnd);

        // Translucent white fill marking the stored area.
        EditorGUI.DrawRect(Rect.MinMaxRect(borderStartPos.x, invertY ? borderEndPos.y : borderStartPos.y, borderEndPos.x, invertY ? borderStartPos.y : borderEndPos.y), new Color(1f, 1f, 1f, 0.1f));
      } else {
        // Logs on every draw of a non-Rect field, then falls back to default rendering.
        Debug.LogWarning($"{nameof(NormalizedRectAttribute)} only valid on {typeof(UnityEngine.Rect)} fields. Will use default rendering for '{property.type} {property.name}' in class '{fieldInfo.DeclaringType}'.");
        EditorGUI.PropertyField(position, property, label);
      }

      // Drags and mouse-up commit here, marking the GUI changed and applying the modified
      // properties.
      if (shouldRepaint) {
        GUI.changed = true;
        property.serializedObject.ApplyModifiedProperties();
      }

      EditorGUI.EndProperty();

    }
  }
}
