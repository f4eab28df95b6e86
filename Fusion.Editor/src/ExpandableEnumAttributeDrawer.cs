/*
 * Draws an enum, or a struct holding a four-long "Mask"/"values" buffer, as a header row plus,
 * when expanded, one toggle per enum value inside a help box. Simple enums use the property's
 * longValue. Other types pack the four buffer longs into a Mask256, so masks up to 256 bits can be
 * edited. OnGUIInternal relies on GetPropertyHeight having called EnsureInitialized on _enumDrawer
 * for the field type. That height, built from visible entries and expanded help boxes, is what
 * OnGUIInternal fills line by line. Changes from the header row and from the toggles are each
 * written back to the property and applied.
 */
using System;
using System.Reflection;
using Fusion.Editor;
using UnityEditor;
using UnityEngine;

namespace Fusion.Editor {
  [CustomPropertyDrawer(typeof(ExpandableEnumAttribute))]
  class ExpandableEnumAttributeDrawer : PropertyDrawerWithErrorHandling {
    /// <summary>
    /// Left inset of the toggles inside the help box.
    /// </summary>
    private const float ToggleIndent = 5f;
    
    /// <summary>
    /// The button labels are overwritten in place with enum names for simple enums, so this array
    /// is per-drawer state.
    /// </summary>
    private readonly GUIContent[] _gridOptions = new[] { new GUIContent("Nothing"), new GUIContent("Everything") };
    private readonly LazyGUIStyle _buttonStyle = LazyGUIStyle.Create(_ => {
      return new GUIStyle(EditorStyles.miniButton) {
        fontSize = EditorStyles.miniButton.fontSize - 1,
      };
    });

    private ExpandableEnumAttribute attribute => (ExpandableEnumAttribute)base.attribute;
    private EnumDrawer _enumDrawer;

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      // AlwaysExpanded ignores the stored isExpanded flag.
      var showFoldout = attribute.AlwaysExpanded || property.isExpanded;

      var replacement = new Rect(position);
      replacement.height = EditorGUIUtility.singleLineHeight;
      var toggleButtonRect = replacement;

      using var scope = new FusionEditorGUI.PropertyScope(position, label, property);

      // Prefix label
      var isSimple = property.propertyType == SerializedPropertyType.Enum;
      
      var mainRect = EditorGUI.PrefixLabel(toggleButtonRect, label);
      var maskProperty = isSimple ? property : property.FindPropertyRelative("Mask").FindPropertyRelative("values");

      Mask256 mask;
      
      if (isSimple) {
        // A simple enum fills only the lowest 64 bits; the other three words stay zero.
        mask = new Mask256(maskProperty.longValue, 0, 0, 0);
      } else {
        mask = new Mask256(
          maskProperty.GetFixedBufferElementAtIndex(0).longValue,
          maskProperty.GetFixedBufferElementAtIndex(1).longValue,
          maskProperty.GetFixedBufferElementAtIndex(2).longValue,
          maskProperty.GetFixedBufferElementAtIndex(3).longValue
        );
      }
      
      // Foldout
      
      replacement = new Rect(mainRect);
      // The foldout arrow is cut off the left edge of the field area.
      replacement.width = FusionEditorGUI.FoldoutWidth;
      var foldoutRect = replacement;
      mainRect.xMin += foldoutRect.width;
          
      using (var check = new EditorGUI.ChangeCheckScope()) {
        if (showFoldout) {
          // Header row options: flags with ShowFlagsButtons get Nothing/Everything buttons; other
          // expanded cases get an empty label; collapsed simple enums get Unity's popups;
          // collapsed others go to _enumDrawer.Draw.
          if (_enumDrawer.IsFlags && attribute.ShowFlagsButtons) {
            // Special flags mode: show 'nothing' and 'everything' buttons
            // Selection index -1 if nothing matches, common exclusions are checked first
            int selectionIndex = -1;
            // Example: with BitMask 0b111, mask 0 selects index 0, masks 0b111 or 0b1111 select
            // index 1, and 0b101 leaves -1 with no button highlighted.
            if (mask.IsNothing()) {
              // Match against nothing
              selectionIndex = 0;
            } else if (Equals(_enumDrawer.BitMask & mask, _enumDrawer.BitMask) &&
                       Equals(_enumDrawer.BitMask & mask, _enumDrawer.BitMask)) {
              // Match against everything
              selectionIndex = 1;
            }

            // Hack - patch text to what we actually used
            if (isSimple) {
              // Walks backwards so that, when several names share a value, the first-declared one
              // ends up as the label.
              for (int i = _enumDrawer.Values.Length; i-- > 0;) {
                if ((long)_enumDrawer.Values[i] == 0) {
                  _gridOptions[0].text = _enumDrawer.Names[i];
                } else if ((long)_enumDrawer.Values[i] == _enumDrawer.BitMask[0]) {
                  _gridOptions[1].text = _enumDrawer.Names[i];
                }
              }
            }
            
            // Toggle main
            var newIndex = GUI.SelectionGrid(mainRect, selectionIndex, _gridOptions, _gridOptions.Length, _buttonStyle);
            // Flags changed, replace mask by whatever was clicked
            if (newIndex != selectionIndex) {
              // Clicking a button replaces the whole mask with empty or with the full BitMask.
              if (newIndex == 0) {
                mask = default;
              } else if (newIndex == 1) {
                mask = _enumDrawer.BitMask;
              }
            }
          } else {
            EditorGUI.LabelField(mainRect, GUIContent.none);
          }
        } else if (isSimple) {
          // Only the lowest word is shown through the built-in enum controls.
          var enumValue = (Enum)Enum.ToObject(_enumDrawer.EnumType, mask[0]);

          if (_enumDrawer.IsFlags) {
            enumValue = EditorGUI.EnumFlagsField(mainRect, enumValue);
          } else {
            enumValue = EditorGUI.EnumPopup(mainRect, enumValue);
          }

          // Writes back only the lowest word, so any higher words stay as they were.
          mask[0] = Convert.ToInt64(enumValue);
        } else {
          _enumDrawer.Draw(mainRect, maskProperty, fieldInfo.FieldType, false);
        }

        if (check.changed) {
          // The header row's change is written back here, separately from the toggle changes
          // handled below.
          if (isSimple) {
            maskProperty.longValue = mask[0];
          } else {
            maskProperty.GetFixedBufferElementAtIndex(0).longValue = mask[0];
            maskProperty.GetFixedBufferElementAtIndex(1).longValue = mask[1];
            maskProperty.GetFixedBufferElementAtIndex(2).longValue = mask[2];
            maskProperty.GetFixedBufferElementAtIndex(3).longValue = mask[3];
          }

          property.serializedObject.ApplyModifiedProperties();
        }
      }

      if (!attribute.AlwaysExpanded) {
        using var disableScope = new FusionEditorGUI.EnabledScope(true);
        property.isExpanded = EditorGUI.Toggle(foldoutRect, showFoldout, EditorStyles.foldout);
      }

      if (!showFoldout) {
        return;
      }

      if (Event.current.type == EventType.Repaint) {
        // The help box spans from under the header row to the bottom, drawn only on repaint
        // events.
        EditorStyles.helpBox.Draw(position with { yMin = toggleButtonRect.yMax }, GUIContent.none, false, false, false, false);
      }

      EditorGUI.BeginChangeCheck();
      toggleButtonRect.xMin += ToggleIndent;

      for (int i = 0; i < _enumDrawer.Values.Length; ++i) {
        // Zero-valued flag entries get no toggle, matching the count in GetPropertyHeight.
        if (_enumDrawer.IsFlags && _enumDrawer.Values[i].IsNothing()) {
          continue;
        }

        // Each toggle sits one line lower; expanded help boxes above push it further down.
        toggleButtonRect.y += EditorGUIUtility.singleLineHeight + EditorGUIUtility.standardVerticalSpacing;
        var toggleRect = toggleButtonRect;
        Rect iconButtonRect = default;

        // If we show inline help, leave a button that expands the code-doc drawer in between the toggle and
        // the label, and shift the toggle rect over to leave space for it.
        if (attribute.ShowInlineHelp) {
          iconButtonRect = FusionEditorGUI.GetInlineHelpButtonRect(toggleButtonRect, showLeftMargin: true, false);
          toggleRect.xMin += iconButtonRect.width;
          iconButtonRect.x += iconButtonRect.width - 3f;
        }

        // Example for flags: mask 0b011 shows value 0b010 as on but composite 0b110 as off;
        // non-flags entries are on only on an exact match.
        var isOn = _enumDrawer.IsFlags ? Equals(mask & _enumDrawer.Values[i], _enumDrawer.Values[i]) : Equals(mask, _enumDrawer.Values[i]);
        // Turning a flag off clears all its bits, so 0b111 minus 0b110 leaves 0b001; for
        // non-flags, clicking the selected entry changes nothing.
        if (EditorGUI.ToggleLeft(toggleRect, _enumDrawer.Names[i], isOn) != isOn) {
          if (_enumDrawer.IsFlags) {
            if (isOn) {
              mask &= ~_enumDrawer.Values[i];
            } else {
              mask |= _enumDrawer.Values[i];
            }
          } else if (!isOn) {
            mask = _enumDrawer.Values[i];
          }
        }

        if (attribute.ShowInlineHelp) {
          var codeDoc = FusionCodeDoc.FindEntry(_enumDrawer.Fields[i]);
          if (codeDoc != null) {
            // The expanded state key combines property path and field name, like
            // "propertyPath/FieldName".
            var helpPath = GetHelpPath(property, _enumDrawer.Fields[i]);
            var isHelpShown = FusionEditorGUI.IsHelpExpanded(this, helpPath);
            if (isHelpShown) {
              // Draw box under toggle
              var boxSizeUnderToggle = FusionEditorGUI.GetInlineBoxSize(codeDoc);
              var helpRect = toggleButtonRect with { height = boxSizeUnderToggle.y };
              helpRect.y += EditorGUIUtility.singleLineHeight + EditorGUIUtility.standardVerticalSpacing;
              // Later toggles move down by the help box height, the same amount GetPropertyHeight
              // adds.
              toggleButtonRect.y += boxSizeUnderToggle.y;
              FusionEditorGUI.DrawInlineBoxUnderProperty(codeDoc, helpRect, FusionEditorSkin.HelpInlineBoxColor);
            }
            
            // Icon button
            iconButtonRect.x += iconButtonRect.width;
            if (FusionEditorGUI.DrawInlineHelpButton(iconButtonRect, isHelpShown)) {
              FusionEditorGUI.SetHelpExpanded(this, helpPath, !isHelpShown);
            }
          }
        }
      }

      // Covers only the toggle loop; header row changes were applied earlier.
      if (EditorGUI.EndChangeCheck()) {
        if (isSimple) {
          maskProperty.longValue = mask[0];
        } else {
          maskProperty.GetFixedBufferElementAtIndex(0).longValue = mask[0];
          maskProperty.GetFixedBufferElementAtIndex(1).longValue = mask[1];
          maskProperty.GetFixedBufferElementAtIndex(2).longValue = mask[2];
          maskProperty.GetFixedBufferElementAtIndex(3).longValue = mask[3];
        }

        property.serializedObject.ApplyModifiedProperties();
      }
    }

    public override float GetPropertyHeight(SerializedProperty property, GUIContent label) {
      var fieldType = property.propertyType == SerializedPropertyType.Enum ? ReflectionUtils.GetUnityLeafType(fieldInfo.FieldType) : fieldInfo.FieldType;
      // Runs on every height query, before OnGUIInternal uses the drawer's values, names and
      // fields.
      _enumDrawer.EnsureInitialized(fieldType, attribute.ShowInlineHelp);
      
      // 1 for the enum field, min
      int visibleEntries = 0;
      
      if (attribute.AlwaysExpanded || property.isExpanded) {

        if (_enumDrawer.IsFlags) {
          // Skip entries with 0-value
          foreach (var value in _enumDrawer.Values) {
            if (!value.IsNothing()) {
              visibleEntries++;
            }
          }
        } else {
          visibleEntries = _enumDrawer.Values.Length;
        }

        // One extra line for the header row: flags values None=0, A=1, B=2, AB=3 give 3 visible
        // entries and 4 lines.
        var result = (visibleEntries + 1) * (EditorGUIUtility.singleLineHeight + EditorGUIUtility.standardVerticalSpacing);
        
        if (attribute.ShowInlineHelp) {
          foreach (var field in _enumDrawer.Fields) {
            if (!FusionEditorGUI.IsHelpExpanded(this, GetHelpPath(property, field))) {
              continue;
            }
            // Exact size of the drawn documentation
            if (FusionCodeDoc.FindEntry(field) is { } codeDoc) {
              // Adds only help boxes that are expanded and have a documentation entry, as drawn in
              // OnGUIInternal.
              result += FusionEditorGUI.GetInlineBoxSize(codeDoc).y;
            }
          }
        }

        return result;
      }

      // Collapsed, only the header row is shown.
      return EditorGUIUtility.singleLineHeight;
    }

    /// <summary>
    /// Key for the per-field expanded-help state, used both when drawing and when measuring height.
    /// </summary>
    private static string GetHelpPath(SerializedProperty property, FieldInfo field) {
      return property.propertyPath + "/" + field.Name;
    }
  }
}
