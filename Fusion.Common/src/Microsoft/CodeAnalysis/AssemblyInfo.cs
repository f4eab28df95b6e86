namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute {}
}

namespace System.Runtime.CompilerServices
{
    [System.AttributeUsage(System.AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        /// <summary>
        ///     Initializes a new instance of the <see cref="RefSafetyRulesAttribute" /> class.
        /// </summary>
        /// <param name="version">
        ///     The language version at the time the attribute was emitted.
        /// </param>
        public RefSafetyRulesAttribute (int version) => Version = version;
    }

    internal sealed class IsUnmanagedAttribute : Attribute
    {
        public IsUnmanagedAttribute () {}
    }
}
