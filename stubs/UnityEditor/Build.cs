// Stand-in for the Unity Editor's build callbacks and the project settings it reads when a project opens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEditor
{
    /// <summary>What the editor sets up when it opens a project folder.</summary>
    static class ProjectSettings
    {
        /// <summary>
        /// The project folder becomes the working folder (relative paths such as Temp/ and Assets/ resolve in it),
        /// Temp/ exists while the editor runs, and the build scenes come from ProjectSettings/EditorBuildSettings.asset.
        /// </summary>
        public static void Load(string projectPath)
        {
            Directory.SetCurrentDirectory(projectPath);
            Directory.CreateDirectory(Path.Combine(projectPath, "Temp"));
            var file = Path.Combine(projectPath, "ProjectSettings", "EditorBuildSettings.asset");
            if (!File.Exists(file)) return;
            var scenes = new List<EditorBuildSettingsScene>();
            foreach (var raw in File.ReadLines(file))
            {
                var line = raw.Trim();
                if (line.StartsWith("- enabled:")) scenes.Add(new EditorBuildSettingsScene("", line.EndsWith("1")));
                else if (line.StartsWith("path:") && scenes.Count > 0) scenes[scenes.Count - 1].path = line.Substring(5).Trim();
            }
            EditorBuildSettings.scenes = scenes.ToArray();
        }
    }
}

namespace UnityEditor.Build
{
    static class BuildCallbacks
    {
        /// <summary>Runs every IPreprocessBuildWithReport of the loaded assemblies, lowest callbackOrder first.</summary>
        public static void Preprocess(Reporting.BuildReport report)
        {
            var callbacks = TypeCache.GetTypesDerivedFrom<IPreprocessBuildWithReport>()
                .Where(t => t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (IPreprocessBuildWithReport)Activator.CreateInstance(t))
                .OrderBy(c => c.callbackOrder);
            foreach (var callback in callbacks) callback.OnPreprocessBuild(report);
        }
    }
}
