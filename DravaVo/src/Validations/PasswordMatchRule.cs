namespace DravaVo.Validations
{
    /// <summary>
    /// The repeated password equals the other field's current Value exactly.
    /// </summary>
    public class PasswordMatchRule<T> : IValidationRule<T>
    {
        private readonly ValidatableObject<string> _password;

        public PasswordMatchRule(ref ValidatableObject<string> password)
        {
            _password = password;
            ValidationMessage = "Die Passwörter stimmen nicht überein.";
        }

        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return (value?.ToString() ?? "") == (_password?.Value ?? "");
        }
    }
}
