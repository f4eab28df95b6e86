// The host prints what the stand-ins recorded since the last command (package requests, builds, recompile
// requests) and runs a requested recompile's events.
using System;
using System.Linq;
using UnityEditor;
using UnityEditor.Compilation;
using UnityEditor.PackageManager;

static partial class Program
{
    static int s_Packages, s_Builds, s_Compiles;

    static void Report()
    {
        for (; s_Packages < Client.Requested.Count; s_Packages++)
            Console.WriteLine($"== package requested: {Client.Requested[s_Packages]} ==");
        for (; s_Builds < BuildPipeline.Requested.Count; s_Builds++)
        {
            var b = BuildPipeline.Requested[s_Builds];
            Console.WriteLine($"== build {b.target} ({b.targetGroup}) to {b.locationPathName} [{b.options}]: scenes {string.Join(", ", b.scenes ?? new string[0])} ==");
        }
        for (; s_Compiles < CompilationPipeline.Requested.Count; s_Compiles++)
            Console.WriteLine($"== recompile requested ({CompilationPipeline.Requested[s_Compiles]}) ==");
        if (CompilationPipeline.RunRequestedCompilation())
            Console.WriteLine("== compilation started and finished ==");
    }
}
