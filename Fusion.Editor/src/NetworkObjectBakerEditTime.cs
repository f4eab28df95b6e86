/*
 * Supplies NetworkObjectBaker with execution order, dirty marking, a sort key and per-behaviour
 * handlers in the editor. The constructor collects every method carrying
 * NetworkObjectBakerEditTimeHandlerAttribute into _bakeHandlers, keyed by parameter type and
 * sorted by Order. PostprocessBehaviour later runs the handlers that match a behaviour's type
 * chain. Execution orders are cached per type for the life of the instance.
 */
namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using UnityEditor;
  using UnityEngine;

  public class NetworkObjectBakerEditTime : NetworkObjectBaker {
    /// <summary>
    /// null is cached for types with no MonoScript, so those lookups aren't repeated either.
    /// </summary>
    Dictionary<Type, int?> _executionOrderCache = new Dictionary<Type, int?>();
    ILookup<Type, Delegate> _bakeHandlers;

    public NetworkObjectBakerEditTime() {
      _bakeHandlers =
        TypeCache.GetMethodsWithAttribute<NetworkObjectBakerEditTimeHandlerAttribute>()
        .Select(m => {
          int order = m.GetCustomAttribute<NetworkObjectBakerEditTimeHandlerAttribute>().Order;
          var parameters = m.GetParameters();
          // Each handler must take one NetworkBehaviour or subclass parameter and return bool to
          // fit the Func<T, bool> built below; this CreateDelegate overload binds static methods
          // only.
          Assert.Check(parameters.Length == 1, "parameters.Length == 1");
          var parameterType = parameters[0].ParameterType;
          Assert.Check(parameterType == typeof(NetworkBehaviour) || parameterType.IsSubclassOf(typeof(NetworkBehaviour)), "parameterType == typeof(NetworkBehaviour) || parameterType.IsSubclassOf(typeof(NetworkBehaviour))");
          var bakeDelegate = Delegate.CreateDelegate(typeof(Func<,>).MakeGenericType(parameterType, typeof(bool)), m);
          return (parameterType, order, bakeDelegate);
        })
        .OrderBy((t) => t.order)
        .ToLookup(t => t.parameterType, t => t.bakeDelegate);
    }

    protected override bool TryGetExecutionOrder(MonoBehaviour obj, out int order) {
      if (_executionOrderCache.TryGetValue(obj.GetType(), out var cachedValue)) {
        order = cachedValue.GetValueOrDefault();
        return cachedValue.HasValue;
      }

      MonoScript script = MonoScript.FromMonoBehaviour(obj);
      if (script) {
        cachedValue = MonoImporter.GetExecutionOrder(script);
      } else {
        cachedValue = null;
      }

      _executionOrderCache.Add(obj.GetType(), cachedValue);
      order = cachedValue.GetValueOrDefault();
      return cachedValue.HasValue;
    }

    protected override void SetDirty(MonoBehaviour obj) {
      EditorUtility.SetDirty(obj);
    }

    /// <summary>
    /// Folds the four GlobalObjectId parts in a fixed order, each step seeded with the previous
    /// hash; the cast keeps the bits, so -1 becomes 4294967295.
    /// </summary>
    protected override uint GetSortKey(NetworkObject obj) {
      var goid = GlobalObjectId.GetGlobalObjectIdSlow(obj);

      int hash = 0;
      hash = HashCodeUtilities.GetHashCodeDeterministic(goid.identifierType, hash);
      hash = HashCodeUtilities.GetHashCodeDeterministic(goid.assetGUID, hash);
      hash = HashCodeUtilities.GetHashCodeDeterministic(goid.targetObjectId, hash);
      hash = HashCodeUtilities.GetHashCodeDeterministic(goid.targetPrefabId, hash);
      Assert.Check(hash != 0, "hash != 0");

      return (uint)hash;
    }
    protected override bool PostprocessBehaviour(SimulationBehaviour behaviour) {
      // Walks from the concrete type up through its bases, stopping before SimulationBehaviour and
      // NetworkBehaviour. Every handler runs; the result is true if any of them returned true.
      bool dirty = false;
      // _bakeHandlers[t] yields nothing for types without handlers; DynamicInvoke is needed
      // because each delegate has a different parameter type.
      for (Type t = behaviour.GetType(); t != typeof(SimulationBehaviour) && t != typeof(NetworkBehaviour); t = t.BaseType) foreach (var del in _bakeHandlers[t]) dirty |= (bool) del.DynamicInvoke(behaviour);
      return dirty;
    }
  }
}
