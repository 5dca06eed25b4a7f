using System;

namespace Real.StoreInfo.RefitInternalGenerated
{
    /// <summary>
    /// Excluded from coverage; it exists so linkers keep members reached only by reflection.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Delegate | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Event | global::System.AttributeTargets.Field | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Struct)]
    sealed class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// Instructs the Xamarin.iOS or Xamarin.Android linkers to preserve the field, event, method, property or class regardless
        /// if it is referenced by user code or not.
        /// </summary>
        public bool AllMembers;
        /// <summary>
        /// Instructs the Xamarin.iOS or Xamarin.Android linkers to preserve the conditionally. It will preserve the type attributed and any dependent assembles.
        /// </summary>
        public bool Conditional;
    }
}
