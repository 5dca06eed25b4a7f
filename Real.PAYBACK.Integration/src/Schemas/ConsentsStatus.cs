/*
 * Three consent states; none comes first, so it is the default value.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public enum ConsentsStatus
    {
        none,
        grant,
        revoked
    }
}
