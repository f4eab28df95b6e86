namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using UnityEditor;
  using UnityEditor.SceneManagement;
  using UnityEngine;

  /// <summary>
  /// A page of the hub: a title in the navigation and the widgets it shows.
  /// </summary>
  [Serializable]
  class FusionEditorHubPage {
    public string Title;
    public string Description;
    public Texture Icon;
    public bool IsPopupRequired;
    /// <summary>The title of the page this one replaces.</summary>
    public string OverwritePage;
    /// <summary>The page is hidden unless this holds.</summary>
    public FusionEditorHubCondition Condition;
    public List<FusionEditorHubWidget> Elements = new List<FusionEditorHubWidget>();

    public bool CheckIsHidden(Func<FusionEditorHubCondition, bool> conditionCheck) {
      return !string.IsNullOrEmpty(Condition.Value) && !conditionCheck(Condition);
    }

    public void OnImportPackageCompleted(string packageName) {
    }

    /// <summary>
    /// Draws each widget whose condition holds: the built-in kinds through the window's helpers, any other
    /// kind through drawWidget.
    /// </summary>
    public void Draw(FusionEditorHubWindow window, Action<FusionEditorHubPage, FusionEditorHubWidget> drawWidget, Func<FusionEditorHubCondition, bool> conditionCheck) {
      foreach (var widget in Elements) {
        if (!string.IsNullOrEmpty(widget.Condition.Value) && !CheckCondition(widget, conditionCheck)) {
          continue;
        }
        var icon = widget.Icon as Texture2D;
        var asset = widget.Asset.isSet ? widget.Asset.asset : null;
        switch (widget.WidgetType.Value) {
          case nameof(FusionEditorHubWidgetTypeEnum.Text):
            GUILayout.Label(string.IsNullOrEmpty(widget.Subtext) ? widget.Text : $"<b>{widget.Text}</b>\n{widget.Subtext}", window.Styles.TextLabel);
            break;
          case nameof(FusionEditorHubWidgetTypeEnum.Image):
            GUILayout.Label(widget.Icon);
            break;
          case nameof(FusionEditorHubWidgetTypeEnum.LinkButton):
            window.DrawButtonAction(icon, widget.Text, widget.Subtext, callback: FusionEditorHubWindow.HubUtils.OpenURL(widget.Url));
            break;
          case nameof(FusionEditorHubWidgetTypeEnum.SceneButton):
            window.DrawButtonAction(icon, widget.Text, widget.Subtext, asset, () => EditorSceneManager.OpenScene(AssetDatabase.GetAssetPath(asset)));
            break;
          case nameof(FusionEditorHubWidgetTypeEnum.PingAsset):
            window.DrawButtonAction(icon, widget.Text, widget.Subtext, asset, () => EditorGUIUtility.PingObject(asset));
            break;
          case nameof(FusionEditorHubWidgetTypeEnum.Textfile):
          case nameof(FusionEditorHubWidgetTypeEnum.Changelog):
          case nameof(FusionEditorHubWidgetTypeEnum.BuildInfoFile):
            var file = asset ? FileUtil.GetPhysicalPath(AssetDatabase.GetAssetPath(asset)) : null;
            GUILayout.Label(File.Exists(file) ? File.ReadAllText(file) : widget.Text, window.Styles.TextFile);
            break;
          case nameof(FusionEditorHubWidgetTypeEnum.AppIdBox):
            window.DrawSetupAppId(window.AppId, appId => window.AppId = appId);
            break;
          case nameof(FusionEditorHubWidgetTypeEnum.AppIdBoxVoice):
            window.DrawSetupAppId(window.AppIdVoice, appId => window.AppIdVoice = appId);
            break;
          case nameof(FusionEditorHubWidgetTypeEnum.LogLevel):
            window.DrawLogLevel(icon, widget.Text);
            break;
          case nameof(FusionEditorHubWidgetTypeEnum.ClearPlayerPrefs):
            window.DrawButtonAction(icon, widget.Text, widget.Subtext, callback: PlayerPrefs.DeleteAll);
            break;
          case nameof(FusionEditorHubWidgetTypeEnum.DocumentationDownload):
            FusionEditorHubWidgetDocDownload.DrawWidget(window, widget);
            break;
          default:
            drawWidget(this, widget);
            break;
        }
      }
    }

    /// <summary>
    /// AssetMissing is checked here; every other condition by conditionCheck.
    /// </summary>
    static bool CheckCondition(FusionEditorHubWidget widget, Func<FusionEditorHubCondition, bool> conditionCheck) {
      if (widget.Condition.Value == nameof(FusionEditorHubConditionEnum.AssetMissing)) {
        return !(widget.Asset.isSet && widget.Asset.asset);
      }
      return conditionCheck(widget.Condition);
    }
  }

  /// <summary>
  /// The hub pages an asset holds.
  /// </summary>
  class FusionEditorHubPageSO : ScriptableObject {
    public List<FusionEditorHubPage> Content = new List<FusionEditorHubPage>();
  }

  /// <summary>
  /// One element of a hub page.
  /// </summary>
  [Serializable]
  class FusionEditorHubWidget {
    public FusionEditorHubWidgetType WidgetType;
    public FusionEditorHubCondition Condition;
    public string Text;
    public string Subtext;
    public string Url;
    public Texture Icon;
    public LazyLoadReference<UnityEngine.Object> Asset;
  }

  /// <summary>
  /// The hub widget of the editor settings.
  /// </summary>
  public static class EditorHubWidget {
    /// <summary>Whether inspectors show the networked-property icon beside [Networked] properties.</summary>
    public static bool DrawNetworkedPropertiesIcon;
  }
}
