// Stand-in for the Fusion runtime types the IL weaver looks up by type or by name, and the
// attributes it writes into woven assemblies. Partial classes: the simulation side adds to them.
using System;

namespace Fusion
{
    /// <summary>A struct that is sent over the network as whole words.</summary>
    public interface INetworkStruct { }

    [AttributeUsage(AttributeTargets.Property)]
    public class NetworkedAttribute : Attribute { }

    /// <summary>Overrides the word count of a network struct.</summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class WordCountAttribute : Attribute
    {
        public WordCountAttribute(int wordCount) { }
    }

    /// <summary>Written by the weaver on each network struct.</summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class NetworkStructWeavedAttribute : Attribute
    {
        public NetworkStructWeavedAttribute(int wordCount, int alignment) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NetworkedWeavedAttribute : Attribute
    {
        public int Capacity { get; set; }
    }

    public struct NetworkArray<T> { }
    public struct NetworkArrayReadOnly<T> { }
    public struct NetworkLinkedList<T> { }
    public struct NetworkLinkedListReadOnly<T> { }
    public struct NetworkDictionary<K, V> { }
    public struct NetworkDictionaryReadOnly<K, V> { }

    public struct NetworkId { public uint Raw; }
    public struct NetworkBehaviourId { public NetworkId Object; public int Behaviour; }

    public enum RpcLocalInvokeResult { Invoked }
    public enum RpcSendCullResult { NotCulled }

    public struct RpcInvokeInfo
    {
        public RpcLocalInvokeResult LocalInvokeResult;
        public RpcSendCullResult SendCullResult;
    }

    public struct RpcHeader { }
    public struct RpcInfo { }

    public static class ReadWriteUtils
    {
        public static void VerifyRawNetworkWrap<T>(int maxByteCount) { }
        public static void VerifyRawNetworkUnwrap<T>(int maxByteCount) { }
    }

    public static partial class NetworkBehaviourUtils { }

    public abstract class SimulationMessage { }

    public partial class Simulation
    {
        public static unsafe class Behaviour { public static int* Ptr() => null; }
        public static unsafe class NetworkedObject { public static int* Ptr() => null; }
    }

    public partial class NetworkRunner { }

    public partial class NetworkObject : UnityEngine.MonoBehaviour { }

    public partial class SimulationBehaviour : Behaviour
    {
        public NetworkRunner Runner { get; internal set; }
    }

    public partial class NetworkBehaviour : SimulationBehaviour { }
}
