// Stand-in for the Fusion runtime's NetworkObject, NetworkBehaviour, NetworkTransform and
// NetworkSceneManagerDefault: authority is held here; [Networked] properties stay plain properties.
using UnityEngine;

namespace Fusion
{
    public partial class NetworkObject
    {
        public NetworkRunner Runner { get; internal set; }
        public PlayerRef InputAuthority { get; internal set; }
        public PlayerRef StateAuthority { get; internal set; }
        public bool IsValid { get; internal set; }

        public bool HasStateAuthority => Runner != null && StateAuthority != PlayerRef.None && StateAuthority == Runner.LocalPlayer;
        public bool HasInputAuthority => Runner != null && InputAuthority != PlayerRef.None && InputAuthority == Runner.LocalPlayer;

        /// <summary>Granted at once when no player holds the state authority.</summary>
        public void RequestStateAuthority()
        {
            if (Runner != null && StateAuthority == PlayerRef.None) StateAuthority = Runner.LocalPlayer;
        }
    }

    public partial class SimulationBehaviour
    {
        public NetworkObject Object { get; internal set; }
        public virtual void FixedUpdateNetwork() { }
        public virtual void Render() { }
    }

    public partial class NetworkBehaviour
    {
        public bool HasStateAuthority => Object != null && Object.HasStateAuthority;
        public bool HasInputAuthority => Object != null && Object.HasInputAuthority;

        public virtual void Spawned() { }
        public virtual void Despawned(NetworkRunner runner, bool hasState) { }
    }

    /// <summary>Syncs the transform to other peers; with one peer there is nothing to send.</summary>
    public class NetworkTransform : NetworkBehaviour
    {
        public bool DisableSharedModeInterpolation { get; set; }
    }

    /// <summary>Loads the session's scenes; the local session stays in the current scene.</summary>
    public class NetworkSceneManagerDefault : MonoBehaviour, INetworkSceneManager { }
}
