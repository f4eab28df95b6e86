namespace Fusion.Editor {
  using Fusion.Photon.Realtime;
  using UnityEditor;

  /// <summary>
  /// The hub window of the SDK, with its App Id settings.
  /// </summary>
  class FusionEditorHubWindowSdk : FusionEditorHubWindow {

    [MenuItem("Tools/Fusion/Fusion Hub", false, (int)FusionEditorMenuPriority.TOP)]
    public static void Open() {
      var window = GetWindow<FusionEditorHubWindowSdk>(true, "Photon Fusion Hub", true);
      window.Show();
    }

    public override UnityEngine.Object SdkAppSettingsAsset => PhotonAppSettings.TryGetGlobal(out var settings) ? settings : null;
  }
}
