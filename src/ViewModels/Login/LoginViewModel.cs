/*
 * View model of the login page. Submit validates both fields and asks IDataLogin for the user. On
 * success it stores the user, the encrypted password and the keep-session flag, announces the
 * login through MessagingCenter, sends the push token, caches the candidate and company images,
 * and then closes the modal page. The offer and list from the third constructor are forwarded only
 * when an offer was given.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using SolteNo.Helpers;
using SolteNo.Models.CustomModels;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using SolteNo.Validations;
using SolteNo.ViewModels.Base;
using SolteNo.Views.Register;
using Xamarin.Forms;

namespace SolteNo.ViewModels.Login
{
    /// <summary>
    /// Inicio de sesión. Con una oferta elegida antes de iniciar sesión, se la pasa a MainPage para
    /// abrirla e inscribirse en ella.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private ValidatableObject<string> _usuario;
        private ValidatableObject<string> _password;
        private bool _isSwitchOn;
        private readonly INavigation Navigation;
        private readonly CardDataModel itemSelected;
        private readonly ObservableCollection<CardDataModel> cardDataModels;
        private readonly FuncionesGlobales fg = new FuncionesGlobales();

        public ValidatableObject<string> Usuario
        {
            get { return _usuario; }
            set
            {
                _usuario = value;
                RaisePropertyChanged(() => Usuario);
            }
        }

        public ValidatableObject<string> Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        /// <summary>Mantener sesión abierta; empieza activado, como el switch de la página.</summary>
        public bool IsSwitchOn
        {
            get { return _isSwitchOn; }
            set
            {
                _isSwitchOn = value;
                RaisePropertyChanged(() => IsSwitchOn);
            }
        }

        public string ErrorSMS { get; set; }

        /// <summary>
        /// Must be assigned before a submit, because a rejected login invokes it directly. ErrorSMS
        /// then holds the server's message, or null when no result came back.
        /// </summary>
        public Action DisplayInvalidLoginPrompt;

        public ICommand SubmitCommand => new Command(async () => await ExecuteSubmitCommand());

        /// <summary>
        /// Navigation is null with the parameterless constructor, so this command and a successful
        /// submit need one of the other constructors.
        /// </summary>
        public ICommand RegisterCommand => new Command(async () => await Navigation.PushModalAsync(new RegisterPage()));

        public ICommand ValidatePasswordCommand => new Command(() => _password.Validate());

        public LoginViewModel()
        {
            _usuario = new ValidatableObject<string>();
            _password = new ValidatableObject<string>();
            _usuario.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Introduzca su usuario." });
            _password.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Introduzca su contraseña." });
            IsSwitchOn = true;
        }

        public LoginViewModel(INavigation navigation) : this()
        {
            Navigation = navigation;
        }

        public LoginViewModel(INavigation navigation, CardDataModel itemSelected, ObservableCollection<CardDataModel> cardDataModels) : this(navigation)
        {
            this.itemSelected = itemSelected;
            this.cardDataModels = cardDataModels;
        }

        private async Task ExecuteSubmitCommand()
        {
            // Both rules run before the early return so each field shows its own message. A submit
            // while busy still validates but goes no further.
            bool isValidUsuario = _usuario.Validate();
            bool isValidPassword = _password.Validate();
            if (IsBusy || !isValidUsuario || !isValidPassword)
                return;

            IsBusy = true;
            try
            {
                Models.Login result;
                using (UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.None))
                {
                    IDataLogin<Models.Login> data = DependencyService.Get<IDataLogin<Models.Login>>() ?? new DataLogin();
                    result = await data.GetLoginAsync(Usuario.Value.Trim(), Password.Value);
                }

                // A null result or any non-null Mensaje counts as a rejection. A result carrying
                // Mensaje shows that text, while a null result shows none.
                if (result == null || result.Mensaje != null)
                {
                    ErrorSMS = result?.Mensaje;
                    DisplayInvalidLoginPrompt();
                    return;
                }

                Settings.SetGeneralSettings("UsuarioTQ", result.Usuario);
                // The stored password is Encrypt output, so Decrypt gives back Password.Value.
                Settings.SetGeneralSettings("PasswordTQ", fg.Encrypt(Password.Value));
                Settings.SetGeneralSettings("SessionActivaTQ", IsSwitchOn ? "S" : "N");

                // Subscribers first get "1" when an offer was chosen before login, or "0"
                // otherwise, and then the Login result. The offer and its list follow only in the
                // "1" case.
                MessagingCenter.Send(this, "modo", itemSelected == null ? "0" : "1");
                MessagingCenter.Send(this, "result", result);
                if (itemSelected != null)
                {
                    MessagingCenter.Send(this, "itemselected", itemSelected);
                    MessagingCenter.Send(this, "carddatamodel", cardDataModels);
                }

                //Esta llamada es para mandar el token de notificaciones push al servidor.
                await fg.EnvioTokenNotificacionesAsync();
                // These calls run one after another before the page closes. The image calls
                // swallow their own errors, and ImagenCandidatoTQ becomes "" when the fetch fails.
                await fg.GetImagenCandidatoAsync(result.Empresa, result.Codigo);
                await fg.GetImagenesEmpresaAsync();

                await Navigation.PopModalAsync();
            }
            finally
            {
                // Runs on every exit, including a rejection or an exception, so a later submit can
                // go ahead.
                IsBusy = false;
            }
        }
    }
}
