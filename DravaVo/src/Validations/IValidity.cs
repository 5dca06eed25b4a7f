/*
 * Contract for objects that expose a settable validity flag.
 */
namespace DravaVo.Validations
{
    public interface IValidity
    {
        bool IsValid { get; set; }
    }
}
