/*
 * Backs the detail view of one job-offer card: it geocodes the card's Poblacion into map pins and
 * signs the user up for the offer. Each constructor starts GetDireccion without awaiting it and
 * takes IDataOfertas from DependencyService, falling back to DataOfertas. With a Login present, a
 * successful sign-up flags the card and its entry in the shared CardDataCollection, then reassigns
 * the ListView's ItemsSource using filters chosen from Settings. Without a Login, the command pops
 * to the root page and publishes the card and the collection through MessagingCenter. IsBusy from
 * ViewModelBase keeps sign-ups from overlapping.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolteNo.Helpers;
using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using SolteNo.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace SolteNo.ViewModels.Ofertas
{
    using Login = SolteNo.Models.Login;

    public class CardViewOfertaViewModel : ViewModelBase
    {

        private CardDataModel _cardDataModel;
        public CardDataModel CardDataModel
        {
            get { return _cardDataModel; }
            set
            {
                _cardDataModel = value;
                this.RaisePropertyChanged(() => CardDataModel);
            }
        }

        /// <summary>
        /// Auto-property with no change notification in its setter, which is why GetDireccion
        /// raises the change itself.
        /// </summary>
        public Position MyPosition
        {
            get;
            set;
        }

        public Command InscribirmeCommand { get; set; }
        public ObservableCollection<Pin> PinCollection { get; set; } = new ObservableCollection<Pin>();

        ObservableCollection<CardDataModel> CardDataCollection;
        Login Login;
        ListView listView;
        INavigation navigation;
        public CardViewOfertaViewModel(CardDataModel cardData, Login login, ObservableCollection<CardDataModel> cardDataCollection, ListView list, bool bInscribirse, INavigation nav)
        {
            CardDataCollection = cardDataCollection;
            // CardDataModel becomes the collection's own instance with the same Id, not cardData,
            // so flag changes show through the list's items. First throws
            // InvalidOperationException when no entry has that Id.
            CardDataModel = CardDataCollection.First(x => x.Id.Equals(cardData.Id));
            this.Login = login;
            OnPropertyChanged(nameof(CardDataCollection));
            listView = list;
            navigation = nav;
            GetDireccion(CardDataModel.Poblacion);

            DataOfertas = DependencyService.Get<IDataOfertas<CardDataModel>>() ?? new DataOfertas();

            // Command(Action) discards the returned Task; ExecuteInscribirmeCommand swallows its
            // own exceptions.
            InscribirmeCommand = new Command(() => ExecuteInscribirmeCommand());
            // When bInscribirse is true the sign-up starts at once; it is not awaited, so the
            // constructor returns before the reply.
            if (bInscribirse)
            {
                ExecuteInscribirmeCommand();
            }
        }
        /// <summary>
        /// Login stays null here, so InscribirmeCommand takes the pop-to-root-and-message path
        /// instead of calling the service.
        /// </summary>
        public CardViewOfertaViewModel(CardDataModel cardData, INavigation nav, ObservableCollection<CardDataModel> cardDataCollection, ListView list)
        {
            CardDataModel = cardData;
            navigation = nav;
            Login = null;
            CardDataCollection = cardDataCollection;
            listView = list;
            GetDireccion(CardDataModel.Poblacion);


            DataOfertas = DependencyService.Get<IDataOfertas<CardDataModel>>() ?? new DataOfertas();
            InscribirmeCommand = new Command(() => ExecuteInscribirmeCommand());
        }
        /// <summary>
        /// CardDataCollection and listView stay null with this constructor.
        /// </summary>
        public CardViewOfertaViewModel(CardDataModel cardData, Login login, INavigation navigation)
        {
            CardDataModel = cardData;
            this.Login = login;
            this.navigation = navigation;
            GetDireccion(CardDataModel.Poblacion);

            DataOfertas = DependencyService.Get<IDataOfertas<CardDataModel>>() ?? new DataOfertas();

            InscribirmeCommand = new Command(() => ExecuteInscribirmeCommand());
        }
        IDataOfertas<CardDataModel> DataOfertas;

        /// <summary>
        /// IsBusy stops a second tap while a sign-up is in progress.
        /// </summary>
        private async Task ExecuteInscribirmeCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {
                // A null Login means the user is not signed in; that case goes to the else branch
                // further down.
                if (Login != null)
                {
                    // If the card is already signed up, nothing happens and no message is shown.
                    if (!CardDataModel.EstaApuntado)
                    {
                        if (Login.EmailVerificado)
                        {
                            string Respuesta = await DataOfertas.GetInscripcionAsync(CardDataModel.Empresa, CardDataModel.Centro, CardDataModel.Oferta, Login.Codigo);

                            // The reply is split on ';' and only the first field is checked, so
                            // "OK;..." succeeds. Any other reply leaves the card unchanged with no
                            // message, and a null reply throws into the empty catch.
                            if (Respuesta.Split(';')[0].Equals("OK"))
                            {
                                CardDataModel.EstaApuntado = true;

                                // The CardDataModel reference does not change, so the change is
                                // raised explicitly for bindings on the card.
                                RaisePropertyChanged(() => CardDataModel);
                                
                                // With the first constructor this is the same instance as
                                // CardDataModel; the lookup flags the collection entry in either
                                // case and throws if the Id is missing.
                                CardDataCollection.First(x => x.Id.Equals(CardDataModel.Id)).EstaApuntado = true;
                                listView.ItemsSource = listView.ItemsSource;

                                // A setting that is missing defaults to "0". A value that is not
                                // an integer makes int.Parse throw into the empty catch; by then
                                // the sign-up is already recorded but the list is not filtered.
                                string PoblacionTQ = Settings.GetGeneralSettings("PoblacionTQ") != null ? Settings.GetGeneralSettings("PoblacionTQ") : "0";
                                string PuestoTQ = Settings.GetGeneralSettings("PuestoTQ") != null ? Settings.GetGeneralSettings("PuestoTQ") : "0";

                                // The filter compares against the signed-up card's values, not the
                                // stored setting values. Example: PuestoTQ "0" with PoblacionTQ
                                // "3" shows only cards with this card's Poblacion; when both are
                                // nonzero, a card must match both Titulo and Poblacion.
                                if (int.Parse(PuestoTQ) == 0 && int.Parse(PoblacionTQ) == 0)
                                {
                                    // Where is lazy, so the ListView enumerates the live
                                    // collection each time it reads ItemsSource.
                                    listView.ItemsSource = CardDataCollection.Where(x => x.Titulo != null);
                                }
                                else if (int.Parse(PuestoTQ) == 0 && int.Parse(PoblacionTQ) != 0)
                                {
                                    listView.ItemsSource = CardDataCollection.Where(x => x.Poblacion.Equals(CardDataModel.Poblacion));
                                }
                                else if (int.Parse(PoblacionTQ) == 0 && int.Parse(PuestoTQ) != 0)
                                {
                                    listView.ItemsSource = CardDataCollection.Where(x => x.Titulo.Equals(CardDataModel.Titulo));
                                }
                                else
                                {
                                    listView.ItemsSource = CardDataCollection.Where(x => x.Titulo.Equals(CardDataModel.Titulo) && x.Poblacion.Equals(CardDataModel.Poblacion));
                                }
                            }
                        }
                        else
                        {
                            // Shown for 3000 ms at the bottom on a red background; the sign-up is
                            // not attempted.
                            var toastConfig = new ToastConfig("Es necesario que verifique su email, para que pueda inscribirse en las distintas ofertas...");
                            toastConfig.SetDuration(3000);
                            toastConfig.Position = ToastPosition.Bottom;
                            toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));

                            Acr.UserDialogs.UserDialogs.Instance.Toast(toastConfig);
                        }
                    }
                }
                else
                {
                    // Pops first and then sends. Subscribers must listen with sender type
                    // CardViewOfertaViewModel for the messages "CardDataModel" and
                    // "CardDataCollection".
                    await navigation.PopToRootAsync();
                    MessagingCenter.Send(this, "CardDataModel", CardDataModel);
                    MessagingCenter.Send(this, "CardDataCollection", CardDataCollection);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        /// <summary>
        /// Declared async void, so callers cannot await it. Every position returned overwrites
        /// MyPosition, leaving the last one, and each adds a pin labelled with the card's Poblacion
        /// rather than addr. If geocoding fails, the exception is swallowed and no pins are added.
        /// </summary>
        public async void GetDireccion(string addr)
        {
            try
            {
                var locations = await new Geocoder().GetPositionsForAddressAsync(addr);
                foreach (var position in locations)
                {
                    MyPosition = position;
                    OnPropertyChanged(nameof(MyPosition));

                    Pin pin = new Pin { Type = PinType.Place, Position = position, Label = CardDataModel.Poblacion, Address = CardDataModel.Poblacion };
                    PinCollection.Add(pin);
                    OnPropertyChanged(nameof(PinCollection));
                }

            }
            catch (Exception)
            {
            }
        }

    }
}
