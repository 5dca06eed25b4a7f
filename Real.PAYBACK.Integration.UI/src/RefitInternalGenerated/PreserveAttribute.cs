using System;

namespace Real.PAYBACK.Integration.UI.RefitInternalGenerated
{
    /// <summary>
    /// Keeps the marked members from being removed by the linker
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Struct)]
    sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// Preserve all members
        /// </summary>
        public bool AllMembers;

        /// <summary>
        /// Preserve only when the containing type is kept
        /// </summary>
        public bool Conditional;

        /// <summary>
        /// Initializes a new instance of the <see cref="PreserveAttribute"/> class.
        /// </summary>
        public PreserveAttribute()
        {
        }
    }
}
