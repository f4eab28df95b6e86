namespace Fusion.Editor {
  using UnityEditor;

  /// <summary>
  /// The priority (ie. ordering) of all the Menu items supplied by the Fusion SDK, to use when declaring new menu items.
  /// </summary>
  public enum FusionEditorMenuPriority : int {
    /// <summary>
    /// Sections sit 1000 apart, leaving room for items between them.
    /// </summary>
    TOP         = 1000,
    SECTION_1   = 2000,
    SECTION_2   = 3000,
    SECTION_3   = 4000,
    BOTTOM      = 5000,

    /// <summary>
    /// Items in SECTION_1 are spaced 9 apart, e.g. Window = 2000 + 45 = 2045.
    /// </summary>
    Demo        = SECTION_1 + 0,
    Export      = SECTION_1 + 9,
    GlobalConfigs = SECTION_1 +18,
    Profilers   = SECTION_1 + 27,
    Setup       = SECTION_1 + 36,
    Window      = SECTION_1 + 45,

    Bake        = SECTION_2 + 0,

    CodeGen     = SECTION_3 + 0,
  }
}
