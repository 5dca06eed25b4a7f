/*
 * Five migration states; determine comes first, so it is the default.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public enum MigrationStatusStates
    {
        determine,
        processing,
        possible,
        impossible,
        none
    }
}
