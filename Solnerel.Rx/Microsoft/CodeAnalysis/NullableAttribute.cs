/*
 * Defines EmbeddedAttribute, NullableAttribute and NullableContextAttribute in source. The C#
 * nullable reference types feature looks for exactly these names and namespaces, which is why two
 * of them sit in System.Runtime.CompilerServices rather than Solnerel.Rx. Each can appear at most
 * once on a target and is not inherited.
 */
#nullable enable

namespace Microsoft.CodeAnalysis
{
    sealed class EmbeddedAttribute : global::System.Attribute { }
}

namespace System.Runtime.CompilerServices
{
    [global::System.AttributeUsage(
            global::System.AttributeTargets.Class |
            global::System.AttributeTargets.Property |
            global::System.AttributeTargets.Field |
            global::System.AttributeTargets.Event |
            global::System.AttributeTargets.Parameter |
            global::System.AttributeTargets.ReturnValue |
            global::System.AttributeTargets.GenericParameter,
            AllowMultiple = false,
            Inherited = false)]
    sealed class NullableAttribute : global::System.Attribute
    {
        /// <summary>
        /// Holds one byte per annotated position, or a single byte when built with the one-byte
        /// constructor.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte a)
        {
            // Wraps the single byte in a one-element array, so NullableFlags is never left unset.
            NullableFlags = new byte[] { a };
        }

        public NullableAttribute(byte[] a)
        {
            // Stores the caller's array itself, so later changes to that array show through
            // NullableFlags.
            NullableFlags = a;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [global::System.AttributeUsage(
            global::System.AttributeTargets.Class |
            global::System.AttributeTargets.Struct |
            global::System.AttributeTargets.Method |
            global::System.AttributeTargets.Interface |
            global::System.AttributeTargets.Delegate,
            AllowMultiple = false,
            Inherited = false)]
    sealed class NullableContextAttribute : global::System.Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte a)
        {
            Flag = a;
        }
    }
}
