/*
 * Enums for environment and platform choices, plus a contract for applying
 * ProfileOverrideParameters to a profile.
 */
using Real.MELBENO.Schemas;

namespace Real.MELBENO.Profile
{
    public enum ProfileMode
    {
        Live, PreProd, Testing
    };

    public enum ProfilePlatform
    {
        Android, iOS, Other
    }

    public interface IProfileOverride
    {
        void OverrideProfile(ProfileOverrideParameters p);
    }
}
