/*
 * Holds the weaver's switches and the list of assembly names to weave. Its static checks decide
 * whether a named assembly should be woven, and whether a reference list includes both assemblies
 * named by FusionAssemblies.Runtime and FusionAssemblies.Common.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;

namespace Fusion.CodeGen {
  public class ILWeaverSettings {
    public static string DefaultConfigPath {
      get {
        var type = typeof(ILWeaverSettings);
        // Resolves against the directory of the assembly that contains this type, so the config
        // file is looked for beside that assembly.
        return Path.Combine(Path.GetDirectoryName(type.Assembly.Location), "FusionILWeaver.cfg");
      }
    }

    public bool NullChecksForNetworkedProperties;
    public bool UseSerializableDictionary;

    public bool CheckRpcAttributeUsage;
    public bool CheckNetworkedPropertiesBeingEmpty;

    public string[] AssembliesToWeave;

    public static bool IsAssemblyWeavable(string[] assembliesToWeave, string assemblyName) {
      if (assembliesToWeave == null)
        return false;

      // A "*" entry enables every assembly; other entries must match exactly and case-sensitively,
      // so "Game" does not match "game".
      return assembliesToWeave.Contains("*") || assembliesToWeave.Contains(assemblyName);
    }

    public static bool ContainsRequiredReferences(string[] references) {
      // Compares file names only, ignoring the directory and letter case, so a path ending in the
      // runtime name plus ".DLL" counts.
      return references.Any(x => Path.GetFileName(x).Equals(FusionAssemblies.Runtime + ".dll", StringComparison.OrdinalIgnoreCase))
          && references.Any(x => Path.GetFileName(x).Equals(FusionAssemblies.Common + ".dll", StringComparison.OrdinalIgnoreCase));
    }
  }
}
