using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using SolteNo.ViewModels.Base;
using SolteNo.ViewModels.Notificaciones;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SolteNo.Validations;
using System.Collections.Generic;

namespace SolteNo.ViewModels.SMS
{
    using SMS = SolteNo.Models.CustomModels.SMS;

    /// <summary>
    /// Shows one chat conversation, sends new worker messages and updates the read state of company
    /// messages.
    /// </summary>
    public class SMSViewModel : ViewModelBase
    {
        #region Atributos

        private Models.Login login;
        private SMS chat;
        private IDataSMS DataSMS;
        private bool _isRefreshing;
        private ListView listView;
        private ValidatableObject<string> _textoEnviar;
        public string ErrorSMS { get; set; }
        
        NotificacionesViewModel notificacionesViewModel;
        #endregion

        #region Propiedades y atributos de la ViewModel

		/// <summary>Propiedad que notifica cuando ha finalizado la recarga de datos.</summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

		/// <summary>Propiedad que notifica cuando el campo del texto a enviar se ha modificado.</summary>
        public ValidatableObject<string> TextoEnviar
        {
            get
            {
                return _textoEnviar;
            }
            set
            {
                _textoEnviar = value;
                RaisePropertyChanged(() => TextoEnviar);
            }
        }

        private ObservableCollection<SMS> _smsChatCollection;
        public ObservableCollection<SMS> SMSChatCollection
        {
            get
            {
                return _smsChatCollection;
            }
            set
            {
                _smsChatCollection = value;
                RaisePropertyChanged(() => SMSChatCollection);
            }
        }
        #endregion

        #region Métodos propios de la ViewModel

        /// <summary>Constructor por defecto.</summary> 
        public SMSViewModel() { }

        /// <summary>Constructor.</summary>
        /// <description>Además de instanciar las vistas y los objetos para conectar con la API, se incializan los atributos a los campos que no lo permitan por defecto,
        /// se agrega la logica a los comandos y se instancian las validaciones.</description> 
        public SMSViewModel(Models.Login login, SMS sms, ListView listView, NotificacionesViewModel notificacionesViewModel)
        {
            this.login = login;
            this.listView = listView;
            this.chat = sms;
            
            this.notificacionesViewModel = notificacionesViewModel;

            // Inicializamos los atributos a los que no se pueda de forma directa.
            SMSChatCollection = new ObservableCollection<SMS>();

            // A registered IDataSMS service takes precedence, and DataSMS built from the login is
            // used only when none is registered.
            DataSMS = DependencyService.Get<IDataSMS>() ?? new DataSMS(login);

            // The lambdas do not await the Execute methods, so the commands return before the work
            // finishes.
            RefreshCommand = new Command(async () => ExecuteRefreshCommand());
            SendCommand = new Command(async () => ExecuteSendCommand());

            //inizializamos las validaciones para el _textoEnviar
            _textoEnviar = new ValidatableObject<string>();

            AddValidations();

            // Loading starts from the constructor without being awaited, so the collection may
            // still be empty or null when the view first binds.
            LoadMisSMSChat();
        }

        //Comando usado para validad si el mensaje queda vacío
        public ICommand ValidateMensajeCommand => new Command(() => ValidateMensaje());

        /// <summary>Método que valida que que lo introducido/seleccionado en los campos correspondientes son correctos.</summary>
        /// <description>Para validar un campo se utiliza el motodo Validate de cada campo utilizado.</description>
        private bool ValidateMensaje()
        {
            return _textoEnviar.Validate();
        }

        /// <summary>Método que valida que todos los campos son correctos.</summary>
        private bool Validate()
        {
            return ValidateMensaje();
        }

        /// <summary>Método que añade las validaciones a los atributos del ViewModel funcionan.</summary> 
        private void AddValidations()
        {
            _textoEnviar.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Introduzca un mensaje" });
        }

        /// <summary> Método principal que carga los mensajes de la conversación y los guarda para poder mostrarlos.</summary> 
        public async void LoadMisSMSChat()
        {
            if (IsBusy)
                return;

            try
            {
                IsRefreshing = true;

                // Clearing the collection first makes the bound list drop its old items before the
                // new collection arrives.
                SMSChatCollection = null;


                SMSChatCollection = await DataSMS.GetMisSMSPorChatAsync(login, chat.Empresa, chat.CodigoConversacion);

                // An empty result makes this index -1, which throws. The exception is caught
                // below, so the list stays empty with no scroll.
                SMS lastSms = SMSChatCollection[SMSChatCollection.Count - 1];

                listView.ScrollTo(lastSms, ScrollToPosition.MakeVisible, true);
                
            }
			catch (Exception e) { }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }        
        }


        /// <summary>
        /// Returns the conversation without touching SMSChatCollection. It returns an empty
        /// collection when the fetch throws and the result of GetMisSMSPorChatAsync otherwise.
        /// </summary>
        public async Task<ObservableCollection<SMS>> ListMisSMSChat()
        {
            ObservableCollection<SMS> smss = new ObservableCollection<SMS>();

            try
            {
                smss = await DataSMS.GetMisSMSPorChatAsync(login, chat.Empresa, chat.CodigoConversacion);                
            }
            catch (Exception e) { }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
            return smss;
        }

        public async void SendSMS()
        {
            if (IsBusy)
                return;

            try
            {
                if (Validate())
                {
                    IsRefreshing = true;

                    SMS smsNuevo = new SMS();

                    string resultado = "";

                    smsNuevo.Empresa = chat.Empresa;
                    smsNuevo.Codigo = login.Codigo;
                    smsNuevo.CodigoConversacion = chat.CodigoConversacion;
                    smsNuevo.Emisor = "TRABAJADOR";
                    smsNuevo.Estado = "E";
                    smsNuevo.Fecha = DateTime.Now;
                    smsNuevo.FechaEstado = DateTime.Now;
                    smsNuevo.NumPendientes = "0";
                    // Texto is the preview and TextoExtendido keeps the full message. Only
                    // messages longer than 30 characters are cut, to the first 25 plus "...", so
                    // 31 characters become 28. Messages of 26 to 30 characters are kept whole.
                    smsNuevo.Texto = (TextoEnviar.Value.Length > 30) ? TextoEnviar.Value.Substring(0, 25) + "..." : TextoEnviar.Value;
                    smsNuevo.TextoExtendido = TextoEnviar.Value;
                    // The title is the conversation's, so it is there even if its messages did not
                    // load.
                    smsNuevo.Titulo = chat.Titulo; 
                    smsNuevo.Centro = chat.Centro;
                    smsNuevo.Cliente = chat.Cliente;
                    smsNuevo.CentroCliente = chat.CentroCliente;
                    smsNuevo.CPD = chat.CPD;
                    smsNuevo.Peticion = chat.Peticion;
                    smsNuevo.Tipo = chat.Tipo;
                    smsNuevo.Cuadrilla = chat.Cuadrilla;
                    smsNuevo.NumRemesa = chat.NumRemesa;
                    smsNuevo.CentroContrato = chat.CentroContrato;
                    smsNuevo.Contrato = chat.Contrato;
                    smsNuevo.CodigoMultiple = chat.CodigoMultiple;
                    smsNuevo.Usuario = chat.Usuario;

                    // Sent before the server call, so subscribers to "paso" are notified even if
                    // the send later fails.
                    MessagingCenter.Send(this, "paso", "1");
                    
                    // The message is shown and the box cleared before the server answers. On a
                    // "KO" reply it is removed again from the list and its text goes back to the box.
                    SMSChatCollection.Add(smsNuevo);

                    TextoEnviar.Value = "";


                    resultado = await DataSMS.AddSMSAsync(smsNuevo);

                    // Any reply containing "KO" counts as a failure, and the full reply is kept in
                    // ErrorSMS for the prompt. If DisplayInvalidSMSPrompt has not been assigned,
                    // calling it throws and the removal below does not run.
                    if (resultado.Contains("KO"))
                    {
                        ErrorSMS = resultado;
                        DisplayInvalidSMSPrompt();
                        SMSChatCollection.Remove(smsNuevo);
                        TextoEnviar.Value = smsNuevo.TextoExtendido;
                    }

                    SMS lastSms = SMSChatCollection[SMSChatCollection.Count - 1];

                    listView.ScrollTo(lastSms, ScrollToPosition.MakeVisible, true);
                    
                }
            }
			catch (Exception e) { }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Only messages whose Emisor is "EMPRESA" get a state update, and the worker's own
        /// messages are skipped. A null Emisor throws and is swallowed.
        /// </summary>
        public async void UpdateEstadoSMS(Models.Login log, SMS chat, string estado)
        { 
            try
            {
                if (chat.Emisor.Equals("EMPRESA"))
                {
                    SMS smsActualizar = new SMS();

                    // The data service is looked up again with the constructor's login, not the
                    // log parameter.
                    DataSMS = DependencyService.Get<IDataSMS>() ?? new DataSMS(login);

                    smsActualizar.Empresa = chat.Empresa;
                    smsActualizar.Codigo = chat.Codigo;
                    smsActualizar.CodigoConversacion = chat.CodigoConversacion;
                    smsActualizar.Estado = estado;
                    smsActualizar.FechaEstado = DateTime.Now;

                    await DataSMS.UpdateEstadoSMSAsync(smsActualizar);

                }
            }
			catch (Exception e) { }
        }


        #endregion

        #region Comandos
        public Command RefreshCommand { get; set; }
        public Command SendCommand { get; set; }

        public async Task ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;

            try
            {
                LoadMisSMSChat();
            }
            catch (Exception e)
            {            
            }
            finally
            {
                IsBusy = false;
                OnPropertyChanged(nameof(IsBusy));
            }
        }


        public async Task ExecuteSendCommand()
        {

            if (IsBusy)
                return;

            try
            {
                SendSMS();
            }
            catch (Exception e)
            {
            }
            finally
            {
                IsBusy = false;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        #endregion

        public Action DisplayInvalidSMSPrompt;

        internal static readonly int NOTIFICATION_ID = 100;
    }
}
