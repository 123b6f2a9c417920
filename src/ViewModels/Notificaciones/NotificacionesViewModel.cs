/*
 * Keeps the user's chat list for the notifications page. ExecuteRefreshCommand loads it through
 * IDataSMS into a fresh SMSCollection and sets IsListEmpty, and it returns at once while IsBusy is
 * set. The constructor that takes a navigation argument loads the list straight away; when the
 * page is opened from a notification, it passes the chosen chat on through MessagingCenter.
 * LoadNumSMS broadcasts the unread count on its own.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using SolteNo.ViewModels.Base;
using Xamarin.Forms;

namespace SolteNo.ViewModels.Notificaciones
{
    using Login = SolteNo.Models.Login;
    using SMS = SolteNo.Models.CustomModels.SMS;

    /// <summary>
    /// Conversaciones del usuario con la empresa y número de mensajes sin leer.
    /// </summary>
    public class NotificacionesViewModel : ViewModelBase
    {
        private readonly Login login;
        private readonly IDataSMS DataSMS;
        private ObservableCollection<SMS> _smsCollection;
        private bool _isListEmpty;
        private bool _isRefreshing;

        public ObservableCollection<SMS> SMSCollection
        {
            get { return _smsCollection; }
            set
            {
                _smsCollection = value;
                RaisePropertyChanged(() => SMSCollection);
            }
        }

        public bool IsListEmpty
        {
            get { return _isListEmpty; }
            set
            {
                _isListEmpty = value;
                RaisePropertyChanged(() => IsListEmpty);
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public Command RefreshCommand { get; set; }

        public NotificacionesViewModel(Login login)
        {
            this.login = login;
            // Uses the IDataSMS registered with DependencyService, or, when none is registered, a
            // DataSMS built for this login.
            DataSMS = DependencyService.Get<IDataSMS>() ?? new DataSMS(login);
            SMSCollection = new ObservableCollection<SMS>();
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
        }

        /// <summary>
        /// Carga los chats; si se abre por una notificación, abre después el chat del que trata: el
        /// primero con mensajes sin leer, o si no el primero.
        /// </summary>
        public NotificacionesViewModel(Login login, INavigation navigation, bool bNotificacion) : this(login)
        {
            CargarChatsAsync(bNotificacion);
        }

        private async void CargarChatsAsync(bool bNotificacion)
        {
            await ExecuteRefreshCommand();
            // Checked after the awaited refresh, so the pick sees the fetched chats; an empty list
            // sends nothing.
            if (bNotificacion && SMSCollection.Count > 0)
            {
                // NumPendientes is text, so a chat counts as unread when its count is anything but
                // "0"; with counts "0", "2" and "1", the second chat is picked.
                SMS sms = SMSCollection.FirstOrDefault(x => x.NumPendientes != "0") ?? SMSCollection[0];
                // Sent in this order: first the chosen chat as "irachat1", then this view model as
                // "irachat2".
                MessagingCenter.Send(this, "irachat1", sms);
                MessagingCenter.Send(this, "irachat2", this);
            }
        }

        public async Task ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            IsRefreshing = true;
            try
            {
                SMSCollection = await DataSMS.GetMisChatsAsync(login);
                IsListEmpty = SMSCollection.Count == 0;
            }
            finally
            {
                // Cleared even when the fetch throws, so a failed refresh does not leave IsBusy
                // set and block later ones.
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        /// <summary>Envía a MainPage ("numSMS") el número de mensajes sin leer.</summary>
        public async void LoadNumSMS()
        {
            long pendientes = await DataSMS.GetSMSPendientesAsync(login);
            // Sent as text: a count of 3 goes out as "3".
            MessagingCenter.Send(this, "numSMS", pendientes.ToString());
        }
    }
}
