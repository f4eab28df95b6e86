/*
 * Adds a small button at the right edge of scene header rows in the hierarchy window, showing the
 * network runner that simulates that scene. For each row, the row id is matched to a loaded scene
 * by its raw handle, then runners whose simulation scene is that scene are looked up. One runner
 * gives a button labelled with its mode and local player, and clicking it pings and selects that
 * runner. More than one gives a warning dropdown that lists each matching runner.
 */
namespace Fusion.Editor
{
  using System;
  using UnityEditor;
  using UnityEngine;
  using UnityEngine.SceneManagement;

  internal class FusionHierarchyWindowOverlay
  {
    static Lazy<GUIStyle> s_hierarchyOverlayLabelStyle = new Lazy<GUIStyle>(() => new GUIStyle(EditorStyles.miniButton)
    {
      alignment = TextAnchor.MiddleCenter,
      fontSize = 9,
      padding = new RectOffset(4, 4, 0, 0),
      fixedHeight = 13f,
    });
    static GUIContent s_multipleInstancesContent = EditorGUIUtility.IconContent("Warning", "multiple");

    [RuntimeInitializeOnLoadMethod]
    public static void Initialize()
    {
      // Removing the handler before adding it keeps repeated initialization from registering it
      // twice.
      FusionEditorUtility.hierarchyWindowItemOnGUI -= HierarchyWindowOverlay;
      FusionEditorUtility.hierarchyWindowItemOnGUI += HierarchyWindowOverlay;
    }

    static void HierarchyWindowOverlay(EntityId instanceId, Rect position)
    {
      // skip when the id is valid
      UnityEngine.Object loadedObject = FusionEditorUtility.IdToObject(instanceId);
      if (loadedObject != null)
        return;

      GUIContent MakeRunnerContent(NetworkRunner runner)
      {
        // The label is the runner mode, followed by "P" and the player id when the local player is
        // a real player.
        return new(string.Format("{0} {1}", runner.Mode, runner.LocalPlayer.IsRealPlayer ? "P" + runner.LocalPlayer.PlayerId : ""));
      }


      Scene scene = default;
      for (int i = 0, count = SceneManager.sceneCount; i < count; ++i)
      {
        Scene it = SceneManager.GetSceneAt(i);
        if (FusionUnitySceneManagerUtils.CompareRawHandle(it, instanceId) == 0)
        {
          scene = it;
          break;
        }
      }
      if (scene.IsValid() == false)
        return;

      var runners = NetworkRunner.Instances;
      NetworkRunner resolvedRunner = null;
      bool multipleRunnersResolved = false;
      // Stops at the second match, because one extra runner is enough to switch to the dropdown.
      for (int i = 0; i < runners.Count; ++i)
      {
        NetworkRunner runner = runners[i];

        if (runner.SimulationUnityScene == scene)
        {
          if (resolvedRunner == null)
          {
            resolvedRunner = runner;
          }
          else
          {
            multipleRunnersResolved = true;
            break;
          }
        }
      }
      if (resolvedRunner == false)
        return;

      // A 54-pixel-wide area at the right end of the row, 1 pixel below its top.
      Rect buttonRect = new(position)
      {
        xMin = position.xMax - 56f,
        xMax = position.xMax - 2f,
        yMin = position.yMin + 1f
      };

      if (multipleRunnersResolved)
      {
        if (EditorGUI.DropdownButton(buttonRect, s_multipleInstancesContent, FocusType.Keyboard, s_hierarchyOverlayLabelStyle.Value))
        {
          GenericMenu menu = new GenericMenu();

          for (int i = 0; i < runners.Count; ++i)
          {
            NetworkRunner runner = runners[i];
            Scene runnerScene = runner.SimulationUnityScene;

            // Matches runners by scene handle, again skipping runners whose scene is not valid.
            if (runnerScene.IsValid() && FusionUnitySceneManagerUtils.CompareRawHandle(runnerScene, instanceId) == 0)
            {
              menu.AddItem(MakeRunnerContent(runner), false, () =>
              {
                EditorGUIUtility.PingObject(runner);
                Selection.activeObject = runner;
              });
            }
          }

          menu.ShowAsContext();
        }
      }
      else
      {
        var runner = resolvedRunner;
        if (GUI.Button(buttonRect, MakeRunnerContent(runner), s_hierarchyOverlayLabelStyle.Value))
        {
          EditorGUIUtility.PingObject(runner);
          Selection.activeGameObject = runner.gameObject;
        }
      }
    }
  }
}
