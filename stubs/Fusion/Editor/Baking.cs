// Stand-in for the Fusion runtime's baking of network objects: what a bake writes into a prefab or scene object.
using System.Linq;
using UnityEngine;

namespace Fusion
{
    public abstract partial class NetworkObjectBaker
    {
        /// <summary>
        /// Bakes every network object under the root: its behaviours in execution order, its flags version and
        /// sort key, then each behaviour's post-processing. Returns whether anything changed.
        /// </summary>
        public bool Bake(GameObject root)
        {
            bool any = false;
            foreach (var obj in root.GetComponentsInChildren<NetworkObject>(true))
            {
                var behaviours = obj.GetComponents<NetworkBehaviour>().OrderBy(b => TryGetExecutionOrder(b, out var order) ? order : 0).ToArray();
                bool changed = !behaviours.SequenceEqual(obj.NetworkedBehaviours);
                obj.NetworkedBehaviours = behaviours;
                if (obj.Flags.GetVersion() == NetworkObjectFlags.None) { obj.Flags |= NetworkObjectFlags.V1; changed = true; }
                uint key = GetSortKey(obj);
                if (key != obj.SortKey) { obj.SortKey = key; changed = true; }
                foreach (var behaviour in behaviours)
                    if (PostprocessBehaviour(behaviour)) { SetDirty(behaviour); any = true; }
                if (changed) { SetDirty(obj); any = true; }
            }
            return any;
        }
    }
}
