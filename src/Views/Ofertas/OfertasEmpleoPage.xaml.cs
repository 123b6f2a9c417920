/*
 * Shows a list of job offers in one of three modes, chosen by which constructor builds the page:
 * anonymous, logged in, or logged in and arriving from one offer's "want to see this offer"
 * action. The list is loaded on first appearance while the bound collection is empty. The
 * parameterless constructor opens a login modal and listens on MessagingCenter for the login
 * result and for offer data. When a Login arrives it swaps the binding context. Taps, sign-up,
 * search and filter act on viewModel's collection, or on noLoginViewModel when viewModel is null,
 * and leaving by the back button takes two presses within about three seconds.
 */
namespace SolteNo.Views.Ofertas
{
    using Acr.UserDialogs;
    using SolteNo.Helpers;
    using SolteNo.Models;
    using SolteNo.Models.CustomModels;
    using SolteNo.ViewModels.Login;
    using SolteNo.ViewModels.Ofertas;
    using SolteNo.Views.Login;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfertasEmpleoPage : ContentPage
    {
        /// <summary>
        /// Bound view model for the page; the "result" message replaces it, so every handler reads
        /// the field at call time rather than keeping a copy.
        /// </summary>
        private CardDataViewModel viewModel;
        private CardDataModel cardDataModelSelected;
        private NoLoginViewModel noLoginViewModel;
        private Login login;
        /// <summary>
        /// Flipped on each back press; true means the next press lets the page close.
        /// CierrateSesamo sets it back to true after three seconds.
        /// </summary>
        bool bNoCierres = true;
        /// <summary>
        /// Holds the last offer received through the "CardDataModel" message; if none has arrived
        /// yet, the "CardDataCollection" handler passes null to LoginPage.
        /// </summary>
        private CardDataModel CardDataModel;
        static bool bHaPasado;

        // 0-> No estoy logueado. 1-> Estoy logueado. 2-> Estoy logueado y viene de la detalle quiero ver x oferta.
        int iModoOfertas;

        public OfertasEmpleoPage(Login log)
        {
            InitializeComponent();

            try
            {
                this.BindingContext = viewModel = new CardDataViewModel(this.Navigation, log, true);
                iModoOfertas = 1;  // Estoy logueado con las preferencias actualizadas.
                login = log;
            }
            catch (Exception)
            {
            }
        }

        public OfertasEmpleoPage()
        {
            InitializeComponent();

            try
            {
                // The login modal is pushed without awaiting, so construction goes on and the page
                // loads every offer (-1) underneath it.
                Navigation.PushModalAsync(new LoginPage());

                this.BindingContext = viewModel = new CardDataViewModel(this.Navigation, false, -1);
                iModoOfertas = 0; // No estoy logueado. Me cargo todas las ofertas.

                // A null Login from MainPage reopens the login modal. A non-null one switches to
                // mode 1 and binds a fresh view model, which OnAppearing loads only if its
                // collection is non-null and empty.
                MessagingCenter.Subscribe<MainPage, Login>(this, "result", (sender, args) =>
                {
                    if (args == null)
                    {
                        Navigation.PushModalAsync(new LoginPage());
                        return;
                    }

                    iModoOfertas = 1;  // Estoy logueado con las preferencias actualizadas.

                    login = args;

                    viewModel = new CardDataViewModel(this.Navigation, login, true);
                    this.BindingContext = viewModel;
                });

                MessagingCenter.Subscribe<CardViewOfertaViewModel, CardDataModel>(this, "CardDataModel",
                (CardViewOfertaViewModel sender, CardDataModel args) =>
                {
                    CardDataModel = args;
                });

                // Combines the stored offer with the received list to open login carrying both.
                MessagingCenter.Subscribe<CardViewOfertaViewModel, ObservableCollection<CardDataModel>>(this, "CardDataCollection",
                (CardViewOfertaViewModel sender, ObservableCollection<CardDataModel> args) =>
                {
                    this.Navigation.PushModalAsync(new LoginPage(CardDataModel, args), false);
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mode 2 gives the view model the list view and the chosen offer, then sets the filter
        /// icon from the saved filter settings.
        /// </summary>
        public OfertasEmpleoPage(Login log, CardDataModel itemSelected, ObservableCollection<CardDataModel> cardDatas)
        {
            InitializeComponent();

            try
            {
                // Aquí entro cuando desde ofertas de empleo se me dispara "QUIERO VER ESTA OFERTA"
                this.BindingContext = viewModel = new CardDataViewModel(this.Navigation, log, cardDatas, itemSelected, myListView, false);
                iModoOfertas = 2;  // Estoy logueado y vengo directamente de la detalle quiero ver x oferta.
                login = log;
                cardDataModelSelected = itemSelected;

                ComprobarFiltradoAnterior();
            }
            catch (Exception)
            {
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loading only when the collection exists and is empty keeps a filled list from
            // reloading when the page reappears after a pushed page is popped. Mode 0 calls
            // LoadOfertasAsync(-1L), mode 1 LoadOfertas(false), mode 2 LoadOfertas(true); none of
            // these calls is awaited.
            if (viewModel != null && viewModel.CardDataCollection != null && viewModel.CardDataCollection.Count == 0)
            {
                // Cuando no estoy logueado.
                if (iModoOfertas == 0)
                  viewModel.LoadOfertasAsync(-1L);
                else // Cuando estoy logueado.
                {
                    if (iModoOfertas == 1)
                        viewModel.LoadOfertas(false);
                    else
                    {
                        if (iModoOfertas == 2)
                            viewModel.LoadOfertas(true);
                    }
                }
            }
        }

        private void ComprobarFiltradoAnterior()
        {
            try
            {
                // The icon reads filter_off only when both settings equal "0"; for example,
                // PoblacionTQ "0" with PuestoTQ "3" gives filter_on.
                if (Settings.GetGeneralSettings("PoblacionTQ") == "0" && Settings.GetGeneralSettings("PuestoTQ") == "0")
                    toolbarItemFiltros.Icon = "filter_off";
                else
                    toolbarItemFiltros.Icon = "filter_on";
            }
            catch (Exception)
            {
            }
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end of this handler raises the event again with null,
            // and this return ends that second call.
            if (e.SelectedItem == null)
            {
                return;
            }

            try
            {
                if (viewModel != null)
                {
                    viewModel.SelectedItem = (CardDataModel)e.SelectedItem;

                    this.Navigation.PushAsync(new CardViewOferta(viewModel.SelectedItem, login, viewModel.CardDataCollection, (ListView)sender, false));
                }
                else
                {
                    noLoginViewModel.SelectedItem = (CardDataModel)e.SelectedItem;
                    noLoginViewModel.CardDataCollection = (ObservableCollection<CardDataModel>)myListView.ItemsSource;

                    this.Navigation.PushAsync(new CardViewOferta(noLoginViewModel.SelectedItem, this.Navigation, noLoginViewModel.CardDataCollection, (ListView)sender));
                }

                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception)
            {
            }
        }

        private async void BtnInscribirme_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                CardDataModel currentOferta = (CardDataModel)btn.CommandParameter;

                if (viewModel != null)
                {
                    // Acts only while the button text is INSCRIBIRME, compared in upper case. On
                    // success it changes to INSCRITO and is disabled, so the same offer cannot be
                    // submitted twice from this button.
                    if (btn.Text.ToUpper() == "INSCRIBIRME")
                    {
                        if (await viewModel.ExecuteInscribirseCommand(currentOferta))
                        {
                            btn.Text = "INSCRITO";
                            btn.IsEnabled = false;
                        }
                    }
                }
                else
                    await this.Navigation.PushModalAsync(new LoginPage(currentOferta, noLoginViewModel.CardDataCollection), false);
            }
            catch (Exception)
            {
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty text restores the full collection. Otherwise rows are kept whose Titulo or
                // Poblacion contains the text, case-sensitively; for example, "Mad" keeps
                // Poblacion "Madrid" but not "madrid". An exception inside the query is caught and
                // leaves the previous ItemsSource in place.
                if (string.IsNullOrEmpty(e.NewTextValue))
                    myListView.ItemsSource = viewModel.CardDataCollection;
                else
                {
                    myListView.ItemsSource = viewModel.CardDataCollection.Where(x => x.Titulo.StartsWith(e.NewTextValue) ||
                         x.Titulo.Contains(e.NewTextValue) ||
                         x.Poblacion.StartsWith(e.NewTextValue) ||
                         x.Poblacion.Contains(e.NewTextValue));
                }
            }
            catch (Exception)
            {
            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (viewModel != null)
                {
                    // The filter page opens only when there are offers. It gets the toolbar item,
                    // list view and empty-list label so it can update them directly.
                    if (viewModel.CardDataCollection != null && viewModel.CardDataCollection.Count > 0)
                        this.Navigation.PushAsync(new FilterOfertasPage(viewModel.CardDataCollection, toolbarItemFiltros, myListView, lblVacia));
                }
                else
                {
                    if (noLoginViewModel.CardDataCollection != null && noLoginViewModel.CardDataCollection.Count > 0)
                        this.Navigation.PushAsync(new FilterOfertasPage(noLoginViewModel.CardDataCollection, toolbarItemFiltros, myListView, lblVacia));
                }
            }
            catch (Exception)
            {
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Trace: the flag starts true. The first press makes it false, shows the toast, starts
            // the timer and returns true to keep the page. A second press within three seconds
            // makes it true and lets the base class close the page.
            bNoCierres = !bNoCierres;

            if (bNoCierres)
                return base.OnBackButtonPressed();
            else
            {
                // Do something else on Back button press
                var toastConfig = new Acr.UserDialogs.ToastConfig("Pulse una vez más para salir...");
                toastConfig.SetDuration(3000);
                toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(0, 83, 109));

                // Started before the toast, so the three-second window begins with the first
                // press.
                CierrateSesamo();

                UserDialogs.Instance.Toast(toastConfig);

                return true;
            }
        }

        /// <summary>
        /// The three-second wait runs on a pool thread and the caller never waits for it.
        /// </summary>
        private void CierrateSesamo()
        {
            try
            {
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(3000);

                    // Written from the pool thread; once true again, the next press counts as a
                    // first press and shows the toast anew.
                    bNoCierres = true;
                });
            }
            catch (Exception)
            {
            }
        }

        private void myListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Any row appearing ends the refresh spinner on the list and on whichever view model
            // exists.
            myListView.IsRefreshing = false;

            // Pull-to-refresh is turned off and straight back on, so it ends up enabled after each
            // row appears.
            myListView.IsPullToRefreshEnabled = false;
            myListView.IsPullToRefreshEnabled = true;

            if (viewModel != null)
                viewModel.IsRefreshing = false;

            if (noLoginViewModel != null)
                noLoginViewModel.IsRefreshing = false;
        }
    }
}
