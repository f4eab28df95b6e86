/*
 * Drives Fusion's editor menu commands, installer, recompile hook, prefab import handler and
 * hierarchy overlay inside an emulated editor session, then checks what they leave behind. Each
 * test opens a fresh project through EditorSession with only the files it needs. It then runs a
 * menu item or a load-time initializer and reads back files, settings, build requests or drawn
 * text. Menu calls return the log lines they produced, and the tests search those lines for
 * messages. Load-time initializers are run explicitly, through RuntimeHelpers or reflection,
 * before the behavior they set up is used.
 */
using Fusion;
using Fusion.Editor;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEditor;
using UnityEditor.Animations;
using UnityEditor.Build;
using UnityEditor.Compilation;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;

namespace FusionEditorTests
{
    public class CommandTests
    {
        /// <summary>
        /// The five Fusion assembly names whose active, Debug and Release copies the dll-mode test
        /// lays out.
        /// </summary>
        static readonly string[] Dlls = { "Common", "Runtime", "Realtime", "Sockets", "Log" };
        /// <summary>
        /// Project-relative folder holding the active Fusion dlls, with Debug and Release
        /// subfolders for the alternate copies.
        /// </summary>
        const string Assemblies = "Assets/Photon/Fusion/Assemblies";

        [Fact]
        public void ChangeDllModeSwapsInTheDebugCopiesAfterItsChecks()
        {
            // Each name gets three files, and their text marks which copy each one is: the active
            // dll starts as "release", the .debug copy holds "debug" and the .release copy holds
            // "release". Reading an active dll later therefore tells which copy was swapped in.
            var files = Dlls.SelectMany(n => new[] { ($"{Assemblies}/Fusion.{n}.dll", "release"), ($"{Assemblies}/Debug/Fusion.{n}.dll.debug", "debug"), ($"{Assemblies}/Release/Fusion.{n}.dll.release", "release") })
                .Append(($"{Assemblies}/Fusion.Runtime.dll.meta", "guid: e725a070cec140c4caffb81624c8c787")).ToArray();
            var root = EditorSession.OpenProject(files);
            // Reads the text of an active dll, which is always one of the marker strings written
            // above.
            string Dll(string n) => File.ReadAllText(Path.Combine(root, $"{Assemblies}/Fusion.{n}.dll"));

            // An empty .debug copy for Log makes the debug set invalid, so the Debug command must
            // refuse before swapping anything.
            File.WriteAllText(Path.Combine(root, $"{Assemblies}/Debug/Fusion.Log.dll.debug"), "");
            Assert.Contains("Targets dlls are not valid", EditorSession.Menu("Tools/Fusion/Change Dll Mode/Debug"));
            // With the Log .debug copy deleted, the set is incomplete, and this is reported with a
            // different message.
            File.Delete(Path.Combine(root, $"{Assemblies}/Debug/Fusion.Log.dll.debug"));
            Assert.Contains("Cannot find all Fusion dlls marked with .debug", EditorSession.Menu("Tools/Fusion/Change Dll Mode/Debug"));
            // Neither refused attempt touched the active dlls; they still hold the release marker.
            Assert.All(Dlls, n => Assert.Equal("release", Dll(n)));
            // The project already runs the release copies, so asking for Release is refused.
            Assert.Contains("Fusion Dll Mode is already Release", EditorSession.Menu("Tools/Fusion/Change Dll Mode/Release"));

            // Restoring the Log copy with its marker completes the debug set.
            File.WriteAllText(Path.Combine(root, $"{Assemblies}/Debug/Fusion.Log.dll.debug"), "debug");
            Assert.Contains("Activated Fusion Debug dlls", EditorSession.Menu("Tools/Fusion/Change Dll Mode/Debug"));
            // All five active dlls now carry the debug marker, so the swap replaced every file,
            // not just some of them.
            Assert.All(Dlls, n => Assert.Equal("debug", Dll(n)));
            Assert.Contains("Activated Fusion Release dlls", EditorSession.Menu("Tools/Fusion/Change Dll Mode/Release")); // the mode follows the project's dll
            Assert.All(Dlls, n => Assert.Equal("release", Dll(n)));
        }

        [Fact]
        public void BuildMenuBuildsTheSettingsScenesToTheChosenPathOrStopsWhenCancelled()
        {
            // The build settings list two scenes and disable the second. The assertion below
            // expects both paths in the request, so the enabled flag does not filter scenes out.
            EditorSession.OpenProject(("ProjectSettings/EditorBuildSettings.asset",
                "EditorBuildSettings:\n  m_Scenes:\n  - enabled: 1\n    path: Assets/Scenes/Menu.unity\n  - enabled: 0\n    path: Assets/Scenes/Arena.unity\n"));
            // Turning runInBackground off makes the build emit the warning checked further down.
            PlayerSettings.runInBackground = false;
            // The queued answer is the path the save dialog returns for this build.
            EditorUtility.ScriptedAnswers.Enqueue("/builds/Jalmenia.exe");

            var log = EditorSession.Menu("Tools/Pirate Adventure/Development Build/Windows");
            var build = BuildPipeline.Requested.Last();
            // The Development Build item adds BuildOptions.Development to ShowBuiltPlayer and maps
            // Windows to the 64-bit standalone target.
            Assert.Equal(("/builds/Jalmenia.exe", BuildTarget.StandaloneWindows64, BuildOptions.ShowBuiltPlayer | BuildOptions.Development),
                (build.locationPathName, build.target, build.options));
            Assert.Equal(new[] { "Assets/Scenes/Menu.unity", "Assets/Scenes/Arena.unity" }, build.scenes);
            // The chosen path is stored in EditorPrefs under a key built from the product name,
            // with underscores, and the build target.
            Assert.Equal("/builds/Jalmenia.exe", EditorPrefs.GetString("Previous_Pirate_Adventure_Build_StandaloneWindows64"));
            Assert.Contains(log, l => l.Contains("Standalone builds should have PlayerSettings.runInBackground enabled"));
            Assert.Contains("Build succeed", log);

            int builds = BuildPipeline.Requested.Count;
            // No answer is queued for the Android path dialog, so the command ends with Build
            // Canceled and the request count stays unchanged.
            Assert.Contains("Build Canceled", EditorSession.Menu("Tools/Pirate Adventure/Build/Android"));
            Assert.Equal(builds, BuildPipeline.Requested.Count);
        }

        [Fact]
        public void InstallerSetsTheVersionDefinesOnEveryTarget()
        {
            // The manifest lists mono-cecil. Standalone starts with a custom define, version
            // defines from an older Fusion, and a warn log level.
            var root = EditorSession.OpenProject(("Packages/manifest.json", "{ \"dependencies\": { \"com.unity.nuget.mono-cecil\": \"1.10.2\" } }"),
                ("ProjectSettings/ProjectSettings.asset", "PlayerSettings:\n  scriptingDefineSymbols:\n    Standalone: JALMENIA_DEBUG;FUSION2;FUSION_1_9;FUSION_1_9_OR_NEWER;FUSION_LOGLEVEL_WARN\n"));
            RuntimeHelpers.RunClassConstructor(typeof(FusionInstaller).TypeHandle); // the editor load

            var standalone = PlayerSettings.GetScriptingDefineSymbols(NamedBuildTarget.Standalone).Split(';');
            // The expected set keeps the custom define and the existing log level. It adds the
            // weaver define plus the major, minor, patch and or-newer defines of the current
            // version.
            Assert.Superset(new[] { "JALMENIA_DEBUG", "FUSION2", "FUSION_WEAVER", "FUSION_2", "FUSION_2_0", "FUSION_2_0_6", "FUSION_2_OR_NEWER", "FUSION_2_0_OR_NEWER", "FUSION_LOGLEVEL_WARN" }.ToHashSet(), standalone.ToHashSet());
            // Older version defines are removed rather than kept beside the new ones.
            Assert.DoesNotContain("FUSION_1_9", standalone);
            Assert.DoesNotContain("FUSION_1_9_OR_NEWER", standalone);
            // A target that already names a log level does not get the default one as well.
            Assert.DoesNotContain("FUSION_LOGLEVEL_INFO", standalone);
            // Server had no defines at all, so it receives the full set, including the INFO log
            // level.
            Assert.Contains("FUSION_LOGLEVEL_INFO", PlayerSettings.GetScriptingDefineSymbols(NamedBuildTarget.Server).Split(';'));
            Assert.Contains("    Server: FUSION_WEAVER;FUSION2;", File.ReadAllText(Path.Combine(root, "ProjectSettings/ProjectSettings.asset"))); // saved for the next load

            // a later load finds them all in place and writes nothing
            var again = typeof(FusionInstaller).GetMethod("UpdateDefinesForAllTargets", BindingFlags.Static | BindingFlags.NonPublic);
            // The method is private and static, so reflection calls it with a null target.
            Assert.DoesNotContain(EditorSession.Logged(() => again.Invoke(null, null)), l => l.Contains("Updating"));
        }

        [Fact]
        public void RecompileWritesTheWeaverConfigPathFileAndRemovesItWithoutAConfig()
        {
            var root = EditorSession.OpenProject();
            // Running the static constructor registers the recompile hook that the Run Weaver item
            // depends on.
            RuntimeHelpers.RunClassConstructor(typeof(EditorRecompileHook).TypeHandle);
            var config = ScriptableObject.CreateInstance<NetworkProjectConfigAsset>();
            AssetDatabase.AddAsset(config, "Assets/Photon/Fusion/Resources/NetworkProjectConfig.fusion");
            // Registering the asset at a path and making it the global config gives the hook a
            // path to write.
            NetworkProjectConfigAsset.Global = config;
            var file = Path.Combine(root, "Temp/FusionILWeaverConfigPath.txt");

            EditorSession.Menu("Tools/Fusion/Run Weaver");
            // Requests of None are skipped; the last real request must clean the build cache so
            // every assembly is rebuilt.
            Assert.Equal(RequestScriptCompilationOptions.CleanBuildCache, CompilationPipeline.Requested.Last(o => o != RequestScriptCompilationOptions.None));
            // The file holds the config asset's project-relative path.
            Assert.Equal("Assets/Photon/Fusion/Resources/NetworkProjectConfig.fusion", File.ReadAllText(file));

            // Without a global config, the same menu item deletes the path file instead of leaving
            // an old one behind.
            NetworkProjectConfigAsset.Global = null;
            EditorSession.Menu("Tools/Fusion/Run Weaver");
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ImportingAPrefabBakesItsAnimatorThroughTheHandler()
        {
            // The prefab under test has a NetworkObject, an Animator and a NetworkMecanimAnimator.
            // Its controller has one trigger, one float and a single layer with one state.
            EditorSession.OpenProject();
            var go = new GameObject("Cat");
            var obj = go.AddComponent<NetworkObject>();
            var animator = go.AddComponent<Animator>();
            var network = go.AddComponent<NetworkMecanimAnimator>();
            var idle = new AnimatorState { name = "Idle" };
            var controller = new AnimatorController
            {
                parameters = new[] { new AnimatorControllerParameter { name = "Jump", type = AnimatorControllerParameterType.Trigger }, new AnimatorControllerParameter { name = "Speed", type = AnimatorControllerParameterType.Float } },
                layers = new[] { new AnimatorControllerLayer { stateMachine = new AnimatorStateMachine { states = new[] { new ChildAnimatorState { state = idle } } } } },
            };
            animator.runtimeAnimatorController = controller;

            // Adding the object as a prefab asset runs the import handler that bakes it.
            AssetDatabase.AddAsset(go, "Assets/Prefabs/Cat.prefab");

            Assert.Same(animator, network.Animator);
            // Both hash tables begin with a 0 entry ahead of the names they collect. The trigger
            // is listed but the float is not.
            Assert.Equal(new[] { 0, Animator.StringToHash("Jump") }, network.TriggerHashes);
            Assert.Equal(new[] { 0, Animator.StringToHash("Idle") }, network.StateHashes);
            // For this controller, the baked word total is 5.
            Assert.Equal(5, network.TotalWords);
            // The NetworkObject lists its networked behaviours, which here is only the animator
            // sync.
            Assert.Equal(new NetworkBehaviour[] { network }, obj.NetworkedBehaviours);
            Assert.Equal(NetworkObjectFlags.V1, obj.Flags.GetVersion());
        }

        [Fact]
        public void HierarchyShowsTheRunnerOnTheRowOfTheSceneItSimulates()
        {
            FusionHierarchyWindowOverlay.Initialize(); // [RuntimeInitializeOnLoadMethod], on entering play mode
            var runner = new GameObject("Runner").AddComponent<NetworkRunner>();
            runner.StartGame(new StartGameArgs { GameMode = GameMode.Shared, SessionName = "hierarchy" });
            var row = new Rect(0f, 0f, 300f, 16f);

            GUIScreen.Clear();
            // The runner's own GameObject row draws no label.
            FusionEditorUtility.DrawHierarchyItem(runner.gameObject.GetInstanceID(), row);
            Assert.Equal("", GUIScreen.Text.Trim());
            // The row whose id is the simulation scene's hash code shows the runner's mode and
            // player.
            FusionEditorUtility.DrawHierarchyItem(runner.SimulationUnityScene.GetHashCode(), row);
            Assert.Equal("[Client P1]", GUIScreen.Text.Trim());

            // A second runner in the same session makes that row draw a button instead of a single
            // label.
            var second = new GameObject("Runner 2").AddComponent<NetworkRunner>();
            second.StartGame(new StartGameArgs { GameMode = GameMode.Shared, SessionName = "hierarchy" });
            GUIScreen.Clear();
            GUIScreen.QueueInput("multiple", true); // the button's tooltip
            FusionEditorUtility.DrawHierarchyItem(runner.SimulationUnityScene.GetHashCode(), row);
            // Clicking the button lists every runner's label beneath it.
            Assert.StartsWith("[multiple]\n- Client P1\n- Client P2", GUIScreen.Text);
            second.Shutdown(true);
            runner.Shutdown(true);
        }
    }
}
