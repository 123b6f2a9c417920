using SolteNo.ViewModels.Register;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Register
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        /// <summary>
        /// Primer paso del registro: email, contraseña y aviso de privacidad.
        /// </summary>
        public RegisterPage()
        {
            InitializeComponent();
            BindingContext = new RegisterViewModel(this, Navigation);
        }
    }
}
