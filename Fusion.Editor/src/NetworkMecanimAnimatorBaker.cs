/*
 * Bakes a NetworkMecanimAnimator at edit time; NetworkObjectBakerEditTime finds it through its
 * handler attribute. It fills a missing Animator from the same GameObject, and stops with an error
 * if there is none or it has no AnimatorController. It then refreshes the trigger and state hash
 * tables and the word count. It returns true when it changed something.
 */
namespace Fusion.Editor {
  using System.Linq;
  using UnityEditor;
  using UnityEditor.Animations;
  using UnityEngine;

  public static class NetworkMecanimAnimatorBaker {

    [NetworkObjectBakerEditTimeHandler]
    public static bool PostprocessAnimator(NetworkMecanimAnimator animator) {
      bool changed = false;

      if (animator.Animator == null) {
        animator.Animator = animator.GetComponent<Animator>();
        if (animator.Animator == null) {
          FusionEditorLog.Error($"Cannot bake [{animator.name}] with a {nameof(NetworkMecanimAnimator)} without an {nameof(Animator)} assigned!", animator.gameObject);
          return false;
        }
        changed = true;
      }

      if (AnimatorControllerTools.GetController(animator.Animator) == null) {
        FusionEditorLog.Error($"Cannot bake [{animator.name}] with a {nameof(NetworkMecanimAnimator)} without an {nameof(AnimatorController)} assigned to its {nameof(Animator)}!", animator.gameObject);
        // Returns changed rather than false, so an Animator assigned above is still reported.
        return changed;
      }

      AnimatorControllerTools.GetHashesAndNames(animator, null, null, ref animator.TriggerHashes, ref animator.StateHashes);
      if (animator.StateHashes.Length > 0) {
        // Entry 0 must be 0; any later hash that falls in 0..Length-1 is reported, e.g. with 4
        // entries a hash of 2 is an error.
        FusionEditorLog.Assert(animator.StateHashes[0] == 0);
        foreach (var hash in animator.StateHashes.Skip(1)) {
          if (hash >= 0 && hash < animator.StateHashes.Length) {
            FusionEditorLog.Error($"State hash {hash} is out of range for {animator.name}", animator.gameObject);
          }
        }
      }
      if (animator.TriggerHashes.Length > 0) {
        FusionEditorLog.Assert(animator.TriggerHashes[0] == 0);
        foreach (var hash in animator.TriggerHashes.Skip(1)) {
          if (hash >= 0 && hash < animator.TriggerHashes.Length) {
            FusionEditorLog.Error($"Trigger hash {hash} is out of range for {animator.name}", animator.gameObject);
          }
        }
      }
      var totalWords = AnimatorControllerTools.GetWordCount(animator);
      // Only a differing word count marks the component dirty; true is then returned whatever
      // changed holds.
      if (animator.TotalWords != totalWords) {
        animator.TotalWords = totalWords;
        EditorUtility.SetDirty(animator);
        return true;
      }

      return changed;
    }
  }
}
