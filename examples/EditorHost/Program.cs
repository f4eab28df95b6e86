// The Unity Editor's part for the Fusion editor extensions: opens a project folder, runs the load hooks,
// then runs the menu items, inspectors and windows named on the command line and prints what they draw.
//
//   EditorHost <project folder> [--assembly <dll>]... [command]...
//   commands: --menu "<path>"          run a menu item
//             --inspect <type>         inspect a new object of the type (its custom editor, or the default inspector)
//             --asset <path>           make the last inspected object an asset at that path (labelled FusionPrefab)
//             --set <control>=<value>  queue an input for a control, then draw the inspector or window again
//                                      (a value x,y,z is a Vector3Int; an asset path is that asset, for object fields)
//             --window <type>          open a window and draw it
//             --answer <value>         the answer to the next dialog or file panel (true/false, a button index, a path)
//             --import-package <name>  raise the end of a package import (importPackageCompleted), then draw again
//             --tick                   run the editor's delayed calls and update once
//             --play                   enter play mode (runs the [RuntimeInitializeOnLoadMethod] methods)
//             --hierarchy              draw the hierarchy window's rows (the loaded scenes and their root objects)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEditor;
using UnityEngine;

static partial class Program
{
    static Action s_Redraw;
    static UnityEngine.Object s_Last;

    static int Main(string[] args)
    {
        if (args.Length == 0 || args[0].StartsWith("--"))
        {
            Console.Error.WriteLine("usage: EditorHost <project folder> [--assembly <dll>]... [--menu <path> | --inspect <type> | --asset <path> | --set <control>=<value> | --window <type> | --answer <value> | --import-package <name> | --tick | --play | --hierarchy]...");
            return 2;
        }

        Application.isPlaying = false; // edit mode
        Assembly.Load("Fusion.Editor");
        for (int i = 1; i + 1 < args.Length; i++)
            if (args[i] == "--assembly") Assembly.LoadFrom(args[++i]);
        AssetDatabase.OpenProject(args[0]); // the project folder becomes the working folder

        RunLoadHooks();
        Report();

        for (int i = 1; i < args.Length; i++)
        {
            string arg = args[i], value = i + 1 < args.Length ? args[i + 1] : null;
            try
            {
                switch (arg)
                {
                    case "--assembly": i++; break;
                    case "--menu": i++; RunMenuItem(value); break;
                    case "--inspect": i++; Inspect(FindType(value)); break;
                    case "--asset": i++; AssetDatabase.AddAsset(s_Last is Component c ? c.gameObject : s_Last, value, null, "FusionPrefab"); s_Redraw?.Invoke(); break;
                    case "--set": i++; Set(value); break;
                    case "--window": i++; OpenWindow(FindType(value)); break;
                    case "--answer": i++; EditorUtility.ScriptedAnswers.Enqueue(Parse(value)); break;
                    case "--import-package": i++; AssetDatabase.ImportPackage(value); s_Redraw?.Invoke(); break;
                    case "--tick": EditorApplication.Tick(); break;
                    case "--play": Play(); break;
                    case "--hierarchy": s_Redraw = () => Draw("hierarchy", DrawHierarchy); s_Redraw(); break;
                    default: Console.Error.WriteLine($"unknown argument: {arg}"); return 2;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"{arg} {value}: {(e is TargetInvocationException t ? t.InnerException : e)}");
            }
            Report();
            if (Application.isPlaying) EngineLoop.Step(); // the frame ends: deferred destroys complete
        }
        PlayerPrefs.Save(); // as the editor does when it quits
        return 0;
    }

    /// <summary>[InitializeOnLoad] static constructors, then [InitializeOnLoadMethod] and [DidReloadScripts] methods, as the editor runs them after a load.</summary>
    static void RunLoadHooks()
    {
        foreach (var type in EditorTypes().Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
        {
            try { RuntimeHelpers.RunClassConstructor(type.TypeHandle); }
            catch (TypeInitializationException e) { Console.WriteLine($"[InitializeOnLoad] {type.Name}: {e.InnerException?.Message}"); }
        }
        foreach (var method in TypeCache.GetMethodsWithAttribute<InitializeOnLoadMethodAttribute>().Concat(TypeCache.GetMethodsWithAttribute<UnityEditor.Callbacks.DidReloadScripts>()))
        {
            try { method.Invoke(null, null); }
            catch (TargetInvocationException e) { Console.WriteLine($"[InitializeOnLoadMethod] {method.DeclaringType.Name}.{method.Name}: {e.InnerException?.Message}"); }
        }
    }

    static IEnumerable<Type> EditorTypes() => AppDomain.CurrentDomain.GetAssemblies()
        .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEditor"))
        .SelectMany(a => a.GetTypes());

    static void RunMenuItem(string path)
    {
        var method = TypeCache.GetMethodsWithAttribute<MenuItem>()
            .FirstOrDefault(m => m.GetCustomAttributes<MenuItem>().Any(a => a.menuItem == path && !a.validate))
            ?? throw new ArgumentException($"no menu item {path}");
        Console.WriteLine($"== menu {path} ==");
        method.Invoke(null, null);
        EditorApplication.Tick();
    }

    static Type FindType(string name) =>
        AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
            .FirstOrDefault(t => t.FullName == name || t.Name == name) ?? throw new ArgumentException($"no type {name}");

    static void Inspect(Type type)
    {
        s_Last = typeof(Component).IsAssignableFrom(type)
            ? new GameObject(type.Name).AddComponent(type)
            : ScriptableObject.CreateInstance(type);
        var editor = UnityEditor.Editor.CreateEditor(s_Last);
        s_Redraw = () => Draw($"inspector {type.Name} ({editor.GetType().Name})", editor.OnInspectorGUI);
        s_Redraw();
    }

    static void OpenWindow(Type type)
    {
        var window = EditorWindow.GetWindow(type);
        s_Redraw = () => Draw($"window {type.Name}", window.DrawForHost);
        s_Redraw();
    }

    static void Set(string assignment)
    {
        int eq = assignment.IndexOf('=');
        string control = assignment.Substring(0, eq), text = assignment.Substring(eq + 1);
        var value = Parse(text);
        var xyz = text.Trim('(', ')').Split(',');
        if (xyz.Length == 3 && xyz.All(p => int.TryParse(p, out _))) value = new Vector3Int(int.Parse(xyz[0]), int.Parse(xyz[1]), int.Parse(xyz[2]));
        else if (AssetDatabase.LoadMainAssetAtPath(text) is UnityEngine.Object asset) value = asset; // an object field takes a project asset by its path
        GUIScreen.QueueInput(control, value);
        s_Redraw?.Invoke();
    }

    static object Parse(string text) =>
        bool.TryParse(text, out var b) ? b : int.TryParse(text, out var n) ? n : long.TryParse(text, out var l) ? l :
        double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : text;

    static void Draw(string title, Action draw)
    {
        GUIScreen.Clear();
        GUI.changed = false;
        draw();
        Console.WriteLine($"== {title} ==");
        Console.WriteLine(GUIScreen.Text);
    }
}
