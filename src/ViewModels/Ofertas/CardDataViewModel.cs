/*
 * Loads a list of offer cards into CardDataCollection through an IDataOfertas service and lets the
 * user sign up for an offer or withdraw from it. Each constructor picks its data source: a
 * collection passed in, a fetch by the login's code, or a fetch by a solicitud value, where -1
 * stands for a user who is not signed in. RefreshCommand repeats the fetch that matches solicitud.
 * The sign-up and withdraw methods call the service, read an "OK" status, and then mark
 * EstaApuntado on both the card passed in and its entry in the collection. IsBusy from the base
 * class makes loads and these commands return early while another one runs.
 */
using SolteNo.Helpers;
using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using SolteNo.ViewModels.Base;
using SolteNo.Views.Login;
using SolteNo.Views.Ofertas;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace SolteNo.ViewModels.Ofertas
{
    using Login = SolteNo.Models.Login;

    public class CardDataViewModel : ViewModelBase
    {
        #region Commands

        /// <summary>
        /// Each constructor binds this command to ExecuteRefreshCommand; the lambda does not await
        /// the task it gets back.
        /// </summary>
        public Command RefreshCommand { get; set; }

        #endregion

        #region Fields

        bool _isRefreshing;
        Login login;
        string _btnTexto;
        bool _btnEnabled;


        ObservableCollection<CardDataModel> _cardDataCollection;
        IDataOfertas<CardDataModel> DataOfertas;
        INavigation navigation;
        /// <summary>
        /// Only the second constructor sets selectedItem and listView, and they are read only when
        /// LoadOfertas runs with true.
        /// </summary>
        CardDataModel selectedItem;
        ListView listView;
        //Filtro
        int solicitud;

        #endregion

        #region Properties 

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }
        public string BtnTexto
        {
            get { return _btnTexto; }
            set
            {
                _btnTexto = value;
                RaisePropertyChanged(() => BtnTexto);
            }
        }

        public bool BtnEnabled
        {
            get { return _btnEnabled; }
            set
            {
                _btnEnabled = value;
                RaisePropertyChanged(() => BtnEnabled);
            }
        }

        /// <summary>
        /// The setter raises the change on every assignment, so replacing the whole collection,
        /// null included, updates any binding.
        /// </summary>
        public ObservableCollection<CardDataModel> CardDataCollection
        {
            get { return _cardDataCollection; }
            set
            {
                _cardDataCollection = value;
                RaisePropertyChanged(() => CardDataCollection);
            }
        }

        /// <summary>
        /// Auto-property with its own storage; it does not read or write the selectedItem field.
        /// </summary>
        public CardDataModel SelectedItem { get; set; }

        #endregion


        /// <summary>
        /// Uses the given collection as it is and fetches nothing; solicitud keeps its default of
        /// 0, so refresh and sign-up take the signed-in paths.
        /// </summary>
        public CardDataViewModel(INavigation nav, Login log, ObservableCollection<CardDataModel> cardDataModels)
        {
            //If there is no DependencyService get interfaces instance in IoC
            DataOfertas = DependencyService.Get<IDataOfertas<CardDataModel>>() ?? new DataOfertas();
            CardDataCollection = new ObservableCollection<CardDataModel>();

            navigation = nav;
            login = log;
            IsRefreshing = false;
            CardDataCollection = cardDataModels;

            //Binding the command to ExecuteRefreshCommand method
            RefreshCommand = new Command(async () => ExecuteRefreshCommand());
        }

        /// <summary>
        /// Fetches by the login's code and then reapplies the saved filter and opens the selected
        /// offer with sign-up requested. Passing false for bCargarAhora skips all of this.
        /// </summary>
        public CardDataViewModel(INavigation nav, Login log, ObservableCollection<CardDataModel> cardDataModels, CardDataModel itemSelected, ListView list, bool bCargarAhora = true)
        {
            //If there is no DependencyService get interfaces instance in IoC
            DataOfertas = DependencyService.Get<IDataOfertas<CardDataModel>>() ?? new DataOfertas();
            CardDataCollection = new ObservableCollection<CardDataModel>();

            navigation = nav;
            selectedItem = itemSelected;
            listView = list;
            login = log;
            IsRefreshing = false;

            // LoadOfertas is async void, so the constructor returns before the offers arrive and
            // CardDataCollection is filled later.
            if (bCargarAhora) { this.LoadOfertas(true); }

            //Binding the command to ExecuteRefreshCommand method
            RefreshCommand = new Command(async () => ExecuteRefreshCommand());
        }

        public CardDataViewModel(INavigation nav, Login log, bool bCargarAhora = true)
        {
            //If there is no DependencyService get interfaces instance in IoC
            DataOfertas = DependencyService.Get<IDataOfertas<CardDataModel>>() ?? new DataOfertas();
            IsRefreshing = false;
            CardDataCollection = new ObservableCollection<CardDataModel>();

            navigation = nav;
            login = log;

            if (bCargarAhora)
            {
                this.LoadOfertas(false);
            }

            //Binding the command to ExecuteRefreshCommand method
            RefreshCommand = new Command(async () => ExecuteRefreshCommand());
        }

        /// <summary>
        /// With no login this constructor stores soli in solicitud and loads by that value; the
        /// default -1 marks a user who is not signed in.
        /// </summary>
        public CardDataViewModel(INavigation nav, bool bCargarAhora = true, int soli = -1)
        {
            //If there is no DependencyService get interfaces instance in IoC
            DataOfertas = DependencyService.Get<IDataOfertas<CardDataModel>>() ?? new DataOfertas();
            CardDataCollection = new ObservableCollection<CardDataModel>();

            navigation = nav;
            solicitud = soli;
            IsRefreshing = false;

            if (bCargarAhora)
            {
                this.LoadOfertasAsync(solicitud);
            }

            //Binding the command to ExecuteRefreshCommand method
            RefreshCommand = new Command(async () => ExecuteRefreshCommand());
        }

        /// <summary>
        /// Fetches the offers for login.Codigo and replaces CardDataCollection with the result.
        /// Callers cannot await an async void method, and any exception is swallowed, so on failure
        /// the collection stays null.
        /// </summary>
        public async void LoadOfertas(bool bProvieneDeNoLogin = false)
        {
            // IsBusy is set to true only while a sign-up runs.
            if (IsBusy) { return; }

            try
            {
                IsRefreshing = true;

                // Setting null first raises a change that clears the bound list before the new
                // results arrive.
                CardDataCollection = null;
                CardDataCollection = await DataOfertas.GetOfertasAsync(login.Codigo);

                // Only the second constructor passes true: the saved filter is reapplied to the
                // fresh list, and then the detail page for selectedItem opens with sign-up
                // requested.
                if (bProvieneDeNoLogin)
                {
                    ComprobarFiltradoAnterior(CardDataCollection);

                    GoToDetalle(navigation, selectedItem, login, CardDataCollection, listView, true);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clears both flags whether the fetch succeeded or threw.
                IsBusy = false;
                IsRefreshing = false;
            }

        }

        /// <summary>
        /// Reapplies a saved filter to listView. The settings PuestoTQ and PoblacionTQ hold list
        /// positions as text, and "0" means no filter. The lists rebuilt here turn each position
        /// back into a title or town.
        /// </summary>
        public void ComprobarFiltradoAnterior(ObservableCollection<CardDataModel> cardDataCollection)
        {
            try
            {
                if (Settings.GetGeneralSettings("PoblacionTQ") != "0" || Settings.GetGeneralSettings("PuestoTQ") != "0")
                {
                    ObservableCollection<string> listaTitulo = new ObservableCollection<string>();
                    ObservableCollection<string> listaPoblacion = new ObservableCollection<string>();

                    // Collects each distinct Titulo and Poblacion once, comparing with ==.
                    foreach (CardDataModel item in cardDataCollection)
                    {
                        if (!listaTitulo.Any(p => p == item.Titulo)) { listaTitulo.Add(item.Titulo); }
                        if (!listaPoblacion.Any(p => p == item.Poblacion)) { listaPoblacion.Add(item.Poblacion); }
                    }

                    // Sorting and then inserting "Sin Especificar" at 0 shifts every real value up
                    // one. For titles B, A, B the list becomes Sin Especificar, A, B, so a stored
                    // PuestoTQ of "2" selects B.
                    List<string> listPuestos = listaTitulo.OrderBy(p => p.ToString()).ToList();
                    List<string> listPoblaciones = listaPoblacion.OrderBy(p => p.ToString()).ToList();

                    //Inserto los datos vacios en la primera posición para "Limpiar filtro"
                    listPuestos.Insert(0, "Sin Especificar");
                    listPoblaciones.Insert(0, "Sin Especificar");

                    // The list shows the filtered offers, as FilterOfertasPage leaves it; the
                    // collection itself stays whole.
                    if (Settings.GetGeneralSettings("PuestoTQ") == "0" && Settings.GetGeneralSettings("PoblacionTQ") != "0")
                    {
                        // Only the town filter is set, so offers match on Poblacion alone. The
                        // Where result is lazy, so the lookup runs when the ListView enumerates
                        // it.
                        listView.ItemsSource = cardDataCollection.Where(x => x.Poblacion.Equals(listPoblaciones[int.Parse(Settings.GetGeneralSettings("PoblacionTQ"))]));
                    }
                    else if (Settings.GetGeneralSettings("PoblacionTQ") == "0" && Settings.GetGeneralSettings("PuestoTQ") != "0")
                    {
                        listView.ItemsSource = cardDataCollection.Where(x => x.Titulo.Equals(listPuestos[int.Parse(Settings.GetGeneralSettings("PuestoTQ"))]));
                    }
                    else
                    {
                        // Reached when both settings differ from "0"; an offer must match the
                        // title and the town.
                        listView.ItemsSource = cardDataCollection.Where(x => x.Titulo.Equals(listPuestos[int.Parse(Settings.GetGeneralSettings("PuestoTQ"))]) && x.Poblacion.Equals(listPoblaciones[int.Parse(Settings.GetGeneralSettings("PoblacionTQ"))]));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pushes a CardViewOferta page for the chosen card onto the navigation stack and does not
        /// await it. The page gets the collection and list, and bInscribirse asks it to sign up.
        /// </summary>
        public void GoToDetalle(INavigation navigation, CardDataModel cardDataModelSelected, Login log, ObservableCollection<CardDataModel> cardDataModels, ListView myListView, Boolean bInscribirse = false)
        {
            navigation.PushAsync(new CardViewOferta(cardDataModelSelected, login, cardDataModels, myListView, bInscribirse));
        }

        /// <summary>
        /// Repeats the fetch that fits how the view model was built, unless another operation holds
        /// IsBusy.
        /// </summary>
        async Task ExecuteRefreshCommand()
        {
            if (IsBusy) { return; }

            try
            {
                // -1 means no login, so it fetches by solicitud. Any other value fetches by
                // login.Codigo. Neither load is awaited, so the finally block runs as soon as they
                // start.
                if (solicitud == -1)
                {
                    this.LoadOfertasAsync(solicitud);
                }
                else
                {
                    this.LoadOfertas();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
                OnPropertyChanged("IsBusy");
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Signs the current user up for the offer and returns true only when the service answers
        /// OK. Every other outcome returns false: busy, not signed in, already applied, unverified
        /// email, a failed answer, or an exception.
        /// </summary>
        public async Task<bool> ExecuteInscribirseCommand(CardDataModel itemSelected)
        {
            bool bInscribirse = false;

            if (IsBusy) { return bInscribirse; }
            // Holding IsBusy makes loads, refreshes and the other command return early until the
            // finally block clears it.
            IsBusy = true;

            try
            {
                // solicitud -1 marks a user who is not signed in; the login page is pushed modally
                // with this offer, so signing in opens it and signs up, and the method returns false.
                if (solicitud == -1)
                {
                    await navigation.PushModalAsync(new LoginPage(itemSelected, CardDataCollection));
                    return bInscribirse;
                }

                // Already applied offers return false without a call.
                if (itemSelected.EstaApuntado) { return bInscribirse; }

                if (login.EmailVerificado == true)
                {
                    //LLAMADA WEB SERVICE AL INSCRIBIRSE...
                    string strResultado = await DataOfertas.GetInscripcionAsync(itemSelected.Empresa, itemSelected.Centro, itemSelected.Oferta, login.Codigo);

                    // The answer is a ';'-separated string whose first field is the status. "OK;x"
                    // counts as success; any other first field leaves the card unchanged.
                    if (strResultado.Split(';')[0].Equals("OK"))
                    {
                        itemSelected.EstaApuntado = true;
                        // The card passed in may be a different object from the one in the
                        // collection, so both are flagged. First throws if no entry has the same
                        // Id, and the catch then returns false.
                        CardDataCollection.First(x => x.Id == itemSelected.Id).EstaApuntado = true;
                        // Signals that CardDataCollection changed so bindings reread it after an
                        // item flag changed in place.
                        OnPropertyChanged("CardDataCollection");
                        bInscribirse = true;
                    }
                }
                else
                {
                    // Shows a red toast at the top for 3000 ms, and the method returns false.
                    var toast = new ToastConfig("Es necesario que verifique su email, para que pueda inscribirse en las distintas ofertas...");
                    toast.SetDuration(3000);
                    toast.Position = ToastPosition.Top;
                    toast.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toast);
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

            return bInscribirse;
        }

        /// <summary>
        /// Withdraws the user from an offer they joined and returns true only on an OK answer. Like
        /// sign-up, it returns false when busy, not signed in, not joined, unverified, failed or on
        /// an exception.
        /// </summary>
        public async Task<bool> ExecuteDesinscribirseCommand(CardDataModel itemSelected)
        {
            bool bDesinscribirse = false;

            if (IsBusy) { return bDesinscribirse; }

            try
            {
                if (solicitud == -1)
                {
                    // Unlike sign-up, this login page gets no offer or collection, so nothing runs
                    // after sign-in.
                    await navigation.PushModalAsync(new LoginPage());
                    return bDesinscribirse;
                }
                if (!itemSelected.EstaApuntado) { return bDesinscribirse; }

                if (login.EmailVerificado == true)
                {
                    //LLAMADA WEB SERVICE AL DESINSCRIBIRSE...
                    string strResultado = await DataOfertas.GetDesinscripcionAsync(itemSelected.Empresa, itemSelected.Centro, itemSelected.Oferta, login.Codigo);

                    // On success the matching entry in CardDataCollection is updated too, as when
                    // signing up.
                    if (strResultado.Split(';')[0].Equals("OK"))
                    {
                        itemSelected.EstaApuntado = false;
                        CardDataCollection.First(x => x.Id == itemSelected.Id).EstaApuntado = false;
                        bDesinscribirse = true;
                    }
                }
                else
                {
                    var toast = new ToastConfig("Es necesario que verifique su email, para que pueda desinscribirse en las distintas ofertas...");
                    toast.SetDuration(3000);
                    toast.Position = ToastPosition.Top;
                    toast.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toast);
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

            return bDesinscribirse;
        }

        /// <summary>
        /// The parameter hides the solicitud field; the fetch uses the value passed in, which
        /// callers take from that field. Like LoadOfertas, it swallows failures and leaves the
        /// collection null.
        /// </summary>
        public async void LoadOfertasAsync(long solicitud)
        {
            if (IsBusy) { return; }

            try
            {
                IsRefreshing = true;

                CardDataCollection = null;
                // Fetches by the given value instead of a login code, so this works with no login
                // set.
                CardDataCollection = await DataOfertas.GetOfertasAsync(solicitud);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }

        }

    }
}
