/*
 * Collects a new user's personal details for the second registration step and submits them
 * together with the username and password passed into the constructor. The constructor gets the
 * data service, starts loading identifier types without waiting for them, and attaches
 * required-field rules. On submit, Validate runs the per-field checks and then, under a loading
 * dialog, asks the data service about the NIF and checks the phone length. Only when every check
 * passes are missing optional values defaulted, a Register model posted, and the server's reply
 * handed to RegisterPage3. IsBusy keeps a second tap from starting another submit while one runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteNo.Models.Register;
using Xamarin.Forms;
using SolteNo.Validations;
using System.Windows.Input;
using SolteNo.Services.Interfaces;
using SolteNo.ViewModels.Base;
using System.Threading.Tasks;
using SolteNo.Services.Data;
using SolteNo.Views.Register;
using Acr.UserDialogs;

namespace SolteNo.ViewModels.Register
{
    public class RegisterViewModel2 : ViewModelBase
    {
        public INavigation Navigation;
        string Usuario, Password;
        public Command SubmitCommand { get; set; }
        public Command BackCommand { get; set; }

        ValidatableObject<string> _nombre;
        ValidatableObject<string> _apellido1;
        ValidatableObject<string> _apellido2;
        ValidatableObject<string> _tiposNIF;
        ValidatableObject<string> _nif;
        ValidatableObject<string> _telefmovil;

        List<TipoIdentificador> _listTiposNIF;
        TipoIdentificador _tipoIdenSeleccionado;

        IDataRegister<Models.Register.Register> DataRegister;

        public RegisterViewModel2(INavigation navigation, string usu, string pass)
        {
            Navigation = navigation;
            // Uses the registered IDataRegister implementation when DependencyService has one,
            // otherwise falls back to a new DataRegister.
            DataRegister = DependencyService.Get<IDataRegister<Models.Register.Register>>() ?? new DataRegister();
            Usuario = usu;
            Password = pass;
            _nombre = new ValidatableObject<string>();
            _apellido1 = new ValidatableObject<string>();
            _apellido2 = new ValidatableObject<string>();
            _tiposNIF = new ValidatableObject<string>();
            _nif = new ValidatableObject<string>();
            _telefmovil = new ValidatableObject<string>();
            _listTiposNIF = new List<TipoIdentificador>();
            // LoadTiposNIFAsync is async void, so the constructor does not wait for it. Until it
            // finishes, ListTiposNIF is the empty list created above and no type is selected.
            LoadTiposNIFAsync();
            AddValidations();
            SubmitCommand = new Command(async () => ExecuteSubmitCommand());
            BackCommand = new Command(async () => ExecuteBackCommand());
        }

        #region Properties
        

        public ValidatableObject<string> Nombre
        {
            get
            {
                return _nombre;
            }
            set
            {
                _nombre = value;
                RaisePropertyChanged(() => Nombre);
            }

        }

        public ValidatableObject<string> Apellido1
        {
            get
            {
                return _apellido1;
            }
            set
            {
                _apellido1 = value;
                RaisePropertyChanged(() => Apellido1);
            }

        }

        public ValidatableObject<string> Apellido2
        {
            get
            {
                return _apellido2;
            }
            set
            {
                _apellido2 = value;
                RaisePropertyChanged(() => Apellido2);
            }

        }

        public ValidatableObject<string> TiposNIF
        {
            get
            {
                return _tiposNIF;
            }
            set
            {
                _tiposNIF = value;
                RaisePropertyChanged(() => TiposNIF);
            }

        }

        public ValidatableObject<string> NIF
        {
            get
            {
                return _nif;
            }
            set
            {
                _nif = value;
                RaisePropertyChanged(() => NIF);
            }

        }

        public ValidatableObject<string> TelefMovil
        {
            get
            {
                return _telefmovil;
            }
            set
            {
                _telefmovil = value;
                RaisePropertyChanged(() => TelefMovil);
            }

        }

        public List<TipoIdentificador> ListTiposNIF
        {
            get
            {
                return _listTiposNIF;
            }
            set
            {
                _listTiposNIF = value;
                RaisePropertyChanged(() => ListTiposNIF);
            }
        }

        public TipoIdentificador TipoIdenSeleccionado
        {
            get => _tipoIdenSeleccionado;
            set
            {
                // Null assignments are ignored, so once a type is selected it stays selected even
                // if the bound picker pushes null.
                if (value == null)
                {
                    return;
                }
                _tipoIdenSeleccionado = value;
                RaisePropertyChanged(() => TipoIdenSeleccionado);
            }
        }


        #endregion

        #region Validations
        /// <summary>
        /// Only the name and both surnames get a non-empty rule here. NIF and phone have no rule
        /// attached and are checked inside Validate instead, where an empty value is accepted.
        /// </summary>
        private void AddValidations()
        {

            _nombre.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Introduzca su Nombre." });

            _apellido1.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Introduzca su primer Apellido." });

            _apellido2.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Introduzca su segundo Apellido." });

        }

        bool ValidateNombre()
        {
            return _nombre.Validate();
        }

        bool ValidateApellido1()
        {
            return _apellido1.Validate();
        }

        bool ValidateNIF()
        {
            return _nif.Validate();
        }

        bool ValidateTelefMovil()
        {
            return _telefmovil.Validate();
        }

        /// <summary>
        /// Each read builds a new Command that runs the single-field check and discards its boolean
        /// result, so only the field's own state changes.
        /// </summary>
        public ICommand ValidateNombreCommand
        {
            get
            {
                return new Command(() =>
                {
                    ValidateNombre();
                });
            }
        }

        public ICommand ValidateApellido1Command
        {
            get
            {
                return new Command(() =>
                {
                    ValidateApellido1();
                });
            }
        }

        public ICommand ValidateNIFCommand
        {
            get
            {
                return new Command(() =>
                {
                    ValidateNIF();
                });
            }
        }

        public ICommand ValidateTelefMovilCommand
        {
            get
            {
                return new Command(() =>
                {
                    ValidateTelefMovil();
                });
            }
        }

        /// <summary>
        /// Runs the per-field checks first, then overrides the NIF and phone outcomes with the
        /// service and length checks under a loading dialog. The dialog closes when the using block
        /// ends.
        /// </summary>
        bool Validate()
        {
            bool isValidNombre = ValidateNombre();
            bool isValidApellido1 = ValidateApellido1();
            ValidateNIF();
            bool isValidTelefMovil = ValidateTelefMovil();

            bool validNIF;
            using (UserDialogs.Instance.Loading("Comprobando datos...", null, null, true, MaskType.Black))
            {
                // The NIF is sent to the service only when it is non-empty. The selected type's
                // Codigo goes as a string, or null when no type is selected.
                if (NIF.Value != "" && NIF.Value != null)
                {
                    validNIF = DataRegister.GetValidNIF(NIF.Value, TipoIdenSeleccionado?.Codigo.ToString());
                    if (!validNIF)
                    {
                        // The message is added to NIF's errors and IsValid is cleared; raising NIF
                        // lets the view show the new error.
                        NIF.Errors.Add("NIF incorrecto o ya registrado. (Si tienes algún problema para registrarte o si ya has registrado tu CV y no recuerdas el usuario/contraseña, ponte en contacto con nosotros)");
                        NIF.IsValid = false;
                        RaisePropertyChanged(() => NIF);
                    }
                    else
                        NIF.IsValid = true;
                }
                else
                {
                    NIF.IsValid = true;
                    validNIF = true;
                }

                if (TelefMovil.Value != "" && TelefMovil.Value != null)
                {
                    // Strips the separators and "%2b" before counting characters, so exactly 9
                    // remain. For example "(600) 12-34-56" becomes "600123456" (9, accepted),
                    // while "+1 600 123 456" becomes "1600123456" (10, rejected).
                    if (TelefMovil.Value.Replace("+", "").Replace("%2b", "").Replace("(","").Replace(")", "").Replace("-", "").Replace(" ", "").Replace(",", "").Trim().Length != 9)
                    {
                        TelefMovil.Errors.Add("Introduzca un teléfono móvil correcto, por favor");
                        TelefMovil.IsValid = false;
                        // This replaces the result of ValidateTelefMovil above, so the length
                        // check decides the phone's validity.
                        isValidTelefMovil = false;
                        RaisePropertyChanged(() => TelefMovil);
                    }
                    else
                    {
                        TelefMovil.IsValid = true;
                        isValidTelefMovil = true;
                    }

                }
                else
                {
                    TelefMovil.IsValid = true;
                    isValidTelefMovil = true;
                }
           
            }
            // The name and first surname must pass their rules, while NIF and phone also pass when
            // left empty.
            return isValidNombre && isValidApellido1 && validNIF && isValidTelefMovil;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Validation, defaulting and posting run in one try block. The finally block resets IsBusy
        /// whatever happens, so both commands work again after a failure.
        /// </summary>
        async Task ExecuteSubmitCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {

                if (Validate())
                {
                    using (UserDialogs.Instance.Loading("Registrando...", null, null, true, MaskType.Black))
                    {
                        // Recuperar contenido del campo Apellido2
                        if (Apellido2.Value == null)
                        {
                            // Optional fields are set to empty strings so the registration
                            // below gets a value for each.
                            Apellido2.Value = "";
                        }

                        // With no identifier type selected, a type with Codigo 0 is used, so the
                        // posted type string becomes "0". The setter accepts it because it is not
                        // null.
                        if (TipoIdenSeleccionado == null)
                        {
                            TipoIdenSeleccionado = new TipoIdentificador { Codigo = 0 };
                        }

                        if (NIF.Value == null)
                        {
                            NIF.Value = "";
                        }
                        if (TelefMovil.Value == null)
                        {
                            TelefMovil.Value = "";
                        }

                        // The phone is cleaned the same way as in Validate.
                        var reg = new Models.Register.Register(Usuario, Password, Nombre.Value, Apellido1.Value, Apellido2.Value, TipoIdenSeleccionado.Codigo.ToString(), NIF.Value, TelefMovil.Value.Replace("+", "").Replace("%2b","").Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "").Replace(",", "").Trim());

                        // Obtenemos la respuesta del Servidor
                        string sms = await DataRegister.PostUsuarioAsync(reg);

                        // The server reply goes unchanged to RegisterPage3. RegisterViewModel3
                        // reads such a string as a status and a value separated by ';'.
                        await Navigation.PushModalAsync(new RegisterPage3(sms));
                    }
                }




            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
                OnPropertyChanged("IsBusy");
            }

        }

        /// <summary>
        /// Pops the top modal page unless a submit is running; any navigation exception is caught
        /// and IsBusy is cleared afterwards.
        /// </summary>
        async Task ExecuteBackCommand()
        {
            if (IsBusy)
                return;

            try
            {
                await Navigation.PopModalAsync();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// The first returned type becomes the default selection; with none, no type is selected.
        /// </summary>
        async void LoadTiposNIFAsync()
        {
            // Replaces the placeholder list through the property, so the picker receives the
            // loaded types.
            ListTiposNIF = await DataRegister.GetTiposNIF();
            TipoIdenSeleccionado = ListTiposNIF.FirstOrDefault();
            // Raised explicitly because the setter returns early on null, which happens when the
            // list is empty and FirstOrDefault yields null.
            RaisePropertyChanged(() => TipoIdenSeleccionado);
        }
        #endregion
    }
}
