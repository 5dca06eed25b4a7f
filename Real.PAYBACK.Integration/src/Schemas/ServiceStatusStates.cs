/*
 * Three service states; active comes first, so it is the default value.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public enum ServiceStatusStates
    {
        active,
        inactive,
        tokenExpire
    }
}
