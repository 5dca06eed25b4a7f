using System.Collections.Generic;
using System.Linq;
using DravaVo.Base.ViewModels;

namespace DravaVo.Validations
{
    /// <summary>
    /// A form value with its rules. Validate() checks Value against every rule, keeps the messages of the
    /// failed ones in Errors and sets IsValid; until then IsValid is true.
    /// </summary>
    public class ValidatableObject<T> : ViewModelBase, IValidity
    {
        private T _value;
        private bool _isValid = true;
        private IEnumerable<string> _errors = new List<string>();

        public List<IValidationRule<T>> Validations { get; } = new List<IValidationRule<T>>();

        public T Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public bool IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        public IEnumerable<string> Errors
        {
            get => _errors;
            private set => SetProperty(ref _errors, value);
        }

        public bool Validate()
        {
            Errors = Validations.Where(rule => !rule.Check(Value)).Select(rule => rule.ValidationMessage).ToList();
            IsValid = !Errors.Any();
            return IsValid;
        }
    }
}
