/*
 * Resolves every assembly name to the single WeavedAssembly, ignoring the name and reader
 * parameters. Dispose disposes that assembly.
 */
namespace Fusion.CodeGen {
  using Mono.Cecil;
  internal class ILWeaverAssemblyResolver : IAssemblyResolver {
    public AssemblyDefinition WeavedAssembly;
    public void Dispose() {
        WeavedAssembly?.Dispose();
    }
    public AssemblyDefinition Resolve(AssemblyNameReference name) {
      return Resolve(name, new ReaderParameters());
    }

    public AssemblyDefinition Resolve(AssemblyNameReference name, ReaderParameters parameters) {
      return WeavedAssembly;
    }
  }
}
