/*
 * Opens a fresh temporary project with the given hub pages registered as labeled assets. It resets
 * the hub's cached and global state, then opens the hub window. Draw applies queued inputs to that
 * window and returns its text, so Open must come first, because Draw looks up the open window.
 */
using Fusion;
using Fusion.Editor;
using Fusion.Photon.Realtime;
using System.IO;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace FusionEditorTests
{
    /// <summary>Opens a new project (with the hub pages shipped beside the editor code) and the hub in it, as the editor host does.</summary>
    static class Hub
    {
        public static string NewProject()
        {
            // Each call gets its own temp folder containing an Assets folder, so projects never
            // share files.
            var project = Directory.CreateTempSubdirectory("hub").FullName;
            Directory.CreateDirectory(Path.Combine(project, "Assets"));
            return project;
        }

        /// <summary>
        /// Each page is wrapped in its own page asset under the FusionHubContent label.
        /// </summary>
        public static void Open(string project, params (string path, FusionEditorHubPage page)[] pages)
        {
            Application.isPlaying = false; // the editor, not play mode
            AssetDatabase.OpenProject(project);
            foreach (var (path, page) in pages)
            {
                var so = ScriptableObject.CreateInstance<FusionEditorHubPageSO>();
                so.Content.Add(page);
                AssetDatabase.AddAsset(so, path, null, "FusionHubContent");
            }
            // Wiping preferences keeps the remembered page and scroll position from earlier tests
            // out of this one.
            PlayerPrefs.DeleteAll();
            // Fresh settings and config objects become the globals.
            PhotonAppSettings.Global = ScriptableObject.CreateInstance<PhotonAppSettings>();
            NetworkProjectConfigAsset.Global = ScriptableObject.CreateInstance<NetworkProjectConfigAsset>();
            // Closing the window and clearing the pages cache makes the hub build its page list
            // from this project.
            FusionEditorHubWindow.CloseOpenInstance();
            FusionEditorHubWindow.ClearPagesCache();
            typeof(FusionEditorHubWindow).GetField("_currentPage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null); // a domain reload
            FusionEditorHubWindowSdk.Open();
        }

        /// <summary>Draws the window once after the inputs, then runs the editor's delayed calls.</summary>
        public static string Draw(params (string control, object value)[] inputs)
        {
            // Inputs are queued before the draw, and the draw applies them to the matching
            // controls.
            foreach (var (control, value) in inputs) GUIScreen.QueueInput(control, value);
            GUIScreen.Clear();
            EditorWindow.GetWindow<FusionEditorHubWindowSdk>().DrawForHost();
            // The text is captured before the delayed calls run, so their effects appear only in
            // the next draw.
            var text = GUIScreen.Text;
            EditorApplication.Tick();
            return text;
        }

        /// <summary>
        /// Builds a page with the given title and widgets, in order.
        /// </summary>
        public static FusionEditorHubPage Page(string title, params FusionEditorHubWidget[] widgets)
        {
            var page = new FusionEditorHubPage { Title = title };
            page.Elements.AddRange(widgets);
            return page;
        }

        public static FusionEditorHubWidget Widget(string type, string text) =>
            new FusionEditorHubWidget { WidgetType = new FusionEditorHubWidgetType { Value = type }, Text = text };
    }
}
