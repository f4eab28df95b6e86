// Stand-in for the Unity Editor's script compilation requests and asset import callbacks.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEditor.Compilation
{
    public static partial class CompilationPipeline
    {
        /// <summary>Every recompile asked for, in order (nothing is compiled here).</summary>
        public static readonly List<RequestScriptCompilationOptions> Requested = new List<RequestScriptCompilationOptions>();
        static int s_Compiled;

        /// <summary>The host's part of a requested recompile: compilationStarted, then compilationFinished. False when none is pending.</summary>
        public static bool RunRequestedCompilation()
        {
            if (s_Compiled == Requested.Count) return false;
            s_Compiled = Requested.Count;
            compilationStarted?.Invoke(null);
            compilationFinished?.Invoke(null);
            return true;
        }
    }
}

namespace UnityEditor
{
    /// <summary>The base of the editor's import hooks: OnPostprocessAllAssets runs after assets are imported.</summary>
    public class AssetPostprocessor
    {
        internal static void Imported(string path)
        {
            var none = new string[0];
            foreach (var type in TypeCache.GetTypesDerivedFrom<AssetPostprocessor>())
                type.GetMethod("OnPostprocessAllAssets", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(null, new object[] { new[] { path }, none, none, none });
        }
    }
}
