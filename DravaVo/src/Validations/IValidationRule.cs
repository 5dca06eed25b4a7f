/*
 * Rule that checks a value of type T and holds its failure message.
 */
namespace DravaVo.Validations
{
    public interface IValidationRule<T>
    {
                string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
