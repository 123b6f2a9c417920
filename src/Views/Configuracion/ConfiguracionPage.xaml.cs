using SolteNo.Models;
using SolteNo.Services.Interfaces;
using SolteNo.ViewModels.Notificaciones;
using SolteNo.Views.Login;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Configuracion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfiguracionPage : ContentPage
    {
        bool bPaso = false;
        Models.Login login;
        MainPage MainPage;
        ConfiguracionViewModel viewModel;
		IDataNotificaciones<Models.Login> DataNotificaciones;
        public ConfiguracionPage(Models.Login login, MainPage mainPage)
        {

            InitializeComponent();
			Title = "Configuración";
			this.login=login;
            MainPage = mainPage;
			BindingContext = viewModel = new ConfiguracionViewModel(login, Navigation);
			viewModel.DisplayEstadoPrompt += () =>
			{
				// After a failure the switch is set back to the view model's value before the
				// message appears; bPaso is cleared so that this makes no new request.
				bPaso = false;
				switchNotificaciones.IsToggled = viewModel.IsChecked;
				DisplayAlert("Recepción de Notificaciones", viewModel.ErrorSMS, "OK");
				bPaso = true;
			};
			viewModel.DisplayOKEstadoPrompt += () =>
			{
                // Clearing bPaso while writing the server's value keeps the Toggled handler from
                // sending a new request.
                bPaso = false;
				switchNotificaciones.IsToggled=viewModel.IsChecked;
                bPaso = true;
            };
		}

        // <summary>
        // Override de OnBackButtonPressed para regresar a la página de ofertas.
        // </summary>
        // <returns>Por lo general retorna true.</returns>
        protected override bool OnBackButtonPressed()
        {
            MainPage.RegresarAOfertas(login);
            // Returning true stops the default back navigation, so the page only goes back to the
            // offers list.
            return true;
        }

        /// <summary>
        /// SwitchNotificaciones_Toggled.
        /// </summary>
        private void SwitchNotificaciones_Toggled(object sender, ToggledEventArgs e)
        {
            // Before the first server reply bPaso is false, so toggles are ignored and the
            // switch's initial setting makes no request.
            if (bPaso){
                // IsChecked is set to the opposite of the new switch state, so
                // ExecuteCheckedCommand presumably flips it back to the requested value.
                viewModel.IsChecked=!switchNotificaciones.IsToggled;
                viewModel.ExecuteCheckedCommand();
            }

		}
	}
}
