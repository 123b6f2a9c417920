/*
 * Lists SMS notifications and opens a chat page for the one the user picks. The bPaso flag is set
 * by "paso" messages from other views, by the "irachat2" message, or by picking an item with
 * pending messages; the next OnAppearing then reloads the list and count. bPasoAlaSiguiente is
 * re-armed on each appearance, so only one selection navigates per appearance. "irachat1" stores
 * an SMS that "irachat2" later uses to push a chat page.
 */
using Acr.UserDialogs;
using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.ViewModels.Notificaciones;
using SolteNo.Views.Login;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Notificaciones
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificacionesPage : ContentPage
    {

        private NotificacionesViewModel notificacionesViewModel;

        private Models.Login login;

        private MainPage MainPage;

        /// <summary>
        /// When true, the next OnAppearing refreshes the list and count, then clears it.
        /// </summary>
        private bool bPaso;
        private bool bPasoAlaSiguiente;
        /// <summary>
        /// Set only by "irachat1"; if "irachat2" arrives first, the chat page gets null here.
        /// </summary>
        private SMS miSMS;
        private NotificacionesViewModel miNotificacionesViewModel;

        public NotificacionesPage(Models.Login login, MainPage mainPage,  bool bNotificacion)
        {
            InitializeComponent();
            this.login = login;
            MainPage = mainPage;
            if(Device.RuntimePlatform == Device.iOS)
            {
                SMSItemsListView.SeparatorVisibility = SeparatorVisibility.None;
            }
            BindingContext = notificacionesViewModel = new NotificacionesViewModel(login, Navigation, bNotificacion);
            // Each handler unsubscribes itself, so each message is handled at most once per page
            // instance.
            MessagingCenter.Subscribe<ViewModels.SMS.SMSViewModel, string>(this, "paso", (sender, args) =>
            {
                bPaso = true;
                MessagingCenter.Unsubscribe<ViewModels.SMS.SMSViewModel>(this, "paso");
            });

            // A different sender type gives a separate subscription under the same "paso" name,
            // and unsubscribing one leaves the other.
            MessagingCenter.Subscribe<NotificacionesChatPage, string>(this, "paso", (sender, args) =>
            {
                bPaso = true;
                MessagingCenter.Unsubscribe<NotificacionesChatPage>(this, "paso");
            });

            MessagingCenter.Subscribe<NotificacionesViewModel, SMS>(this, "irachat1", (sender, args) =>
            {
                miSMS = args;
                MessagingCenter.Unsubscribe<NotificacionesViewModel>(this, "irachat1");
            });

            MessagingCenter.Subscribe<NotificacionesViewModel, NotificacionesViewModel>(this, "irachat2", (sender, args) =>
            {
                bPaso = true;
                miNotificacionesViewModel = args;
                MessagingCenter.Unsubscribe<NotificacionesViewModel>(this, "irachat2");
                Navigation.PushAsync(new NotificacionesChatPage(login, miSMS, miNotificacionesViewModel));
            });
        }

        private void SMSItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is SMS sms))
            {
                return;
            }

            // Reading a conversation that has pending messages changes the counts, so the list is
            // reloaded on return.
            if (int.Parse(sms.NumPendientes) > 0)
            {
                bPaso = true;
            }

            if (bPasoAlaSiguiente)
            {
                bPasoAlaSiguiente = false;
                Navigation.PushAsync(new NotificacionesChatPage(this.login, sms, notificacionesViewModel));

                var lv = (ListView)sender;
                // Clearing the selection lets the same item be tapped again; the resulting null
                // selection is dropped by the type check above.
                lv.SelectedItem = null;

                //Para marcar la notificación como leída
                ViewModels.SMS.SMSViewModel model = new ViewModels.SMS.SMSViewModel();

                // "L" is the state passed to mark this SMS as read.
                model.UpdateEstadoSMS(login, sms, "L");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            bPasoAlaSiguiente = true;

            if (bPaso)
            {
                notificacionesViewModel.ExecuteRefreshCommand();
                notificacionesViewModel.LoadNumSMS();
                bPaso = false;
            }
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Configuracion.ConfiguracionPage(login, MainPage));
        }

        protected override bool OnBackButtonPressed()
        {
            MainPage.RegresarAOfertas(login);
            // Returning true stops the default back navigation.
            return true;
        }
    }
}
