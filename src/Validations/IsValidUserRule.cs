using SolteNo.Models.Register;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using Xamarin.Forms;

namespace SolteNo.Validations
{
    /// <summary>
    /// Válido cuando el servidor acepta el email como usuario nuevo, es decir, cuando todavía no
    /// está dado de alta.
    /// </summary>
    public class IsValidUserRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            IDataRegister<Register> dataRegister = DependencyService.Get<IDataRegister<Register>>() ?? new DataRegister();
            return dataRegister.GetValidUser(value as string);
        }
    }
}
