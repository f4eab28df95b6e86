/*
 * Inspector for FusionStatistics that draws the default fields, calls OnEditorChange after any
 * field edit, and adds buttons to set up or destroy the statistics panel.
 */
namespace Fusion.Statistics {
  using UnityEditor;
  using UnityEngine;

  [CustomEditor(typeof(FusionStatistics))]
  public class FusionStatisticsEditor : Editor {
    public override void OnInspectorGUI() {
      var monitor = (FusionStatistics)target;

      EditorGUI.BeginChangeCheck();
      DrawDefaultInspector();
      if (EditorGUI.EndChangeCheck()) {
        monitor.OnEditorChange();
      }

      if (GUILayout.Button("Setup Statistics Panel")) {
        monitor.SetupStatisticsPanel();
      }
      if (GUILayout.Button("Destroy Statistics Panel")) {
        monitor.DestroyStatisticsPanel();
      }
    }
  }
}
