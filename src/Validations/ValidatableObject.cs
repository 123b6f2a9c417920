/*
 * Holds a bindable Value with a list of rules and, on Validate, records the messages of the rules
 * that Value fails. It starts valid with no errors. Setting Value does not revalidate, so callers
 * must call Validate to refresh Errors and IsValid.
 */
using SolteNo.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;
namespace SolteNo.Validations
{
    public class ValidatableObject<T> : ExtendedBindableObject, IValidity
    {
        readonly List<IValidationRule<T>> _validations;
        private List<string> _errors;
        private T _value;
        private bool _isValid;

        public List<IValidationRule<T>> Validations => _validations;

        public List<string> Errors
        {
            get => _errors;
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }
        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        public bool IsValid
        {
            get => _isValid;
            set
            {
                _isValid = value;
                RaisePropertyChanged(() => IsValid);
            }
        }
        public ValidatableObject()
        {
            _isValid = true;
            _errors = new List<string>();
            _validations = new List<IValidationRule<T>>();
        }
        public bool Validate()
        {
            Errors.Clear();
            // For example, with two rules where only the second fails Check(Value), Errors becomes
            // that rule's single ValidationMessage and IsValid turns false.
            IEnumerable<string> errors = _validations.Where(v => !v.Check(Value))
                .Select(v => v.ValidationMessage);

            Errors = errors.ToList();
            IsValid = !Errors.Any();
            return this.IsValid;
        }
    }
}
