/*
 * Lists the offers the logged-in user is signed up for and lets them withdraw from one. The
 * constructor resolves IDataOfertas (DependencyService, else DataOfertas), starts with an empty
 * collection and the non-empty flag set, then starts LoadMisOfertas without awaiting it.
 * RefreshCommand calls the same loader. Loading swaps CardDataCollection for the service result
 * and sets IsListEmpty and IsListNotEmpty as opposites. ExecuteDesInscribirseCommand takes the
 * chosen item and returns whether the withdrawal succeeded; it only clears the item's flag and
 * does not remove it from CardDataCollection.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using SolteNo.ViewModels.Base;
using Xamarin.Forms;

namespace SolteNo.ViewModels.Ofertas
{
    using Login = SolteNo.Models.Login;

    public class MisOfertasViewModel : ViewModelBase
    {
        Login Login;

        bool _isRefreshing = false;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                this.RaisePropertyChanged(() => IsRefreshing);
            }
        }

        /// <summary>
        /// Every assignment in this class sets IsListEmpty and IsListNotEmpty together as
        /// opposites, although each setter stands alone.
        /// </summary>
        bool _isListEmpty;
        public bool IsListEmpty
        {
            get { return _isListEmpty; }
            set
            {
                _isListEmpty = value;
                this.RaisePropertyChanged(() => IsListEmpty);
            }
        }

        bool _isListNotEmpty;
        public bool IsListNotEmpty
        {
            get { return _isListNotEmpty; }
            set
            {
                _isListNotEmpty = value;
                this.RaisePropertyChanged(() => IsListNotEmpty);
            }
        }

        INavigation Navigation;

        IDataOfertas<CardDataModel> DataOfertas;

        public CardDataModel SelectedItem { get; set; }
        ObservableCollection<CardDataModel> _cardDataCollection;
        public ObservableCollection<CardDataModel> CardDataCollection
        {
            get { return _cardDataCollection; }
            set
            {
                _cardDataCollection = value;
                this.RaisePropertyChanged(() => CardDataCollection);
            }
        }

        public Command RefreshCommand { get; set; }


        public MisOfertasViewModel(INavigation nav, Login login)
        {
            Login = login;
            Navigation = nav;
            // The list state is shown before the first load finishes.
            IsListEmpty = false;
            IsListNotEmpty = true;

            DataOfertas = DependencyService.Get<IDataOfertas<CardDataModel>>() ?? new DataOfertas();
            RefreshCommand = new Command(async () => ExecuteRefreshCommand());
            CardDataCollection = new ObservableCollection<CardDataModel>();
            LoadMisOfertas();
        }

        public async void LoadMisOfertas()
        {
            if (IsBusy)
                return;
            try
            {
                // IsRefreshing stays true until the finally block, so the view shows a refresh
                // state for the whole call.
                IsRefreshing = true;
                // Nulling the collection first raises a change with no list, so bound views clear
                // before the new collection is assigned. If the service call then throws,
                // CardDataCollection stays null and both flags keep their earlier values.
                CardDataCollection = null;
                // A null reply from the service counts as an empty list.
                CardDataCollection = await DataOfertas.GetMisOfertasAsync(this.Login.Codigo) ?? new ObservableCollection<CardDataModel>();
                // Example: a reply with 0 items sets IsListEmpty true and IsListNotEmpty false; a
                // reply with 3 items sets the reverse.
                if (CardDataCollection.Count > 0)
                {
                    IsListEmpty = false;
                    IsListNotEmpty = true;
                }
                else
                {
                    IsListEmpty = true;
                    IsListNotEmpty = false;
                }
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

        /// <summary>
        /// LoadMisOfertas is async void. This call returns once the loader reaches its first await,
        /// the catch here never sees the loader's exceptions, and the finally runs at that point.
        /// </summary>
        private async Task ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;
            try
            {
                LoadMisOfertas();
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
        /// Returns false when busy, when the item is not signed up, when the email is unverified,
        /// when the reply's first ';' field is not "OK", or when anything throws.
        /// </summary>
        public async Task<bool> ExecuteDesInscribirseCommand(CardDataModel itemSelected)
        {
            bool bDesapuntado = false;
            if (IsBusy)
                return bDesapuntado;

            try
            {

                // A null itemSelected throws NullReferenceException into the empty catch, and the
                // method returns false.
                if (itemSelected.EstaApuntado)
                {
                    if (Login.EmailVerificado)
                    {
                        string Respuesta = await DataOfertas.GetDesinscripcionAsync(itemSelected.Empresa, itemSelected.Centro, itemSelected.Oferta, Login.Codigo);

                        // Same rule as for sign-up: only the field before the first ';' is
                        // compared with "OK".
                        if (Respuesta.Split(';')[0].Equals("OK"))
                        {
                            // Only the item's flag changes; removing the item from the displayed
                            // list is left to the caller, which receives true.
                            itemSelected.EstaApuntado = false;
                            bDesapuntado = true;
                        }
                    }
                    else
                    {
                        // Shown for 3000 ms at the bottom on a red background, and the method
                        // returns false.
                        var toastConfig = new ToastConfig("Es necesario que verifique su email, para que pueda desapuntarse de esta oferta...");
                        toastConfig.SetDuration(3000);
                        toastConfig.Position = ToastPosition.Bottom;
                        toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                        Acr.UserDialogs.UserDialogs.Instance.Toast(toastConfig);
                    }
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
            return bDesapuntado;
        }


    }

}
