/*
 * Holds the weaver's switches and its list of assemblies to weave, together with static helpers
 * that give the default config path, decide whether a named assembly is woven, and check a
 * reference list for Fusion.Runtime.
 */
using UnityEngine;
using System;

namespace Fusion.CodeGen {
  public class ILWeaverSettings {
    public bool NullChecksForNetworkedProperties;
    public bool UseSerializableDictionary;
    public bool CheckRpcAttributeUsage;
    public bool CheckNetworkedPropertiesBeingEmpty;
    public string[] AssembliesToWeave;
    
    public static string DefaultConfigPath {
      get {
        // default network config path
        string path = "Assets/Photon/Fusion/Resources/NetworkProjectConfig" + ".fusion";

        // use the override for this assembly
        OverrideNetworkProjectConfigPath(ref path);
        return path;
      }
    }

    /// <summary>
    /// The body is empty, so DefaultConfigPath returns the base path unchanged.
    /// </summary>
    static void OverrideNetworkProjectConfigPath(ref string path) {
    }

    /// <summary>
    /// Names match case-insensitively, so "game" matches an entry "Game".
    /// </summary>
    public static bool IsAssemblyWeavable(string[] assembliesToWeave, string assemblyName) {
      return Array.FindIndex(assembliesToWeave, x => assemblyName.Equals(x, StringComparison.OrdinalIgnoreCase)) >= 0;
    }

    /// <summary>
    /// This is a substring test, so a full path ending in Fusion.Runtime.dll also counts.
    /// </summary>
    public static bool ContainsRequiredReferences(string[] references) {
      return Array.FindIndex(references, x => x.Contains("Fusion.Runtime")) >= 0;
    }
	}
}
