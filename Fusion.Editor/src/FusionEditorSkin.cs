/*
 * Colours, console icons and a lazily built word-wrapped text style for the Fusion inspectors; the
 * inline box colours are translucent (alpha 0.2 to 0.3). Colours and icons are built anew on each
 * read.
 */
namespace Fusion.Editor {
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// The colours, icons and styles of the Fusion inspectors.
  /// </summary>
  static class FusionEditorSkin {
    public static Color ErrorInlineBoxColor => new Color(0.91f, 0.33f, 0.33f, 0.3f);
    public static Color WarningInlineBoxColor => new Color(0.96f, 0.79f, 0.27f, 0.3f);
    public static Color HelpInlineBoxColor => new Color(0.5f, 0.5f, 0.5f, 0.2f);

    public static Texture ErrorIcon => EditorGUIUtility.IconContent("console.erroricon.sml").image;
    public static Texture WarningIcon => EditorGUIUtility.IconContent("console.warnicon.sml").image;

    public static readonly LazyGUIStyle RawDataStyle = LazyGUIStyle.Create(_ => new GUIStyle(EditorStyles.textArea) { wordWrap = true });
  }
}
