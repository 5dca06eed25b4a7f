/*
 * Target environments; None is the zero default, followed by Live, PreProd and Testing.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public enum PaybackEnvironment
    {
        None,
        Live,
        PreProd,
        Testing
    }
}
