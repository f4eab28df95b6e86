namespace Fusion.Editor {
  using System;
  using UnityEngine;

  /// <summary>
  /// A GUIStyle made on first use (styles can only be made while the GUI runs).
  /// </summary>
  public class LazyGUIStyle {
    readonly Func<GUISkin, GUIStyle> _factory;
    GUIStyle _value;

    LazyGUIStyle(Func<GUISkin, GUIStyle> factory) {
      _factory = factory;
    }

    public static LazyGUIStyle Create(Func<GUISkin, GUIStyle> factory) => new LazyGUIStyle(factory);

    public GUIStyle Value => _value ??= _factory(GUI.skin);

    public static implicit operator GUIStyle(LazyGUIStyle style) => style.Value;
  }
}
