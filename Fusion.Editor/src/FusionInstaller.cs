/*
 * Runs on every editor script load: it makes the player keep running in the background, then
 * either requests the Mono.Cecil package from the Package Manager or, when the project manifest
 * already mentions it, rewrites the scripting define symbols of each build target. The define
 * update first drops any previously written versioned symbols. It then adds the fixed weaver and
 * version symbols, the current major/minor/patch symbols and a generated set of "_OR_NEWER"
 * symbols, plus a default log level when none is set. A target is only written when its symbol set
 * actually changes, so repeated loads leave settings untouched.
 */
namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text.RegularExpressions;
  using UnityEditor;
  using UnityEditor.Build;
  using UnityEditor.PackageManager;
  using Fusion.Protocol;
  using UnityEngine;

  [InitializeOnLoad]
  class FusionInstaller {
    const string DefineVersion                 = "FUSION2";
    const string DefineWeaver                  = "FUSION_WEAVER";
    /// <summary>
    /// Not anchored, so any symbol containing a versioned FUSION pattern matches, including the
    /// ones this class adds itself.
    /// </summary>
    const string DefineVersionExtendedCheck    = @"FUSION(_[\d]+){1,3}(_OR_NEWER)?";
    const string DefineVersionExtended         = "FUSION";
    const string DefineLOGCheck                = "FUSION_LOGLEVEL_";
    const string DefineLOGDefault              = "FUSION_LOGLEVEL_INFO";
    const string PackageToSearch               = "nuget.mono-cecil";
    const string PackageToInstall              = "com.unity.nuget.mono-cecil@1.10.2";
    const string PackagesDir                   = "Packages";
    const string ManifestFile                  = "manifest.json";

    /// <summary>
    /// With a current version of 2.1.3 these yield FUSION_2, FUSION_2_1 and FUSION_2_1_3; the patch
    /// part comes from the Build field.
    /// </summary>
    static string DefineVersionExtendedMajor => DefineVersionExtended + $"_{Versioning.GetCurrentVersion.Major}";
    static string DefineVersionExtendedMajorMinor => DefineVersionExtendedMajor + $"_{Versioning.GetCurrentVersion.Minor}";
    static string DefineVersionExtendedMajorMinorPatch => DefineVersionExtendedMajorMinor + $"_{Versioning.GetCurrentVersion.Build}";

    static FusionInstaller() {
      if (PlayerSettings.runInBackground == false) {
        FusionEditorLog.LogInstaller($"Setting {nameof(PlayerSettings)}.{nameof(PlayerSettings.runInBackground)} to true");
        PlayerSettings.runInBackground = true;
      }

      // The manifest sits in Packages next to the Assets folder; a plain substring check decides
      // whether the package counts as installed.
      var manifestContent = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Application.dataPath) ?? string.Empty, PackagesDir, ManifestFile));
      if (manifestContent.Contains(PackageToSearch))
        UpdateDefinesForAllTargets();
      else {
        FusionEditorLog.LogInstaller($"Installing '{PackageToInstall}' package");
        // The request is asynchronous, so defines are not updated in this pass; they are written
        // on a later load once the manifest lists the package.
        Client.Add(PackageToInstall);
      }
    }

    /// <summary>
    /// Server is added explicitly on top of the per-group targets; the set removes duplicates.
    /// </summary>
    static HashSet<NamedBuildTarget> GetBuildTargets() {
      var result = new HashSet<NamedBuildTarget>();
      foreach (var value in AssetDatabaseUtils.ValidBuildTargetGroups) {
        result.Add(NamedBuildTarget.FromBuildTargetGroup(value));
      }
      result.Add(NamedBuildTarget.Server);
      return result;
    }

    static void UpdateDefinesForAllTargets() {
      var buildTargets = GetBuildTargets();
      var versionDefines = BuildVersionDefines();

      foreach (var buildTarget in buildTargets) {
        try {
          // Empty entries are dropped, so an empty define string gives an empty set.
          var currentDefines = new HashSet<string>(PlayerSettings.GetScriptingDefineSymbols(buildTarget).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
          var definesBefore  = new HashSet<string>(currentDefines);
          currentDefines.Add(DefineWeaver);
          currentDefines.Add(DefineVersion);
          // Removal happens before the current versioned symbols are added, so symbols from an
          // older version do not survive while the current ones are kept.
          currentDefines.RemoveWhere(d => Regex.IsMatch(d, DefineVersionExtendedCheck));
          currentDefines.Add(DefineVersionExtendedMajor);
          currentDefines.Add(DefineVersionExtendedMajorMinor);
          currentDefines.Add(DefineVersionExtendedMajorMinorPatch);

          foreach (var define in versionDefines) {
            currentDefines.Add(define);
          }

          // A log level the user already chose, any symbol with this prefix, is kept; the default
          // is added only when none exists.
          if (currentDefines.All(d => !d.StartsWith(DefineLOGCheck))) {
            currentDefines.Add(DefineLOGDefault);
          }

          // Comparing sets rather than strings avoids rewriting a target just because HashSet
          // enumeration order differs from the stored order.
          if (definesBefore.SetEquals(currentDefines) == false) {
            var addedDefines   = currentDefines.Except(definesBefore).ToArray();
            var removedDefines = definesBefore.Except(currentDefines).ToArray();
            FusionEditorLog.LogInstaller($"Updating scripting define symbols for '{buildTarget.TargetName}'" +
              (addedDefines.Length   > 0 ? $" | added: {string.Join(", ", addedDefines)}"     : string.Empty) +
              (removedDefines.Length > 0 ? $" | removed: {string.Join(", ", removedDefines)}" : string.Empty));
            PlayerSettings.SetScriptingDefineSymbols(buildTarget, string.Join(";", currentDefines));
          }
        } catch (ArgumentException e) {
          FusionEditorLog.WarnInstaller($"Skipped scripting define symbols for '{buildTarget.TargetName}': {e.Message}");
        }
      }
    }

    /// <summary>
    /// For version 2.1 this yields FUSION_2_OR_NEWER, FUSION_2_0_OR_NEWER and FUSION_2_1_OR_NEWER;
    /// for every major, the minor range stops at the current minor.
    /// </summary>
    static List<string> BuildVersionDefines() {
      var result = new List<string>();
      for (var major = 2; major <= Versioning.GetCurrentVersion.Major; major++) {
        result.Add(DefineVersionExtended + $"_{major}_OR_NEWER");
        for (var minor = 0; minor <= Versioning.GetCurrentVersion.Minor; minor++) {
          result.Add(DefineVersionExtended + $"_{major}_{minor}_OR_NEWER");
        }
      }
      return result;
    }
  }
}
