using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using SolteNo.Validations;
using SolteNo.ViewModels.Base;
using SolteNo.Views.Register;

using Xamarin.Forms;

using SolteNo.Models.Register;    

namespace SolteNo.ViewModels.Register
{
    /// <summary>
    /// Drives the first registration step: email, password, confirmation and the privacy notice. It
    /// then opens RegisterPage2 with the email and password.
    /// </summary>
    public class RegisterViewModel : ViewModelBase
    {

        #region Campos de la ventana
        private ValidatableObject<string> _userName;
        private ValidatableObject<string> _password;
        private ValidatableObject<string> _repeatPassword;
        private bool _isRGPDChecked;
        #endregion

        #region Propiedades RegisterViewModel
        /// <summary>Propiedad que recoge TRUE o FALSE según se haya presionado o no el hipervínculo RGPD.</summary>
        public bool IsRGPDTapped { get; set; }
        /// <summary>Propiedad que contiene el texto RGPD.</summary>
        public string RGPD { get; set; }
        /// <summary>Propiedad para la navegación entre ventanas.</summary>
        public INavigation Navigation;
        /// <summary>Propiedad para instanciar la página.</summary> 
        public RegisterPage RegisterPage; 
        #endregion

        #region Campos RegisterViewModel
        /// <summary>Campo del email.</summary>
        public ValidatableObject<string> UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }
        /// <summary>Campo de la contraseña.</summary>
        public ValidatableObject<string> Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }
        /// <summary>Campo de la confirmación de la contraseña.</summary>
        public ValidatableObject<string> RepeatPassword
        {
            get { return _repeatPassword; }
            set
            {
                _repeatPassword = value;
                RaisePropertyChanged(() => RepeatPassword);
            }
        }
        /// <summary>Campo que controla el estado del control que marca si se ha aceptado el RGPD.</summary>
        public bool IsRGPDChecked
        {
            get { return _isRGPDChecked; }
            set
            {
                _isRGPDChecked = value;
                RaisePropertyChanged(() => IsRGPDChecked);
            }
        }
        #endregion

        #region Interfaz de acceso a los datos
        private IDataRegister<Models.Register.Register> DataRegister;
        #endregion

        #region Comandos de la ventana
        public Models.Register.Register Register { get; set; }
        public Command SubmitCommand { get; set; }
        public Command RGPDCommand { get; set; }
        public Command BackCommand { get; set; } 
        #endregion

        #region Métodos RegisterViewModel
        /// <summary>Constructor de la clase.</summary> 
        public RegisterViewModel(RegisterPage registerPage, INavigation navigation)
        {
            Navigation = navigation;
            RegisterPage = registerPage;

            // A registered IDataRegister service takes precedence, and DataRegister is used only
            // when none is registered.
            DataRegister = DependencyService.Get<IDataRegister<Models.Register.Register>>() ?? new DataRegister();

            // Starts as true, so the IsRGPDTapped term in Validate never blocks submission unless
            // something sets it to false.
            IsRGPDTapped = true;
             
            _userName = new ValidatableObject<string>();
            _password = new ValidatableObject<string>();
            _repeatPassword = new ValidatableObject<string>();

            // Must run before AddValidations, but it blocks the constructor until the privacy text
            // has loaded.
            LoadRGPD();
            AddValidations();

            SubmitCommand = new Command(async () => ExecuteSubmitCommand());
            BackCommand = new Command(async () => ExecuteBackCommand());
            RGPDCommand = new Command(async () => ExecuteRGPDCommand());

        }

        /// <summary>Método que instancía UserNamevalidado con un comando para poder acceder a él de forma estática.</summary> 
        public ICommand ValidateUserNameCommand => new Command(() => ValidateUserName());

        /// <summary>Método que instancía Passwordvalidado con un comando para poder acceder a él de forma estática.</summary> 
        public ICommand ValidatePasswordCommand => new Command(() => ValidatePassword());

        /// <summary>Método que instancía RepeatPasswordvalidado con un comando para poder acceder a él de forma estática.</summary> 
        public ICommand ValidateRepeatPasswordCommand => new Command(() => ValidateRepeatPassword());

        /// <summary>Método que instancía IsRGPDCheckedvalidado con un comando para poder acceder a él de forma estática.</summary> 
        public ICommand CheckRGPDCommand => new Command(() => CheckRGPD());

        /// <summary>Método que se ejecuta al presionar el botón continuar ubicado en la parte superior derecha de la ventana.</summary>
        private async Task ExecuteSubmitCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            //reiniciamos el valor por si pasa de continuar a atrás y se ha quedado a false
            UserName.IsValid = true;                

            OnPropertyChanged(nameof(IsBusy));
            try
            {
                if (Validate())
                {
                    bool validUser;

                    using (UserDialogs.Instance.Loading("Comprobando datos...",
                            null, null, true, MaskType.Gradient))
                    {
                        // The availability check runs synchronously while the loading dialog is
                        // shown, and disposing the dialog closes it.
                        validUser = DataRegister.GetValidUser(UserName.Value);
                    }

                    if (!validUser)
                    {
                        // An email already in the system stops the flow here, with the error shown
                        // on the email field.
                        UserName.Errors.Add("El email introducido ya existe en el sistema.");
                        UserName.IsValid = false;

                        RaisePropertyChanged(() => UserName);

                        return;
                    }   

                    // The next page gets the raw values, not trimmed ones, even though the match
                    // check trims both.
                    await Navigation.PushModalAsync(new RegisterPage2(UserName.Value, Password.Value));
                }
            }
			catch (Exception e) { }
            finally
            {
                IsBusy = false;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>Método que se ejecuta al presionar la flecha ubicada en la parte superior izquierda de la ventana.</summary>
        private async Task ExecuteBackCommand()
        {
            if (IsBusy)
                return;

            try
            {
                await Navigation.PopModalAsync();
            }
			catch (Exception e) { }
            finally
            {
                IsBusy = false;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>Método que se ejecuta al pulsar sobre el texto RGPD.</summary>
        private async Task ExecuteRGPDCommand()
        {

            IsRGPDTapped = true;

            OnPropertyChanged(nameof(IsRGPDTapped));

            await RegisterPage.DisplayAlert("Política de Privacidad y Aviso Legal", RGPD, "Ok");
        }
        #endregion

        #region Métodos de mantenimiento de operaciones de la ventana
        /// <summary>Método que añade las validaciones a los campos.</summary> 
        private void AddValidations()
        {
            _userName.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Proporcione un email." });
            // The rules run in the order added, so the email's presence and uniqueness rules come
            // before its format rule.
            _userName.Validations.Add(new IsValidUserRule<string> { ValidationMessage = "El email proporcionado ya ha sido dado de alta." });            
            _userName.Validations.Add(new IsValidEmail<string> { ValidationMessage = "Introduzca un email válido." });
            
            _password.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Proporcione una contraseña." });
            
            // This rule only checks that the field is not empty, and the message about mismatching
            // passwords is reused for it. The real match check is in Validate.
            _repeatPassword.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "La contraseña y su confirmación, no coinciden.." });            
            

        }

        /// <summary>Método que valida UserName, Password y RepeatPassword y retorna true / false según corresponda.</summary> 
        private bool Validate()
        {
            // All three fields are validated before combining the results, so every field shows
            // its errors at once instead of stopping at the first failure.
            bool isValidUserName = ValidateUserName();
            bool isValidPassword = ValidatePassword();
            bool isValidRepeatPassword = ValidateRepeatPassword();            

            // Both values are trimmed, so passwords that differ only in leading or trailing spaces
            // count as matching. A null value throws here and is swallowed by the submit handler.
            if (!Password.Value.Trim().Equals(RepeatPassword.Value.Trim()))
            {
                _repeatPassword.Errors.Add("La contraseña y su confirmación, no coinciden");
                _repeatPassword.IsValid = false;
                isValidRepeatPassword = false;

                RaisePropertyChanged(() => RepeatPassword);
            } 
            else
            {
                // An empty string is added to the error list rather than clearing it.
                _repeatPassword.Errors.Add("");
                _repeatPassword.IsValid = true;                
            }

            // The privacy notice must be accepted with the IsRGPDChecked toggle.
            if (!IsRGPDChecked)
                UserDialogs.Instance.Alert("Es necesario que acepte la Política de Privacidad y Aviso Legal.", "Quality App");
            return (isValidUserName && isValidPassword && isValidRepeatPassword && IsRGPDTapped && IsRGPDChecked);
        }

        /// <summary>Método que valida el campo UserName</summary> 
        private bool ValidateUserName()
        {
            return _userName.Validate();
        }

        // <summary>Método que valida el campo Password</summary> 
        private bool ValidatePassword()
        {
            return _password.Validate();
        }

        // <summary>Método que valida el campo RepeatPassword</summary> 
        private bool ValidateRepeatPassword()
        {
            return _repeatPassword.Validate();
        }

        /// <summary>Método que gestiona el estado del control que marca se se ha aceptado el RGPD.</summary> 
        private void CheckRGPD()
        { 
            IsRGPDChecked = !IsRGPDChecked;
            RaisePropertyChanged(() => IsRGPDChecked);
        }
        /// <summary>Método que lee el RGPD para mostrarlo en la ventana de la clase.</summary>
        private void LoadRGPD()
        {            
            // Blocking on Result waits on the calling thread, and a failure surfaces as an
            // AggregateException out of the constructor.
            RGPD = DataRegister.GetRGPD().Result;
        }

        #endregion
    }
}
