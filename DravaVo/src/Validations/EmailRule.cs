using System.Text.RegularExpressions;

namespace DravaVo.Validations
{
    /// <summary>
    /// One "@" with a name before it and a domain with a dot after it, no blanks.
    /// </summary>
    public class EmailRule<T> : IValidationRule<T>
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value != null && EmailPattern.IsMatch(value.ToString().Trim());
        }
    }
}
