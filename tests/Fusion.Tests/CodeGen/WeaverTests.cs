/*
 * Runs source through WeaverHarness.Compile and WeaverHarness.Weave, then reads the woven PE bytes
 * back with Mono.Cecil to check what the weaver added. Each network struct gets a
 * Fusion.NetworkStructWeavedAttribute whose constructor arguments hold a word count and a second
 * value. A word is four bytes, which is why the size errors below are word counts times four. An
 * assembly with nothing networked comes back as the very same object, and oversized or
 * reference-holding types give an error diagnostic and no assembly.
 */
using System.IO;
using System.Linq;
using Mono.Cecil;
using Unity.CompilationPipeline.Common.Diagnostics;
using Xunit;

namespace FusionTests.CodeGen
{
    public class WeaverTests
    {
        /// <summary>
        /// Finds the one NetworkStructWeaved attribute on the named type and returns its
        /// constructor arguments as ints; Single fails the test if the type carries none or more
        /// than one.
        /// </summary>
        private static int[] StructWeaved(byte[] pe, string type)
        {
            using var module = ModuleDefinition.ReadModule(new MemoryStream(pe));
            var attribute = module.GetType(type).CustomAttributes.Single(a => a.AttributeType.FullName == "Fusion.NetworkStructWeavedAttribute");
            Assert.Equal("Fusion.Runtime", attribute.AttributeType.Scope.Name); // loads from the runtime, not the woven assembly
            return attribute.ConstructorArguments.Select(a => (int)a.Value).ToArray();
        }

        [Fact]
        public void A_network_struct_gets_its_word_count_and_alignment_and_WordCount_overrides_it()
        {
            var result = WeaverHarness.Weave(WeaverHarness.Compile(@"
                using Fusion;
                public struct Pos : INetworkStruct { public int A; public float B; public UnityEngine.Vector3 V; public static int Shared; }
                [WordCount(8)] public struct Sized : INetworkStruct { public int A; }
                public struct NotNetworked { public int A; }
                public class Named : NetworkBehaviour { [Networked] public NetworkString<_16> Nick { get; set; } }"));

            Assert.DoesNotContain(result.Diagnostics, d => d.DiagnosticType == DiagnosticType.Error);
            // Pos counts five words: A and B take one each, the Vector3 takes three floats, and
            // the static Shared takes none.
            Assert.Equal(new[] { 5, 0 }, StructWeaved(result.InMemoryAssembly.PeData, "Pos"));
            // WordCount(8) replaces the count of 1 that Sized's single int would give.
            Assert.Equal(new[] { 8, 4 }, StructWeaved(result.InMemoryAssembly.PeData, "Sized"));
            using var module = ModuleDefinition.ReadModule(new MemoryStream(result.InMemoryAssembly.PeData));
            Assert.Empty(module.GetType("NotNetworked").CustomAttributes);
            // Weaving also emits debug symbols, not only the PE image.
            Assert.NotEmpty(result.InMemoryAssembly.PdbData);
        }

        [Fact]
        public void An_assembly_without_network_types_comes_back_unchanged()
        {
            var input = WeaverHarness.Compile("public struct Plain { public int A; } public class Thing : UnityEngine.MonoBehaviour { }");
            var result = WeaverHarness.Weave(input);

            // Same, not Equal: with nothing to weave, the harness hands back the input object
            // itself.
            Assert.Same(input, result.InMemoryAssembly);
            Assert.Empty(result.Diagnostics);
        }

        [Fact]
        public void A_struct_holding_a_reference_and_a_behaviour_over_the_size_limit_fail_the_build()
        {
            var withReference = WeaverHarness.Weave(WeaverHarness.Compile(
                "public struct Named : Fusion.INetworkStruct { public int Id; public string Name; }"));
            Assert.Null(withReference.InMemoryAssembly);
            Assert.Contains(withReference.Diagnostics, d => d.DiagnosticType == DiagnosticType.Error && d.MessageData.StartsWith("ExecutableWordCountAttribute must be supplied"));

            // Block16 is 16 ints, or 64 bytes. Small holds one, and Big inherits it and adds three
            // more, so Big needs 4 × 64 = 256 bytes, one over the limit, while Small's 64 bytes
            // pass.
            var block = "public struct Block16 { " + string.Concat(Enumerable.Range(0, 16).Select(i => $"public int A{i}; ")) + "}";
            var big = WeaverHarness.Weave(WeaverHarness.Compile(block + @"
                public class Small : Fusion.NetworkBehaviour { [Fusion.Networked] public Block16 A { get; set; } }
                public class Big : Small { [Fusion.Networked] public Block16 B { get; set; } [Fusion.Networked] public Block16 C { get; set; } [Fusion.Networked] public Block16 D { get; set; } }"));
            Assert.Null(big.InMemoryAssembly);
            var error = Assert.Single(big.Diagnostics);
            Assert.StartsWith("The networked class Big needs 256 bytes to network, which exceeds the maximum size (255)", error.MessageData);

            var marked = WeaverHarness.Weave(WeaverHarness.Compile(@"
                [Fusion.WordCount(20)] public struct Marked : Fusion.INetworkStruct { public int A; }
                public class Wide : Fusion.NetworkBehaviour { [Fusion.Networked] public Marked A { get; set; } [Fusion.Networked] public Marked B { get; set; } [Fusion.Networked] public Marked C { get; set; } [Fusion.Networked] public Marked D { get; set; } }"));
            // WordCount(20) sizes Marked at 20 words, or 80 bytes, so four of them make 320; the
            // size check uses the attribute's count, not the single int.
            Assert.StartsWith("The networked class Wide needs 320 bytes", Assert.Single(marked.Diagnostics).MessageData);
        }
    }
}
