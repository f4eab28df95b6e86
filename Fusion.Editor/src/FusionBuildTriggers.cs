/*
 * Pre-build step at callback order 1000 that, only for standalone builds, logs a warning when
 * run-in-background is off; it never stops the build.
 */
namespace Fusion.Editor {
	using UnityEditor;
	using UnityEditor.Build;
	using UnityEditor.Build.Reporting;

	public class FusionBuildTriggers : IPreprocessBuildWithReport {
		public const int CallbackOrder = 1000;

		public int callbackOrder => CallbackOrder;

		public void OnPreprocessBuild(BuildReport report) {
			// Ignore if not building standalone.
			if (report.summary.platformGroup != BuildTargetGroup.Standalone)
				return;

			if (!PlayerSettings.runInBackground) {
				FusionEditorLog.Warn("Standalone builds should have PlayerSettings.runInBackground enabled. " +
					"Otherwise, loss of application focus may result in connection termination.");
			}
		}
	}
}
