/*
 * Draws a Rect field marked with NormalizedRectAttribute as a preview box with a draggable
 * rectangle inside, plus four numeric fields for its edges. Mouse events drive a small state
 * machine in the drawer's fields. A mouse-down picks a corner handle, the interior or empty space;
 * drag events then resize, move or redraw the rect, and mouse-up clears every flag. The height
 * follows the foldout, and collapsed mode allows only moving. Non-Rect fields fall back to the
 * default drawing with a warning.
 */
using System;
using UnityEngine;
using UnityEditor;

namespace Fusion.Editor {
  using Debug = UnityEngine.Debug;

  [CustomPropertyDrawer(typeof(NormalizedRectAttribute))]
  public class NormalizedRectAttributeDrawer : PropertyDrawer {
    /// <summary>
    /// Drag state lasts across OnGUI calls from mouse-down to mouse-up; the flags say which edges a
    /// drag changes.
    /// </summary>
    private bool isDragNewRect = false;
    private bool isDragXMin = false;
    private bool isDragXMax = false;
    private bool isDragYMin = false;
    private bool isDragYMax = false;
    private bool isDragAll = false;
    /// <summary>
    /// While a drag is active this replaces Arrow, and the whole box uses this cursor so it stays
    /// steady when the mouse leaves a handle.
    /// </summary>
    private MouseCursor lockCursorStyle = MouseCursor.Arrow;
    /// <summary>
    /// Holds the mouse position in pixels for a new-rect drag, or the grab offset from the rect's
    /// min corner in normalized units for a move.
    /// </summary>
    private Vector2 mouseDownStart;

    /// <summary>
    /// Shared by every drawer instance and created on first draw.
    /// </summary>
    private static GUIStyle _compactLabelStyle;
    private static GUIStyle _compactValueStyle;

    private const float EXPANDED_HEIGHT = 140f;
    private const float COLLAPSE_HEIGHT = 48f;


    /// <summary>
    /// Rect fields get a fixed height chosen by their foldout state; other types keep the default
    /// height.
    /// </summary>
    public override float GetPropertyHeight(SerializedProperty property, GUIContent label) {

      if (property.propertyType == SerializedPropertyType.Rect) {
        if (!property.isExpanded) {
          return COLLAPSE_HEIGHT;
        } else {
          return EXPANDED_HEIGHT;
        }
      }

      return base.GetPropertyHeight(property, label);
    }

    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label) {
      EditorGUI.BeginProperty(position, label, property);
      bool changed = false;

      // An AspectRatio of 0 means matching the main Game view, which is resolved below.
      var aspectRatio = (attribute as NormalizedRectAttribute).AspectRatio;

      Rect r;
      Rect titleRect = new Rect(position);
      titleRect.height = 17;
      EditorGUI.LabelField(titleRect, label);
      r = property.rectValue;

      if (property.propertyType == SerializedPropertyType.Rect) {
        titleRect = new Rect(position);
        // The box starts below the 16-pixel label row plus a 3-pixel gap.
        titleRect.yMin += 16 + 3;
        titleRect.yMax -= 2;
        Rect boxRect = titleRect;
        GUI.Box(boxRect, GUIContent.none, EditorStyles.helpBox);

        titleRect = new Rect(position);
        titleRect.xMin = boxRect.xMin + 2;
        titleRect.yMin = boxRect.yMin + 2;
        titleRect.width = 12;
        titleRect.height = 16;
        property.isExpanded = GUI.Toggle(titleRect, property.isExpanded, GUIContent.none, EditorStyles.foldout);

        var isExpanded = property.isExpanded;

        float verticalMargin = isExpanded ? 4 : 2;

        // Leaves 18 pixels on the left for the foldout toggle.
        boxRect.xMin += 18;
        boxRect.yMin += verticalMargin;
        boxRect.xMax -= verticalMargin;
        boxRect.yMax -= verticalMargin;

        // Enforce aspect ratio
        if (isExpanded) {
          if (aspectRatio == 0) {
            var gameviewSize = UnityEditor.Handles.GetMainGameViewSize();
            aspectRatio = gameviewSize.x / gameviewSize.y;
          }

          // The box is narrowed and centered to keep the aspect ratio. For example, a
          // 100-pixel-high box at 16:9 needs a width of 177, so a 300-wide box shrinks to 177 and
          // shifts right by 61. A box that is already narrower is left as is.
          float w = boxRect.height * aspectRatio;
          if (w < boxRect.width) {
            var diff = (boxRect.width - w) / 2f;

            boxRect.x = boxRect.xMin + (int)diff;
            boxRect.width = (int)w;
          }

        }

        GUI.Box(boxRect, GUIContent.none, EditorStyles.helpBox);

        // Invert Y axis or not
        var InvertY = (attribute as NormalizedRectAttribute).InvertY;

        var current = UnityEngine.Event.current;

        // With InvertY, normalized y runs bottom-up, so y is flipped before mapping to GUI pixels,
        // which grow downward: yMin 0.2 maps to 0.8 of the box height.
        var nr = new Vector2(r.xMin, InvertY ? (1 - r.yMin) : r.yMin);
        var xr = new Vector2(r.xMax, InvertY ? 1 - r.yMax : r.yMax);
        var minPos = Rect.NormalizedToPoint(boxRect, nr);
        var maxPos = Rect.NormalizedToPoint(boxRect, xr);

        // Each handle is 8x8 and sits inside the rect at its corner. The y offsets move it inward
        // according to which pixel edge ends up on top after flipping.
        var cp1 = new Rect(minPos.x, minPos.y - (InvertY ? 8 : 0), 8, 8);
        var cp2 = new Rect(maxPos.x - 8, maxPos.y - (InvertY ? 0 : 8), 8, 8);

        var cp3 = new Rect(minPos.x, maxPos.y - (InvertY ? 0 : 8), 8, 8);
        var cp4 = new Rect(maxPos.x - 8, minPos.y - (InvertY ? 8 : 0), 8, 8);

        // Pixel rect of the whole selection; with InvertY the y values swap so min stays above
        // max.
        var cpCenter = Rect.MinMaxRect(minPos.x, InvertY ? maxPos.y : minPos.y, maxPos.x, InvertY ? minPos.y : maxPos.y);

        // Cursor regions are set per handle only when no drag is locked.
        if (lockCursorStyle == MouseCursor.Arrow) {
          if (isExpanded) {
            EditorGUIUtility.AddCursorRect(cp1, MouseCursor.ResizeUpLeft);
            EditorGUIUtility.AddCursorRect(cp2, MouseCursor.ResizeUpLeft);
            EditorGUIUtility.AddCursorRect(cp3, MouseCursor.ResizeUpLeft);
            EditorGUIUtility.AddCursorRect(cp4, MouseCursor.ResizeUpLeft);
          }
          EditorGUIUtility.AddCursorRect(cpCenter, MouseCursor.MoveArrow);
        } else {
          EditorGUIUtility.AddCursorRect(boxRect, lockCursorStyle);
        }

        // draw control points
        EditorGUI.DrawRect(cp1, Color.yellow);
        EditorGUI.DrawRect(cp2, Color.yellow);
        EditorGUI.DrawRect(cp3, Color.yellow);
        EditorGUI.DrawRect(cp4, Color.yellow);

        var mousePos = current.mousePosition;
        // get input
        if (current.button == 0) {
          if (current.type == EventType.MouseUp) {
            isDragXMin = false;
            isDragYMin = false;
            isDragXMax = false;
            isDragYMax = false;
            isDragAll = false;
            lockCursorStyle = MouseCursor.Arrow;
            isDragNewRect = false;
            // Mouse-up also counts as a change, so the end of a drag gets applied.
            changed = true;
          }
          if (current.type == EventType.MouseDown) {
            // Handles are tested before the interior, so a click on a handle that overlaps the
            // rect resizes rather than moves.
            if (isExpanded && cp1.Contains(mousePos)) {
              isDragXMin = true;
              isDragYMin = true;
              lockCursorStyle = MouseCursor.ResizeUpLeft;
            } else if (isExpanded && cp2.Contains(mousePos)) {
              isDragXMax = true;
              isDragYMax = true;
              lockCursorStyle = MouseCursor.ResizeUpLeft;
            } else if (isExpanded && cp3.Contains(mousePos)) {
              isDragXMin = true;
              isDragYMax = true;
              lockCursorStyle = MouseCursor.ResizeUpLeft;
            } else if (isExpanded && cp4.Contains(mousePos)) {
              isDragXMax = true;
              isDragYMin = true;
              lockCursorStyle = MouseCursor.ResizeUpLeft;
            } else if (cpCenter.Contains(mousePos)) {
              isDragAll = true;
              // Saves the grab offset so the point under the cursor stays in the same place in the
              // rect while it moves.
              mouseDownStart = Rect.PointToNormalized(boxRect, mousePos) - nr;
              lockCursorStyle = MouseCursor.MoveArrow;
            } else if (isExpanded && boxRect.Contains(mousePos)) {
              mouseDownStart = mousePos;
              isDragNewRect = true;
            }
          }
        }

        // handle drag
        if (current.type == EventType.MouseDrag) {
          if (isDragNewRect) {
            // Both points are normalized and ordered with min and max, so dragging in any
            // direction gives a valid rect clamped to 0..1. With InvertY both y values are
            // flipped.
            var downStartNormalized = Rect.PointToNormalized(boxRect, mouseDownStart);
            var mouseDownNormalized = Rect.PointToNormalized(boxRect, current.mousePosition);
            Rect dragRect;
            if (InvertY) {
              dragRect = Rect.MinMaxRect(
                Math.Max(0, Math.Min(downStartNormalized.x, mouseDownNormalized.x)),
                Math.Max(0, 1 - Math.Max(downStartNormalized.y, mouseDownNormalized.y)),
                Math.Min(1, Math.Max(downStartNormalized.x, mouseDownNormalized.x)),
                Math.Min(1, 1 - (Math.Min(downStartNormalized.y, mouseDownNormalized.y)))
              );
            } else {
              dragRect = Rect.MinMaxRect(
                Math.Max(0, Math.Min(downStartNormalized.x, mouseDownNormalized.x)),
                Math.Max(0, Math.Min(downStartNormalized.y, mouseDownNormalized.y)),
                Math.Min(1, Math.Max(downStartNormalized.x, mouseDownNormalized.x)),
                Math.Min(1, Math.Max(downStartNormalized.y, mouseDownNormalized.y))
              );
            }

            property.rectValue = dragRect;
            changed = true;
          } else if (isDragAll) {
            var mousePosNormalized = Rect.PointToNormalized(boxRect, current.mousePosition);
            var movedRect = new Rect(r);
            // Only the lower edge is clamped to 0 here; an upper edge past 1 is shifted back below
            // with the size kept. For example, a width of 0.3 moved to x 0.9 ends at x 0.7.
            movedRect.x = Math.Max(mousePosNormalized.x - mouseDownStart.x, 0f);

            movedRect.y = Math.Max(
              InvertY ? (1 - mousePosNormalized.y + mouseDownStart.y) :
                (mousePosNormalized.y - mouseDownStart.y)
              , 0f);

            if (movedRect.xMax > 1) {
              movedRect = new Rect(movedRect);
              movedRect.x = movedRect.x + (1 - movedRect.xMax);
            }

            if (movedRect.yMax > 1) {
              movedRect = new Rect(movedRect);
              movedRect.y = movedRect.y + (1 - movedRect.yMax);
            }

            property.rectValue = movedRect;
            changed = true;
          } else if (isDragXMin || isDragXMax || isDragYMin || isDragYMax) {
            var mousePosNormalized = Rect.PointToNormalized(boxRect, current.mousePosition);
            Rect resizedRect;

            if (InvertY) {
              // Dragged edges follow the mouse but stop short of the opposite edge, at least 0.05
              // apart in x and 0.2 in y, so a handle cannot turn the rect inside out.
              resizedRect = Rect.MinMaxRect(
                isDragXMin ? Math.Min((mousePosNormalized.x), r.xMax - 0.05f) : r.xMin,
                isDragYMin ? Math.Min(1 - (mousePosNormalized.y), r.yMax - 0.2f) : r.yMin,
                isDragXMax ? Math.Max((mousePosNormalized.x), r.xMin + 0.05f) : r.xMax,
                isDragYMax ? Math.Max(1 - (mousePosNormalized.y), r.yMin + 0.2f) : r.yMax
              );
            } else {
              resizedRect = Rect.MinMaxRect(
                isDragXMin ? Math.Min((mousePosNormalized.x), r.xMax - 0.05f) : r.xMin,
                isDragYMin ? Math.Min((mousePosNormalized.y), r.yMax - 0.2f) : r.yMin,
                isDragXMax ? Math.Max((mousePosNormalized.x), r.xMin + 0.05f) : r.xMax,
                isDragYMax ? Math.Max((mousePosNormalized.y), r.yMin + 0.2f) : r.yMax
              );
            }


            property.rectValue = resizedRect;
            changed = true;
          }
        }


        // Below 340 pixels wide, the L/R/T/B labels are dropped and values are rounded to 2 places
        // instead of 3.
        var isVerySmall = position.width < 340;
        var rectLabelWidth = EditorGUIUtility.labelWidth;
        // Splits the space right of the label column into four slots, less three 4-pixel gaps.
        var sizePerButton = (position.width - rectLabelWidth - 12 /* margin between each*/) / (4);

        titleRect = new Rect(position);
        titleRect.xMin = position.xMin + rectLabelWidth;
        titleRect.height = 16;
        titleRect.width = sizePerButton - (isVerySmall ? 0 : 16);
        var reformatRect = titleRect;

        // styles
        if (_compactValueStyle == null) {
          _compactLabelStyle = new GUIStyle(EditorStyles.miniLabel) { fontSize = 9, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(2, 0, 1, 0) };
          _compactValueStyle = new GUIStyle(EditorStyles.miniTextField) { fontSize = 9, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(2, 0, 1, 0) };
        }
        var style = _compactValueStyle;

        if (!isVerySmall) {
          titleRect = new Rect(reformatRect);
          titleRect.x = reformatRect.xMin + (sizePerButton * 0);
          Rect labelRect = titleRect;

          titleRect = new Rect(reformatRect);
          titleRect.x = reformatRect.xMin + ((sizePerButton + 4) * 1);
          Rect labelRect2 = titleRect;


          titleRect = new Rect(reformatRect);
          titleRect.x = reformatRect.xMin + ((sizePerButton + 4) * 2);
          Rect labelRect3 = titleRect;

          titleRect = new Rect(reformatRect);
          titleRect.x = reformatRect.xMin + ((sizePerButton + 4) * 3);
          Rect labelRect4 = titleRect;

          GUI.Label(labelRect, "L:", _compactLabelStyle);
          GUI.Label(labelRect2, "R:", _compactLabelStyle);
          GUI.Label(labelRect3, "T:", _compactLabelStyle);
          GUI.Label(labelRect4, "B:", _compactLabelStyle);
        }

        titleRect = new Rect(reformatRect);
        // Value fields move right by 16 pixels to clear their labels and by 4 more pixels for each
        // gap before them.
        titleRect.x = reformatRect.xMin + (sizePerButton * 0) + (isVerySmall ? 0 : 16);
        Rect valRect = titleRect;

        titleRect = new Rect(reformatRect);
        titleRect.x = reformatRect.xMin + (sizePerButton * 1) + (isVerySmall ? 0 : 16) + 4;
        Rect valRect2 = titleRect;

        titleRect = new Rect(reformatRect);
        titleRect.x = reformatRect.xMin + (sizePerButton * 2) + (isVerySmall ? 0 : 16) + 8;
        Rect valRect3 = titleRect;

        titleRect = new Rect(reformatRect);
        titleRect.x = reformatRect.xMin + (sizePerButton * 3) + (isVerySmall ? 0 : 16) + 12;
        Rect valRect4 = titleRect;

        using (var cc = new EditorGUI.ChangeCheckScope()) {
          float xmin, xmax, ymin, ymax;

          // With InvertY, the third field under T shows yMax and the fourth under B shows yMin,
          // which matches the flipped display.
          if (InvertY) {
            xmin = EditorGUI.DelayedFloatField(valRect, (float)System.Math.Round(r.xMin, isVerySmall ? 2 : 3), style);
            xmax = EditorGUI.DelayedFloatField(valRect2, (float)System.Math.Round(r.xMax, isVerySmall ? 2 : 3), style);


            ymax = EditorGUI.DelayedFloatField(valRect3, 
              (float)System.Math.Round(r.yMax, isVerySmall ? 2 : 3), style);
            ymin = EditorGUI.DelayedFloatField(valRect4, 
              (float)System.Math.Round(r.yMin, isVerySmall ? 2 : 3), style);
          } else {
            xmin = EditorGUI.DelayedFloatField(valRect, (float)System.Math.Round(r.xMin, isVerySmall ? 2 : 3), style);
            xmax = EditorGUI.DelayedFloatField(valRect2, (float)System.Math.Round(r.xMax, isVerySmall ? 2 : 3), style);
            ymin = EditorGUI.DelayedFloatField(valRect3, (float)System.Math.Round(r.yMin, isVerySmall ? 2 : 3), style);
            ymax = EditorGUI.DelayedFloatField(valRect4, (float)System.Math.Round(r.yMax, isVerySmall ? 2 : 3), style);
          }

          if (cc.changed) {
            // Each edited edge stays at least 0.05 from its opposite edge. x is checked before y,
            // and for y the max is checked before the min, so each check uses the other edge's
            // value as already updated.
            if (xmin != r.xMin) r.xMin = System.Math.Min(xmin, r.xMax - 0.05f);
            if (xmax != r.xMax) r.xMax = System.Math.Max(xmax, r.xMin + 0.05f);

            if (ymax != r.yMax) r.yMax = System.Math.Max(ymax, r.yMin + 0.05f);
            if (ymin != r.yMin) r.yMin = System.Math.Min(ymin, r.yMax - 0.05f);


            property.rectValue = r;
            property.serializedObject.ApplyModifiedProperties();
          }

        }

        // A translucent fill of the selection is drawn last so it lies on top of the box.
        EditorGUI.DrawRect(Rect.MinMaxRect(minPos.x, InvertY ? maxPos.y : minPos.y, maxPos.x, InvertY ? minPos.y : maxPos.y),
          new Color(1, 1, 1, 0.1f));
      } else {
        // A non-Rect field logs this warning on every draw and then uses Unity's default field.
        Debug.LogWarning(string.Format(
          "{0} only valid on UnityEngine.Rect fields. Will " +
          "use default rendering for '{1} {2}' in class '{3}'.",
          typeof(NormalizedRectAttribute).Name, property.type, property.name, fieldInfo.DeclaringType
        ));
        EditorGUI.PropertyField(position, property, label);
      }

      // Drag and mouse-up changes are flagged here so the enclosing change check sees them and the
      // property is saved.
      if (changed) {
        GUI.changed = true;
        property.serializedObject.ApplyModifiedProperties();
      }
      EditorGUI.EndProperty();
    }
  }
}
