using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditor.Compilation;
using UnityEngine;

namespace FusionEditorTests
{
    /// <summary>The editor host's part for the command tests: a project folder, menu items, the log.</summary>
    static class EditorSession
    {
        /// <summary>Opens a fresh temporary project folder holding the given files (path relative to the project, text).</summary>
        public static string OpenProject(params (string path, string text)[] files)
        {
            var root = Path.Combine(Path.GetTempPath(), "fusion-editor-tests");
            if (Directory.Exists(root)) Directory.Delete(root, true);
            Directory.CreateDirectory(Path.Combine(root, "Assets"));
            foreach (var (path, text) in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, path)));
                File.WriteAllText(Path.Combine(root, path), text);
            }
            AssetDatabase.OpenProject(root);
            return root;
        }

        /// <summary>Runs a menu item as the host does (then a tick and any recompile it asked for) and returns the lines logged.</summary>
        public static List<string> Menu(string path) => Logged(() =>
        {
            TypeCache.GetMethodsWithAttribute<MenuItem>().Single(m => m.GetCustomAttribute<MenuItem>().menuItem == path).Invoke(null, null);
            EditorApplication.Tick();
            CompilationPipeline.RunRequestedCompilation();
        });

        public static List<string> Logged(Action action)
        {
            var lines = new List<string>();
            Action<LogType, string> add = (type, text) => lines.Add(text);
            Debug.LogWritten += add;
            try { action(); }
            finally { Debug.LogWritten -= add; }
            return lines;
        }
    }
}
