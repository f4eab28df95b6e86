// Stand-in for the Fusion runtime's plain data types that the runtime pieces wrap.
using System.Runtime.InteropServices;

namespace Fusion
{
    public struct NetworkPrefabId { }

    /// <summary>The header in front of a networked object's state words: 20 words.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 80)]
    public struct NetworkObjectHeader
    {
        public NetworkId NestingRoot;
        public int NestingKey;
    }

    public struct NetworkSceneInfo { }

    /// <summary>What loading a global scriptable object gave.</summary>
    public readonly struct FusionGlobalScriptableObjectLoadResult { }
}

namespace Fusion.Sockets
{
    public struct NetAddress { }
}
