namespace Fusion.Editor {
  using System;
  using System.Reflection;
  using UnityEngine;

  /// <summary>
  /// The code documentation of types and members, for inline help.
  /// </summary>
  static class FusionCodeDoc {
    /// <summary>
    /// The help of a member: its [Tooltip], or null when it has none.
    /// </summary>
    public static GUIContent FindEntry(MemberInfo member) {
      var tooltip = member?.GetCustomAttribute<TooltipAttribute>()?.tooltip;
      return tooltip == null ? null : new GUIContent(tooltip);
    }

    public static GUIContent FindEntry(Type type) => FindEntry((MemberInfo)type);
  }
}
