namespace System.Runtime.CompilerServices
{
    /// <summary>Specifies the default nullability of references within this context.</summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Method |
                            System.AttributeTargets.Interface | System.AttributeTargets.Delegate,
                            AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>The nullability flag the attribute was given.</summary>
        public readonly byte Flag;

        /// <summary>Initializes the attribute with the given nullability flag.</summary>
        public NullableContextAttribute(byte flag) => Flag = flag;
    }

    /// <summary>Indicates whether a type, a reference to a type, or a member supports a nullable value or reference, depending on the context.</summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Event | System.AttributeTargets.Property |
                            System.AttributeTargets.Field | System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue |
                            System.AttributeTargets.GenericParameter,
                            AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>The nullability flags the attribute was given.</summary>
        public readonly byte[] NullableFlags;

        /// <summary>Initializes the attribute with a single nullability flag.</summary>
        public NullableAttribute(byte flag) => NullableFlags = new byte[] { flag };

        /// <summary>Initializes the attribute for multiple arguments.</summary>
        public NullableAttribute(byte[] flags) => NullableFlags = flags;
    }
}
