namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Specifies that an output should be considered to always have the same scope as its containing type.
    /// It can be applied to out/ref params, applied to the method which means the same as for each out/ref parameter,
    /// or applied to properties and means the same as for get/set methods of the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class UnscopedRefAttribute : Attribute
    {
    }
}
