/*
 * Declares a marker attribute with no behaviour, limited to the listed target kinds. A linker that
 * recognises attributes by the name PreserveAttribute keeps the marked code from being stripped.
 * Compiler warnings are disabled for this block.
 */
namespace VelvaRia
{
    namespace RefitInternalGenerated
    {
        #pragma warning disable
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.AttributeUsage (global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
        internal sealed class PreserveAttribute : global::System.Attribute {
            /// <summary>
            /// When true on a type, asks the linker to keep all of its members.
            /// </summary>
            public bool AllMembers;

            /// <summary>
            /// When true, the member is kept only if its containing type is kept.
            /// </summary>
            public bool Conditional;
        }
    }
}
#pragma warning restore
