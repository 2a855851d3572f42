namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Specifies that any accessible constructors set all <c>required</c> members for the current type,
    /// and callers do not need to set any <c>required</c> members themselves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class SetsRequiredMembersAttribute : Attribute
    {
    }
}
