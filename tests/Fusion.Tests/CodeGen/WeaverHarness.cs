/*
 * Compiles C# source in memory with Roslyn against the system, Fusion and UnityEngine assemblies.
 * It then finds the weaver's ILPostProcessor by reflection and runs it on the result as Unity's
 * compilation pipeline would. Compile must run first; Weave takes its bytes and uses the same
 * reference list.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Unity.CompilationPipeline.Common.ILPostProcessing;

namespace FusionTests.CodeGen
{
    /// <summary>Compiles C# against the stand-in Fusion runtime and hands it to the weaver as Unity's pipeline would.</summary>
    internal static class WeaverHarness
    {
        /// <summary>
        /// Carries the assembly name, its bytes and the reference paths to the processor.
        /// </summary>
        private sealed class CompiledAssembly : ICompiledAssembly
        {
            public string Name { get; init; }
            public InMemoryAssembly InMemoryAssembly { get; init; }
            public string[] References { get; init; }
        }

        /// <summary>
        /// Every System.* dll and netstandard.dll from the runtime folder, plus the assemblies
        /// holding Fusion's INetworkStruct and UnityEngine.Object.
        /// </summary>
        private static readonly string[] References = Directory.GetFiles(Path.GetDirectoryName(typeof(object).Assembly.Location), "*.dll")
            .Where(f => Path.GetFileName(f).StartsWith("System.") || Path.GetFileName(f) == "netstandard.dll")
            .Append(typeof(Fusion.INetworkStruct).Assembly.Location)
            .Append(typeof(UnityEngine.Object).Assembly.Location)
            .ToArray();

        public static InMemoryAssembly Compile(string source, string name = "Game")
        {
            // IsManaged filters out native dlls from the runtime folder, because metadata
            // references need managed assemblies.
            var compilation = CSharpCompilation.Create(name, new[] { CSharpSyntaxTree.ParseText(source) },
                References.Where(IsManaged).Select(r => MetadataReference.CreateFromFile(r)),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using var pe = new MemoryStream();
            using var pdb = new MemoryStream();
            // A portable pdb is emitted alongside the image and passed on with it.
            var emitted = compilation.Emit(pe, pdb, options: new EmitOptions(debugInformationFormat: DebugInformationFormat.PortablePdb));
            // A failed compile throws with every diagnostic joined, one per line.
            if (!emitted.Success) throw new InvalidOperationException(string.Join("\n", emitted.Diagnostics));
            return new InMemoryAssembly(pe.ToArray(), pdb.ToArray());
        }

        public static ILPostProcessResult Weave(InMemoryAssembly assembly, string name = "Game")
        {
            // Exactly one concrete ILPostProcessor must exist in the weaver assembly, or Single
            // throws. It is created with non-public constructors allowed, and the result of its
            // GetInstance is used.
            var processor = typeof(Fusion.CodeGen.ILWeaver).Assembly.GetTypes()
                .Where(t => typeof(ILPostProcessor).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => ((ILPostProcessor)Activator.CreateInstance(t, true)).GetInstance()).Single();
            var compiled = new CompiledAssembly { Name = name, InMemoryAssembly = assembly, References = References };
            // The test fails here if the processor declines this assembly.
            Xunit.Assert.True(processor.WillProcess(compiled));
            return processor.Process(compiled);
        }

        private static bool IsManaged(string path)
        {
            // GetAssemblyName throws BadImageFormatException for files that are not managed
            // assemblies.
            try { System.Reflection.AssemblyName.GetAssemblyName(path); return true; }
            catch (BadImageFormatException) { return false; }
        }
    }
}
