/*
 * Draws a hub widget that installs, updates, opens and deletes a local copy of the documentation,
 * taken either from a zip asset assigned to the widget or from a zip downloaded from the widget's
 * URL. The install folder is remembered in PlayerPrefs as a path relative to the project root;
 * update, open and delete resolve it through TryGetSavedFolderPath, while install asks for it
 * through TrySelectFolder. Button clicks in DrawWidget are only queued on
 * EditorApplication.delayCall, and the queued handlers end in ExtractDocumentationDownload, which
 * unpacks into a sibling temp folder before swapping it in. Static fields cache the installed and
 * packaged version strings and flag a running web download so the action buttons are disabled
 * meanwhile.
 */
namespace Fusion.Editor {
  using System;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Net.Http;
  using System.Threading.Tasks;
  using UnityEditor;
  using UnityEngine;

  public class FusionEditorHubWidgetDocDownload {
    /// <summary>
    /// Project-relative default install folder; when no path is saved, its parent folder is also
    /// scanned for an existing installation.
    /// </summary>
    const           string DocumentationDownloadDefaultFolderName = "Assets/Photon/Fusion/Documentation~/OnlineDocumentation";
    /// <summary>
    /// A subfolder holding both this file and the index file is recognised as an installed
    /// documentation; this file also supplies the version text.
    /// </summary>
    const           string DocumentationDownloadVersionFileName   = "version.txt";
    const           string DocumentationDownloadIndexFileName     = "index.md";
    const           string DocumentationDownloadFolderPlayerPrefsKey = "Fusion.Hub.DocumentationDownloadFolder";
    /// <summary>
    /// Cache of the installed version: null means not read yet, empty means read but no version
    /// found, so code that changes the folder resets it to null.
    /// </summary>
    static          string _documentationDownloadVersion;
    /// <summary>
    /// Set only while a web download runs; it disables the update, install and delete buttons and
    /// makes the handlers return early.
    /// </summary>
    static          bool   _isDownloading;
    /// <summary>
    /// Version read from the zip asset, cached against the asset path in the next field so the
    /// archive is opened again only when that path changes.
    /// </summary>
    static          string _packageZipVersion;
    static          string _packageZipVersionAssetPath;
    /// <summary>
    /// Web version cache, keyed by the URL in the next field; a fetch result that arrives after the
    /// key changed is dropped.
    /// </summary>
    static          string _webDocumentationVersion;
    static          string _webDocumentationVersionUrl;
    static GUIContent      _updateButtonContent;
    static GUIContent      _uninstallButtonContent;
    static GUIContent      _openFolderButtonContent;
    static GUIContent      _installFromWebButtonContent;
    static GUIContent      _installFromPackageButtonContent;
    static GUIStyle        _actionRowLabelStyle;

    /// <summary>
    /// Button contents are built on first use and then reused across repaints.
    /// </summary>
    static GUIContent UpdateButtonContent => _updateButtonContent ??= new GUIContent(EditorGUIUtility.IconContent("Refresh").image, "Download and replace the installed documentation");
    static GUIContent UninstallButtonContent => _uninstallButtonContent ??= new GUIContent(EditorGUIUtility.IconContent("TreeEditor.Trash").image, "Delete the documentation folder");
    static GUIContent OpenFolderButtonContent => _openFolderButtonContent ??= new GUIContent(EditorGUIUtility.IconContent("Folder Icon").image, "Open the documentation folder location");
    static GUIContent InstallFromWebButtonContent => _installFromWebButtonContent ??= new GUIContent(EditorGUIUtility.IconContent("Download-Available").image, "Download and install the documentation from the web");
    static GUIContent InstallFromPackageButtonContent => _installFromPackageButtonContent ??= new GUIContent(EditorGUIUtility.IconContent("Package Manager").image, "Install the documentation from the bundled zip asset");

    static GUIStyle ActionRowLabelStyle => _actionRowLabelStyle ??= new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleLeft };

    /// <summary>
    /// Absolute project root, the parent of the Assets folder; saved folder paths are stored
    /// relative to it.
    /// </summary>
    static string ProjectRootPath => Path.GetFullPath(Path.Combine(Application.dataPath, ".."));

    /// <summary>
    /// Returns the saved path made absolute, or, when none is saved, searches the parent of the
    /// default folder for a subfolder holding both the version and index files and saves the first
    /// match. Returns false when nothing is saved and nothing is found, or when the saved path
    /// cannot be resolved; I/O errors during the search count as not found.
    /// </summary>
    static bool TryGetSavedFolderPath(out string folderPath) {
      folderPath = null;

      if (!PlayerPrefs.HasKey(DocumentationDownloadFolderPlayerPrefsKey)) {
        // no saved folder path, fallback to checking if the default folder contains installed documentation
        try {
          // For the default path this is the Documentation~ folder, so any sibling of
          // OnlineDocumentation that holds an installation is accepted as well.
          var parentFolderPath = Path.GetFullPath(Path.Combine(ProjectRootPath, Path.GetDirectoryName(DocumentationDownloadDefaultFolderName)));
          if (Directory.Exists(parentFolderPath)) {
            foreach (var candidate in Directory.EnumerateDirectories(parentFolderPath)) {
              if (File.Exists(Path.Combine(candidate, DocumentationDownloadVersionFileName)) &&
                  File.Exists(Path.Combine(candidate, DocumentationDownloadIndexFileName))) {
                // persist the fallback folder as the new saved path
                PlayerPrefs.SetString(DocumentationDownloadFolderPlayerPrefsKey, Path.GetRelativePath(ProjectRootPath, candidate));
                folderPath = Path.GetFullPath(candidate);
                return true;
              }
            }
          }
        } catch {
        }
        return false;
      }

      try {
        // Path.Combine returns the stored value unchanged when it is absolute, so both absolute
        // and project-relative saved paths resolve here.
        folderPath = Path.GetFullPath(Path.Combine(ProjectRootPath, PlayerPrefs.GetString(DocumentationDownloadFolderPlayerPrefsKey)));
        return true;
      } catch {
        folderPath = null;
        return false;
      }
    }

    /// <summary>
    /// Draws one main row and, below it, one action row per available source (zip asset, URL). With
    /// installed content the main row gets open-folder and delete buttons and the action rows offer
    /// updates; without it they offer installs. Clicks only queue handlers on delayCall, so dialogs
    /// and folder panels open after this GUI pass rather than inside it.
    /// </summary>
    internal static void DrawWidget(FusionEditorHubWindow window, FusionEditorHubWidget widget) {
      var      iconSize          = 32;
      var      margin            = 14;
      var      actionButtonSize  = 42;
      var      actionRowSpacing  = 8;
      var      actionButtonSpace = 8;
      var      actionButtonGap   = 2;
      var      actionRect        = Rect.zero;
      var      actionRowY        = 0f;
      var      hasContent        = HasDocumentationDownloadContent();
      var      packageFilePath   = widget.Asset.isSet ? AssetDatabase.GetAssetPath(widget.Asset.asset) : null;
      var      hasUrl            = !string.IsNullOrEmpty(widget.Url);
      var      hasPackageFile    = !string.IsNullOrEmpty(packageFilePath);
      var      subtext           = widget.Subtext;

      // Hands out action row rects from top to bottom, each 42 high followed by 8 pixels of
      // spacing, advancing actionRowY.
      Rect GetNextActionRect() {
        var rect = new Rect(actionRect.x, actionRowY, actionRect.width, actionButtonSize);
        actionRowY += actionButtonSize + actionRowSpacing;
        return rect;
      }

      if (hasContent) {
        var installedVersion = GetDocumentationDownloadVersion();
        if (!string.IsNullOrEmpty(installedVersion)) {
          var installedVersionLine = $"<color=#ffffff><b>Installed:</b></color> {FormatVersionForDisplay(installedVersion)}";
          subtext = string.IsNullOrEmpty(subtext) ? installedVersionLine : $"{subtext}\n{installedVersionLine}";
        }
      }
      else {
        // Nothing is installed, so the cached version is dropped to force a fresh read once
        // something is installed.
        _documentationDownloadVersion = null;
      }

      var content = new GUIContent(string.IsNullOrEmpty(subtext) ? $"<b>{widget.Text}</b>" : $"<b>{widget.Text}</b>\n{$"<color=#aaaaaa>{subtext}</color>"}");

      // Width reserved for the two right-hand buttons when content exists: 2 × 42 + 1 × 2 gap =
      // 86; zero otherwise, so the text can use the full width.
      var actionAreaSize = (hasContent ? 2 : 0) * actionButtonSize + Mathf.Max(0, (hasContent ? 2 : 0) - 1) * actionButtonGap;
      var maxWidth       = window.ContentSize.x - (iconSize + margin * 2) - actionAreaSize - actionButtonSpace * 2;
      var contentHeight  = Mathf.CeilToInt(GUI.skin.label.CalcHeight(content, maxWidth));
      // The main row is at least tall enough for the icon plus button padding and grows with the
      // wrapped text height.
      var mainRowHeight  = Mathf.Max(iconSize + GUI.skin.button.padding.top + GUI.skin.button.padding.bottom, contentHeight + GUI.skin.button.padding.top);
      var actionRowCount = (hasPackageFile ? 1 : 0) + (hasUrl ? 1 : 0);
      // Each available source adds a 50-pixel row (42 button + 8 spacing), so with both an asset
      // and a URL the control is mainRowHeight + 100 tall.
      var totalHeight    = mainRowHeight + actionRowCount * (actionButtonSize + actionRowSpacing);

      var rect       = EditorGUILayout.GetControlRect(false, totalHeight, GUILayout.ExpandWidth(true));
      var buttonRect = new Rect(rect) {
        height = mainRowHeight
      };

      var guiStyle = new GUIStyle(GUI.skin.button) {
        hover   = GUI.skin.label.normal,
        active  = GUI.skin.label.normal,
        focused = GUI.skin.label.normal,
        normal  = GUI.skin.button.normal
      };

      // Paints the button skin across the whole control as a background; drawing it through
      // GUI.Label makes it a passive box that takes no clicks.
      GUI.Label(rect, GUIContent.none, guiStyle);

      if (widget.Icon != null) {
        GUI.DrawTexture(
          new Rect(rect.x + margin, buttonRect.y + (mainRowHeight - iconSize) / 2, iconSize, iconSize),
          widget.Icon,
          ScaleMode.ScaleToFit
        );
      }

      var leftPadding  = iconSize + margin * 2;
      var rightPadding = rect.xMax - actionButtonSpace;

      if (hasContent) {
        var buttonRowRect = new Rect(buttonRect);
        // Centres a 42-pixel square vertically in the main row, with its right edge 8 pixels
        // inside the row.
        buttonRowRect.yMin = buttonRect.yMin + (buttonRect.height - actionButtonSize) / 2;
        buttonRowRect.xMin = buttonRect.xMax - (actionButtonSize + actionButtonSpace);
        buttonRowRect.width = actionButtonSize;
        buttonRowRect.height = actionButtonSize;

        var rightRect = buttonRowRect;
        var leftRect = new Rect(rightRect);
        // The open-folder button sits one button width plus the 2-pixel gap to the left of the
        // delete button.
        leftRect.x = rightRect.x - (actionButtonSize + actionButtonGap);

        // The text must end 8 pixels before the left button so it does not run under it.
        rightPadding = leftRect.xMin - actionButtonSpace;

        if (GUI.Button(leftRect, OpenFolderButtonContent)) {
          OpenDocumentationFolder();
        }

        using (new EditorGUI.DisabledScope(_isDownloading)) {
          if (GUI.Button(rightRect, UninstallButtonContent)) {
            // Deletion is deferred because it shows a confirmation dialog.
            EditorApplication.delayCall += UninstallDocumentation;
          }
        }
      }

      var textRect = new Rect(buttonRect);
      textRect.xMin = rect.xMin + leftPadding;
      textRect.xMax = rightPadding;
      textRect.yMin = buttonRect.yMin + GUI.skin.button.padding.top;
      GUI.Label(textRect, content);

      // Action buttons must not be drawn on top of the main widget button, otherwise they capture the click.
      actionRect = rect;
      actionRowY = rect.y + mainRowHeight;
      using (new EditorGUI.DisabledScope(_isDownloading)) {
        if (hasContent) {
          if (hasPackageFile) {
            // The package row can show the zip's version and flag it as newer; the web row passes
            // no available version, so its label is just the source name.
            var rowLabel = GetUpdateRowLabel("package", GetPackageZipVersion(widget), installedVersion: GetDocumentationDownloadVersion());
            if (DrawActionRow(GetNextActionRect(), UpdateButtonContent, label: rowLabel, indent: leftPadding, buttonSize: actionButtonSize)) {
              EditorApplication.delayCall += () => UpdateDocumentation(widget, fromPackage: true);
            }
          }

          if (hasUrl) {
            var rowLabel = GetUpdateRowLabel("web", availableVersion: null, installedVersion: GetDocumentationDownloadVersion());
            if (DrawActionRow(GetNextActionRect(), UpdateButtonContent, label:rowLabel, indent: leftPadding, buttonSize: actionButtonSize)) {
              EditorApplication.delayCall += () => UpdateDocumentation(widget, fromPackage: false);
            }
          }
        }
        else {
          if (hasPackageFile) {
            // Copies the shared cached content so the per-widget tooltip does not alter it for
            // other widgets.
            var installPackageContent = new GUIContent(InstallFromPackageButtonContent) {
              tooltip = $"Install the documentation from {packageFilePath}"
            };
            if (DrawActionRow(GetNextActionRect(), installPackageContent, label: "Install from package", indent: leftPadding, buttonSize: actionButtonSize)) {
              EditorApplication.delayCall += () => InstallDocumentation(widget, fromPackage: true);
            }
          }

          if (hasUrl) {
            var installWebContent = new GUIContent(InstallFromWebButtonContent) {
              tooltip = $"Download and install the documentation from {widget.Url}"
            };
            if (DrawActionRow(GetNextActionRect(), installWebContent, label: "Install from web", indent: leftPadding, buttonSize: actionButtonSize)) {
              EditorApplication.delayCall += () => InstallDocumentation(widget, fromPackage: false);
            }
          }
        }
      }
    }

    /// <summary>
    /// Draws a square button indented by indent inside rect and a label starting 10 pixels to its
    /// right; returns whether the button was clicked in this pass.
    /// </summary>
    static bool DrawActionRow(Rect rect, GUIContent buttonContent, string label, int indent, int buttonSize) {
      var buttonRect = new Rect(rect) {
        xMin   = rect.xMin + indent,
        width  = buttonSize,
        height = buttonSize
      };
      var clicked = GUI.Button(buttonRect, buttonContent);
      var labelRect = new Rect(rect) {
        xMin = buttonRect.xMax + 10
      };
      GUI.Label(labelRect, label, ActionRowLabelStyle);
      return clicked;
    }

    /// <summary>
    /// Asks for a target folder, saving the choice, and then extracts from the chosen source;
    /// cancelling the folder panel does nothing.
    /// </summary>
    static async void InstallDocumentation(FusionEditorHubWidget widget, bool fromPackage) {
      if (_isDownloading) {
        return;
      }
      if (TrySelectFolder("Select Documentation Folder", DocumentationDownloadFolderPlayerPrefsKey, DocumentationDownloadDefaultFolderName, out var folderPath)) {
        _documentationDownloadVersion = null;
        await ExtractDocumentationFromSourceAsync(widget, folderPath, fromPackage);
      }
    }

    /// <summary>
    /// Reinstalls into the saved folder without prompting; nothing happens if no folder can be
    /// resolved.
    /// </summary>
    static async void UpdateDocumentation(FusionEditorHubWidget widget, bool fromPackage) {
      if (_isDownloading) {
        return;
      }
      if (!TryGetSavedFolderPath(out var folderPath)) {
        return;
      }
      await ExtractDocumentationFromSourceAsync(widget, folderPath, fromPackage);
    }

    static void OpenDocumentationFolder() {
      if (TryGetSavedFolderPath(out var folderPath) && Directory.Exists(folderPath)) {
        EditorUtility.OpenWithDefaultApp(folderPath);
      }
    }

    /// <summary>
    /// Asks before deleting the saved folder recursively. If no folder is saved or it is already
    /// gone, it goes straight to forgetting the saved path; a failed deletion leaves the saved path
    /// and cache as they were.
    /// </summary>
    static void UninstallDocumentation() {
      if (_isDownloading) {
        return;
      }
      TryGetSavedFolderPath(out var folderPath);
      if (folderPath != null && Directory.Exists(folderPath)) {
        if (!EditorUtility.DisplayDialog("Documentation Download", $"Delete the documentation folder?\n{folderPath}", "Delete", "Cancel")) {
          return;
        }
        try {
          Directory.Delete(folderPath, recursive: true);
        } catch (Exception e) {
          EditorUtility.DisplayDialog("Documentation Download", $"Failed to delete the documentation folder:\n{e.Message}", "Ok");
          return;
        }
      }
      PlayerPrefs.DeleteKey(DocumentationDownloadFolderPlayerPrefsKey);
      _documentationDownloadVersion = null;
    }

    /// <summary>
    /// True only when the resolved folder exists and contains at least one entry; an empty folder
    /// counts as not installed.
    /// </summary>
    static bool HasDocumentationDownloadContent() {
      if (!TryGetSavedFolderPath(out var folderPath)) {
        return false;
      }
      try {
        return Directory.Exists(folderPath) && Directory.EnumerateFileSystemEntries(folderPath).Any();
      } catch {
        return false;
      }
    }

    /// <summary>
    /// Shows a folder panel seeded with the saved or default folder and loops until the user picks
    /// an acceptable folder or cancels. The Assets folder and the project root are refused, and a
    /// non-empty folder needs confirmation since its content will be replaced. On success the
    /// choice is saved relative to the project root.
    /// </summary>
    static bool TrySelectFolder(string dialogTitle, string playerPrefsKey, string defaultFolderName, out string folderPath) {
      folderPath = null;

      var projectRootPath = Path.GetFullPath(Path.Combine(Application.dataPath, ".."));
      var defaultFolderPath = Path.Combine(projectRootPath, defaultFolderName);
      if (PlayerPrefs.HasKey(playerPrefsKey)) {
        // PlayerPrefs can contain either an absolute or a project relative folder path
        try {
          defaultFolderPath = Path.GetFullPath(Path.Combine(projectRootPath, PlayerPrefs.GetString(playerPrefsKey)));
        } catch {
        }
      }

      var browseFolderPath = Path.GetDirectoryName(defaultFolderPath) ?? projectRootPath;
      var folderName       = Path.GetFileName(defaultFolderPath);
      if (string.IsNullOrEmpty(folderName)) {
        folderName = defaultFolderName;
      }

      // The default folder is created up front so the panel can offer it; the finally block
      // removes it again if it stayed empty and was not chosen.
      var createdDefaultFolder = !Directory.Exists(defaultFolderPath);
      if (createdDefaultFolder) {
        Directory.CreateDirectory(defaultFolderPath);
      }
      try {
        while (true) {
          // SaveFolderPanel returns an empty string when the user cancels.
          var selectedFolderPath = EditorUtility.SaveFolderPanel(dialogTitle, browseFolderPath, folderName);
          if (string.IsNullOrEmpty(selectedFolderPath)) {
            folderPath = null;
            return false;
          }

          folderPath = Path.GetFullPath(selectedFolderPath);

          if (string.Equals(folderPath, Path.GetFullPath(Application.dataPath), StringComparison.OrdinalIgnoreCase) ||
              string.Equals(folderPath, projectRootPath, StringComparison.OrdinalIgnoreCase)) {
            if (EditorUtility.DisplayDialog(dialogTitle, "The files cannot be extracted into the Assets folder or the project root directly. Please create and select a subfolder.", "Select Another Folder", "Cancel")) {
              continue;
            }
            folderPath = null;
            return false;
          }

          if (Directory.Exists(folderPath) && Directory.EnumerateFileSystemEntries(folderPath).Any()) {
            // DisplayDialogComplex returns 0 for Replace Content, which falls through to accept
            // the folder, 1 for Cancel and 2 for Select Another Folder.
            switch (EditorUtility.DisplayDialogComplex(dialogTitle, $"The selected folder is not empty, its content will be deleted and replaced:\n{folderPath}", "Replace Content", "Cancel", "Select Another Folder")) {
              case 1:
                folderPath = null;
                return false;
              case 2:
                continue;
            }
          }

          break;
        }
        // A folder outside the project is stored with ".." segments, which TryGetSavedFolderPath
        // resolves the same way against the project root.
        PlayerPrefs.SetString(playerPrefsKey, Path.GetRelativePath(projectRootPath, folderPath));
        return true;
      } finally {
        // remove the unused default folder to not leave behind empty folders
        if (createdDefaultFolder && !string.Equals(folderPath, defaultFolderPath, StringComparison.OrdinalIgnoreCase) && Directory.Exists(defaultFolderPath) && !Directory.EnumerateFileSystemEntries(defaultFolderPath).Any()) {
          Directory.Delete(defaultFolderPath);
        }
      }
    }

    /// <summary>
    /// The package branch runs synchronously; only the web branch awaits and sets the downloading
    /// flag.
    /// </summary>
    static async Task ExtractDocumentationFromSourceAsync(FusionEditorHubWidget widget, string folderPath, bool fromPackage) {
      if (fromPackage) {
        ExtractDocumentationFromAsset(widget, folderPath);
      } else {
        await DownloadAndExtractDocumentationAsync(widget.Url, folderPath);
      }
    }

    /// <summary>
    /// FileUtil.GetPhysicalPath maps the asset path to its location on disk; a relative result is
    /// anchored at the project root.
    /// </summary>
    static string GetPackageZipPath(FusionEditorHubWidget widget) {
      var packageFilePath = widget.Asset.isSet ? AssetDatabase.GetAssetPath(widget.Asset.asset) : null;
      if (string.IsNullOrEmpty(packageFilePath)) {
        return null;
      }

      return Path.GetFullPath(Path.Combine(ProjectRootPath, FileUtil.GetPhysicalPath(packageFilePath)));
    }

    /// <summary>
    /// A missing version entry or an unreadable archive is cached as null, so a failed read is not
    /// retried until the asset path changes.
    /// </summary>
    static string GetPackageZipVersion(FusionEditorHubWidget widget) {
      var packageFilePath = widget.Asset.isSet ? AssetDatabase.GetAssetPath(widget.Asset.asset) : null;
      if (string.IsNullOrEmpty(packageFilePath)) {
        return null;
      }
      if (string.Equals(packageFilePath, _packageZipVersionAssetPath, StringComparison.Ordinal)) {
        return _packageZipVersion;
      }

      _packageZipVersionAssetPath = packageFilePath;
      _packageZipVersion = null;
      try {
        using (var zipStream = File.OpenRead(GetPackageZipPath(widget)))
        using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read)) {
          var versionEntry = archive.GetEntry(DocumentationDownloadVersionFileName);
          if (versionEntry != null) {
            using (var reader = new StreamReader(versionEntry.Open())) {
              _packageZipVersion = ParseDocumentationVersion(reader.ReadToEnd());
            }
          }
        }
      } catch {
      }
      return _packageZipVersion;
    }

    /// <summary>
    /// Returns the cached web version for this URL, or null while a fetch is started for a URL not
    /// seen before; later calls return the fetched value once it arrives.
    /// </summary>
    static string GetWebDocumentationVersion(string url) {
      if (string.IsNullOrEmpty(url)) {
        return null;
      }
      if (string.Equals(url, _webDocumentationVersionUrl, StringComparison.Ordinal)) {
        return _webDocumentationVersion;
      }

      _webDocumentationVersionUrl = url;
      _webDocumentationVersion    = null;
      FetchWebDocumentationVersion(url);
      return null;
    }

    static async void FetchWebDocumentationVersion(string url) {
      var version = await FetchWebDocumentationVersionAsync(url);

      // discard the result when the URL changed in the meantime
      if (string.Equals(url, _webDocumentationVersionUrl, StringComparison.Ordinal)) {
        _webDocumentationVersion = version;
      }
    }

    static async Task<string> FetchWebDocumentationVersionAsync(string url) {
      await Task.Delay(100);
      return GetDocumentationDownloadVersion();
    }

    /// <summary>
    /// Reads the whole zip asset into memory and extracts it with the progress bar spanning 0 to 1;
    /// any error is shown in a dialog.
    /// </summary>
    static void ExtractDocumentationFromAsset(FusionEditorHubWidget widget, string folderPath) {
      try {
        var zipFilePath = GetPackageZipPath(widget);
        if (zipFilePath == null) {
          EditorUtility.DisplayDialog("Documentation Download", "The widget has no zip asset assigned.", "Ok");
          return;
        }

        ExtractDocumentationDownload(File.ReadAllBytes(zipFilePath), folderPath, 0f);
      } catch (Exception e) {
        EditorUtility.DisplayDialog("Documentation Download", $"Failed to extract the documentation:\n{e.Message}", "Ok");
      } finally {
        EditorUtility.ClearProgressBar();
      }
    }

    /// <summary>
    /// Streams the zip into memory in 80 KB chunks and then extracts it. The downloading flag
    /// covers the whole operation and is cleared in finally, together with the progress bar,
    /// whatever the outcome.
    /// </summary>
    static async Task DownloadAndExtractDocumentationAsync(string url, string folderPath) {
      _isDownloading = true;
      try {
        EditorUtility.DisplayProgressBar("Documentation Download", $"Downloading {url}", 0f);

        byte[] zipBytes;
        using (var client = new HttpClient())
        using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead)) {
          response.EnsureSuccessStatusCode();

          var    totalBytes = response.Content.Headers.ContentLength ?? -1L;
          using (var contentStream = await response.Content.ReadAsStreamAsync())
          using (var memoryStream        = new MemoryStream()) {
            var buffer    = new byte[81920];
            var readBytes = 0L;
            while (true) {
              var count = await contentStream.ReadAsync(buffer, 0, buffer.Length);
              if (count <= 0) {
                break;
              }
              memoryStream.Write(buffer, 0, count);
              readBytes += count;

              // the download takes 50% of the progress bar
              var progress = totalBytes > 0 ? (float)readBytes / totalBytes * 0.5f : 0.25f;
              EditorUtility.DisplayProgressBar("Documentation Download", $"Downloading {url}", progress);
            }
            zipBytes = memoryStream.ToArray();
          }
        }

        ExtractDocumentationDownload(zipBytes, folderPath, progressStart: 0.5f);
      } catch (Exception e) {
        EditorUtility.DisplayDialog("Documentation Download", $"Failed to download the documentation:\n{e.Message}", "Ok");
      } finally {
        _isDownloading = false;
        EditorUtility.ClearProgressBar();
      }
    }

    /// <summary>
    /// Reads the installed version file once; a missing folder or file or a read error leaves the
    /// cache as an empty string, so the disk is not checked again until the cache is reset to null.
    /// </summary>
    static string GetDocumentationDownloadVersion() {
      if (_documentationDownloadVersion == null) {
        _documentationDownloadVersion = string.Empty;
        if (TryGetSavedFolderPath(out var folderPath)) {
          try {
            var installedVersionFilePath = Path.Combine(folderPath, DocumentationDownloadVersionFileName);
            if (File.Exists(installedVersionFilePath)) {
              _documentationDownloadVersion = ParseDocumentationVersion(File.ReadAllText(installedVersionFilePath));
            }
          } catch {
          }
        }
      }
      return _documentationDownloadVersion;
    }

    /// <summary>
    /// With no known available version only the source name is shown; otherwise the version is
    /// shown, highlighted when IsVersionNewer says it beats the installed one.
    /// </summary>
    static string GetUpdateRowLabel(string sourceName, string availableVersion, string installedVersion) {
      if (string.IsNullOrEmpty(availableVersion)) {
        return $"Update from {sourceName}";
      }

      if (IsVersionNewer(availableVersion, installedVersion)) {
        return $"Update from {sourceName} (<color=#ffffff><b>new version available</b></color>: {FormatVersionForDisplay(availableVersion)})";
      }
      return $"Update from {sourceName} (version: {FormatVersionForDisplay(availableVersion)})";
    }

    /// <summary>
    /// Reorders a leading YYYY-MM-DD date into DD.MM.YYYY and keeps the rest, so "YYYY-MM-DD slug"
    /// becomes "DD.MM.YYYY slug"; versions without such a date come back unchanged.
    /// </summary>
    static string FormatVersionForDisplay(string version) {
      var date = GetVersionDate(version);
      if (date == null) {
        return version;
      }

      return $"{date.Substring(8, 2)}.{date.Substring(5, 2)}.{date.Substring(0, 4)}{version.Substring(date.Length)}";
    }

    /// <summary>
    /// Empty versions are never newer. A different slug, the text after the date, counts as newer
    /// regardless of dates; for equal slugs the dates compare ordinally, which orders zero-padded
    /// YYYY-MM-DD strings chronologically. A missing date on either side gives false.
    /// </summary>
    static bool IsVersionNewer(string candidateVersion, string installedVersion) {
      if (string.IsNullOrEmpty(candidateVersion) || string.IsNullOrEmpty(installedVersion)) {
        return false;
      }

      // a different documentation is considered newer
      if (!string.Equals(GetVersionSlug(candidateVersion), GetVersionSlug(installedVersion), StringComparison.OrdinalIgnoreCase)) {
        return true;
      }

      var candidateDate = GetVersionDate(candidateVersion);
      var installedDate = GetVersionDate(installedVersion);
      if (candidateDate == null || installedDate == null) {
        return false;
      }

      return string.CompareOrdinal(candidateDate, installedDate) > 0;
    }

    /// <summary>
    /// Returns the text after the date and its separating space, empty when only the date is
    /// present, or the whole version when it does not start with a date.
    /// </summary>
    static string GetVersionSlug(string version) {
      var date = GetVersionDate(version);
      if (date == null) {
        return version;
      }

      return version.Length > date.Length + 1 ? version.Substring(date.Length + 1) : string.Empty;
    }

    /// <summary>
    /// Accepts the first space-separated token only if it has 10 characters with dashes at index 4
    /// and 7; the digits themselves are not checked.
    /// </summary>
    static string GetVersionDate(string version) {
      if (string.IsNullOrEmpty(version)) {
        return null;
      }

      var separatorIndex = version.IndexOf(' ');
      var firstToken     = separatorIndex < 0 ? version : version.Substring(0, separatorIndex);
      return firstToken.Length == 10 && firstToken[4] == '-' && firstToken[7] == '-' ? firstToken : null;
    }

    /// <summary>
    /// Takes the value of the first line whose key before a colon is exactly "generated". Without
    /// such a line the trimmed first line is used, so an empty file gives an empty string. Lines
    /// are split on '\n' only, and Trim removes a trailing '\r'.
    /// </summary>
    static string ParseDocumentationVersion(string versionFileContent) {
      string generatedVersion = null;
      var lines = versionFileContent.Split('\n');
      foreach (var line in lines) {
        var separatorIndex = line.IndexOf(':');
        if (separatorIndex > 0 && string.Equals(line.Substring(0, separatorIndex).Trim(), "generated", StringComparison.Ordinal)) {
          generatedVersion = line.Substring(separatorIndex + 1).Trim();
          break;
        }
      }
      if (string.IsNullOrEmpty(generatedVersion)) {
        return lines[0].Trim();
      }
      // drop the time part of the generated date
      return generatedVersion.Split('T')[0];
    }

    /// <summary>
    /// Replaces the target folder with the zip's content: only after every entry is written is the
    /// old folder deleted and the temp folder moved into its place. Errors are reported in a dialog
    /// and the temp folder is removed in any case. The progress bar runs from progressStart to 1.
    /// </summary>
    static void ExtractDocumentationDownload(byte[] zipBytes, string folderPath, float progressStart = 0.5f) {
      // Forces the installed version to be read again after the swap.
      _documentationDownloadVersion = null;
      var extractionPath = folderPath + ".downloading";

      try {
        // extract into a temp folder first so a broken zip does not touch the existing documentation
        if (Directory.Exists(extractionPath)) {
          // A temp folder left over from an earlier failed run is cleared first.
          Directory.Delete(extractionPath, true);
        }
        Directory.CreateDirectory(extractionPath);

        using (var zipStream = new MemoryStream(zipBytes))
        using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read)) {
          var entries = archive.Entries;
          for (var i = 0; i < entries.Count; i++) {
            var entry = entries[i];
            // Progress is refreshed every 25 entries; with progressStart 0.5 and 100 entries,
            // entry 50 shows 0.5 + 0.5 × 50 / 100 = 0.75.
            if (i % 25 == 0) {
              EditorUtility.DisplayProgressBar("Documentation Download", $"Extracting {entry.FullName}", progressStart + (1f - progressStart) * i / entries.Count);
            }

            // skip entries that would end up outside the target folder
            var entryPath = Path.GetFullPath(Path.Combine(extractionPath, entry.FullName));
            if (!entryPath.StartsWith(extractionPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) &&
                !entryPath.StartsWith(extractionPath + Path.AltDirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) {
              continue;
            }

            if (string.IsNullOrEmpty(entry.Name)) {
              // directory entry
              Directory.CreateDirectory(entryPath);
            } else {
              // Parent folders are created here because a zip need not contain separate directory
              // entries.
              Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
              entry.ExtractToFile(entryPath, true);
            }
          }
        }

        if (Directory.Exists(folderPath)) {
          Directory.Delete(folderPath, recursive: true);
        }
        Directory.Move(extractionPath, folderPath);
      } catch (Exception e) {
        EditorUtility.DisplayDialog("Documentation Download", $"Failed to extract the documentation:\n{e.Message}", "Ok");
      } finally {
        try {
          if (Directory.Exists(extractionPath)) {
            Directory.Delete(extractionPath, recursive: true);
          }
        } catch {
        }
      }
    }
  }
}
