namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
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
    /// Draws each widget whose condition holds.
    /// </summary>
    public void Draw(FusionEditorHubWindow window, Action<FusionEditorHubPage, FusionEditorHubWidget> drawWidget, Func<FusionEditorHubCondition, bool> conditionCheck) {
      foreach (var widget in Elements) {
        if (!string.IsNullOrEmpty(widget.Condition.Value) && !conditionCheck(widget.Condition)) {
          continue;
        }
        if (!string.IsNullOrEmpty(widget.Text)) {
          GUILayout.Label(widget.Text);
        }
        drawWidget(this, widget);
      }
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
