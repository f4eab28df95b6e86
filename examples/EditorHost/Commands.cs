// The host's commands beyond menus, inspectors and windows: entering play mode and drawing the hierarchy
// window's rows; after each command it prints what the stand-ins recorded (package requests, builds,
// recompile requests) and runs a requested recompile's events.
using System;
using System.Linq;
using System.Reflection;
using Fusion.Editor;
using UnityEditor;
using UnityEditor.Compilation;
using UnityEditor.PackageManager;
using UnityEngine;
using UnityEngine.SceneManagement;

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

    static void Play()
    {
        Application.isPlaying = true;
        Console.WriteLine("== play mode ==");
        foreach (var method in TypeCache.GetMethodsWithAttribute<RuntimeInitializeOnLoadMethodAttribute>().Where(m => m.IsStatic))
            method.Invoke(null, null);
    }

    /// <summary>One row per loaded scene, then one per root object, each drawn by the hierarchy item hooks.</summary>
    static void DrawHierarchy()
    {
        var row = new Rect(0f, 0f, 300f, 16f);
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            var scene = SceneManager.GetSceneAt(i);
            GUI.Label(row, scene.name);
            FusionEditorUtility.DrawHierarchyItem(scene.GetHashCode(), row);
            foreach (var go in scene.GetRootGameObjects())
            {
                GUI.Label(row, "  " + go.name);
                FusionEditorUtility.DrawHierarchyItem(go.GetInstanceID(), row);
            }
        }
    }
}
