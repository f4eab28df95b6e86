/*
 * Draws a field through the next drawer in the chain, then lays a unit suffix such as "ms" or "°"
 * over the field. If a later drawer in the chain is marked as handling units itself, no overlay is
 * drawn, which avoids drawing the suffix twice. DrawUnitOverlay is public and static so other
 * drawers can reuse the layout. It places one overlay per vector component, or one on the first
 * line for other types.
 */
namespace Fusion.Editor {
  using System;
  using System.Reflection;
  using UnityEditor;
  using UnityEngine;
  
  [CustomPropertyDrawer(typeof(UnitAttribute))]
  [FusionPropertyDrawerMeta(HandlesUnits = true)]
  class UnitAttributeDrawer : DecoratingPropertyAttributeDrawer {
    /// <summary>
    /// Built lazily from the attribute's Unit and then reused, so UnitToLabel runs once per drawer
    /// instance.
    /// </summary>
    GUIContent _label;

    void EnsureInitialized() {
      if (_label == null) {
        _label = new GUIContent(UnitToLabel(((UnitAttribute) attribute).Unit));
      }
    }

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {

      // The field is drawn first so the overlay ends up on top of it.
      base.OnGUIInternal(position, property, label);

      // Check if there is a next drawer that handles the units, and early out if so.
      var drawer = GetNextDrawer(property);
      // The walk ends when a drawer is not a DecoratingPropertyAttributeDrawer, because the cast
      // then yields null.
      while (drawer != null) {
        // A drawer without the meta attribute gives null here, which does not compare equal to
        // true.
        if (drawer.GetType().GetCustomAttribute<FusionPropertyDrawerMetaAttribute>()?.HandlesUnits == true) {
          return;
        }

        drawer = (drawer as DecoratingPropertyAttributeDrawer)?.GetNextDrawer(property);
      }

      EnsureInitialized();

      var propertyType = property.propertyType;
      var isExpanded = property.isExpanded;
      
      DrawUnitOverlay(position, _label, propertyType, isExpanded);
    }

    public static void DrawUnitOverlay(Rect position, GUIContent label, SerializedPropertyType propertyType, bool isExpanded, bool odinStyle = false) {
      // In this style a vector is laid out on its last line, to the right of the label, split into
      // equal cells. For example, a Vector3 with 300 px left after the label gets three 100 px
      // overlays.
      if (odinStyle && (propertyType == SerializedPropertyType.Vector2 || propertyType == SerializedPropertyType.Vector3 || propertyType == SerializedPropertyType.Vector4)) {
        // vectors are always a single line for odin.
        
        position.xMin += EditorGUIUtility.labelWidth;

        // unfold to a single line
        var div = propertyType switch {
          SerializedPropertyType.Vector3 => 3,
          SerializedPropertyType.Vector2 => 2,
          _ => 4,
        };
        
        position.yMin  = position.yMax - EditorGUIUtility.singleLineHeight;
        position.width /= div;
        position.height = EditorGUIUtility.singleLineHeight;
        for (int i = 0; i < div; i++) {
          FusionEditorGUI.Overlay(position, label);
          position.x += position.width;
        }

        return;
      } else if (propertyType == SerializedPropertyType.Vector2 || propertyType == SerializedPropertyType.Vector3) {
        // In wide mode the rect after the label is cut into thirds for both Vector2 and Vector3.
        // For a 400 px rect with a 150 px label, the overlays start at x = 150, 233.3 and, for
        // Vector3, 316.7.
        if (EditorGUIUtility.wideMode) {
          position.xMin += EditorGUIUtility.labelWidth;
          position.width /= 3;
        } else {
          // When not in wide mode the components sit on the last line, and the rect is split into
          // 2 or 3 cells to match the component count.
          position.xMin += 12; // is fixed when wideMode == false
          position.yMin  = position.yMax - EditorGUIUtility.singleLineHeight;
          position.width = position.width / (propertyType == SerializedPropertyType.Vector2 ? 2 : 3);
        }
        position.height = EditorGUIUtility.singleLineHeight;
        FusionEditorGUI.Overlay(position, label);
        position.x += position.width;
        FusionEditorGUI.Overlay(position, label);
        if (propertyType == SerializedPropertyType.Vector3) {
          position.x += position.width;
          FusionEditorGUI.Overlay(position, label);
        }
        return;
      } else if (propertyType == SerializedPropertyType.Vector4) {
        // A collapsed Vector4 gets no overlay. An expanded one gets four rows, measured up from
        // the bottom: 4 line heights plus the 3 spacings between them.
        if (isExpanded) {
          position.yMin   = position.yMax - 4 * EditorGUIUtility.singleLineHeight - 3 * EditorGUIUtility.standardVerticalSpacing;
          position.height = EditorGUIUtility.singleLineHeight;
          for (int i = 0; i < 4; i++) {
            FusionEditorGUI.Overlay(position, label);
            position.y += EditorGUIUtility.singleLineHeight + EditorGUIUtility.standardVerticalSpacing;
          }
        }

        return;
      }

      // Other types are overlaid only on their first line, so expanded child rows are not covered.
      position.height = EditorGUIUtility.singleLineHeight;
      FusionEditorGUI.Overlay(position, label);
    }

    /// <summary>
    /// None maps to an empty suffix. Any value not listed throws, and EnsureInitialized lets that
    /// exception surface on the first draw.
    /// </summary>
    public static string UnitToLabel(Units units) {
      switch (units) {
        case Units.None:        return string.Empty;
        
        case Units.Ticks:       return "ticks";
        case Units.Seconds:     return "s";
        case Units.Milliseconds:return "ms";
        
        case Units.Kilobytes:   return "kB";
        case Units.Megabytes:   return "MB";
        
        case Units.Normalized:  return "normalized";
        case Units.Multiplier:  return "multiplier";
        case Units.Percentage:  return "%";
        case Units.NPercent:    return "n%";
        case Units.Degrees:     return "°";
        case Units.Hz:          return "hz";
        case Units.DegreesSec:  return "°/sec";
        case Units.Rad:         return "rad";
        case Units.RadiansSec:  return "rad/s";
        case Units.TicksSec:    return "ticks/s";
        
        case Units.Units:       return "units";
        case Units.Bytes:       return "B";
        case Units.Count:       return "count";
        case Units.Packets:     return "packets";
        
        case Units.Frames:      return "frames";
        case Units.Fps:         return "fps";
        
        case Units.MagnitudeSquared: return "mag²";

        default:
          throw new ArgumentOutOfRangeException(nameof(units), $"{units}");
      }
    }
  }
}
