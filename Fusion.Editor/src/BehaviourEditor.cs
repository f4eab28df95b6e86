/*
 * Sends inspector drawing for all Behaviour subclasses, including multi-object editing, to
 * FusionEditor.
 */
namespace Fusion.Editor {
  using UnityEditor;

  [CustomEditor(typeof(Behaviour), true)]
  [CanEditMultipleObjects]
  public class BehaviourEditor : FusionEditor {}
}
