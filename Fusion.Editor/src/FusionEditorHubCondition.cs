namespace Fusion.Editor {
  using Fusion;
  using UnityEditor;

  /// <summary>
  /// The conditions for displaying a FusionEditorHubWidget.
  /// </summary>
  [System.Serializable]
  public enum FusionEditorHubConditionEnum {
    /// <summary>
    /// Members after None take implicit sequential values, so inserting one renumbers every later
    /// member.
    /// </summary>
    None = 0,

    /// <summary>
    /// The asset referenced by the widget has been deleted.
    /// </summary>
    AssetMissing,

    /// <summary>
    /// The value of the type in the widget is valid: the type can be resolve using the Type.GetType() method.
    /// </summary>
    TypeIsValid,

    /// <summary>
    /// The value of the type is invalid.
    /// </summary>
    TypeIsNotValid,
    /// <summary>
    /// Value is true if the current view is in 3D mode.
    /// </summary>
    SceneView3D,
    /// <summary>
    /// Value is true if the current view is in 2D mode
    /// </summary>
    SceneView2D,
    /// <summary>
    /// Value is true if the button was clicked this session
    /// </summary>
    ButtonClicked,

    /// <summary>
    /// These continue the implicit numbering after ButtonClicked.
    /// </summary>
    SceneExists,
    SceneNotExists,
    DefineEnabled,
    DefineMissing,
    GlobalScriptableObjectExists,

    /// <summary>
    /// Custom is pinned at 100, so it keeps its value as built-in conditions are added.
    /// </summary>
    Custom = 100
  }
  
  /// <summary>
  /// A condition for use with e.g. FusionEditorHubWidget.
  /// </summary>
  [System.Serializable]
  public struct FusionEditorHubCondition {
    public string Value;
  }
}
