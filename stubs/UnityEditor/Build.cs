// Stand-in for the Unity Editor's build callbacks and the project settings it reads when a project opens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEditor
{
    /// <summary>What the editor sets up when it opens a project folder.</summary>
    static class ProjectSettings
    {
        /// <summary>
        /// The project folder becomes the working folder (relative paths such as Temp/ and Assets/ resolve in it),
        /// Temp/ exists while the editor runs, the scripting defines per build target come from
        /// ProjectSettings/ProjectSettings.asset and the build scenes from ProjectSettings/EditorBuildSettings.asset.
        /// </summary>
        public static void Load(string projectPath)
        {
            Directory.SetCurrentDirectory(projectPath);
            Directory.CreateDirectory(Path.Combine(projectPath, "Temp"));
            var settings = Path.Combine(projectPath, "ProjectSettings", "ProjectSettings.asset");
            if (File.Exists(settings)) ReadDefines(File.ReadAllLines(settings));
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

        /// <summary>The "scriptingDefineSymbols:" block: one "TargetName: DEFINE;DEFINE" line per build target.</summary>
        static void ReadDefines(string[] lines)
        {
            var targets = typeof(Build.NamedBuildTarget).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (Build.NamedBuildTarget)f.GetValue(null));
            int start = Array.FindIndex(lines, l => l.Trim() == "scriptingDefineSymbols:");
            if (start < 0) return;
            int indent = lines[start].Length - lines[start].TrimStart().Length;
            for (int i = start + 1; i < lines.Length && lines[i].Length - lines[i].TrimStart().Length > indent; i++)
            {
                int colon = lines[i].IndexOf(':');
                string name = lines[i].Substring(0, colon).Trim(), defines = lines[i].Substring(colon + 1).Trim();
                foreach (var target in targets.Where(t => t.TargetName == name)) PlayerSettings.SetScriptingDefineSymbols(target, defines);
            }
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
