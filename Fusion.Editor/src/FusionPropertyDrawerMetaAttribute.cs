namespace Fusion.Editor {
  using System;

  /// <summary>
  /// What a drawer does itself: draws its own foldout, or shows the field's units.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class FusionPropertyDrawerMetaAttribute : Attribute {
    public bool HasFoldout { get; set; }
    public bool HandlesUnits { get; set; }
  }
}
