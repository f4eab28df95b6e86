namespace Fusion.Editor {
  using UnityEditor;

  /// <summary>
  /// The hub window of the SDK.
  /// </summary>
  class FusionEditorHubWindowSdk : FusionEditorHubWindow {

    [MenuItem("Tools/Fusion/Fusion Hub", false, (int)FusionEditorMenuPriority.TOP)]
    public static void Open() {
      var window = GetWindow<FusionEditorHubWindowSdk>(true, "Photon Fusion Hub", true);
      window.Show();
    }
  }
}
