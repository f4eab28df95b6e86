/*
 * Hub window for the SDK: it opens from the Tools menu, reads and writes the Fusion and Voice App
 * Ids in the global PhotonAppSettings asset, and handles the widget types and conditions the base
 * window leaves to subclasses. Every setter goes through SaveAppSettings; when no global settings
 * exist, reads return an empty string and writes do nothing.
 */
namespace Fusion.Editor {
  using Fusion.Photon.Realtime;
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// The hub window of the SDK, with its App Id settings, its own widgets and conditions.
  /// </summary>
  class FusionEditorHubWindowSdk : FusionEditorHubWindow {

    [MenuItem("Tools/Fusion/Fusion Hub", false, (int)FusionEditorMenuPriority.TOP)]
    public static void Open() {
      var window = GetWindow<FusionEditorHubWindowSdk>(true, "Photon Fusion Hub", true);
      window.Show();
    }

    /// <summary>
    /// Null when there is no global settings asset; CustomConditionCheck tests it with Unity's
    /// object truth check.
    /// </summary>
    public override UnityEngine.Object SdkAppSettingsAsset => PhotonAppSettings.TryGetGlobal(out var settings) ? settings : null;

    public override string AppId {
      get => PhotonAppSettings.TryGetGlobal(out var settings) ? settings.AppSettings.AppIdFusion : string.Empty;
      set => SaveAppSettings(settings => settings.AppSettings.AppIdFusion = value);
    }

    public override string AppIdVoice {
      get => PhotonAppSettings.TryGetGlobal(out var settings) ? settings.AppSettings.AppIdVoice : string.Empty;
      set => SaveAppSettings(settings => settings.AppSettings.AppIdVoice = value);
    }

    static void SaveAppSettings(System.Action<PhotonAppSettings> change) {
      if (PhotonAppSettings.TryGetGlobal(out var settings)) {
        change(settings);
        // Marking the asset dirty before SaveAssets is what makes the in-memory change get written
        // to disk.
        EditorUtility.SetDirty(settings);
        AssetDatabase.SaveAssets();
      }
    }

    protected override void CustomDrawWidget(FusionEditorHubPage page, FusionEditorHubWidget widget) {
      var icon = widget.Icon as Texture2D;
      // Widget types not listed here draw nothing.
      switch (widget.WidgetType.Value) {
        case "ClearFusionPlayerPrefs":
          DrawButtonAction(icon, widget.Text, widget.Subtext, callback: () => {
            // Deletes the stored page and scroll keys, so the saved position is forgotten.
            PlayerPrefs.DeleteKey(CurrentPagePlayerPrefsKey);
            PlayerPrefs.DeleteKey(ScrollRectPlayerPrefsKey);
          });
          break;
        case "SwitchHubMode":
          var other = Mode == NetworkProjectConfig.FusionHubMode.Beginner ? NetworkProjectConfig.FusionHubMode.Advanced : NetworkProjectConfig.FusionHubMode.Beginner;
          // The switch is deferred with delayCall so it runs after the current GUI pass instead of
          // during drawing. Example: in Beginner mode the button switches to Advanced, and the
          // subtext shows "(now: Beginner)".
          DrawButtonAction(icon, widget.Text, $"{widget.Subtext} (now: {Mode})", callback: () => EditorApplication.delayCall += () => SwitchHubMode(other));
          break;
        case "EditorHubWidget":
          EditorHubWidget.DrawNetworkedPropertiesIcon = EditorGUILayout.Toggle(widget.Text, EditorHubWidget.DrawNetworkedPropertiesIcon);
          break;
      }
    }

    protected override bool CustomConditionCheck(FusionEditorHubCondition condition) {
      switch (condition.Value) {
        case "AppIdCreated":
          return HubUtils.IsValidGuid(AppId);
        case "SdkInstalled":
          // Holds only when both the app settings asset and a global NetworkProjectConfigAsset
          // exist; any other condition falls to the base class.
          return SdkAppSettingsAsset && NetworkProjectConfigAsset.TryGetGlobal(out _);
        default:
          return base.CustomConditionCheck(condition);
      }
    }
  }
}
