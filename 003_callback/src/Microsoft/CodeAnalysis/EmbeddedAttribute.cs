namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// This attribute is an implementation detail of the C# compiler. It is
    /// intended for internal use within the .NET core libraries only.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        /// <summary>
        /// Marker attribute with no state; the empty constructor is all it needs.
        /// </summary>
        public EmbeddedAttribute()
        {
        }
    }
}
