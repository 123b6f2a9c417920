/*
 * Third registration page: passes the constructor's sms string and this page's navigation to
 * RegisterViewModel3, which becomes its binding context.
 */
using SolteNo.ViewModels.Register;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Register
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage3 : ContentPage
    {
        public RegisterPage3(string sms)
        {
            InitializeComponent();
            // XAML bindings read from this view model.
            BindingContext = new RegisterViewModel3(Navigation, sms);
        }
    }
}
