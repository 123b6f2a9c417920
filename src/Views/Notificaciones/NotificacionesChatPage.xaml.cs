/*
 * Shows a chat thread of SMS messages and keeps it current while the page is on screen. The
 * constructor builds an SMSViewModel around the list view and binds the page to it. It also sets a
 * general setting flag that OnDisappearing clears. Each time the page appears, it scrolls to the
 * last message and starts a 20-second timer. The timer fetches the thread again, appends messages
 * not yet shown, marks them with state "L" and scrolls down, and it runs until the page
 * disappears.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SolteNo.Models;
using SolteNo.Helpers;

using SolteNo.ViewModels.SMS;
using SolteNo.ViewModels.Notificaciones;

using CustomModels = SolteNo.Models.CustomModels;

namespace SolteNo.Views.Notificaciones
{
    using Login = SolteNo.Models.Login;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificacionesChatPage : ContentPage
    {
        /// <summary>
        /// Bound view model that owns SMSChatCollection, loads the thread and reports send
        /// failures.
        /// </summary>
        SMSViewModel viewModel;
        Login login;
        /// <summary>
        /// Replaced by a new timer in each OnAppearing and disposed in OnDisappearing.
        /// </summary>
        Timer timer;
        public NotificacionesChatPage(Login login, CustomModels.SMS sms, NotificacionesViewModel notificacionesViewModel)
        {
            InitializeComponent();
            // Set to "S" when the page is built; OnDisappearing resets it to null.
            Settings.SetGeneralSettings("EstaEnChatsTQ", "S");
            BindingContext = viewModel = new SMSViewModel(login, sms, SMSChatListView, notificacionesViewModel);
            Title = sms.Titulo;
            this.login = login;

            // Raised by the view model when a send fails; the alert appends the view model's
            // ErrorSMS text to the fixed message.
            viewModel.DisplayInvalidSMSPrompt += () =>
            {
                string message = "No se ha podido enviar el mensaje, inténtelo de nuevo más tarde. " + viewModel.ErrorSMS;
                DisplayAlert("Mensaje no enviado", message, "OK"); return;
            };
        }
        void SMSChatListView_ItemAppearing(System.Object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ActualizarEnSegundoPlano();
            try
            {
                if (viewModel.SMSChatCollection != null)
                {
                    // Guards the Count - 1 index: an empty collection has no last item to scroll
                    // to.
                    if (viewModel.SMSChatCollection.Count > 0)
                    {
                        // Scrolling is posted to the main thread; on iOS it only makes the last
                        // item visible, while other platforms put it at the top of the view.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                SMSChatListView.ScrollTo(viewModel.SMSChatCollection[viewModel.SMSChatCollection.Count - 1], ScrollToPosition.MakeVisible, false);
                            }
                            else
                            {
                                SMSChatListView.ScrollTo(viewModel.SMSChatCollection[viewModel.SMSChatCollection.Count - 1], ScrollToPosition.Start, false);
                            }
                        });
                    }
                }
            }
            catch (Exception ex) { }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            timer?.Dispose();
            Settings.SetGeneralSettings("EstaEnChatsTQ", null);
        }
        private void ActualizarEnSegundoPlano()
        {
            TimeSpan dueTime = TimeSpan.FromSeconds(20);
            TimeSpan period = TimeSpan.FromSeconds(20);
            try
            {
                // The timer fires on a thread-pool thread every 20 seconds, first after 20 seconds,
                // while the page is shown, and hands its work to the main thread, which owns the
                // bound collection: the page keeps the Timer (one only held by a local variable is
                // collected and stops) and disposes it when the page disappears.
                timer = new Timer(e => Device.BeginInvokeOnMainThread(async () =>
                {
                    if (viewModel.SMSChatCollection != null)
                    {
                        // Fetches the whole thread again; new items are found by comparing them
                        // against what is already shown.
                        ObservableCollection<CustomModels.SMS> mensajes = await viewModel.ListMisSMSChat();
                        for (int i = 0; i < mensajes.Count; i++)
                        {
                            // A message counts as new only when no shown message has an equal
                            // Fecha; if the shown Fecha values are A and B and the fetch returns
                            // A, B and C, only C is added. Two messages with the same Fecha are
                            // treated as one.
                            if (viewModel.SMSChatCollection.FirstOrDefault(x => x.Fecha == mensajes[i].Fecha) == null)
                            {
                                // Messages whose Emisor is "TRABAJADOR" are not appended here,
                                // whether or not they are already shown.
                                if (mensajes[i].Emisor != "TRABAJADOR")
                                {
                                    viewModel.SMSChatCollection.Add(mensajes[i]);
                                    // Each appended message is passed to the view model with state
                                    // "L" for this login.
                                    viewModel.UpdateEstadoSMS(login, mensajes[i], "L");
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (Device.RuntimePlatform == Device.iOS)
                                        {
                                            SMSChatListView.ScrollTo(viewModel.SMSChatCollection[viewModel.SMSChatCollection.Count - 1], ScrollToPosition.MakeVisible, false);
                                        }
                                        else
                                        {
                                            SMSChatListView.ScrollTo(viewModel.SMSChatCollection[viewModel.SMSChatCollection.Count - 1], ScrollToPosition.Start, false);
                                        }
                                    });
                                    // Sent once per appended message, with this page as the
                                    // sender.
                                    MessagingCenter.Send(this, "paso", "1");
                                }
                            }
                        }
                    }
                }), null, dueTime, period);
            }
            catch (Exception ex) { }
        }
        void SMSChatListView_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at once keeps rows from staying highlighted after a tap.
            SMSChatListView.SelectedItem = null;
        }
        void SMSChatListView_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            SMSChatListView.SelectedItem = null;
        }
        private void EntryMensaje_Completed(object sender, EventArgs e)
        {
            // Takes focus off the message entry when the user finishes typing.
            entryMensaje.Unfocus();
        }
    }
}
