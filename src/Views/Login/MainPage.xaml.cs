/*
 * Runs the app's master-detail shell: a side menu whose items swap the detail page, and a header
 * that shows the signed-in user, their avatar and an unread-notification count. The constructor
 * starts in logged-out mode, with a two-item menu handled by
 * MenuItemsListView_ItemSelectedNoLogin, and subscribes to MessagingCenter messages from
 * LoginViewModel, App and NotificacionesViewModel. When a login arrives, those handlers store it
 * in the login field, rebuild the menu and switch the selection handler to
 * MenuItemsListView_ItemSelected. Logout (menu Id 6) reverses this. CargaOtrosDatos refreshes the
 * header and consumes a stored notification flag, which routes through NotificacionEniOSClickeada
 * and the "ios" message to show NotificacionesPage.
 */
using Acr.UserDialogs;
using SolteNo.Helpers;
using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.ViewModels.Login;
using SolteNo.ViewModels.Notificaciones;
using SolteNo.Views.Documentos;
using SolteNo.Views.Notificaciones;
using SolteNo.Views.Ofertas;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Last value received on a "modo" message. A later "result" message only rebuilds the
        /// detail page and user header when this holds "0".
        /// </summary>
        string modo;
        /// <summary>
        /// Signed-in user. It stays null until a "result" message delivers it and is set back to
        /// null on logout, so code that reads login.Usuario depends on a login having arrived
        /// first.
        /// </summary>
        Models.Login login;
        /// <summary>
        /// Card received on the "itemselected" message. It is only read when "carddatamodel"
        /// arrives, so "itemselected" has to be sent first for it to be passed on.
        /// </summary>
        CardDataModel itemSelected;
        ObservableCollection<CardDataModel> cardDataModel;

        /// <summary>
        /// Menu currently bound to MenuItemsListView. Each handler builds a new collection and
        /// rebinds ItemsSource, rather than editing this one in place.
        /// </summary>
        ObservableCollection<MenuPageMenuCustomItem> menuPageMenuCustomItemCollection;

        public MainPage(bool bAbrePorNotificacion = false)
        {
            if (Settings.GetGeneralSettings("SessionActivaTQ") != null && Settings.GetGeneralSettings("SessionActivaTQ") == "S")
            {
            }

            InitializeComponent();

            // Each time the menu opens, MainPage_IsPresentedChanged refreshes the notification
            // count and fades its badge in.
            IsPresentedChanged += MainPage_IsPresentedChanged;

            Settings.SetGeneralSettings("EstaEnChatsTQ", null);

            try
            {
                // Logged-out start: the offers page is built with its parameterless constructor,
                // because there is no login yet to pass.
                Page page = (Page)Activator.CreateInstance(typeof(OfertasEmpleoPage));
                Detail = new NavigationPage(page);
                page.Title = "Ofertas de Empleo";

                // Logged-out menu. Its Ids are only read by MenuItemsListView_ItemSelectedNoLogin:
                // Id 1 just closes the menu, and any other Id opens LoginPage.
                menuPageMenuCustomItemCollection = new ObservableCollection<MenuPageMenuCustomItem>(new[]
                {
                    new MenuPageMenuCustomItem { Id = 0, Title="Login", Subtitle="Iniciar Sesión", Icon="loggin_session.png", TargetType=typeof(LoginPage) },
                    new MenuPageMenuCustomItem { Id = 1, Title="Ofertas de Empleo", Subtitle="Descubra nuevas oportunidades", Icon="ofertas.png", TargetType=typeof(OfertasEmpleoPage) }
                });



                MenuItemsListView.ItemsSource = menuPageMenuCustomItemCollection;

                // Exactly one of the two selection handlers should be attached at a time. Login
                // handlers swap this one out and logout swaps it back.
                MenuItemsListView.ItemSelected += MenuItemsListView_ItemSelectedNoLogin;

                Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

                stackNotificaciones.IsVisible = false;

                circleImageUsuario.IsVisible = false;

                Settings.SetGeneralSettings("PoblacionTQ", "0");
                Settings.SetGeneralSettings("PuestoTQ", "0");



                // When opened from a notification, the notifications row is highlighted.
                // CargaOtrosDatos then runs with login still null, so it hides the avatar but
                // still checks the stored notification flag.
                if (bAbrePorNotificacion)
                {
                    stackNotificaciones.BackgroundColor = Xamarin.Forms.Color.FromHex("#e2e2e2");
                    CargaOtrosDatos();
                }

                MessagingCenter.Subscribe<LoginViewModel, string>(this, "modo", (sender, args) =>
                {
                    modo = args;
                });

                // Login delivered by LoginViewModel. Workers get a seven-item menu with signing,
                // time records and documents, and other users get four items. The switch in
                // MenuItemsListView_ItemSelected dispatches on Id, not on list position, so
                // "Cerrar Sesión" keeps Id 6 in both lists.
                MessagingCenter.Subscribe<LoginViewModel, Models.Login>(this, "result", (sender, args) =>
                {
                    login = args;

                    MessagingCenter.Unsubscribe<MainPage>(this, "modo");
                    MessagingCenter.Unsubscribe<MainPage>(this, "result");

                    if (login.EsTrabajador)
                    {
                        menuPageMenuCustomItemCollection = new ObservableCollection<MenuPageMenuCustomItem>(new[]
                        {
                         new MenuPageMenuCustomItem { Id = 0, Title="Ofertas de Empleo", Subtitle="Descubra nuevas oportunidades", Icon="ofertas.png", TargetType=typeof(OfertasEmpleoPage) },
                         new MenuPageMenuCustomItem { Id= 1, Title="Mis Ofertas", Subtitle="Ofertas en las que se ha inscrito", Icon="misofertas.png", TargetType=typeof(MisOfertasPage) },
                         new MenuPageMenuCustomItem { Id= 2, Title="Mis Datos", Subtitle="Datos personales", Icon="register.png", TargetType=typeof(Views.Datos.MisDatosPage) },
                         new MenuPageMenuCustomItem { Id= 3, Title="Firma", Subtitle="Firma de documentos", Icon="firma.png", TargetType=null },
                         new MenuPageMenuCustomItem { Id= 4, Title="Registro de horas", Subtitle="Partes de trabajo, fichajes...", Icon="fichaje.png", TargetType=typeof(Views.RegistroHoras.RegistroHorasPage) },
                         new MenuPageMenuCustomItem { Id= 5, Title="Mis Documentos", Subtitle="Documentos", Icon="docs.png", TargetType=typeof(DocumentosPage) },
                         new MenuPageMenuCustomItem { Id = 6, Title="Cerrar Sesión", Subtitle="Finalizar", Icon="close_session.png", TargetType=null }
                        });
                    }
                    else
                    {
                        menuPageMenuCustomItemCollection = new ObservableCollection<MenuPageMenuCustomItem>(new[]
                        {
                         new MenuPageMenuCustomItem { Id = 0, Title="Ofertas de Empleo", Subtitle="Descubra nuevas oportunidades", Icon="ofertas.png", TargetType=typeof(OfertasEmpleoPage) },
                         new MenuPageMenuCustomItem { Id= 1, Title="Mis Ofertas", Subtitle="Ofertas en las que se ha inscrito", Icon="misofertas.png", TargetType=typeof(MisOfertasPage) },
                         new MenuPageMenuCustomItem { Id= 2, Title="Mis Datos", Subtitle="Datos personales", Icon="register.png", TargetType=typeof(Views.Datos.MisDatosPage) },
                         new MenuPageMenuCustomItem { Id = 6, Title="Cerrar Sesión", Subtitle="Finalizar", Icon="close_session.png", TargetType=null },
                          });
                    }


                    MenuItemsListView.ItemsSource = menuPageMenuCustomItemCollection;

                    // Removing a handler that is not attached is a no-op, so this -= followed by
                    // += leaves the logged-in handler attached whether or not the logged-out one
                    // was still there.
                    MenuItemsListView.ItemSelected -= MenuItemsListView_ItemSelectedNoLogin;

                    MenuItemsListView.ItemSelected += MenuItemsListView_ItemSelected;


                    // Only mode "0" replaces the detail with an offers page built from the login.
                    // For other modes the menu is updated but the current detail page stays.
                    if (modo == "0")
                    {
                        page = (Page)Activator.CreateInstance(typeof(OfertasEmpleoPage), login);
                        Detail = new NavigationPage(page);
                        page.Title = "Ofertas de Empleo";
                        IsPresented = false;
                        Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

                        CargaOtrosDatos();

                        stackNotificaciones.IsVisible = true;

                        // Keeps the user label at no more than 30 characters. For example, a
                        // 35-character name becomes its first 27 characters plus "...", which is
                        // 30 in total, while a 30-character name is shown unchanged.
                        lblUsuario.Text = login.Usuario.Length > 30 ? login.Usuario.Substring(0, 27) + "..." : login.Usuario;
                        lblCandidatoTrabajador.IsVisible = true;

                        Settings.SetGeneralSettings("PoblacionTQ", "0");
                        Settings.SetGeneralSettings("PuestoTQ", "0");
                    }
                });

                // Sent by NotificacionEniOSClickeada on this same page. It replaces the detail
                // with NotificacionesPage, passing true as the third constructor argument, where
                // the header tap passes false.
                MessagingCenter.Subscribe<MainPage, string>(this, "ios", (sender, args) =>
                {
                    MessagingCenter.Unsubscribe<MainPage>(this, "ios");

                    page = (Page)Activator.CreateInstance(typeof(NotificacionesPage), login, this, true);
                    Detail = new NavigationPage(page);
                    page.Title = "Notificaciones";
                    IsPresented = false;

                    // This call cannot loop back into the "ios" path: CargaOtrosDatos clears the
                    // stored notification flag before it calls NotificacionEniOSClickeada.
                    CargaOtrosDatos();

                    stackNotificaciones.IsVisible = true;

                    lblUsuario.Text = login.Usuario.Length > 30 ? login.Usuario.Substring(0, 27) + "..." : login.Usuario;
                    lblCandidatoTrabajador.IsVisible = true;

                    Settings.SetGeneralSettings("PoblacionTQ", "0");
                    Settings.SetGeneralSettings("PuestoTQ", "0");
                });

                MessagingCenter.Subscribe<App, string>(this, "modo", (sender, args) =>
                {
                    modo = args;
                });

                // Login result sent from App. A null result means no login happened, so the
                // startup LoginPage is left open, as the comment below notes.
                MessagingCenter.Subscribe<App, Models.Login>(this, "result", (sender, args) =>
                {
                    if (args == null)
                    {
                        MessagingCenter.Unsubscribe<MainPage>(this, "modo");
                        MessagingCenter.Unsubscribe<MainPage>(this, "result");
                        // La LoginPage del arranque sigue abierta: no se abre otra encima.
                    }
                    else
                    {
                        login = args;
                        MessagingCenter.Unsubscribe<MainPage>(this, "modo");
                        MessagingCenter.Unsubscribe<MainPage>(this, "result");

                        // Closes the modal login page that is on top of this page. The call is not
                        // awaited, so the menu rebuild below runs while the pop is still in
                        // progress.
                        Navigation.PopModalAsync();

                        CargaOtrosDatos();

                        if (login.EsTrabajador)
                        {
                            menuPageMenuCustomItemCollection = new ObservableCollection<MenuPageMenuCustomItem>(new[]
                            {
                              new MenuPageMenuCustomItem { Id = 0, Title="Ofertas de Empleo", Subtitle="Descubra nuevas oportunidades", Icon="ofertas.png", TargetType=typeof(OfertasEmpleoPage) },
                              new MenuPageMenuCustomItem { Id= 1, Title="Mis Ofertas", Subtitle="Ofertas en las que se ha inscrito", Icon="misofertas.png", TargetType=typeof(MisOfertasPage) },
                              new MenuPageMenuCustomItem { Id= 2, Title="Mis Datos", Subtitle="Datos personales", Icon="register.png", TargetType=typeof(Views.Datos.MisDatosPage) },
                              new MenuPageMenuCustomItem { Id= 3, Title="Firma", Subtitle="Firma de documentos", Icon="firma.png", TargetType=null },
                              new MenuPageMenuCustomItem { Id= 4, Title="Registro de horas", Subtitle="Partes de trabajo, fichajes...", Icon="fichaje.png", TargetType=typeof(Views.RegistroHoras.RegistroHorasPage) },
                              new MenuPageMenuCustomItem { Id= 5, Title="Mis Documentos", Subtitle="Documentos", Icon="docs.png", TargetType=typeof(Views.Documentos.DocumentosPage) },
                              new MenuPageMenuCustomItem { Id = 6, Title="Cerrar Sesión", Subtitle="Finalizar", Icon="close_session.png", TargetType=null }
                            });
                        }
                        else
                        {
                            // Non-worker menu, with the same Ids as the LoginViewModel branch so
                            // that both branches dispatch identically.
                            menuPageMenuCustomItemCollection = new ObservableCollection<MenuPageMenuCustomItem>(new[]
                            {
                              new MenuPageMenuCustomItem { Id = 0, Title="Ofertas de Empleo", Subtitle="Descubra nuevas oportunidades", Icon="ofertas.png", TargetType=typeof(OfertasEmpleoPage) },
                              new MenuPageMenuCustomItem { Id= 1, Title="Mis Ofertas", Subtitle="Ofertas en las que se ha inscrito", Icon="misofertas.png", TargetType=typeof(MisOfertasPage) },
                              new MenuPageMenuCustomItem { Id= 2, Title="Mis Datos", Subtitle="Datos personales", Icon="register.png", TargetType=typeof(Views.Datos.MisDatosPage) },
                              new MenuPageMenuCustomItem { Id = 6, Title="Cerrar Sesión", Subtitle="Finalizar", Icon="close_session.png", TargetType=null }
                            });
                        }


                        MenuItemsListView.ItemsSource = menuPageMenuCustomItemCollection;

                        MenuItemsListView.ItemSelected -= MenuItemsListView_ItemSelectedNoLogin;

                        MenuItemsListView.ItemSelected += MenuItemsListView_ItemSelected;

                        if (modo == "0")
                        {
                            // Re-sends the login under the "result" message with this page as the
                            // sender. Unlike the LoginViewModel path, this branch does not replace
                            // the detail page itself.
                            MessagingCenter.Send(this, "result", login);
                            IsPresented = false;
                            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

                            stackNotificaciones.IsVisible = true;

                            lblUsuario.Text = login.Usuario.Length > 30 ? login.Usuario.Substring(0, 27) + "..." : login.Usuario;
                            lblCandidatoTrabajador.IsVisible = true;

                            Settings.SetGeneralSettings("PoblacionTQ", "0");
                            Settings.SetGeneralSettings("PuestoTQ", "0");
                        }

                    }
                });

                MessagingCenter.Subscribe<LoginViewModel, CardDataModel>(this, "itemselected", (sender, args) =>
                {
                    itemSelected = args;
                });

                // Final message of a login that carries a selected card and its list. It builds
                // the logged-in menu and passes login, itemSelected and cardDataModel to the
                // offers page, so Activator needs a constructor that matches those three
                // arguments.
                MessagingCenter.Subscribe<LoginViewModel, ObservableCollection<CardDataModel>>(this, "carddatamodel", (sender, args) =>
                {
                    cardDataModel = args;

                    MessagingCenter.Unsubscribe<MainPage>(this, "modo");
                    MessagingCenter.Unsubscribe<MainPage>(this, "result");
                    MessagingCenter.Unsubscribe<MainPage>(this, "itemselected");
                    MessagingCenter.Unsubscribe<MainPage>(this, "carddatamodel");

                    if (login.EsTrabajador)
                    {
                        menuPageMenuCustomItemCollection = new ObservableCollection<MenuPageMenuCustomItem>(new[]
                        {
                          new MenuPageMenuCustomItem { Id = 0, Title="Ofertas de Empleo", Subtitle="Descubra nuevas oportunidades", Icon="ofertas.png", TargetType=typeof(OfertasEmpleoPage) },
                          new MenuPageMenuCustomItem { Id= 1, Title="Mis Ofertas", Subtitle="Ofertas en las que se ha inscrito", Icon="misofertas.png", TargetType=typeof(MisOfertasPage) },
                          new MenuPageMenuCustomItem { Id= 2, Title="Mis Datos", Subtitle="Datos personales", Icon="register.png", TargetType=typeof(Views.Datos.MisDatosPage) },
                          new MenuPageMenuCustomItem { Id= 3, Title="Firma", Subtitle="Firma de documentos", Icon="firma.png", TargetType=null },
                          new MenuPageMenuCustomItem { Id= 4, Title="Registro de horas", Subtitle="Partes de trabajo, fichajes...", Icon="fichaje.png", TargetType=typeof(Views.RegistroHoras.RegistroHorasPage) },
                          new MenuPageMenuCustomItem { Id= 5, Title="Mis Documentos", Subtitle="Documentos", Icon="docs.png", TargetType=typeof(Views.Documentos.DocumentosPage) },
                          new MenuPageMenuCustomItem { Id = 6, Title="Cerrar Sesión", Subtitle="Finalizar", Icon="close_session.png", TargetType=null }
                        });

                    }
                    else
                    {
                        menuPageMenuCustomItemCollection = new ObservableCollection<MenuPageMenuCustomItem>(new[]
                        {
                          new MenuPageMenuCustomItem { Id = 0, Title="Ofertas de Empleo", Subtitle="Descubra nuevas oportunidades", Icon="ofertas.png", TargetType=typeof(OfertasEmpleoPage) },
                          new MenuPageMenuCustomItem { Id= 1, Title="Mis Ofertas", Subtitle="Ofertas en las que se ha inscrito", Icon="misofertas.png", TargetType=typeof(MisOfertasPage) },
                          new MenuPageMenuCustomItem { Id= 2, Title="Mis Datos", Subtitle="Datos personales", Icon="register.png", TargetType=typeof(Views.Datos.MisDatosPage) },
                          new MenuPageMenuCustomItem { Id = 6, Title="Cerrar Sesión", Subtitle="Finalizar", Icon="close_session.png", TargetType=null }
                        });

                    }


                    MenuItemsListView.ItemsSource = menuPageMenuCustomItemCollection;

                    MenuItemsListView.ItemSelected -= MenuItemsListView_ItemSelectedNoLogin;

                    MenuItemsListView.ItemSelected += MenuItemsListView_ItemSelected;



                    // Activator.CreateInstance picks the constructor from the runtime argument
                    // types and throws MissingMethodException when none matches. The enclosing try
                    // does not wrap this callback when it runs later.
                    page = (Page)Activator.CreateInstance(typeof(OfertasEmpleoPage), login, itemSelected, cardDataModel);
                    Detail = new NavigationPage(page);
                    page.Title = "Ofertas de Empleo";

                    Settings.SetGeneralSettings("PoblacionTQ", "0");
                    Settings.SetGeneralSettings("PuestoTQ", "0");

                    IsPresented = false;

                    CargaOtrosDatos();

                    Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

                    stackNotificaciones.IsVisible = true;

                    if (login != null)
                    {
                        lblUsuario.Text = login.Usuario.Length > 30 ? login.Usuario.Substring(0, 27) + "..." : login.Usuario;
                        lblCandidatoTrabajador.IsVisible = true;
                    }
                    else
                    {
                        //No debería poder llegar nunca aquí, pues la MainPage se abre únicamente cuando el Login está ok
                        lblCandidatoTrabajador.IsVisible = false;
                    }
                });

                // Unread count from NotificacionesViewModel, sent as a string. The badge frame is
                // shown for any value except the exact text "0", so "00" or an empty string would
                // still show it.
                MessagingCenter.Subscribe<NotificacionesViewModel, string>(this, "numSMS", (sender, args) =>
                {
                    var numNotificaciones = args;

                    lblSMS.Text = numNotificaciones;

                    if (numNotificaciones != "0")
                    {
                        frameNotificaciones.IsVisible = true;
                    }
                    else
                    {
                        frameNotificaciones.IsVisible = false;
                    }

                    MessagingCenter.Unsubscribe<MainPage>(this, "numSMS");
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles a tapped notification. With an active session ("S"), it clears the menu
        /// selection so no item looks current, then sends "ios" to this page to show notifications.
        /// Otherwise it replaces the top modal page with a new LoginPage.
        /// </summary>
        public void NotificacionEniOSClickeada()
        {
            string session = Settings.GetGeneralSettings("SessionActivaTQ");
            if (session == "S")
            {
                stackNotificaciones.BackgroundColor = Xamarin.Forms.Color.FromHex("#e2e2e2");
                // Setting SelectedItem to null raises ItemSelected with a null item. Both
                // selection handlers return early on null, so this does not navigate.
                MenuItemsListView.SelectedItem = null;
                MessagingCenter.Send(this, "ios", "S");
            }
            else
            {

                // Neither navigation call is awaited, so the push starts before the pop has
                // completed.
                Navigation.PopModalAsync();
                Navigation.PushModalAsync(new LoginPage(), false);
            }
        }

        public void ActualizarNumNotificaciones()
        {
            // Builds a throwaway view model for the current login. Its LoadNumSMS reports back
            // through the "numSMS" message, which updates the badge.
            NotificacionesViewModel notificacionesViewModel = new NotificacionesViewModel(login);
            notificacionesViewModel.LoadNumSMS();
        }

        /// <summary>
        /// Refreshes header state after a login or a notification. It requests the unread count,
        /// shows or hides the avatar depending on login, and then handles a stored
        /// "NotificacionAbreiOSTQ" flag.
        /// </summary>
        private void CargaOtrosDatos()
        {
            try
            {
                NotificacionesViewModel notificacionesViewModel = new NotificacionesViewModel(login);
                notificacionesViewModel.LoadNumSMS();

                Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
                if (login != null)
                {
                    lblCandidatoTrabajador.IsVisible = true;
                    circleImageUsuario.IsVisible = true;

                    // The avatar is stored as a Base64 string in settings. An invalid string makes
                    // Convert.FromBase64String throw, which the surrounding catch absorbs, so the
                    // rest of the method is skipped.
                    if (!string.IsNullOrEmpty(Settings.GetGeneralSettings("ImagenCandidatoTQ")))
                    {
                        var byteImagenCandidato = Convert.FromBase64String(Settings.GetGeneralSettings("ImagenCandidatoTQ"));
                        // The factory builds a new MemoryStream over the same bytes each time the
                        // image source asks for one, so a stream is never read twice.
                        circleImageUsuario.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(byteImagenCandidato));
                    }
                    else
                    {
                        circleImageUsuario.Source = "registerwhite.png";
                    }
                }
                else
                {
                    lblCandidatoTrabajador.IsVisible = false;
                    circleImageUsuario.IsVisible = false;
                }

                // A missing flag is read as "N". Only the exact value "S" triggers the
                // notification path.
                string sNotifAbrirAppPorIOS = (Settings.GetGeneralSettings("NotificacionAbreiOSTQ") == null) ? "N" : Settings.GetGeneralSettings("NotificacionAbreiOSTQ");

                if (sNotifAbrirAppPorIOS == "S")
                {
                    // The flag is cleared before the call, so the notification is handled once. It
                    // also stops the call chain through "ios" and back into this method from
                    // repeating.
                    Settings.SetGeneralSettings("NotificacionAbreiOSTQ", null); //Que se ha tratado
                    NotificacionEniOSClickeada();
                }
            }
            catch (Exception)
            {
            }
        }

        private void MainPage_IsPresentedChanged(object sender, EventArgs e)
        {
            // Reacts only to the menu opening, not closing. The count refresh and the badge fade
            // run each time it opens.
            if (IsPresented)
            {
                //Cada vez que se saca el menú comprobamos si tenemos algun mensaje nuevo

                ActualizarNumNotificaciones();
                // Not awaited, so the 2-second fade runs in the background and does not delay the
                // handler.
                ActivarEfectoAsync();
            }
        }

        async Task ActivarEfectoAsync()
        {
            // Resetting opacity to 0 first makes the fade run from fully transparent to opaque
            // every time, even if an earlier fade has not finished.
            frameNotificaciones.Opacity = 0;
            await frameNotificaciones.FadeTo(1, 2000);
        }



        /// <summary>
        /// Logged-in menu navigation, dispatched on item.Id. Each branch builds the target page
        /// with the constructor arguments it expects: the login for Id 0, and login plus this page
        /// for Ids 1, 2, 4 and 5. Id 3 opens the web portal and Id 6 logs out.
        /// </summary>
        void MenuItemsListView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuPageMenuCustomItem;
            if (item == null)
                return;

            try
            {
                Page page = null;


                switch (item.Id)
                {
                    case 0:

                        // For Id 0, TargetType is OfertasEmpleoPage, so this matches the
                        // constructor that takes only a login.
                        page = (Page)Activator.CreateInstance(item.TargetType, login);
                        page.Title = item.Title;
                        Detail = new NavigationPage(page);
                        IsPresented = false;

                        break;

                    case 1:
                    case 2:
                    case 4:
                    case 5:

                        // These pages also receive this MainPage, so they can call back into it,
                        // for example RegresarAOfertas or ActualizarNumNotificaciones.
                        page = (Page)Activator.CreateInstance(item.TargetType, login, this);
                        page.Title = item.Title;
                        Detail = new NavigationPage(page);
                        IsPresented = false;

                        break;

                    // Id 3 has no TargetType. It opens the web portal in the device browser
                    // instead of a detail page.
                    case 3:

                        try
                        {
                            FuncionesGlobales funcionesGlobales = new FuncionesGlobales();

                            // The loading dialog is disposed when the using block ends, so it is
                            // only visible while the URI launch returns.
                            using (UserDialogs.Instance.Loading("Accediendo..."))
                            {
                                Device.OpenUri(new Uri(string.Format("{0}?1={1}&2={2}&3=FD", App.WebPeldeZaUrl + "/Candi/CandiLoginAuto.aspx", funcionesGlobales.Encrypt(Settings.GetGeneralSettings("UsuarioTQ")), HttpUtility.UrlEncode(Settings.GetGeneralSettings("PasswordTQ")))));
                                IsPresented = false;

                                // Clearing the selection lets the same item be tapped again,
                                // because ItemSelected does not fire for an item that is already
                                // selected.
                                MenuItemsListView.SelectedItem = null;
                            }
                        }
                        catch (Exception)
                        {
                        }

                        break;

                    // Logout clears the in-memory login, sets "SessionActivaTQ" to "N" so
                    // NotificacionEniOSClickeada takes the login path, and restores the logged-out
                    // menu, handler and plain offers page.
                    case 6:

                        login = null;

                        lblUsuario.Text = "";
                        lblCandidatoTrabajador.IsVisible = false;

                        Settings.SetGeneralSettings("SessionActivaTQ", "N");
                        Settings.SetGeneralSettings("LoginOKTQ", "S");

                        stackNotificaciones.IsVisible = false;

                        circleImageUsuario.IsVisible = false;

                        Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

                        MessagingCenter.Unsubscribe<MainPage>(this, "LoadLoginMenu");
                        MessagingCenter.Unsubscribe<MainPage>(this, "LoadOfertasEmpleo");

                        // Menú en modo no logado

                        MenuItemsListView.ItemsSource = new ObservableCollection<MenuPageMenuCustomItem>(new[]{
                         new MenuPageMenuCustomItem { Id = 0, Title="Login", Subtitle="Iniciar Sesión", Icon="loggin_session.png", TargetType=typeof(LoginPage) },
                         new MenuPageMenuCustomItem { Id= 1, Title="Ofertas de Empleo", Subtitle="Descubra nuevas oportunidades", Icon="ofertas.png", TargetType=typeof(OfertasEmpleoPage) },
                        });

                        // The handler swap mirrors the one done at login, so the two-item menu's
                        // Ids go back to being read by the logged-out handler.
                        MenuItemsListView.ItemSelected -= MenuItemsListView_ItemSelected;

                        MenuItemsListView.ItemSelected += MenuItemsListView_ItemSelectedNoLogin;

                        page = (Page)Activator.CreateInstance(typeof(OfertasEmpleoPage));

                        Detail = new NavigationPage(page);

                        IsPresented = false;

                        MenuItemsListView.SelectedItem = null;

                        break;
                }

                // Id 1 keeps the stored "PoblacionTQ" and "PuestoTQ" values. Every other item
                // resets both to "0".
                if (item.Id != 1)
                {
                    Settings.SetGeneralSettings("PoblacionTQ", "0");
                    Settings.SetGeneralSettings("PuestoTQ", "0");
                }

                // The grey highlight set when notifications are shown is cleared here, because a
                // menu item is now current.
                stackNotificaciones.BackgroundColor = Xamarin.Forms.Color.Transparent;
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Logged-out selection. The offers item (Id 1) only closes the menu, because the detail
        /// already shows offers. Any other item opens LoginPage as a modal without animation and
        /// records the launch in App.bPantallaLoginLanzada.
        /// </summary>
        void MenuItemsListView_ItemSelectedNoLogin(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuPageMenuCustomItem;
            if (item == null)
                return;

            try
            {
                if (item.Id == 1)
                {
                    IsPresented = false;
                }
                else
                {
                    Navigation.PushModalAsync(new LoginPage(), false);
                    // Cleared so the login item can be tapped again after the modal closes.
                    MenuItemsListView.SelectedItem = null;
                    IsPresented = false;

                    App.bPantallaLoginLanzada = true;
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Keeps the header consistent each time the page reappears, for example after the
                // modal login closes. It uses the same 30-character truncation as the login
                // handlers.
                if (login == null)
                {
                    lblUsuario.Text = "";
                    lblCandidatoTrabajador.IsVisible = false;
                }
                else
                {
                    lblUsuario.Text = login.Usuario.Length > 30 ? login.Usuario.Substring(0, 27) + "..." : login.Usuario;
                    lblCandidatoTrabajador.IsVisible = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Public entry point for child pages to return to the offers list. It uses the login
        /// passed in and leaves the login field unchanged.
        /// </summary>
        public void RegresarAOfertas(Models.Login login)
        {
            try
            {
                Page page = (Page)Activator.CreateInstance(typeof(OfertasEmpleoPage), login);

                page.Title = "Ofertas de Empleo";
                Detail = new NavigationPage(page);
                IsPresented = false;
                MenuItemsListView.SelectedItem = null;

                // Grey marks the notifications row. It is reset to transparent only when a
                // logged-in menu item is chosen.
                stackNotificaciones.BackgroundColor = Xamarin.Forms.Color.FromHex("#e2e2e2");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Header tap on the notifications row. It shows NotificacionesPage with false as the third
        /// argument and clears the menu selection, so no menu item appears current.
        /// </summary>
        void StackNotificacionesTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // This handler has no try block, so a constructor mismatch or exception from
            // NotificacionesPage reaches the event caller.
            Page page = (Page)Activator.CreateInstance(typeof(NotificacionesPage), login, this, false);

            Detail = new NavigationPage(page);
            page.Title = "Notificaciones";
            IsPresented = false;
            MenuItemsListView.SelectedItem = null;

            stackNotificaciones.BackgroundColor = Xamarin.Forms.Color.FromHex("#e2e2e2");
        }

        /// <summary>
        /// Each social button pulses (down to 30% opacity in 100 ms, then back up in 100 ms, 200 ms
        /// in total) before opening its page in the browser and closing the menu.
        /// </summary>
        async void imgBtnFB_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opacity is set to 1 first, so the pulse starts from full opacity even if an
                // earlier pulse was interrupted.
                imgBtnFB.Opacity = 1;

                await imgBtnFB.FadeTo(.3, 100);
                await imgBtnFB.FadeTo(1, 100);

                using (UserDialogs.Instance.Loading("Accediendo a la página de Facebook de Empresa Demo..."))
                {
                    Device.OpenUri(new Uri("https://www.facebook.com/empresademo/"));
                    IsPresented = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same 200 ms pulse and browser launch as the first social button, for a different profile
        /// page.
        /// </summary>
        async void imgBtnIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                imgBtnIn.Opacity = 1;

                await imgBtnIn.FadeTo(.3, 100);
                await imgBtnIn.FadeTo(1, 100);

                using (UserDialogs.Instance.Loading("Accediendo a la página de Linkedin de Empresa Demo..."))
                {
                    Device.OpenUri(new Uri("https://es.linkedin.com/company/empresa-demo"));
                    IsPresented = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern again. The loading dialog only lasts until Device.OpenUri returns, not
        /// until the browser finishes loading.
        /// </summary>
        async void imgBtnInsta_Clicked(object sender, EventArgs e)
        {
            try
            {
                imgBtnInsta.Opacity = 1;

                await imgBtnInsta.FadeTo(.3, 100);
                await imgBtnInsta.FadeTo(1, 100);

                using (UserDialogs.Instance.Loading("Accediendo a la página de Instagram de Empresa Demo..."))
                {
                    Device.OpenUri(new Uri("https://www.instagram.com/empresa.demo/"));
                    IsPresented = false;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
