/*
 * Declares an internal, sealed attribute with no state and only a parameterless constructor.
 */
using System;

namespace System.Runtime.CompilerServices
{
    internal sealed class IsUnmanagedAttribute : Attribute
    {
        public IsUnmanagedAttribute() { }
    }
}
