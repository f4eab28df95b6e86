// Stand-in for the Fusion runtime's components, config assets, prefab sources, surrogates and small
// utilities, with the members the editor extensions read.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fusion
{
    [Flags]
    public enum NetworkObjectFlags
    {
        None = 0,
        V1 = 1 << 0,
        VersionMask = 0xFF,
        Ignore = 1 << 8,
        MasterClientObject = 1 << 9,
        DestroyWhenStateAuthorityLeaves = 1 << 10,
        AllowStateAuthorityOverride = 1 << 11,
        AreaOfInterest = 1 << 12,
        GlobalInterest = 1 << 13,
        InterestMask = AreaOfInterest | GlobalInterest,
    }

    public enum NetworkObjectInterestModes { AreaOfInterest = 0, Global = 1, Explicit = 2 }

    [Flags]
    public enum NetworkObjectRuntimeFlags { None = 0 }

    public static class NetworkObjectFlagsExtensions
    {
        public static NetworkObjectFlags GetVersion(this NetworkObjectFlags flags) => flags & NetworkObjectFlags.VersionMask;
        public static bool IsIgnored(this NetworkObjectFlags flags) => (flags & NetworkObjectFlags.Ignore) != 0;
        public static NetworkObjectFlags SetIgnored(this NetworkObjectFlags flags, bool value) =>
            value ? flags | NetworkObjectFlags.Ignore : flags & ~NetworkObjectFlags.Ignore;
        public static bool Has(this NetworkObjectFlags flags, NetworkObjectFlags flag) => (flags & flag) == flag;
        public static NetworkObjectInterestModes GetInterestMode(this NetworkObjectFlags flags) =>
            (flags & NetworkObjectFlags.GlobalInterest) != 0 ? NetworkObjectInterestModes.Global :
            (flags & NetworkObjectFlags.AreaOfInterest) != 0 ? NetworkObjectInterestModes.AreaOfInterest : NetworkObjectInterestModes.Explicit;
        public static NetworkObjectFlags SetInterestMode(this NetworkObjectFlags flags, NetworkObjectInterestModes mode) =>
            (flags & ~NetworkObjectFlags.InterestMask) | mode switch
            {
                NetworkObjectInterestModes.Global => NetworkObjectFlags.GlobalInterest,
                NetworkObjectInterestModes.AreaOfInterest => NetworkObjectFlags.AreaOfInterest,
                _ => NetworkObjectFlags.None,
            };
    }

    public struct NetworkObjectTypeId
    {
        public uint Raw;
        public override string ToString() => $"[Type:{Raw}]";
    }

    /// <summary>The object's meta data while it is in a simulation.</summary>
    public class NetworkObjectMeta
    {
        public NetworkId NestingRoot;
        public int NestingKey;
        public bool HasMainTRSP;
        public NetworkObjectHeaderFlags Flags;
    }

    [Flags]
    public enum NetworkObjectHeaderFlags { None = 0 }

    /// <summary>The editor-facing members of a network object.</summary>
    public partial class NetworkObject
    {
        public NetworkObjectFlags Flags;
        public NetworkObjectTypeId NetworkTypeId;
        public bool EnableInterpolation = true;
        public NetworkObject[] NestedObjects = Array.Empty<NetworkObject>();
        public NetworkBehaviour[] NetworkedBehaviours = Array.Empty<NetworkBehaviour>();
        public uint SortKey;

        public NetworkId Id { get; internal set; }
        public bool IsInSimulation => IsValid;
        public NetworkObjectRuntimeFlags RuntimeFlags { get; internal set; }
        public Tick LastReceiveTick { get; internal set; }
        public NetworkObjectMeta Meta { get; internal set; }
        internal bool IsSpawnable => !Flags.IsIgnored();
        internal NetworkObjectInterestModes ObjectInterest => Flags.GetInterestMode();

        public void AssignInputAuthority(PlayerRef player) => InputAuthority = player;
        public static int GetWordCount(NetworkObject obj)
        {
            int words = 0;
            foreach (var b in obj.NetworkedBehaviours) if (b) words += b.WordCount;
            return words;
        }
    }

    /// <summary>The base of the Fusion components.</summary>
    public abstract class Behaviour : MonoBehaviour { }

    /// <summary>The editor-facing members of a network behaviour: its state words and their copies in the backing fields.</summary>
    public partial class NetworkBehaviour
    {
        public int WordCount => NetworkBehaviourUtils.GetWordCount(this);
        public virtual int? DynamicWordCount => null;
        public virtual void CopyStateToBackingFields() { }
        public virtual void CopyBackingFieldsToState(bool firstTime) { }
        internal unsafe int* Ptr;

        /// <summary>Swaps the state pointer with the given one and returns the old one.</summary>
        public unsafe int* InternalSwap(int* ptr) { var old = Ptr; Ptr = ptr; return old; }

        /// <summary>Compares the state words with those at the pointer.</summary>
        public unsafe int InternalCompare(int* ptr)
        {
            for (int i = 0; i < WordCount; i++) if (Ptr == null || Ptr[i] != ptr[i]) return 1;
            return 0;
        }
    }

    public partial class NetworkRunner
    {
        public enum BuildTypes { Debug, Release }
        /// <summary>The build of the project's Fusion.Runtime.dll: Debug when it is the copy kept in Debug/ beside it.</summary>
        public static BuildTypes BuildType
        {
            get
            {
                var dll = System.IO.Directory.Exists(Application.dataPath) ? System.IO.Directory.EnumerateFiles(Application.dataPath, "Fusion.Runtime.dll", System.IO.SearchOption.AllDirectories).FirstOrDefault() : null;
                var debug = dll == null ? null : System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dll), "Debug", "Fusion.Runtime.dll.debug");
                return debug != null && System.IO.File.Exists(debug) && System.IO.File.ReadAllBytes(dll).SequenceEqual(System.IO.File.ReadAllBytes(debug)) ? BuildTypes.Debug : BuildTypes.Release;
            }
        }

        /// <summary>The runners in the loaded scenes.</summary>
        public static IReadOnlyList<NetworkRunner> Instances => FindObjectsByType<NetworkRunner>(FindObjectsSortMode.None);
        public static IEnumerator<NetworkRunner> GetInstancesEnumerator() => Instances.GetEnumerator();

        /// <summary>The local runner is one peer of a shared-mode session: a client.</summary>
        public GameMode GameMode => GameMode.Shared;
        /// <summary>
        /// Mode is fixed at Client, and GameMode above at Shared, whatever the runner was started
        /// with; Fusion's runner reports the mode it was started in.
        /// </summary>
        public SimulationModes Mode => SimulationModes.Client;
        public bool IsClient => Mode == SimulationModes.Client;
        public Scene SimulationUnityScene => gameObject.scene;
        /// <summary>
        /// Only the local player is listed, so a count of active players is always 1 here; Fusion's
        /// runner lists every player in the session.
        /// </summary>
        public IEnumerable<PlayerRef> ActivePlayers => new[] { LocalPlayer };
        /// <summary>
        /// Always null, even after a player object was set; Fusion returns the object set for that
        /// player.
        /// </summary>
        public NetworkObject GetPlayerObject(PlayerRef player) => null;

        public void Shutdown(bool destroyGameObject)
        {
            Shutdown(ShutdownReason.Ok);
            if (destroyGameObject) Destroy(gameObject);
        }
    }

    [Flags]
    public enum SimulationModes { Server = 1, Host = 2, Client = 4 }

    /// <summary>The project's network settings.</summary>
    [Serializable]
    public class NetworkProjectConfig
    {
        public enum FusionHubMode { Advanced, Beginner }

        public FusionHubMode HubMode;

        public static NetworkProjectConfig Global => NetworkProjectConfigAsset.TryGetGlobal(out var a) ? a.Config : null;
    }

    /// <summary>The project's global NetworkProjectConfig, as an asset.</summary>
    public class NetworkProjectConfigAsset : ScriptableObject
    {
        public NetworkProjectConfig Config = new NetworkProjectConfig();
        public List<INetworkPrefabSource> Prefabs = new List<INetworkPrefabSource>();

        static NetworkProjectConfigAsset s_Global;
        public static NetworkProjectConfigAsset Global
        {
            get => TryGetGlobal(out var global) ? global : throw new InvalidOperationException("No global NetworkProjectConfigAsset");
            set => s_Global = value;
        }
        public static bool TryGetGlobal(out NetworkProjectConfigAsset global) { global = s_Global ??= Resources.Load<NetworkProjectConfigAsset>("NetworkProjectConfig"); return global != null; }
    }

    /// <summary>Where a network prefab is loaded from.</summary>
    public interface INetworkPrefabSource
    {
        NetworkObjectGuid AssetGuid { get; }
        string Description { get; }
    }

    [Serializable]
    public abstract class NetworkAssetSourceResource<T> where T : UnityEngine.Object
    {
        public string ResourcePath;
        public string SubObjectName;
        public string Description => $"Resource: {ResourcePath}{(string.IsNullOrEmpty(SubObjectName) ? "" : $"[{SubObjectName}]")}";
    }

    [Serializable]
    public abstract class NetworkAssetSourceStaticLazy<T> where T : UnityEngine.Object
    {
        public LazyLoadReference<T> Object;
        public string Description => $"Static: {(Object.isSet ? Object.asset?.name : "null")}";
    }

    [Serializable]
    public class NetworkPrefabSourceResource : NetworkAssetSourceResource<NetworkObject>, INetworkPrefabSource
    {
        [UnityAssetGuid] public NetworkObjectGuid AssetGuid;
        NetworkObjectGuid INetworkPrefabSource.AssetGuid => AssetGuid;
    }

    [Serializable]
    public class NetworkPrefabSourceStaticLazy : NetworkAssetSourceStaticLazy<NetworkObject>, INetworkPrefabSource
    {
        public NetworkObjectGuid AssetGuid;
        NetworkObjectGuid INetworkPrefabSource.AssetGuid => AssetGuid;
    }

    /// <summary>Bakes the networked data of prefabs and scene objects.</summary>
    public abstract partial class NetworkObjectBaker
    {
        protected virtual bool TryGetExecutionOrder(MonoBehaviour obj, out int order) { order = 0; return false; }
        protected virtual void SetDirty(MonoBehaviour obj) { }
        protected virtual uint GetSortKey(NetworkObject obj) => 0;
        protected virtual bool PostprocessBehaviour(SimulationBehaviour behaviour) => false;
    }

    public class NetworkMecanimAnimator : NetworkBehaviour
    {
        public Animator Animator;
        public int[] TriggerHashes = Array.Empty<int>();
        public int[] StateHashes = Array.Empty<int>();
        public int TotalWords;
    }

    /// <summary>Starts a session from a scene (the sample bootstrap).</summary>
    public class FusionBootstrap : Behaviour { }

    /// <summary>A scriptable object the Fusion runtime stores as an asset.</summary>
    public abstract class AssetObject : ScriptableObject { }

    public static class Log
    {
        public static void Exception(Exception ex) => Debug.LogException(ex);
    }

    public static class HashCodeUtilities
    {
        /// <summary>A hash of the value's bytes that is the same in every run.</summary>
        public static unsafe int GetHashCodeDeterministic<T>(T data, int initialHash = 0) where T : unmanaged
        {
            int hash = initialHash;
            byte* p = (byte*)&data;
            for (int i = 0; i < sizeof(T); i++) hash = hash * 31 + p[i];
            return hash;
        }
    }

    public static class NestedComponentUtilities
    {
        public static T GetParentComponent<T>(Transform t) where T : class
        {
            for (; t != null; t = t.parent) if (t.GetComponent<T>() is T c && c is UnityEngine.Object o && o) return c;
            return null;
        }
    }

    public static class FusionUnitySceneManagerUtils
    {
        public static int CompareRawHandle(Scene scene, EntityId id) => scene.GetHashCode().CompareTo((int)id); // a scene's hash is its handle
    }

    public static partial class NetworkBehaviourUtils
    {
        /// <summary>
        /// Gives 0 for any behaviour whose DynamicWordCount is null, so WordCount,
        /// NetworkObject.GetWordCount and InternalCompare's loop all see no state words; in Fusion
        /// the count comes from the weaved behaviour.
        /// </summary>
        public static int GetWordCount(NetworkBehaviour behaviour) => behaviour.DynamicWordCount ?? 0;
    }
}

namespace Fusion.Internal
{
    /// <summary>Reads and writes a value type as state words, for the inspector.</summary>
    [Serializable]
    public abstract unsafe class UnitySurrogateBase
    {
        public abstract void Read(int* data, int capacity);
        public abstract void Write(int* data, int capacity);
        public virtual void Init(int capacity) { }
    }

    public unsafe interface IUnityValueSurrogate<T>
    {
        T DataProperty { get; set; }
        void Read(int* data, int capacity);
        void Write(int* data, int capacity);
    }
}

namespace Fusion.Statistics
{
    public class FusionStatistics : UnityEngine.MonoBehaviour
    {
        public void OnEditorChange() { }
        public void SetupStatisticsPanel() { }
        public void DestroyStatisticsPanel() { }
    }
}

namespace Fusion.Addons.Physics
{
    /// <summary>How a client runs physics in a session.</summary>
    public enum ClientPhysicsSimulation { Disabled, SyncTransforms, SimulateForward, SimulateAlways }
}
