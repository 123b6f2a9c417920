/*
 * Shows the result of a registration attempt and, on success, requests the welcome email. The
 * constructor splits the server reply on ';' into a status and a value. For "OK" it passes the
 * value as an int to GetEmailBienvenida and judges that reply the same way, choosing between a
 * fixed welcome text and the reply's second part. SubmitCommand closes the modal pages.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using SolteNo.ViewModels.Base;
using SolteNo.Services.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SolteNo.Services.Data;
using SolteNo.Models.Register;

namespace SolteNo.ViewModels.Register
{
    public class RegisterViewModel3 : ViewModelBase
    {
        public INavigation Navigation;
        string _sms;
        public Command SubmitCommand { get; set; }

        IDataRegister<Models.Register.Register> DataRegister;

        public RegisterViewModel3(INavigation navigation, string sms)
        {
            Navigation = navigation;
            DataRegister = DependencyService.Get<IDataRegister<Models.Register.Register>>() ?? new DataRegister();
            SubmitCommand = new Command(async () => ExecuteSubmitCommand());

            // For example "OK;42" requests the email for 42, while "ERROR;text" shows "text"
            // directly.
            if (sms.Split(';')[0].Equals("OK"))
            {
                string respuesta = DataRegister.GetEmailBienvenida(int.Parse(sms.Split(';')[1]));
                if (respuesta.Split(';')[0].Equals("OK"))
                    SMS = "Registro finalizado con éxito. A continuación, se le enviará un correo al email proporcionado, para que confirme su cuenta. ¡Bienvenid@!";
                else SMS = respuesta.Split(';')[1];
            }
            else SMS = sms.Split(';')[1];
        }

        #region Properties
        public string SMS
        {
            get => _sms;
            set
            {
                _sms = value;
                RaisePropertyChanged(() => SMS);
            }
        }


        #endregion

        #region Methods
        async Task ExecuteSubmitCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {
                // Pops three modal pages off the main page without animation, each awaited in
                // turn. A failure stops the remaining pops and is caught.
                await Application.Current.MainPage.Navigation.PopModalAsync(false);
                await Application.Current.MainPage.Navigation.PopModalAsync(false);
                await Application.Current.MainPage.Navigation.PopModalAsync(false);

            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
                OnPropertyChanged("IsBusy");
            }

        }


        #endregion
    }
}
