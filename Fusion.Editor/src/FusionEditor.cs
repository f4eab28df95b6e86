namespace Fusion.Editor {
  using UnityEditor;

  /// <summary>
  /// The base inspector of Fusion components: the default inspector, each property drawn through
  /// its drawers, then the editor buttons.
  /// </summary>
  public class FusionEditor : UnityEditor.Editor {

    public override void OnInspectorGUI() {
      PrepareOnInspectorGUI();
      base.DrawDefaultInspector();
      DrawEditorButtons();
    }

    protected virtual void OnEnable() {
    }

    /// <summary>
    /// Brings the serialized copy up to date with the targets before drawing.
    /// </summary>
    protected void PrepareOnInspectorGUI() {
      serializedObject.UpdateIfRequiredOrScript();
    }

    /// <summary>
    /// Draws the inspected type's editor buttons. No type in the project declares any.
    /// </summary>
    protected void DrawEditorButtons() {
    }
  }
}
