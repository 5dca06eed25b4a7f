using System;

namespace DravaVo.Validations
{
    /// <summary>
    /// The repeated e-mail address equals the other field's current Value, ignoring case.
    /// </summary>
    public class EmailMatchRule<T> : IValidationRule<T>
    {
        private readonly ValidatableObject<string> _email;

        public EmailMatchRule(ref ValidatableObject<string> email)
        {
            _email = email;
            ValidationMessage = "Die E-Mail Adressen stimmen nicht überein.";
        }

        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return string.Equals(value?.ToString() ?? "", _email?.Value ?? "", StringComparison.OrdinalIgnoreCase);
        }
    }
}
