// The compilation pipeline's part: hands a compiled assembly to the weaver's ILPostProcessor,
// writes what it returns and prints its diagnostics.
// Usage: Weaver <assembly.dll> [-o <output.dll>] [-r <reference.dll>]...
// The assembly's portable PDB must lie beside it; every .dll in its folder counts as a reference.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.CompilationPipeline.Common.Diagnostics;
using Unity.CompilationPipeline.Common.ILPostProcessing;

namespace Weaver
{
    public static class Program
    {
        /// <summary>
        /// The smallest ICompiledAssembly the processors take. Its properties are init-only, so
        /// each step builds a new one instead of changing the last.
        /// </summary>
        private sealed class CompiledAssembly : ICompiledAssembly
        {
            public string Name { get; init; }
            public InMemoryAssembly InMemoryAssembly { get; init; }
            public string[] References { get; init; }
        }

        public static int Main(string[] args)
        {
            string input = null, output = null;
            var references = new List<string>();
            // One pass over the arguments. -o and -r consume the next argument; any other word
            // becomes the input, and a later one replaces an earlier one. A trailing -o or -r with
            // nothing after it becomes the input itself.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-o" && i + 1 < args.Length) output = args[++i];
                else if (args[i] == "-r" && i + 1 < args.Length) references.Add(Path.GetFullPath(args[++i]));
                else input = args[i];
            }
            if (input == null)
            {
                Console.Error.WriteLine("usage: Weaver <assembly.dll> [-o <output.dll>] [-r <reference.dll>]...");
                // Exit codes: 2 for a usage error or a missing PDB, 1 when weaving fails, 0 when
                // the output is written.
                return 2;
            }

            input = Path.GetFullPath(input);
            // Without -o, a.dll becomes a.woven.dll beside it, and its PDB is later written as
            // a.woven.pdb.
            output ??= Path.ChangeExtension(input, ".woven.dll");
            string pdb = Path.ChangeExtension(input, ".pdb");
            if (!File.Exists(pdb))
            {
                Console.Error.WriteLine($"no portable PDB beside {input}");
                return 2;
            }
            // Every other .dll in the input's folder is added after the -r references, and the
            // core library comes last. A file given both ways appears twice. The input is excluded
            // by comparing full paths, which is why input was made full earlier.
            references.AddRange(Directory.GetFiles(Path.GetDirectoryName(input), "*.dll").Where(f => f != input));
            references.Add(typeof(object).Assembly.Location);

            var assembly = new CompiledAssembly
            {
                Name = Path.GetFileNameWithoutExtension(input),
                InMemoryAssembly = new InMemoryAssembly(File.ReadAllBytes(input), File.ReadAllBytes(pdb)),
                References = references.ToArray(),
            };

            // The pipeline finds the post-processors in the weaver's assembly and creates each one.
            var processors = typeof(Fusion.CodeGen.ILWeaver).Assembly.GetTypes()
                .Where(t => typeof(ILPostProcessor).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => ((ILPostProcessor)Activator.CreateInstance(t, true)).GetInstance());

            // Processors run in the order GetTypes returns them. Each sees the output of the last
            // one that succeeded, under the original name and references.
            bool failed = false;
            InMemoryAssembly current = assembly.InMemoryAssembly;
            foreach (var processor in processors)
            {
                var step = new CompiledAssembly { Name = assembly.Name, InMemoryAssembly = current, References = assembly.References };
                // A skipping processor leaves current as it was.
                if (!processor.WillProcess(step))
                {
                    Console.WriteLine($"{processor.GetType().Name}: skips {assembly.Name}");
                    continue;
                }
                var result = processor.Process(step);
                foreach (var d in result.Diagnostics)
                    Console.WriteLine($"{d.File}({d.Line}): {(d.DiagnosticType == DiagnosticType.Error ? "error" : "warning")}: {d.MessageData}");
                // A processor that returns no assembly marks the run failed. The loop still goes
                // on, so later diagnostics are printed too.
                if (result.InMemoryAssembly == null) failed = true;
                else current = result.InMemoryAssembly;
            }

            if (failed)
            {
                Console.WriteLine("weaving failed: nothing written");
                return 1;
            }
            File.WriteAllBytes(output, current.PeData);
            File.WriteAllBytes(Path.ChangeExtension(output, ".pdb"), current.PdbData);
            // If every processor skipped, current is still the input's own object and "unchanged"
            // is printed, but the same bytes are still written to the output.
            Console.WriteLine(ReferenceEquals(current, assembly.InMemoryAssembly) ? $"unchanged: {output}" : $"woven: {output}");
            return 0;
        }
    }
}
