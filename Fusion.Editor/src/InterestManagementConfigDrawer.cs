/*
 * Draws the interest-management config as a flat inspector block with no foldout. The block has
 * two edit fields, a world-size info line, and an error line that appears only when the grid fails
 * the cell-count overflow check. GetPropertyHeight and OnGUI each read the grid size and run the
 * same overflow test, so the height reserved for three or four rows matches what OnGUI stacks.
 * Each row is one single line high.
 */
namespace Fusion.Editor {
  using Fusion.Internal;
  using UnityEditor;
  using UnityEngine;

  [CustomPropertyDrawer(typeof(InterestManagementConfig))]
  [FusionPropertyDrawerMeta(HasFoldout = false)]
  public class InterestManagementConfigDrawer : PropertyDrawer {

    /// <summary>
    /// Cell size, grid size and the world-size hint take three lines, plus one for the overflow
    /// error. This must match what OnGUI draws.
    /// </summary>
    public override float GetPropertyHeight(SerializedProperty property, GUIContent label) {
      var areaOfInterestCellGridSize = SerializedPropertyUtilities.FindPropertyRelativeOrThrow(property, nameof(InterestManagementConfig.AreaOfInterestCellGridSize)).vector3IntValue;
      float height;

      height = EditorGUIUtility.singleLineHeight * 3;
      // Only a grid that trips the overflow check adds a row, so the height goes from three lines
      // to four.
      if (InterestManagementConfig.CheckCellHashIntOverflow(areaOfInterestCellGridSize.x, areaOfInterestCellGridSize.y, areaOfInterestCellGridSize.z)) {
        height += EditorGUIUtility.singleLineHeight;
      }
      return height;
    }

    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label) {
      using (new FusionEditorGUI.PropertyScope(position, label, property)) {
        var areaOfInterestCellSize = SerializedPropertyUtilities.FindPropertyRelativeOrThrow(property, nameof(InterestManagementConfig.AreaOfInterestCellSize));
        var areaOfInterestCellGridSize = SerializedPropertyUtilities.FindPropertyRelativeOrThrow(property, nameof(InterestManagementConfig.AreaOfInterestCellGridSize));
        // Each field gets a one-line rect at the current y, and position.y then moves down so the
        // next row sits below it.
        EditorGUI.PropertyField(new Rect(position.x, position.y, position.width, EditorGUIUtility.singleLineHeight), areaOfInterestCellSize);
        position.y += EditorGUIUtility.singleLineHeight;
        EditorGUI.PropertyField(new Rect(position.x, position.y, position.width, EditorGUIUtility.singleLineHeight), areaOfInterestCellGridSize);
        position.y += EditorGUIUtility.singleLineHeight;

        // The values are read after both fields are drawn, so an edit made this frame already
        // shows in the world-size and error lines.
        var areaOfInterestCellGridSizeValue = areaOfInterestCellGridSize.vector3IntValue;
        // A single int cell size scales all three grid axes alike.
        var areaOfInterestCellSizeValue = areaOfInterestCellSize.intValue;

        // Each axis is grid count times cell size in int arithmetic. For example, grid (10, 4, 10)
        // with cell 32 gives (320, 128, 320).
        EditorGUI.HelpBox(new Rect(position.x, position.y, position.width, EditorGUIUtility.singleLineHeight), 
          $"World Size: ({areaOfInterestCellGridSizeValue.x * areaOfInterestCellSizeValue}, {areaOfInterestCellGridSizeValue.y * areaOfInterestCellSizeValue}, {areaOfInterestCellGridSizeValue.z * areaOfInterestCellSizeValue}) units", MessageType.Info);

        // This moves to the fourth row, which exists only when the overflow check is true.
        position.y += EditorGUIUtility.singleLineHeight;

        // The same check as GetPropertyHeight, so the reserved fourth line is used.
        if (InterestManagementConfig.CheckCellHashIntOverflow(areaOfInterestCellGridSizeValue.x, areaOfInterestCellGridSizeValue.y, areaOfInterestCellGridSizeValue.z)) {
          EditorGUI.HelpBox(new Rect(position.x, position.y, position.width, EditorGUIUtility.singleLineHeight),
            "Total cell count exceeds maximum. Reduce CellGridSize", MessageType.Error);
        }
      }
    }
  }
}
