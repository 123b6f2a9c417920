namespace SolteNo.Validations
{
    /// <summary>
    /// Válido cuando el valor es un texto con algo más que espacios.
    /// </summary>
    public class IsNotNullOrEmptyRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }
    }
}
