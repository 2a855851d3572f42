using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks the type as usable by the compiler for interpolated string expressions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class InterpolatedStringHandlerAttribute : Attribute
    {
        /// <summary>
        /// Initializes the attribute.
        /// </summary>
        public InterpolatedStringHandlerAttribute()
        {
        }
    }
}
