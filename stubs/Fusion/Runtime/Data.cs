// Stand-in for the Fusion runtime's plain data types that the runtime pieces wrap.
using System.Runtime.InteropServices;

namespace Fusion
{
    public struct NetworkPrefabId
    {
        public uint RawValue;
    }

    /// <summary>The header in front of a networked object's state words: 20 words.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 80)]
    public struct NetworkObjectHeader
    {
        public NetworkId NestingRoot;
        public int NestingKey;
    }

    public struct NetworkSceneInfo
    {
        public int SceneCount;
    }

    /// <summary>What loading a global scriptable object gave.</summary>
    public readonly struct FusionGlobalScriptableObjectLoadResult
    {
        public readonly object Object;
        public FusionGlobalScriptableObjectLoadResult(object obj) { Object = obj; }
    }
}

namespace Fusion.Sockets
{
    public struct NetAddress { }
}
