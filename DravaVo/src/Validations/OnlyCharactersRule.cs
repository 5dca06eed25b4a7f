using System.Linq;

namespace DravaVo.Validations
{
    /// <summary>
    /// Names: letters, with blanks and hyphens between them (for example "Anna-Lena"). Digits and other signs
    /// fail; an empty value passes (IsNotNullOrEmptyRule decides that).
    /// </summary>
    public class OnlyCharactersRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            string text = value?.ToString() ?? "";
            return text.All(c => char.IsLetter(c) || c == ' ' || c == '-');
        }
    }
}
