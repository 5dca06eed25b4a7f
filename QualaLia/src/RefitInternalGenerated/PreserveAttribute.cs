using System;
using System.Diagnostics.CodeAnalysis;

namespace QualaLia.RefitInternalGenerated // Please do not change this as this exposes a few internal classes to Refit
{
    /// <summary>
    /// A class used to annotate types, fields or methods that should not be trimmed by the IL Linker.
    /// </summary>
    /// <remarks>This attribute is defined as internal in Refit to reduce the API surface. Users can manually copy this definition if they need to use it.</remarks>
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Constructor |
        AttributeTargets.Delegate |
        AttributeTargets.Enum |
        AttributeTargets.Event |
        AttributeTargets.Field |
        AttributeTargets.Interface |
        AttributeTargets.Method |
        AttributeTargets.Property |
        AttributeTargets.Struct)]
    [ExcludeFromCodeCoverage]
    internal sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// Fields are read by the linker by name and are never set in this code.
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}
