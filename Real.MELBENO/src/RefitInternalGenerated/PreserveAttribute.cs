using System;

namespace Real.MELBENO.RefitInternalGenerated
{
    /// <summary>
    /// Tells the Xamarin linkers to keep a type reached only by reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
