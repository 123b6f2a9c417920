/*
 * Code-behind for the login page: each constructor creates a LoginViewModel, makes it the page's
 * binding context and wires the page's entry fields and alerts to it. Pressing return in the user
 * field moves focus to the password field. Pressing return in the password field runs the view
 * model's SubmitCommand, and a failed login raises DisplayInvalidLoginPrompt, which shows an alert
 * here. The page also copies the session switch into the view model, closes itself as a modal, and
 * asks the data service to send a password-recovery email for the typed user.
 */
using SolteNo.Helpers;
using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.ViewModels.Login;
using SolteNo.ViewModels.Register;
using SolteNo.Views.Register;
using Plugin.Settings;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;
using SolteNo.Services.Interfaces;
using SolteNo.Services.Data;

namespace SolteNo.Views.Login
{       
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
        /// <summary>
        /// The same instance serves as BindingContext and as the target of every handler below, so
        /// both constructors must assign it before wiring events.
        /// </summary>
        private LoginViewModel viewModel;

        public LoginPage()
        {
            this.InitializeComponent();
            this.Title = "Login";
            try {
                // The chained assignment stores one view model in both the field and
                // BindingContext, and it receives this page's Navigation so it can navigate on its
                // own.
                this.BindingContext = viewModel = new LoginViewModel(Navigation);
                this.viewModel.IsBusy = false;
                // The default text is used unless ErrorSMS is non-null and non-empty, so an
                // ErrorSMS of "" still shows the default text.
                this.viewModel.DisplayInvalidLoginPrompt += (() =>
                {
                    string SMS = "Por favor, verifique el usuario, y su contraseña e inténtelo de nuevo.";
                    if (this.viewModel.ErrorSMS != null && this.viewModel.ErrorSMS != "") {
                        SMS = this.viewModel.ErrorSMS;
                    }
                    this.DisplayAlert("Login incorrecto",
                    SMS, "OK");
                });

                this.Usuario.Completed += (object sender, EventArgs e) =>
                {
                    // With six characters already typed, the cursor is placed at position 6, after
                    // the existing text, before focus moves.
                    if (!string.IsNullOrEmpty(Password.Text))
                    {
                        Password.CursorPosition = Password.Text.Length;
                    }
                    Password.Focus();
                };

                this.Password.Completed += (object sender, EventArgs e) =>
                {
                    // Runs the same command as the bound submit action, with a null parameter.
                    this.viewModel.SubmitCommand.Execute(null);
                };
            } catch (Exception ex) {
            }
        }

        /// <summary>
        /// Same wiring as the parameterless constructor, but it also hands the selected card and
        /// its collection to the view model.
        /// </summary>
        public LoginPage(CardDataModel itemSelected, ObservableCollection<CardDataModel> cardDataModels)
        {
            this.InitializeComponent();
            this.Title = "Login";
            try {
                this.BindingContext = viewModel = new LoginViewModel(Navigation, itemSelected, cardDataModels);
                this.viewModel.IsBusy = false;
            this.viewModel.DisplayInvalidLoginPrompt += (() =>
            {
                string SMS = "Por favor, verifique el usuario, y su contraseña e inténtelo de nuevo.";
                if (this.viewModel.ErrorSMS != null && this.viewModel.ErrorSMS != "")
                {
                    SMS = this.viewModel.ErrorSMS;
                }
                this.DisplayAlert("Login incorrecto",
                SMS, "OK");
            });

            this.Usuario.Completed += (object sender, EventArgs e) =>
            {
                if (!string.IsNullOrEmpty(Password.Text))
                {
                    Password.CursorPosition = Password.Text.Length;
                }
                Password.Focus();
            };

            this.Password.Completed += (object sender, EventArgs e) =>
            {
                this.viewModel.SubmitCommand.Execute(null);
            };
            } catch (Exception ex) {
            }

        }

        void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            try {
                // Copies the switch state straight into IsSwitchOn on every toggle.
                if (switchSession.IsToggled)
                {
                    this.viewModel.IsSwitchOn = true;
                }
                else
                {
                    this.viewModel.IsSwitchOn = false;
                }
            } catch (Exception ex) {
            }
        }

        private void ToolbarItemClose_Clicked(object sender, EventArgs e)
        {
            try {
                // Pops the top modal page, so this page closes only when it was pushed modally.
                Navigation.PopModalAsync();
            } catch (Exception ex) {
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try {
            // The recovery request needs a user name, so a null or empty field stops here with an
            // alert.
            if (Usuario.Text == null || Usuario.Text == "") {
                    UserDialogs.Instance.Alert("Es necesario que introduzca su Usuario para poder enviarle el correo de recuperación.", "Quality App");
                    return;
            }

            // Uses a DependencyService registration if there is one, otherwise a new DataLogin.
            IDataLogin<Models.Login> dataStore = DependencyService.Get<IDataLogin<Models.Login>>() ?? new DataLogin();

            // The loading dialog stays open until the using block ends.
            using (UserDialogs.Instance.Loading("Enviando correo...")) {
                var respuesta = await dataStore.GetEmailRecuperaciónAsync(Usuario.Text.Trim());
                // The reply is split on ';'. A first part of "OK" means success, and otherwise the
                // second part is added to the failure text. A reply with no ';' has no second
                // part, so the indexing throws and the catch shows the generic message.
                var partes = respuesta.Split(';');
                if (partes[0].Equals("OK")) {
                    UserDialogs.Instance.Alert("¡Correo de recuperación enviado con éxito! Acceda al link que se le indica en el correo, para cambiar la contraseña.", "Quality App");
                } else {
                    UserDialogs.Instance.Alert("No se ha podido enviar el correo de recuperación de contraseña. "+partes[1], "Quality App");
                }
            }
            } catch(Exception ex) {
                UserDialogs.Instance.Alert("No se ha podido enviar el correo de recuperación de contraseña.", "Quality App");
            }
        }
    }
}
