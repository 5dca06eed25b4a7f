/*
 * Declares a sealed attribute that can be applied to constructors, events, methods, properties,
 * fields and all type kinds. It has no behaviour of its own and only carries two flags.
 */
namespace TortaRex.RefitInternalGenerated
{
    using global::System;
    using global::System.Collections.Concurrent;
    using global::System.Collections.Generic;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Net.Http;
    using global::System.Net.Http.Headers;
    using global::System.Runtime.CompilerServices;
    using global::System.Text;
    using global::System.Threading.Tasks;
    using global::Refit;

    [SuppressMessage("System.Diagnostics.CodeAnalysis", "CA1506")]
    [ExcludeFromCodeCoverage]
    [global::System.AttributeUsage (AttributeTargets.Constructor | AttributeTargets.Event | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Struct | AttributeTargets.Delegate)]
    sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// Public fields can be set as named arguments, for example [Preserve(AllMembers = true)];
        /// both default to false.
        /// </summary>
        public Boolean AllMembers;
        public Boolean Conditional;
    }
}
