/*
 * Defines an internal Preserve marker attribute that can go on classes, members, enums,
 * interfaces, delegates and structs. It has no behaviour of its own, only two public flag fields,
 * AllMembers and Conditional, which callers can set.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Real.PAYBACK.Integration.RefitInternalGenerated
{
    [ExcludeFromCodeCoverage]
    [AttributeUsage(
        AttributeTargets.Class
        | AttributeTargets.Constructor
        | AttributeTargets.Delegate
        | AttributeTargets.Enum
        | AttributeTargets.Event
        | AttributeTargets.Field
        | AttributeTargets.Interface
        | AttributeTargets.Method
        | AttributeTargets.Property
        | AttributeTargets.Struct
    )]
    internal sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
