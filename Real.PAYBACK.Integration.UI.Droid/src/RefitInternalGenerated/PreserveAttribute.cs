using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using Refit;

// ReSharper disable once CheckNamespace
// ReSharper disable RedundantNameQualifier
// ReSharper disable RedundantUsingDirective

namespace Real.PAYBACK.Integration.UI.Droid.RefitInternalGenerated
{
    [ExcludeFromCodeCoverage]
    [global::System.AttributeUsageAttribute(global::System.AttributeTargets.Class | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Delegate | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Event | global::System.AttributeTargets.Field | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Struct)]
    internal sealed partial class PreserveAttribute : global::System.Attribute
    {
        /// <inheritdoc />
        public bool AllMembers;
        /// <inheritdoc />
        public bool Conditional;
    }

}
