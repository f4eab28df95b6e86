/*
 * Hooks the weaver into Unity's IL post-processing as an ILPostProcessor. Process loads the
 * compiled PE and PDB into Cecil, with symbols and a resolver built from the compilation's
 * references, runs ILWeaver.Weave, and logs asm.Errors. It returns no assembly if any error was
 * logged, new bytes if the weave changed anything, and the untouched input otherwise. The nested
 * reflection importer maps runtime AssemblyNames onto the module's own references by simple name.
 */
namespace Fusion.CodeGen {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using Mono.Cecil;
  using Mono.Cecil.Cil;
  using Unity.CompilationPipeline.Common.Diagnostics;
  using Unity.CompilationPipeline.Common.ILPostProcessing;

  internal partial class ILWeaverBindings : ILPostProcessor {
    private class ReflectionImporterProvider : IReflectionImporterProvider {
      public IReflectionImporter GetReflectionImporter(ModuleDefinition module) {
        return new ReflectionImporter(module);
      }
    }

    private partial class ReflectionImporter : DefaultReflectionImporter {
      /// <summary>
      /// Matching is by simple name only, so version and culture differences do not create a second
      /// reference.
      /// </summary>
      public override AssemblyNameReference ImportReference(System.Reflection.AssemblyName name) {
        // AssemblyNameReference.Parse fails for .net core AssemblyName.FullName, so parse it manually.
        // The reference is the module's own (the one it holds by that name, else one added to it).
        var reference = module.AssemblyReferences.FirstOrDefault(r => r.Name == name.Name);
        if (reference == null) {
          module.AssemblyReferences.Add(reference = new AssemblyNameReference(name.Name, name.Version) {
            Culture        = name.CultureName,
            PublicKeyToken = name.GetPublicKeyToken(),
          });
        }
        return reference;
      }
    }

    private enum ConfigPathSource {
      User,
      PathFile,
      Find,
    }

    public override ILPostProcessor GetInstance() => this;
    /// <summary>
    /// Every assembly is processed except Fusion.Runtime.dll. Process repeats this check and passes
    /// that assembly through unchanged.
    /// </summary>
    public override bool WillProcess(ICompiledAssembly compiledAssembly) => compiledAssembly.Name.Equals("Fusion.Runtime.dll") == false;

    public override ILPostProcessResult Process(ICompiledAssembly compiledAssembly) {
      var logger = new ILWeaverLoggerDiagnosticMessages();
      // Installed globally first, because every ILWeaverLog reads ILLog.Logger at the moment it
      // logs.
      ILLog.Logger = logger;
      var log = new ILWeaverLog();
      using ILWeaverLog.LogScope logScope = log.Scope("Process Assembly");
      ILWeaverAssembly asm = null;

      try {
        if (compiledAssembly.Name == "Fusion.Runtime.dll") {
          return new ILPostProcessResult(new InMemoryAssembly(compiledAssembly.InMemoryAssembly.PeData, 
            compiledAssembly.InMemoryAssembly.PdbData), logger.Messages);
        }
        // Immediate mode reads the whole module up front. Portable PDB symbols keep sequence
        // points, which the Warn overloads use to point at source lines.
        asm = new ILWeaverAssembly {
          CecilAssembly = AssemblyDefinition.ReadAssembly(new MemoryStream(compiledAssembly.InMemoryAssembly.PeData), new ReaderParameters {
            ReadSymbols                = true,
            SymbolStream               = new MemoryStream(compiledAssembly.InMemoryAssembly.PdbData),
            SymbolReaderProvider       = new PortablePdbReaderProvider(),
            ReflectionImporterProvider = new ReflectionImporterProvider(),
            ReadingMode                = ReadingMode.Immediate,
            AssemblyResolver           = AssemblyResolver.FromReferences(compiledAssembly.References),
          }),
          Errors = new List<string>(),
        };
        bool changed = new ILWeaver().Weave(asm);
        foreach (string error in asm.Errors) {
          log.Error(error);
        }
        // Any error-level diagnostic, including the asm.Errors entries logged just above, produces
        // a result with a null assembly.
        if (logger.Messages.Any(_ => _.DiagnosticType == DiagnosticType.Error)) return new ILPostProcessResult(null, logger.Messages);
        if (changed) {
          return new ILPostProcessResult(new InMemoryAssembly(asm.CecilAssembly.MainModule.Assembly.ToPeData(), asm.CecilAssembly.MainModule.Assembly.ToPdbData()), logger.Messages);
        }

        
      } catch (Exception ex) {
        // An exception becomes a diagnostic, and control falls through to return the original
        // assembly.
        ILLog.Logger.Log(ex);
      } finally {
        ((ILWeaverLoggerDiagnosticMessages)ILLog.Logger).FixNewLinesInMessages();
        asm?.Dispose();
      }
      // Reached when nothing changed or an exception was caught, and the input bytes are handed
      // back as they were.
      return new ILPostProcessResult(compiledAssembly.InMemoryAssembly, logger.Messages);
    }
  }
}
