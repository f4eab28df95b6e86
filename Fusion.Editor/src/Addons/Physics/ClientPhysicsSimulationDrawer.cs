/*
 * Registers a Unity inspector property drawer, with no overrides, for ClientPhysicsSimulation
 * fields.
 */
namespace Fusion.Addons.Physics.Editor {
  using UnityEditor;
  using UnityEngine;

  [CustomPropertyDrawer(typeof(Fusion.Addons.Physics.ClientPhysicsSimulation))]
  public sealed class ClientPhysicsSimulationDrawer : PropertyDrawer {
  }
}
