/*
 * Hooks into the editor from load onward. On every editor update it turns on unsafe code if it is
 * off and requests a recompile. Before assembly reloads, and when a compilation starts, it shuts
 * down every live network runner. When a compilation starts it also writes the global config path
 * to a temp file for the weaver.
 */
namespace Fusion.Editor {
	using System;
	using System.IO;
	using UnityEditor;
	using UnityEditor.Compilation;

	[InitializeOnLoad]
	public static class EditorRecompileHook {
		static EditorRecompileHook() {
			// Runs every editor update, but once the setting is on the check fails, so only one
			// recompile is requested.
			EditorApplication.update += () => {
				if (!PlayerSettings.allowUnsafeCode) {
					PlayerSettings.allowUnsafeCode = true;
					CompilationPipeline.RequestScriptCompilation(RequestScriptCompilationOptions.None);
				}
			};

			AssemblyReloadEvents.beforeAssemblyReload += ShutdownRunners;

			CompilationPipeline.compilationStarted += (_) => ShutdownRunners();
			// Written when compilation starts so the weaver reads the current path; an empty path
			// deletes the file instead.
			CompilationPipeline.compilationStarted += (_) => StoreConfigPath();
		}

		static void ShutdownRunners() {
			var enumerator = NetworkRunner.GetInstancesEnumerator();
			while (enumerator.MoveNext()) {
				var runner = enumerator.Current;
				if (runner) {
					runner.Shutdown(true);
				}
			}
		}

		static void StoreConfigPath() {
			var path = NetworkProjectConfigUtilities.GetGlobalConfigPath();
			if (String.IsNullOrEmpty(path)) {
				try {
					File.Delete("Temp/FusionILWeaverConfigPath.txt");
				} catch (FileNotFoundException) {
					// Ignore
				} catch (Exception e) {
					FusionEditorLog.ErrorConfig($"Error when clearing the config path file for the Weaver. Weaving results may be invalid: {e}");
				}
			} else {
				try {
					File.WriteAllText("Temp/FusionILWeaverConfigPath.txt", path);
				} catch (Exception e) {
					FusionEditorLog.ErrorConfig($"Error when writing the config path file for the Weaver. Weaving results may be invalid: {e}");
				}
			}
		}
	}
}
