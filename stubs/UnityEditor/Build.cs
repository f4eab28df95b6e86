// Stand-in for the Unity Editor's build callbacks and the project settings it reads when a project opens (and saves).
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
        static string s_Settings;

        /// <summary>
        /// The project folder becomes the working folder (relative paths such as Temp/ and Assets/ resolve in it),
        /// Temp/ exists while the editor runs, the prefs are kept in Library/ (so they last from one run to the next),
        /// the scripting defines per build target and runInBackground come from ProjectSettings/ProjectSettings.asset
        /// (and are written back there when changed) and the build scenes from ProjectSettings/EditorBuildSettings.asset.
        /// </summary>
        public static void Load(string projectPath)
        {
            Directory.SetCurrentDirectory(projectPath);
            Directory.CreateDirectory(Path.Combine(projectPath, "Temp"));
            var library = Directory.CreateDirectory(Path.Combine(projectPath, "Library")).FullName;
            EditorPrefs.Open(Path.Combine(library, "EditorPrefs.json"));
            UnityEngine.PlayerPrefs.FilePath = Path.Combine(library, "PlayerPrefs.txt");
            var settings = Path.Combine(projectPath, "ProjectSettings", "ProjectSettings.asset");
            s_Settings = null;
            if (File.Exists(settings))
            {
                var lines = File.ReadAllLines(settings);
                ReadDefines(lines);
                var run = lines.FirstOrDefault(l => l.Trim().StartsWith("runInBackground:"));
                if (run != null) PlayerSettings.runInBackground = run.Trim().EndsWith("1");
                s_Settings = settings;
            }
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

        static IEnumerable<Build.NamedBuildTarget> Targets() => typeof(Build.NamedBuildTarget).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (Build.NamedBuildTarget)f.GetValue(null));
        static int Indent(string line) => line.Length - line.TrimStart().Length;

        /// <summary>Writes the player settings back to ProjectSettings.asset: runInBackground and the scriptingDefineSymbols block.</summary>
        internal static void Save()
        {
            if (s_Settings == null) return;
            var lines = File.ReadAllLines(s_Settings).ToList();
            int start = lines.FindIndex(l => l.Trim() == "scriptingDefineSymbols:");
            if (start < 0) { lines.Add("  scriptingDefineSymbols:"); start = lines.Count - 1; }
            int indent = Indent(lines[start]);
            while (start + 1 < lines.Count && Indent(lines[start + 1]) > indent) lines.RemoveAt(start + 1);
            lines.InsertRange(start + 1, Targets().Where(t => PlayerSettings.GetScriptingDefineSymbols(t) != "")
                .Select(t => $"{new string(' ', indent + 2)}{t.TargetName}: {PlayerSettings.GetScriptingDefineSymbols(t)}"));
            int run = lines.FindIndex(l => l.Trim().StartsWith("runInBackground:"));
            if (run < 0) lines.Insert(run = start, "");
            lines[run] = $"{new string(' ', indent)}runInBackground: {(PlayerSettings.runInBackground ? 1 : 0)}";
            File.WriteAllLines(s_Settings, lines);
        }

        /// <summary>The "scriptingDefineSymbols:" block: one "TargetName: DEFINE;DEFINE" line per build target.</summary>
        static void ReadDefines(string[] lines)
        {
            var targets = Targets();
            int start = Array.FindIndex(lines, l => l.Trim() == "scriptingDefineSymbols:");
            if (start < 0) return;
            int indent = Indent(lines[start]);
            for (int i = start + 1; i < lines.Length && Indent(lines[i]) > indent; i++)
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
