using SolteNo.ViewModels.Register;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Register
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage2 : ContentPage
    {
        /// <summary>
        /// Segundo paso del registro: datos personales, con el email y la contraseña del primero.
        /// </summary>
        public RegisterPage2(string usu, string pass)
        {
            InitializeComponent();
            BindingContext = new RegisterViewModel2(Navigation, usu, pass);
        }
    }
}
