/*
 * Builds the editor hub window: a left column of page buttons, a scrolling content pane for the
 * selected page, and a footer. Pages are gathered from page assets found by asset label, then
 * filtered, replaced by overriding pages, and pruned; the list is cached statically until cleared.
 * The selected page index and the scroll offset are kept in PlayerPrefs so they survive domain
 * reloads. After every script reload, a delayed check decides whether to pop the window open on a
 * page that asks for attention. Drawing helpers used by pages, such as action buttons, the
 * log-level row and the app id row, share one skin and a layout built on a 32-pixel icon size.
 */
namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEditor;
  using UnityEditor.SceneManagement;
  using UnityEngine;
  using UnityEngine.SceneManagement;

  [InitializeOnLoad]
  class FusionEditorHubWindow : EditorWindow {
    public static Vector2 StatusIconWidthDefault = new Vector2(24, 24);
    public static Vector2 StatusIconWidthLarge   = new Vector2(32, 32);

    /// <summary>
    /// Used as the window's minimum size in OnEnable.
    /// </summary>
    static Vector2 _windowSize     = new Vector2(850, 600);
    static Vector2 _windowPosition = new Vector2(100, 100);

    LogSettingsDrawer _logSettingsDrawer;

    string _footer;

    public GUISkin    HubSkin;
    public Texture2D  ProductLogo;
    public Texture2D  CorrectIcon;
    public Texture2D  MissingIcon;
    public Texture2D  DocumentationIcon;

    [NonSerialized] public HubStyles Styles;

    /// <summary>
    /// Kept static and nullable so the first read loads the saved page from PlayerPrefs once per
    /// domain, and later reads use the cached value.
    /// </summary>
    static int? _currentPage;

    string Footer {
      get {
        if (string.IsNullOrEmpty(_footer)) {
          int initialYear = 2024;
          int currentYear = DateTime.Now.Year;
          if (currentYear > initialYear) {
            _footer = "© " + initialYear + "-" + currentYear +  ", Brightfield Studios. All rights reserved.";
          } else {
            _footer = "© " + initialYear + ", Brightfield Studios. All rights reserved.";
          }
        }
        return _footer;
      }
    }

    /// <summary>
    /// Draws one full-row button. Its height is the icon size plus the button padding, so a padding
    /// of 8 above and 8 below gives 32 + 16 = 48. The header and description are drawn as a
    /// rich-text label over the button, starting 32 + 28 = 60 pixels in from the left. The callback
    /// runs after drawing, only on the frame the button is clicked.
    /// </summary>
    public void DrawButtonAction(Texture2D icon, string header, string description = null, bool enabled = true, Action callback = null, int? width = null, Texture2D statusIcon = null) {
      int height       = IconSize + GUI.skin.button.padding.top + GUI.skin.button.padding.bottom;
      var area         = EditorGUILayout.GetControlRect(false, height, width.HasValue == false ? GUILayout.ExpandWidth(true) : GUILayout.Width(width.Value));
      var wasActive    = GUI.enabled;
      // Disables only this button; the previous GUI.enabled value is restored right after so later
      // controls are not affected.
      GUI.enabled      = enabled;
      var result       = GUI.Button(area, icon, GUI.skin.button);
      GUI.enabled      = wasActive;
      var textPosition = new Rect(area);
      textPosition.xMin = area.xMin + IconSize + 28;
      // Leaves 52 pixels free on the right for the status icon when there is one.
      textPosition.xMax = area.xMax - (statusIcon != null ? 52 : 0);
      GUI.Label(textPosition, description == null ? "<b>" + header + "</b>" : string.Format("<b>{0}</b>\n{1}", header, "<color=#aaaaaa>" + description + "</color>"));

      if (result) {
        callback?.Invoke();
      }

      if (statusIcon) {
        textPosition = new Rect(area);
        // Centres the status icon vertically. With a 48-pixel row and a 24-pixel icon, the icon
        // starts 12 pixels below the top, and 24 + 14 = 38 pixels in from the right edge.
        textPosition.yMin = area.yMin + (area.height - StatusIconWidthDefault.y) / 2;
        textPosition.xMin = area.xMax - (StatusIconWidthDefault.x + IconMargin);
        textPosition.width = StatusIconWidthDefault.y;
        textPosition.height = StatusIconWidthDefault.x;
        GUI.DrawTexture(textPosition, statusIcon);
      }
    }

    /// <summary>
    /// Draws a row with the icon, a caption and a log-level popup. The text is a format string
    /// whose {0} is replaced by the log level defined for the active build target.
    /// </summary>
    public void DrawLogLevel(Texture2D icon, string text) {
      int height       = IconSize + GUI.skin.button.padding.top + GUI.skin.button.padding.bottom;
      var area         = EditorGUILayout.GetControlRect(false, height, GUILayout.ExpandWidth(true));

      GUI.Label(area, icon, GetButtonPaneStyle);

      area.xMin += 60;

      GUI.Label(area, string.Format(text, _logSettingsDrawer.GetActiveBuildTargetDefinedLogLevel()));

      // Moving xMin keeps xMax in place, so the popup area becomes the rightmost 100 pixels, then
      // 86 pixels after the margin is removed.
      area.xMin   += area.width - 100;
      area.width  -= IconMargin;

      var popupHeight = EditorStyles.popup.CalcSize(new GUIContent("T")).y;
      // Centres a single-line popup vertically inside the taller row.
      area.y = area.y + area.height / 2 - popupHeight / 2;
      area.height = popupHeight;

      _logSettingsDrawer.DrawLogLevelEnum(area);
    }

    /// <summary>
    /// The text field is disabled while there is no settings asset. An edited value is trimmed
    /// before it is passed to setAppId. The status icon shows whether the current value parses as a
    /// GUID.
    /// </summary>
    public void DrawSetupAppId(string appId, Action<string> setAppId) {
      var config = SdkAppSettingsAsset;
      var isOk = HubUtils.IsValidGuid(appId);

      using (new EditorGUILayout.HorizontalScope(GetBoxStyle)) {
        GUILayout.Label("<b>App Id:</b>", GUILayout.Width(80));

        using (new EditorGUI.DisabledScope(config == null)) {
          using (new EditorGUILayout.HorizontalScope()) {
            EditorGUI.BeginChangeCheck();
            string newAppId = EditorGUILayout.TextField("", appId, HubSkin.textField, GUILayout.Height(StatusIconWidthDefault.y));
            if (EditorGUI.EndChangeCheck()) {
              setAppId(newAppId.Trim());
            }
          }
        }
        GUILayout.Label(GetStatusIcon(isOk), GUILayout.Width(StatusIconWidthDefault.x), GUILayout.Height(StatusIconWidthDefault.y));
      }
    }

    void DrawLeftNavMenu() {
      for (int i = 0; i < Pages.Count; i++) {
        if (DrawNavButton(Pages[i], CurrentPage == i)) {
          CurrentPage = i;
          // Writes the backing field directly, so the saved offset only changes when a later
          // assignment through ScrollRect gives a different value.
          _scrollRect = Vector2.zero;
        }
      }
    }

    void DrawHeader() {
      GUILayout.Label(ProductLogo, Styles.NavbarHeaderGraphic);
    }

    void DrawFooter() {
      GUILayout.BeginHorizontal(HubSkin.window);
      GUILayout.Label(Footer);
      GUILayout.EndHorizontal();
    }

    bool DrawNavButton(FusionEditorHubPage section, bool currentSection) {
      var content = new GUIContent();
      content.text  = "  " + section.Title;
      content.image = section.Icon;

      var style = currentSection ? Styles.ButtonActive : GUI.skin.button;
      return GUILayout.Button(content, style, GUILayout.Height(NavButtonHeight), GUILayout.Width(NavButtonWidth));
    }

    public virtual GUIStyle GetBoxStyle {
      get {
        return HubSkin.GetStyle("Box");
      }
    }

    public virtual GUIStyle GetButtonPaneStyle {
      get {
        return HubSkin.GetStyle("Button");
      }
    }

    public Texture2D GetStatusIcon(bool isValid) {
      if (isValid == false)
        return MissingIcon;

      return CorrectIcon;
    }

    /// <summary>
    /// Opens the SDK subclass as a focused utility window. It removes the addon-reload flag so that
    /// flag no longer forces a popup.
    /// </summary>
    static void CreateWindowUser(ref FusionEditorHubWindow window) {
      window = GetWindow<FusionEditorHubWindowSdk>(true, "Photon Fusion Hub", true);
      PlayerPrefs.DeleteKey("RequireAddonReload");
    }

    /// <summary>
    /// When the text-rendering essentials package finishes importing, it asks to save modified
    /// scenes. If the user agrees, it reopens the active scene so the scene reloads with the new
    /// resources. Any failure to reopen is ignored. The prefab table is rebuilt after every import.
    /// </summary>
    static void OnImportPackageCompletedUser(string packageName) {
      if (packageName == "TMP Essential Resources" && EditorSceneManager.SaveCurrentModifiedScenesIfUserWantsTo()) {
        try {
          EditorSceneManager.OpenScene(SceneManager.GetActiveScene().path);
        }
        catch {
        }
      }
      NetworkProjectConfigUtilities.RebuildPrefabTable();
    }

    /// <summary>
    /// If the required global settings assets are missing, the popup is cancelled and the SDK
    /// window is opened on the next editor tick instead. Otherwise the first page that requires a
    /// popup is chosen. A pending addon-reload flag overrides that choice with the first page whose
    /// title contains "Addons". FindIndex returns -1 when there is none, and drawing clamps the
    /// index.
    /// </summary>
    static void CheckPopupConditionUser(ref bool shouldPopup, ref int page) {
      if (AreImportantUserFilesInstalled == false) {
        shouldPopup = false;
        EditorApplication.delayCall += FusionEditorHubWindowSdk.Open;
        return;
      }

      for (int i = 0; i < Pages.Count; i++) {
        if (Pages[i].IsPopupRequired) {
          shouldPopup = true;
          page = i;
          break;
        }
      }

      if (PlayerPrefs.HasKey("RequireAddonReload")) {
        shouldPopup = true;
        page = Pages.FindIndex(x => x.Title.Contains("Addons"));
      }
    }

    /// <summary>
    /// Pages with the default label are always included; beginner-labelled pages are added only in
    /// beginner mode.
    /// </summary>
    static void FindPagesUser(List<FusionEditorHubPage> pages) {
      FindPages(pages, "FusionHubContent");
      if (Mode == NetworkProjectConfig.FusionHubMode.Beginner) {
        FindPages(pages, AssetLabelBeginner);
      }
    }

    #region Static API

    const  int    NavWidth         = 258;
    const  int    NavButtonHeight  = 56;
    const  int    NavButtonWidth   = 260;
    const  int    ContentMargin    = 22;
    const  int    IconSize         = 32;
    const  int    IconMargin       = 14;

    const  float  HeartbeatIntervalInSeconds = 1.0f;

    /// <summary>
    /// PlayerPrefs keys that keep the selected page and the scroll offset across reloads.
    /// </summary>
    protected const string CurrentPagePlayerPrefsKey     = "Fusion.Hub.CurrentPage";
    protected const string ScrollRectPlayerPrefsKey      = "Fusion.Hub.ScrollRect";

    static List<FusionEditorHubPage> _pages;
    static bool _pagesInitialized;

    double _nextForceRepaint;

    static int CurrentPage {
      get {
        if (_currentPage.HasValue == false) {
          _currentPage = PlayerPrefs.GetInt(CurrentPagePlayerPrefsKey, 0);
        }
        return _currentPage.Value;
      }
      set {
        if (_currentPage.HasValue == false || _currentPage.Value != value) {
          PlayerPrefs.SetInt(CurrentPagePlayerPrefsKey, value);
        }
        _currentPage = value;
      }
    }

    double  _heartbeatTimestamp;

    Vector2? _scrollRect;
    /// <summary>
    /// Stored in PlayerPrefs as JSON. A missing or unparsable value falls back to zero, and the
    /// setter writes only when the value changes.
    /// </summary>
    Vector2 ScrollRect {
      get {
        if (_scrollRect.HasValue == false) {
          try {
            _scrollRect = JsonUtility.FromJson<Vector2>(PlayerPrefs.GetString(ScrollRectPlayerPrefsKey, ""));
          }
          catch {
            _scrollRect = Vector2.zero;
          }
        }
        return _scrollRect.Value;
      }
      set {
        if (_scrollRect.HasValue == false || _scrollRect.Value != value) {
          PlayerPrefs.SetString(ScrollRectPlayerPrefsKey, JsonUtility.ToJson(value));
        }
        _scrollRect = value;
      }
    }

    public static void FindPages(List<FusionEditorHubPage> pages, string assetLabel) {
      // Uses the asset search syntax to match both the label and the page asset type; each match
      // contributes its whole Content list.
      string[] pageIDs = AssetDatabase.FindAssets($"l:{assetLabel} t:FusionEditorHubPageSO");
      IEnumerable<string> pagePaths = pageIDs.Select(x => AssetDatabase.GUIDToAssetPath(x));
      IEnumerable<List<FusionEditorHubPage>> pageProviders = pagePaths.Select(path =>
        AssetDatabase.LoadAssetAtPath<FusionEditorHubPageSO>(path).Content);
      foreach (List<FusionEditorHubPage> page in pageProviders) {
        pages.AddRange(page);
      }
    }

    internal const string AssetLabelBeginner = "HubContentBeginner";

    public static void CloseOpenInstance() {
      if (HasOpenInstances<FusionEditorHubWindow>()) {
        GetWindow<FusionEditorHubWindow>()?.Close();
      }
    }

    /// <summary>
    /// Built on first access in four passes. It collects the pages, drops pages hidden by the open
    /// window's condition check, applies overrides, then removes pages with no elements. The result
    /// counts as initialized only when at least one page remains, so an empty list, or a build that
    /// threw, is rebuilt on the next access.
    /// </summary>
    protected static List<FusionEditorHubPage> Pages {
      get {
        if (_pagesInitialized == false) {
          try {
            _pages = new List<FusionEditorHubPage>();

            FindPagesUser(_pages);

            if (_pages.Count == 0) {
              // fallback, find default, shown pages
              FindPages(_pages, "FusionHubContent");
            }

            FusionEditorHubWindow window = null;
            if (HasOpenInstances<FusionEditorHubWindow>()) {
              window = GetWindow<FusionEditorHubWindow>();
            }

            if (window != null) {
              for (int i = _pages.Count - 1; i >= 0; i--) {
                if (_pages[i].CheckIsHidden(window.CustomConditionCheck)) {
                  _pages.RemoveAt(i);
                }
              }
            }

            // A page naming another page's title replaces that page in place. For example, with
            // [A, B, C] where C overrides "A", C moves to index 0 and the list becomes [C, B].
            // Walking backwards keeps indices valid while pages are removed.
            for (int i = _pages.Count - 1; i >= 0; --i) {
              if (string.IsNullOrEmpty(_pages[i].OverwritePage) == false) {
                var overwritePos = _pages.FindIndex(p => string.Equals(p.Title, _pages[i].OverwritePage, StringComparison.Ordinal));
                if (overwritePos >= 0 && overwritePos != i) {
                  _pages[overwritePos] = _pages[i];
                  _pages.RemoveAt(i);
                }
              }
            }

            for (int i = _pages.Count - 1; i >= 0; --i) {
              if (_pages[i].Elements.Count == 0) {
                _pages.RemoveAt(i);
              }
            }

            _pagesInitialized = _pages.Count > 0;
          }
          catch (Exception e) {
            Log.Exception(e);
          }
        }

        return _pages;
      }
    }

    public virtual UnityEngine.Object SdkAppSettingsAsset {
      get;
    }

    public virtual string AppId {
      get;
      set;
    } = string.Empty;

    public virtual string AppIdVoice {
      get;
      set;
    } = string.Empty;

    /// <summary>
    /// The width left for page content once the navigation column and a margin on each side are
    /// removed; an 850-pixel window gives 850 - 258 - 44 = 548.
    /// </summary>
    public Vector2 ContentSize => new Vector2(position.width - NavWidth - ContentMargin*2, position.height);

    [InitializeOnLoadMethod]
    private static void InitializedPackageImportCallbacks() {
      AssetDatabase.importPackageCompleted += OnImportPackageCompleted;
    }

    [UnityEditor.Callbacks.DidReloadScripts]
    static void OnDidReloadScripts() {
      // Deferred with delayCall so the popup check runs after the reload has settled, not inside
      // the reload callback.
      EditorApplication.delayCall += CheckPopupCondition;
    }

    static void OnImportPackageCompleted(string packageName) {
      if (HasOpenInstances<FusionEditorHubWindow>()) {
        Pages[Math.Clamp(CurrentPage, 0, Pages.Count - 1)].OnImportPackageCompleted(packageName);
        OnImportPackageCompletedUser(packageName);
      }
    }

    /// <summary>
    /// Opens the window on the page that is already saved as current.
    /// </summary>
    protected static void OpenCurrentPage() {
      OpenPage(CurrentPage);
    }

    /// <summary>
    /// Does nothing in play mode. If the SDK window could not be created, a base window is opened
    /// instead. The scroll offset is reset only when the page actually changes, and a heartbeat
    /// runs before the window is shown.
    /// </summary>
    protected static void OpenPage(int page) {
      if (UnityEngine.Application.isPlaying)
        return;

      FusionEditorHubWindow window = null;

      CreateWindowUser(ref window);

      if (window == null) {
        window = GetWindow<FusionEditorHubWindow>(true, "Photon Hub", true);
      }

      if (CurrentPage != page) {
        // reset scroll
        window.ScrollRect = Vector2.zero;
      }
      CurrentPage = page;
      window.OnGuiHeartbeat();
      window.Show();
    }

    #endregion

    #region Initialization & Mono

    void OnEnable() {
      minSize             = _windowSize;
      wantsMouseMove      = true;

      if (Styles == null) {
        Styles = new HubStyles(HubSkin, GetBoxStyle);
      }
    }

    /// <summary>
    /// Static helpers used by hub pages: GUID validation, cached type lookup, deferred URL opening
    /// and project-relative paths.
    /// </summary>
    public class HubUtils {
      /// <summary>
      /// A value counts as valid when the Guid constructor accepts it; any exception, including one
      /// for null, yields false.
      /// </summary>
      public static bool IsValidGuid(string appId) {
        try {
          new Guid(appId);
          return true;
        }
        catch {
          return false;
        }
      }

      /// <summary>
      /// Shared by both FindType overloads and keyed only by name. Failed lookups are cached as
      /// null, so a name is searched at most once per domain.
      /// </summary>
      static Dictionary<string, Type> _typeCache = new Dictionary<string, Type>();

      internal static HashSet<Type> GlobalInstanceMissing = new HashSet<Type>();

      public static Type FindType<T>(string name) {
        if (_typeCache.TryGetValue(name, out var type)) {
          return type;
        }

        foreach (var subtype in TypeCache.GetTypesDerivedFrom<T>()) {
          if (string.Equals(subtype.Name, name, StringComparison.Ordinal)) {
            _typeCache.Add(name, subtype);
            return subtype;
          }
        }

        _typeCache.Add(name, null);
        return null;
      }

      public static Type FindType(string name) {
        if (_typeCache.TryGetValue(name, out var type)) {
          return type;
        }

        type = ReflectionUtils.FindTypeByFullName(name);

        _typeCache.Add(name, type);

        return type;
      }

      /// <summary>
      /// Returns an action instead of opening at once. Formatting with args happens when the action
      /// is invoked.
      /// </summary>
      public static Action OpenURL(string url, params object[] args) {
        return () => {
                 if (args.Length > 0) {
                   url = string.Format(url, args);
                 }

                 Application.OpenURL(url);
               };
      }

      /// <summary>
      /// Combines the parts, then replaces the absolute data folder path with just its folder name.
      /// For example, "/proj/Assets/X" becomes "Assets/X" before normalizing.
      /// </summary>
      public static string BuildPath(params string[] parts) {
        var path = "";
        foreach (var part in parts) {
          path = System.IO.Path.Combine(path, part);
        }

        return PathUtils.Normalize(path.Replace(Application.dataPath, System.IO.Path.GetFileName(Application.dataPath)));
      }
    }

    #endregion

    #region On-Screen Drawers

    /// <summary>
    /// Runs the heartbeat at most once per second, then lays out the navigation column next to the
    /// selected page. The page index is clamped because the saved index can be out of range for the
    /// current page list.
    /// </summary>
    void OnGUI() {
      GUI.skin = HubSkin;

      try {
        if (EditorApplication.timeSinceStartup > _heartbeatTimestamp + HeartbeatIntervalInSeconds) {
          _heartbeatTimestamp = EditorApplication.timeSinceStartup;
          OnGuiHeartbeat();
        }

        _windowPosition = position.position;

        using (new EditorGUILayout.HorizontalScope(GUI.skin.window)) {
          using (new EditorGUILayout.VerticalScope(GUILayout.MaxWidth(NavWidth), GUILayout.MinWidth(NavWidth))) {
            DrawHeader();
            DrawLeftNavMenu();
          }

          using (new EditorGUILayout.VerticalScope()) {
            if (Pages?.Count > 0) {
              FusionEditorHubPage page = Pages[Math.Clamp(CurrentPage, 0, Pages.Count - 1)];
              GUILayout.Label(page.Description, Styles.HeaderText);

              using (new EditorGUILayout.VerticalScope(HubSkin.box)) {
                // Assigning through ScrollRect saves the offset whenever the user scrolls.
                ScrollRect = EditorGUILayout.BeginScrollView(ScrollRect);

                page.Draw(this, CustomDrawWidget, CustomConditionCheck);

                EditorGUILayout.EndScrollView();
              }
            }
          }
        }

        DrawFooter();
      }
      catch (ExitGUIException) {
        // this exception is ignored on purpose.
      }
      catch (Exception e) {
        FusionEditorLog.Exception("Exception when drawing the Hub Window", e);
      }

      // for hover triggers repaint, need to limit this
      var now = Time.realtimeSinceStartupAsDouble;
      // Repaints continuously so hover effects update, but only on repaint events and at most 20
      // times per second.
      if (Event.current.type == EventType.Repaint && now > _nextForceRepaint) {
        _nextForceRepaint = now + (1.0f / 20.0f);
        Repaint();
      }
    }

    /// <summary>
    /// Clears the set of missing global instances so the set is built again after project changes.
    /// </summary>
    private void OnProjectChange() {
      HubUtils.GlobalInstanceMissing.Clear();
    }

    protected virtual void CustomDrawWidget(FusionEditorHubPage page, FusionEditorHubWidget widget) {
    }

    protected virtual bool CustomConditionCheck(FusionEditorHubCondition condition) {
      return true;
    }

    #endregion

    #region Popup Window

    /// <summary>
    /// Skipped when entering or in play mode. If a popup is wanted while scripts are compiling or
    /// assets are updating, the whole check is queued again for a later tick. Otherwise the chosen
    /// page is opened on the next tick.
    /// </summary>
    internal static void CheckPopupCondition() {
      if (EditorApplication.isPlayingOrWillChangePlaymode == true) {
        return;
      }

      bool doOpen = false;
      int page = CurrentPage;

      CheckPopupConditionUser(ref doOpen, ref page);

      if (!doOpen) {
        return;
      }

      if (EditorApplication.isCompiling || EditorApplication.isUpdating) {
        EditorApplication.delayCall += CheckPopupCondition;
        return;
      }

      EditorApplication.delayCall += () => OpenPage(page);
    }

    protected virtual void OnGuiHeartbeat() {
    }

    /// <summary>
    /// Read from the global project config each time, so a mode switch takes effect on the next
    /// page rebuild.
    /// </summary>
    protected static NetworkProjectConfig.FusionHubMode Mode {
      get {
        return NetworkProjectConfig.Global.HubMode;
      }
    }

    static bool AreImportantUserFilesInstalled {
      get {
        return Fusion.Photon.Realtime.PhotonAppSettings.TryGetGlobal(out var _) && NetworkProjectConfigAsset.TryGetGlobal(out var _);
      }
    }

    #endregion

    public static void ClearPagesCache() {
      _pagesInitialized = false;
    }

    /// <summary>
    /// Saves the new mode and closes the window. The page cache is cleared before the window
    /// reopens, so the reopened window collects pages for the new mode.
    /// </summary>
    internal static void SwitchHubMode(NetworkProjectConfig.FusionHubMode mode) {
      var globalConfig = NetworkProjectConfigAsset.Global;
      globalConfig.Config.HubMode = mode;
      NetworkProjectConfigUtilities.SaveGlobalConfig(globalConfig.Config);
      GetWindow<FusionEditorHubWindowSdk>()?.Close();
      ClearPagesCache();
      FusionEditorHubWindowSdk.Open();
    }

    /// <summary>
    /// GUI styles derived once from the hub skin when the window is enabled.
    /// </summary>
    public class HubStyles {
      public GUIStyle NavbarHeaderGraphic;
      public GUIStyle TextLabel;
      public GUIStyle HeaderLabel;

      public GUIStyle ReleaseNotes;
      public GUIStyle TextFile;
      public GUIStyle HeaderText;
      public GUIStyle ButtonActive;

      public HubStyles(GUISkin skin, GUIStyle boxStyle) {
        var textColor = Color.white;

        NavbarHeaderGraphic = new GUIStyle(boxStyle) { alignment = TextAnchor.MiddleCenter };
        HeaderText          = new GUIStyle(skin.label) { fontSize = 18, padding = new RectOffset(12, 8, 8, 8), fontStyle = FontStyle.Bold, normal = { textColor = textColor } };
        // Uses the skin's pressed-button background as the normal background, so the selected
        // navigation button looks held down.
        ButtonActive        = new GUIStyle(skin.button) { fontStyle = FontStyle.Bold, normal = { background = skin.button.active.background, textColor = Color.white } };
        TextLabel           = new GUIStyle(skin.label) { wordWrap = true, normal = { textColor = textColor }, richText = true };
        HeaderLabel         = new GUIStyle(TextLabel) { fontSize = 15 };
        ReleaseNotes        = new GUIStyle(TextLabel) { richText = true, padding = new RectOffset(TextLabel.padding.left, TextLabel.padding.right, 0, 0) };
        TextFile            = new GUIStyle(TextLabel) { richText = true, padding = new RectOffset(TextLabel.padding.left, TextLabel.padding.right, 0, 0) };
      }
    }
  }
}
