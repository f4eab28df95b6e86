namespace Fusion.Editor {
  using UnityEngine;

  /// <summary>
  /// The icons the Fusion inspectors draw.
  /// </summary>
  public class FusionEditorAssetLibrary : ScriptableObject {
    static FusionEditorAssetLibrary _instance;

    public Texture NetworkPropertyIcon;

    public static FusionEditorAssetLibrary Instance => _instance ? _instance : _instance = CreateInstance<FusionEditorAssetLibrary>();
  }
}
