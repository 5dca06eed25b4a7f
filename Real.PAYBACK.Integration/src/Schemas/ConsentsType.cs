/*
 * The two consent kinds, written as uppercase identifiers.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public enum ConsentsType
    {
        INTEGRATION_OIMIKI,
        INTEGRATION_MARKETING
    }
}
