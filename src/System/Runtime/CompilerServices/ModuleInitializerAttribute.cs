using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Indicates that the specified method is used to initialize an assembly or
    /// module before code execution or before access to its types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
        /// <summary>
        /// Initializes the attribute.
        /// </summary>
        public ModuleInitializerAttribute()
        {
        }
    }
}
