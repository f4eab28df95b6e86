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
        public NetworkPrefabRef Missing = new NetworkPrefabRef { RawGuidValue = new NetworkObjectGuid(1, 2) };
        [NetworkPrefab] public NetworkObject Spawned;
    }

    public class Traced : MonoBehaviour
    {
        [ExpandableEnum] public TraceChannels Channels;
    }

    public class Counted : MonoBehaviour
    {
        [FixedBufferProperty(typeof(NetworkArray<int>), typeof(IntsSurrogate), 4)] public Words4 Counts;
    }

    [Serializable] public unsafe struct Words4 { public fixed int Data[4]; }

    /// <summary>A surrogate as the weaver makes for a networked array: the words shown as an int array.</summary>
    [Serializable]
    public unsafe class IntsSurrogate : Fusion.Internal.UnitySurrogateBase
    {
        public int[] Data = new int[0];
        public override void Init(int capacity) => Data = new int[capacity];
        public override void Read(int* data, int capacity) { for (int i = 0; i < capacity; i++) Data[i] = data[i]; }
        public override void Write(int* data, int capacity) { for (int i = 0; i < capacity; i++) data[i] = Data[i]; }
    }

    public class Health : NetworkBehaviour
    {
        [DefaultForProperty("Hp", 0, 1)] public int _Hp = 100;
    }

    public class Mover : NetworkBehaviour
    {
        public float Speed = 2f;
    }
}
