namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Indicates that the specified method parameter or property is expected to be a compile-time constant.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class ConstantExpectedAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the minimum bound of the expected constant.
        /// </summary>
        public object? Min { get; set; }

        /// <summary>
        /// Gets or sets the maximum bound of the expected constant.
        /// </summary>
        public object? Max { get; set; }
    }
}
