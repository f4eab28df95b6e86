/*
 * Adds two menu items that switch the active Fusion assemblies between their Debug and Release
 * builds by copying the chosen variant over each active dll. The assembly folder is found from the
 * asset GUID of the runtime dll. Every file in FileList must exist as an active dll and as a
 * non-empty variant before any copy starts. After the copy loop, success or failure, the asset
 * database is refreshed so Unity reloads the assemblies.
 */
namespace Fusion.Editor {
  using System;
  using System.Linq;
  using System.IO;
  using UnityEditor;
  using UnityEngine;

  public static class ChangeDllManager {
    /// <summary>
    /// Resolved through AssetDatabase.GUIDToAssetPath, so the folder is found even after the
    /// assemblies are moved within the project.
    /// </summary>
    private const string FusionRuntimeDllGuid = "e725a070cec140c4caffb81624c8c787";

    /// <summary>
    /// Each of these names must exist in the assembly folder and in the build-type subfolder, or
    /// the switch is abandoned.
    /// </summary>
    private static readonly string[] FileList = {
      "Fusion.Common.dll", "Fusion.Runtime.dll", "Fusion.Realtime.dll", "Fusion.Sockets.dll", "Fusion.Log.dll"
    };

    [MenuItem("Tools/Fusion/Change Dll Mode/Debug", false, 500)]
    public static void ChangeDllModeToSharedDebug() {
      ChangeDllMode(NetworkRunner.BuildTypes.Debug);
    }

    [MenuItem("Tools/Fusion/Change Dll Mode/Release", false, 501)]
    public static void ChangeDllModeToSharedRelease() {
      ChangeDllMode(NetworkRunner.BuildTypes.Release);
    }

    /// <summary>
    /// Returns early when NetworkRunner.BuildType already matches the request. A value other than
    /// Debug or Release throws ArgumentOutOfRangeException from the local helpers before any file
    /// is touched.
    /// </summary>
    private static void ChangeDllMode(NetworkRunner.BuildTypes buildType) {
      if (NetworkRunner.BuildType == buildType) {
        Debug.Log($"Fusion Dll Mode is already {buildType}");
        return;
      }

      Debug.Log($"Changing Fusion Dll Mode from {NetworkRunner.BuildType} to {buildType}");
      // The helpers are local functions declared further down; C# allows calling them before their
      // declaration.
      var buildTypeExtension = GetBuildTypeExtension(buildType) ?? "";
      var buildTypeSubFolder = GetBuildTypeSubFolder(buildType);

      string fusionRuntimeDllPath = AssetDatabase.GUIDToAssetPath(FusionRuntimeDllGuid);

      if (string.IsNullOrEmpty(fusionRuntimeDllPath)) {
        Debug.LogError("Cannot locate Fusion assemblies directory");
        return;
      }

      string fusionRuntimeDllDir = PathUtils.Normalize(Path.GetDirectoryName(fusionRuntimeDllPath));
      string originalFileTemplate = fusionRuntimeDllDir + "/{0}";
      // For Release, Fusion.Runtime.dll is replaced from
      // "<dir>/Release/Fusion.Runtime.dll.release"; the doubled braces leave a literal {0} for
      // string.Format.
      string targetFileTemplate = $"{fusionRuntimeDllDir}/{buildTypeSubFolder}/{{0}}{buildTypeExtension}";

      bool isAllOriginalDllsPresent = FileList.All(f => File.Exists(string.Format(originalFileTemplate, f)));
      bool isAllTargetDllsPresent = FileList.All(f => File.Exists(string.Format(targetFileTemplate, f)));

      if (!isAllOriginalDllsPresent) {
        Debug.LogError("Cannot find all Fusion dlls");
        return;
      }

      if (!isAllTargetDllsPresent) {
        Debug.LogError($"Cannot find all Fusion dlls marked with {buildTypeExtension}");
        return;
      }

      // A zero-length variant file also stops the switch, so an empty placeholder never replaces a
      // working dll.
      if (FileList.Any(f => new FileInfo(string.Format(targetFileTemplate, f)).Length == 0)) {
        Debug.LogError("Targets dlls are not valid");
        return;
      }

      string GetBuildTypeExtension(NetworkRunner.BuildTypes referenceBuildType) {
        switch (referenceBuildType) {
          case NetworkRunner.BuildTypes.Debug:
            return ".debug";
          case NetworkRunner.BuildTypes.Release:
            return ".release";
          default:
            throw new ArgumentOutOfRangeException();
        }
      }

      string GetBuildTypeSubFolder(NetworkRunner.BuildTypes referenceBuildModes) {
        switch (referenceBuildModes) {
          case NetworkRunner.BuildTypes.Debug:
            return "Debug";
          case NetworkRunner.BuildTypes.Release:
            return "Release";
          default:
            throw new ArgumentOutOfRangeException();
        }
      }

      try {
        foreach (string fileName in FileList) {
          var targetFile = string.Format(targetFileTemplate, fileName);
          var originalFile = string.Format(originalFileTemplate, fileName);

          Debug.Log("Moving " + targetFile + " to " + originalFile);
          // FileUtil.ReplaceFile copies the variant over the active dll, so the variant stays in
          // its subfolder. If a later file fails, the earlier ones are already replaced.
          FileUtil.ReplaceFile(targetFile, originalFile);
        }

        Debug.Log($"Activated Fusion {buildType} dlls");
      } catch (Exception exception) {
        Debug.LogAssertion(exception);
        Debug.LogError("Failed to Change Fusion Dll Mode");
      }

      // Runs after both success and caught failure so Unity picks up whatever files changed.
      AssetDatabase.Refresh();
    }
  }
}
