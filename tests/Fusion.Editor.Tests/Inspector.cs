using Fusion;
using Fusion.Editor;
using System;
using UnityEditor;
using UnityEngine;

// The editor's GUI state is one per process, as in the editor: tests draw one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FusionEditorTests
{
    /// <summary>Draws an object's inspector as the editor host does and returns the text screen.</summary>
    static class Inspector
    {
        static Inspector()
        {
            Application.isPlaying = false; // the editor, not play mode
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(FusionEditor).TypeHandle);
        }

        public static string Draw(UnityEngine.Object target, params (string control, object value)[] inputs)
        {
            foreach (var (control, value) in inputs) GUIScreen.QueueInput(control, value);
            GUIScreen.Clear();
            GUI.changed = false;
            UnityEditor.Editor.CreateEditor(target).OnInspectorGUI();
            return GUIScreen.Text;
        }

        public static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();
    }

    /// <summary>A component with the Fusion value types and attributes the drawers handle, as a project script holds them.</summary>
    public class DrawnValues : MonoBehaviour
    {
        public NetworkBool Ready;
        public NetworkString<_16> Nick;
        public SceneRef Level;
        public NetworkObjectGuid Prefab;
        [Unit(Units.Seconds)] public float Delay;
        public bool Advanced;
        [DrawIf(nameof(Advanced), true, mode: DrawIfMode.Hide)] public int Retries;
        [ErrorIf(nameof(Retries), 10, "Too many retries", CompareOperator.Greater)]
        [WarnIf(nameof(Retries), 0, "No retries", CompareOperator.Zero)]
        public int Budget;
        public SerializableDictionary<string, int> Scores = new SerializableDictionary<string, int>();
        public TickRate.Selection Rate = TickRate.Default;
    }

    public class Mover : NetworkBehaviour
    {
        public float Speed = 2f;
    }
}
