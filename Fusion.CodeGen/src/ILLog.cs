namespace Fusion.CodeGen {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using Mono.Cecil;

  /// <summary>
  /// The logger the weaver's messages go to; ILWeaverBindings sets it for each assembly it processes.
  /// </summary>
  public static class ILLog {
    public static ILWeaverLogger Logger { get; set; }
  }

  /// <summary>
  /// Marks a profiled section of the weaver; there is no profiler outside the editor, so it records nothing.
  /// </summary>
  public readonly struct ProfilerSampleHandle : IDisposable {
    public ProfilerSampleHandle(string name) {
    }

    public void Dispose() {
    }
  }

  public static class TypeHelpers {
    /// <summary>
    /// The full name Cecil gives T: nested types joined with '/', generic types by their declaration.
    /// </summary>
    public static string GetCecilTypeName<T>() => GetCecilTypeName(typeof(T));

    public static string GetCecilTypeName(Type type) => (type.IsGenericType ? type.GetGenericTypeDefinition() : type).FullName.Replace('+', '/');
  }

  /// <summary>
  /// Names the type that reads and writes a member's or a type's elements.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class CustomTypeReaderWriter : Attribute {
    public CustomTypeReaderWriter(Type readerWriter) {
    }
  }

  public static class AssemblyResolver {
    /// <summary>
    /// Resolves the woven assembly's references from the folders of the assemblies it was compiled against.
    /// </summary>
    public static IAssemblyResolver FromReferences(IEnumerable<string> references) {
      var resolver = new DefaultAssemblyResolver();
      foreach (var directory in (references ?? Enumerable.Empty<string>()).Select(Path.GetDirectoryName).Where(d => !string.IsNullOrEmpty(d)).Distinct()) {
        resolver.AddSearchDirectory(directory);
      }
      return resolver;
    }
  }

  public partial class ILWeaverException {
    public ILWeaverException(string message) : base(message) {
    }

    public ILWeaverException(string message, Exception innerException) : base(message, innerException) {
    }
  }

  internal partial class ILWeaverBindings {
    private partial class ReflectionImporter {
      public ReflectionImporter(ModuleDefinition module) : base(module) {
      }
    }
  }
}
