/*
 * Adds Tools menu entries that build the game for Windows, Android, WebGL or iOS, either as a
 * release or a development build. Each entry calls BuildGame with its target, its platform group,
 * a dialog title and the development flag. BuildGame asks the user for an output location,
 * starting from the one last chosen for that target. It then builds every scene listed in the
 * Build Settings and logs the result.
 */
using UnityEditor;
using UnityEngine;
using System.IO;

/// <summary>
/// This script build the game for every platform.
/// There is a debug build but no versioning! (This can be changed if needed...)
/// </summary>
public static class EditorBuildScript
{
    /// <summary>
    /// Keeps one remembered path per target in EditorPrefs, keyed by the target's enum name.
    /// Windows and Android picks therefore never overwrite each other's default.
    /// </summary>
    static void BuildGame(BuildTarget target, BuildTargetGroup targetGroup,
        string buildHeader, string buildFile, bool development)
    {
        /// Path to save the game build for target.
        string path = EditorPrefs.GetString(string.Format("Previous_Pirate_Adventure_Build_{0}", target), "");
        // Android and Windows builds produce one output file, so a save-file dialog asks for it
        // with the matching extension. Any other target gets a folder dialog.
        switch (target)
        {
            case BuildTarget.Android:
                path = EditorUtility.SaveFilePanel(buildHeader, path, "Pirate Adventure", "apk");
                break;
            case BuildTarget.StandaloneWindows:
            case BuildTarget.StandaloneWindows64:
                path = EditorUtility.SaveFilePanel(buildHeader, path, "Pirate Adventure", "exe");
                break;
            default:
                // WebGL and iOS both reach this branch. Each writes a folder of files rather than
                // a single file.
                path = EditorUtility.SaveFolderPanel(buildHeader, path, "");
                break;
        }

        /// Save the path.
        EditorPrefs.SetString(string.Format("Previous_Pirate_Adventure_Build_{0}", target), path);

        // The path is stored before the cancel check, so cancelling the dialog saves an empty
        // string as the next default.
        Debug.Log("PATH:  " + path);
        /// Stop and warn when path is null.
        if (string.IsNullOrEmpty(path))
        {
            Debug.Log("Build Canceled");
            return;
        }

        /// Build the game.
        string[] scenes = new string[EditorBuildSettings.scenes.Length];
        // Copies the path of every entry in the Build Settings scene list, in list order, without
        // checking each entry's enabled flag.
        for (int i = 0; i < scenes.Length; i++)
            scenes[i] = EditorBuildSettings.scenes[i].path;

        BuildPlayerOptions buildOptions = new BuildPlayerOptions
        {
            locationPathName = path,
            scenes = scenes,
            options = BuildOptions.ShowBuiltPlayer,
            target = target,
            targetGroup = targetGroup
        };

        // The development flag is added with a bitwise OR, so ShowBuiltPlayer stays set in both
        // modes.
        if (development)
            buildOptions.options |= BuildOptions.Development;

        // BuildPlayer blocks the editor until the build finishes. A result of anything other than
        // Succeeded is logged as a warning.
        var report = BuildPipeline.BuildPlayer(buildOptions);
        if (report.summary.result == UnityEditor.Build.Reporting.BuildResult.Succeeded)
        {
            Debug.Log("Build succeed");
        }
        else
        {
            Debug.LogWarning(string.Format("Build Result:  {0}", report.summary.result));
        }
    }

    /// Build game
    [MenuItem("Tools/Pirate Adventure/Build/Windows")]
    public static void BuildPC()
    {
        // Release builds pass false for development. The Development Build menu below repeats
        // these four calls with true.
        BuildGame(BuildTarget.StandaloneWindows64,
            BuildTargetGroup.Standalone,
            "Choose path for PC build.",
            "PirateAdventure.exe",
            false);
    }
    [MenuItem("Tools/Pirate Adventure/Build/Android")]
    public static void BuildAndroid()
    {
        BuildGame(BuildTarget.Android,
            BuildTargetGroup.Android,
            "Choose path for Android build.",
            "PirateAdventure.apk",
            false);
    }
    [MenuItem("Tools/Pirate Adventure/Build/WebGL")]
    public static void BuildWebGL()
    {
        BuildGame(BuildTarget.WebGL,
            BuildTargetGroup.WebGL,
            "Choose path for WebGL build.",
            "PirateAdventure.html",
            false);
    }
    [MenuItem("Tools/Pirate Adventure/Build/iOS")]
    public static void BuildIOS()
    {
        // iOS goes through the folder dialog, so the chosen folder becomes the build output
        // location.
        BuildGame(BuildTarget.iOS,
            BuildTargetGroup.iOS,
            "Choose path for iOS.",
            "PirateAdventure.html",
            false);
    }

    /// Development Build
    [MenuItem("Tools/Pirate Adventure/Development Build/Windows")]
    public static void BuildDevPC()
    {
        // Matches BuildPC except that development is true, which makes BuildGame add
        // BuildOptions.Development.
        BuildGame(BuildTarget.StandaloneWindows64,
            BuildTargetGroup.Standalone,
            "Choose path for PC build.",
            "PirateAdventure.exe",
            true);
    }
    [MenuItem("Tools/Pirate Adventure/Development Build/Android")]
    public static void BuildDevAndroid()
    {
        BuildGame(BuildTarget.Android,
            BuildTargetGroup.Android,
            "Choose path for Android build.",
            "PirateAdventure.apk",
            true);
    }
    [MenuItem("Tools/Pirate Adventure/Development Build/WebGL")]
    public static void BuildDevWebGL()
    {
        BuildGame(BuildTarget.WebGL,
            BuildTargetGroup.WebGL,
            "Choose path for WebGL build.",
            "PirateAdventure.html",
            true);
    }
    [MenuItem("Tools/Pirate Adventure/Development Build/iOS")]
    public static void BuildDevIOS()
    {
        BuildGame(BuildTarget.iOS,
            BuildTargetGroup.iOS,
            "Choose path for iOS.",
            "PirateAdventure.html",
            true);
    }
}
