namespace Fusion.Editor {
  using System.Collections.Generic;
  using System.Linq;
  using UnityEditor.Animations;
  using UnityEngine;

  /// <summary>
  /// Reads the triggers and states of an animator's controller for NetworkMecanimAnimator.
  /// </summary>
  static class AnimatorControllerTools {

    public static AnimatorController GetController(Animator animator) {
      return animator ? animator.runtimeAnimatorController as AnimatorController : null;
    }

    /// <summary>
    /// Fills the trigger and state hashes (entry 0 of each is 0, for none) and, when given, their names.
    /// </summary>
    public static void GetHashesAndNames(NetworkMecanimAnimator animator, List<string> triggerNames, List<string> stateNames, ref int[] triggerHashes, ref int[] stateHashes) {
      var controller = GetController(animator.Animator);
      var triggers = controller.parameters.Where(p => p.type == AnimatorControllerParameterType.Trigger).ToList();
      var states = controller.layers.SelectMany(l => GetStates(l.stateMachine)).ToList();

      triggerHashes = new[] { 0 }.Concat(triggers.Select(t => t.nameHash)).ToArray();
      stateHashes = new[] { 0 }.Concat(states.Select(s => s.nameHash)).ToArray();
      triggerNames?.AddRange(new[] { string.Empty }.Concat(triggers.Select(t => t.name)));
      stateNames?.AddRange(new[] { string.Empty }.Concat(states.Select(s => s.name)));
    }

    /// <summary>
    /// The state words: one per float, int and bool parameter, one per 32 triggers, and the state,
    /// time and weight of each layer.
    /// </summary>
    public static int GetWordCount(NetworkMecanimAnimator animator) {
      var controller = GetController(animator.Animator);
      if (controller == null) {
        return 0;
      }
      var triggers = controller.parameters.Count(p => p.type == AnimatorControllerParameterType.Trigger);
      return controller.parameters.Length - triggers + (triggers + 31) / 32 + controller.layers.Length * 3;
    }

    static IEnumerable<AnimatorState> GetStates(AnimatorStateMachine machine) {
      return machine.states.Select(s => s.state).Concat(machine.stateMachines.SelectMany(m => GetStates(m.stateMachine)));
    }
  }
}
