/*
 * Loads and toggles whether the user in the given Login receives notifications, using an
 * IDataNotificaciones service that is taken from DependencyService or else built as
 * DataNotificaciones. The constructor stores the login and navigation, wires CheckedCommand and
 * starts the status load without awaiting it. Both the load and the toggle compare the service's
 * string reply with "KO". On "KO" they set ErrorSMS and invoke DisplayEstadoPrompt, and on any
 * other reply they invoke DisplayOKEstadoPrompt. Both actions are invoked without a null check, so
 * the view must assign them before a reply arrives.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolteNo.Models;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using SolteNo.ViewModels.Base;
using Xamarin.Forms;

namespace SolteNo.ViewModels.Notificaciones
{
    using Login = SolteNo.Models.Login;

    public class ConfiguracionViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies Empresa and Codigo to every service call; Codigo goes through ToString and
        /// int.Parse, so it must format as an integer or the call throws into the empty catch.
        /// </summary>
        Login login;
        IDataNotificaciones<Login> DataNotificaciones;
        public string ErrorSMS { get; set; }


        bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                this.RaisePropertyChanged(() => IsChecked);
            }
        }

        INavigation navigation;

        public Command CheckedCommand { get; set; }

        /// <summary>
        /// Invoked after ErrorSMS has been set on a "KO" reply; DisplayOKEstadoPrompt is invoked
        /// for any other reply.
        /// </summary>
        public Action DisplayEstadoPrompt;
        public Action DisplayOKEstadoPrompt;

        /// <summary>
        /// Leaves login, the service and CheckedCommand null.
        /// </summary>
        public ConfiguracionViewModel()
        {

        }

        public ConfiguracionViewModel(Login login, INavigation navigation)
        {
            this.login = login;
            this.navigation = navigation;

            DataNotificaciones = DependencyService.Get<IDataNotificaciones<Login>>() ?? new DataNotificaciones();

            // The lambda starts ExecuteCheckedCommand without awaiting its Task; that method
            // swallows its own exceptions.
            CheckedCommand = new Command(async () => ExecuteCheckedCommand());
            GetEstadoRecibirNotificacionesAsync();
        }

        private async void GetEstadoRecibirNotificacionesAsync()
        {
            if (IsBusy)
                return;
            try
            {
                IsChecked = false;
                // Any reply other than "KO" counts as success, and only "S" sets the box checked.
                string Estado = await DataNotificaciones.GetRecibirNotificacionesAsync(login.Empresa, int.Parse(login.Codigo.ToString()));
                if (Estado == "KO")
                {
                    ErrorSMS = "Lo sentimos, no se ha podido obtener el estado en este momento, inténtelo de nuevo más tarde.";
                    OnPropertyChanged(nameof(ErrorSMS));
                    DisplayEstadoPrompt();
                }
                else
                {
                    if (Estado == "S")
                    {
                        IsChecked = true;
                        OnPropertyChanged(nameof(IsChecked));
                    }
                    DisplayOKEstadoPrompt();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
                IsChecked = false;
            }
        }

        public async Task ExecuteCheckedCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            OnPropertyChanged(nameof(IsBusy));

            try
            {
                // The loading dialog is disposed when the using block exits, including when an
                // exception is thrown.
                using (UserDialogs.Instance.Loading("Cambiando Estado...", null, null, true, MaskType.Black))
                {

                    // Sends the opposite of the current state: IsChecked false sends "S" and
                    // IsChecked true sends "N".
                    string Estado = "N";
                    // The prior state is kept so that a "KO" reply can restore it. Example:
                    // IsChecked false sends "S"; an "OK" reply sets IsChecked true, while a "KO"
                    // reply puts it back to false.
                    bool bEstadoAnt = IsChecked;
                    if (!IsChecked)
                    {
                        Estado = "S";
                    }

                    string Respuesta = await DataNotificaciones.PutRecibirNotificacionesAsync(login.Empresa, int.Parse(login.Codigo.ToString()), Estado);
                    if (Respuesta == "KO")
                    {
                        ErrorSMS = "Lo sentimos, no se ha podido cambiar el estado en este momento, inténtelo de nuevo más tarde.";
                        OnPropertyChanged(nameof(ErrorSMS));

                        IsChecked = bEstadoAnt;
                        DisplayEstadoPrompt();
                    }
                    else
                    {
                        IsChecked = !bEstadoAnt;
                        DisplayOKEstadoPrompt();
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
        }


    }
}
