/*
 * Declares an internal sealed attribute that can be placed on constructors, fields, methods,
 * properties, types, delegates and events, with warnings suppressed around it; it has no logic of
 * its own.
 */
#pragma warning disable
namespace DravaVo.RefitInternalGenerated
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.AttributeUsageAttribute(global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Field | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Class | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate | global::System.AttributeTargets.Event)]
    internal sealed partial class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// Public flags that are set in the attribute usage; the class itself never reads them.
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}
#pragma warning restore
