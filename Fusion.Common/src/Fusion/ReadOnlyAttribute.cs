/*
 * Field attribute that marks a value read-only, with separate switches for play mode and edit
 * mode, both on by default.
 */
namespace Fusion {
  using System;
  using UnityEngine.Scripting;

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
  public class ReadOnlyAttribute : DecoratingPropertyAttribute {
    public bool InPlayMode { get; set; } = true;
    public bool InEditMode { get; set; } = true;

    /// <summary>
    /// Passes true to its base, while the other attributes here pass false.
    /// </summary>
    public ReadOnlyAttribute() : base(true) {
    }
  }
}
