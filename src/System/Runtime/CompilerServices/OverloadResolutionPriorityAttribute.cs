using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Specifies a priority to use for overload resolution of members that have the same signature. Members
    /// with higher priority are preferred over those with lower priority.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class OverloadResolutionPriorityAttribute : Attribute
    {
        /// <summary>
        /// Creates a new instance of the <see cref="OverloadResolutionPriorityAttribute"/> type.
        /// </summary>
        /// <param name="priority">The priority to set the member to.</param>
        public OverloadResolutionPriorityAttribute(int priority) => Priority = priority;

        /// <summary>
        /// Gets the priority of the member. Higher numbers are prioritized, lower numbers are deprioritized. The default priority is 0.
        /// </summary>
        public int Priority { get; }
    }
}
