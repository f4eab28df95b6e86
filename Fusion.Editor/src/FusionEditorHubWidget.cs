/*
 * Declares an internal enum of widget kinds, numbered implicitly from zero, and a public
 * serializable struct that holds a widget type as a string.
 */
namespace Fusion.Editor {
  using System;
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// UI Widget types.
  /// </summary>
  [System.Serializable]
  internal enum FusionEditorHubWidgetTypeEnum {
    /// <summary>
    /// Each later member's value depends on its position, so DocumentationDownload is 20.
    /// </summary>
    Text = 0,
    SceneButton,
    LinkButton,
    PingAsset,
    PingGlobalScriptableObject,
    EnsureGlobalScriptableObjectExists,
    InstallPackage,
    ToggleDefine,
    Step,
    Changelog,
    Textfile,
    BuildInfoFile,
    AssemblyVersion,
    AppIdBox,
    ClearPlayerPrefs,
    LogLevel,
    Hierarchy,
    Image,
    Addon,
    AppIdBoxVoice,
    DocumentationDownload,

    /// <summary>
    /// Custom jumps to 100, past the implicit run.
    /// </summary>
    Custom = 100,
  }
  
  /// <summary>
  /// A UI Widget type.
  /// </summary>
  [System.Serializable]
  public struct FusionEditorHubWidgetType {
    public string Value;
  }
}
