/*
 * Inspector for FusionBootstrap. Outside play mode, it warns when the active scene is not in Build
 * Settings and offers a button that appends the scene there as an enabled entry.
 */
namespace Fusion.Editor {
	using System.Linq;
	using UnityEditor;
	using UnityEditor.SceneManagement;
	using UnityEngine;
	using UnityEngine.SceneManagement;

	[CustomEditor(typeof(FusionBootstrap))]
	public class FusionBootstrapEditor : BehaviourEditor {
		public override void OnInspectorGUI() {
			base.OnInspectorGUI();

			if (Application.isPlaying)
				return;

			Scene loadedScene = SceneManager.GetActiveScene();

			if (!loadedScene.IsAddedToBuildSettings()) {
				using (new FusionEditorGUI.WarningScope("Current scene is not added to Build Settings list.")) {
					if (GUILayout.Button("Add Scene To Build Settings")) {

						// save current scene
						if (loadedScene.name == "") {
							EditorSceneManager.SaveCurrentModifiedScenesIfUserWantsTo();
						}

						// Checked again after the save prompt: if the user declined to save, the
						// scene still has no name or path and nothing is appended.
						if (loadedScene.name != "") {
							EditorBuildSettings.scenes = EditorBuildSettings.scenes
								.Concat(new[] { new EditorBuildSettingsScene(loadedScene.path, true) })
								.ToArray();
						}
					}
				}
			}
		}
	}
}
