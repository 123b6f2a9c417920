using System.Text.RegularExpressions;

namespace SolteNo.Validations
{
    /// <summary>
    /// Válido cuando el valor tiene forma de email: usuario@dominio.extensión, sin espacios.
    /// </summary>
    public class IsValidEmail<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value is string email && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
