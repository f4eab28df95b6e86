/*
 * Custom inspector for AssetObject and its subclasses that draws only Unity's default inspector.
 */
namespace Fusion.Editor {
  using UnityEditor;
  using UnityEditorInternal;
  using UnityEngine;

  [CustomEditor(typeof(AssetObject), true)]
  public class AssetObjectEditor : Editor {
    public override void OnInspectorGUI() {
      base.OnInspectorGUI();
    }
  }
}
