namespace DravaVo.Validations
{
    /// <summary>
    /// A password has at least 8 characters.
    /// </summary>
    public class PasswordRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value != null && value.ToString().Length >= 8;
        }
    }
}
