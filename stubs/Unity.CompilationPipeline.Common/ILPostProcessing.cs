// Stand-in for Unity's IL post-processing API: plain data types the pipeline and a post-processor share.
using System.Collections.Generic;
using Unity.CompilationPipeline.Common.Diagnostics;

namespace Unity.CompilationPipeline.Common.ILPostProcessing
{
    public abstract class ILPostProcessor
    {
        public abstract ILPostProcessor GetInstance();
        public abstract bool WillProcess(ICompiledAssembly compiledAssembly);
        public abstract ILPostProcessResult Process(ICompiledAssembly compiledAssembly);
    }

    /// <summary>
    /// Unity's interface also carries the assembly's compile defines, which this stub leaves out.
    /// </summary>
    public interface ICompiledAssembly
    {
        /// <summary>The assembly's name, without extension.</summary>
        string Name { get; }
        InMemoryAssembly InMemoryAssembly { get; }
        /// <summary>Paths of the assemblies it was compiled against.</summary>
        string[] References { get; }
    }

    public class InMemoryAssembly
    {
        public byte[] PeData { get; }
        public byte[] PdbData { get; }
        public InMemoryAssembly(byte[] peData, byte[] pdbData) { PeData = peData; PdbData = pdbData; }
    }

    public class ILPostProcessResult
    {
        public InMemoryAssembly InMemoryAssembly { get; }
        public List<DiagnosticMessage> Diagnostics { get; }
        public ILPostProcessResult(InMemoryAssembly inMemoryAssembly, List<DiagnosticMessage> diagnostics)
        {
            InMemoryAssembly = inMemoryAssembly;
            Diagnostics = diagnostics;
        }
    }
}

namespace Unity.CompilationPipeline.Common.Diagnostics
{
    public enum DiagnosticType { Error = 1, Warning = 2 }

    public class DiagnosticMessage
    {
        public DiagnosticType DiagnosticType { get; set; }
        public string File { get; set; }
        public int Line { get; set; }
        public int Column { get; set; }
        public string MessageData { get; set; }
    }
}
