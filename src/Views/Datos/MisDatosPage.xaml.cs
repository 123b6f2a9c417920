/*
 * Shows the signed-in user's own profile page and sends them to the web site to edit each part of
 * their data. The constructor keeps the login and the main page, binds a view model built from the
 * login, and shows or collapses the email-verification row according to EmailVerificado. The seven
 * section handlers share one pattern: pulse the tapped button, then either open the web auto-login
 * page with the user, the password and a section code, or show a red toast asking the user to
 * verify their email. The verify button asks for confirmation and requests a verification email.
 * The back button hands navigation to the main page.
 */
using System;
using System.Drawing;

using Acr.UserDialogs;

using SolteNo.Helpers;
using SolteNo.Models;
using SolteNo.Models.Register;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using SolteNo.ViewModels.MisDatos;
using SolteNo.Views.Login;
using Newtonsoft.Json;
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Datos
{
    using Register = SolteNo.Models.Register.Register;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MisDatosPage : ContentPage
    {
        #region Variables

        /// <summary>
        /// Login given to the constructor; every handler reads EmailVerificado, Usuario, Password
        /// or Codigo from it.
        /// </summary>
        Models.Login login;
        /// <summary>
        /// Main page given to the constructor; the back button uses it to return to the offers
        /// view.
        /// </summary>
        MainPage MainPage;
        /// <summary>
        /// Helper whose Encrypt is applied to the user name before it goes into the web URL.
        /// </summary>
        FuncionesGlobales fg = new FuncionesGlobales();
        #endregion

        #region Constructor

        public MisDatosPage(Models.Login log, MainPage mainPage)
        {
            // Must run before the try block, because stackLayoutVerificar and rowVerificar exist
            // only after the XAML is loaded.
            InitializeComponent();

            try
            {
                login = log;
                MainPage = mainPage;

                // The view model gets the same login instance the handlers use, so the bound data
                // and the URLs refer to one user.
                BindingContext = new MisDatosViewModel(login);

                // An unverified user gets the verification strip; a verified one gets its grid row
                // shrunk to zero height, so no empty gap is left.
                if(!login.EmailVerificado)
                {
                    stackLayoutVerificar.IsVisible = true;
                }
                else
                {
                    rowVerificar.Height = 0;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Opens the general-data section of the web site (code DGENERALES).
        /// </summary>
        private async void DatosGeneralesButton_TappedAsync(object sender, EventArgs e)
        {
            try
            {
                // Opacity is reset to 1 first, so the pulse starts from full opacity even if an
                // earlier fade was left part-way. It then fades to 0.3 in 100 ms and back in 100
                // ms.
                sbbDatosGenerales.Opacity = 1;
                await sbbDatosGenerales.FadeTo(0.3, 100);
                await sbbDatosGenerales.FadeTo(1, 100);

                // Only a verified email may open the web site; otherwise the else branch shows a
                // toast and nothing is opened.
                if (login.EmailVerificado)
                {
                    // The loading dialog exists only inside the using block, so it is shown while
                    // OpenUri runs and is disposed right after.
                    using (IProgressDialog loading = UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.None))
                    {

                        // Builds base + "/Candi/CandiLoginAuto.aspx?1=<encrypted user>&2=<encoded
                        // password>&3=DGENERALES" and passes it to the device to open. The
                        // password is URL-encoded: a password "a&b" becomes "a%26b", so it cannot
                        // split the query string.
                        Device.OpenUri(
                            new Uri(String.Format(
                                "{0}?1={1}&2={2}&3=DGENERALES",
                                App.WebPeldeZaUrl + "/Candi/CandiLoginAuto.aspx",
                                fg.Encrypt(login.Usuario), System.Web.HttpUtility.UrlEncode(login.Password)
                            ))
                        );
                    }
                }
                else
                {
                    // Shown for 3000 ms at the bottom of the screen on a pure red (255, 0, 0)
                    // background.
                    var toast = new ToastConfig("Es necesario que verifique su email, para que pueda acceder a la Web y modificar sus datos...");
                    toast.SetDuration(3000);
                    toast.Position = ToastPosition.Bottom;
                    toast.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toast);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same flow as the general-data handler, with section code DFOTO and its own button
        /// sbbFotografia.
        /// </summary>
        private async void FotografiaButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                sbbFotografia.Opacity = 1;
                await sbbFotografia.FadeTo(0.3, 100);
                await sbbFotografia.FadeTo(1, 100);

                if (login.EmailVerificado)
                {
                    using (IProgressDialog loading = UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.None))
                    {
                        Device.OpenUri(
                            new Uri(String.Format(
                                "{0}?1={1}&2={2}&3=DFOTO",
                                App.WebPeldeZaUrl + "/Candi/CandiLoginAuto.aspx",
                                fg.Encrypt(login.Usuario), System.Web.HttpUtility.UrlEncode(login.Password)
                            ))
                    );
                    }
                }
                else
                {
                    // The toast text names the photo section; duration, position and colour match
                    // the other handlers.
                    var toast = new ToastConfig("Es necesario que verifique su email, para que pueda acceder a la Web y modificar su fotografía...");
                    toast.SetDuration(3000);
                    toast.Position = ToastPosition.Bottom;
                    toast.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toast);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same flow with section code DCV, pulsing sbbCV.
        /// </summary>
        private async void CVButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                sbbCV.Opacity = 1;
                await sbbCV.FadeTo(0.3, 100);
                await sbbCV.FadeTo(1, 100);

                if (login.EmailVerificado)
                {
                    using (IProgressDialog loading = UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.None))
                    {
                        Device.OpenUri(
                            new Uri(String.Format(
                                "{0}?1={1}&2={2}&3=DCV",
                                App.WebPeldeZaUrl + "/Candi/CandiLoginAuto.aspx",
                                fg.Encrypt(login.Usuario), System.Web.HttpUtility.UrlEncode(login.Password)
                            ))
                        );
                    }
                }
                else
                {
                    // Toast for an unverified user trying to open the CV section.
                    var toast = new ToastConfig("Es necesario que verifique su email, para que pueda acceder a la Web y modificar su CV...");
                    toast.SetDuration(3000);
                    toast.Position = ToastPosition.Bottom;
                    toast.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toast);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same flow with section code DESTUDIOS, pulsing sbbEstudios.
        /// </summary>
        private async void EstudiosButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                sbbEstudios.Opacity = 1;
                await sbbEstudios.FadeTo(0.3, 100);
                await sbbEstudios.FadeTo(1, 100);

                if (login.EmailVerificado)
                {
                    using (IProgressDialog loading = UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.None))
                    {
                        Device.OpenUri(
                            new Uri(String.Format(
                                "{0}?1={1}&2={2}&3=DESTUDIOS",
                                App.WebPeldeZaUrl + "/Candi/CandiLoginAuto.aspx",
                                fg.Encrypt(login.Usuario), System.Web.HttpUtility.UrlEncode(login.Password)
                            ))
                        );
                    }
                }
                else
                {
                    // Toast for an unverified user trying to open the studies section.
                    var toast = new ToastConfig("Es necesario que verifique su email, para que pueda acceder a la Web y modificar sus estudios...");
                    toast.SetDuration(3000);
                    toast.Position = ToastPosition.Bottom;
                    toast.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toast);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same flow with section code DIDIOMAS, pulsing sbbIdiomas.
        /// </summary>
        private async void IdiomasButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                sbbIdiomas.Opacity = 1;
                await sbbIdiomas.FadeTo(0.3, 100);
                await sbbIdiomas.FadeTo(1, 100);

                if (login.EmailVerificado)
                {
                    using (IProgressDialog loading = UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.None))
                    {
                        Device.OpenUri(
                            new Uri(String.Format(
                                "{0}?1={1}&2={2}&3=DIDIOMAS",
                                App.WebPeldeZaUrl + "/Candi/CandiLoginAuto.aspx",
                                fg.Encrypt(login.Usuario), System.Web.HttpUtility.UrlEncode(login.Password)
                            ))
                        );
                    }
                }
                else
                {
                    // Toast for an unverified user trying to open the languages section.
                    var toast = new ToastConfig("Es necesario que verifique su email, para que pueda acceder a la Web y modificar sus idiomas...");
                    toast.SetDuration(3000);
                    toast.Position = ToastPosition.Bottom;
                    toast.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toast);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same flow with section code DEXPERIENCIA, pulsing sbbExperiencia.
        /// </summary>
        private async void ExperienciaButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                sbbExperiencia.Opacity = 1;
                await sbbExperiencia.FadeTo(0.3, 100);
                await sbbExperiencia.FadeTo(1, 100);

                if (login.EmailVerificado)
                {
                    using (IProgressDialog loading = UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.None))
                    {
                        Device.OpenUri(
                            new Uri(String.Format(
                                "{0}?1={1}&2={2}&3=DEXPERIENCIA",
                                App.WebPeldeZaUrl + "/Candi/CandiLoginAuto.aspx",
                                fg.Encrypt(login.Usuario), System.Web.HttpUtility.UrlEncode(login.Password)
                            ))
                        );
                    }
                }
                else
                {
                    // Toast for an unverified user trying to open the experience section.
                    var toast = new ToastConfig("Es necesario que verifique su email, para que pueda acceder a la Web y modificar su experiencia...");
                    toast.SetDuration(3000);
                    toast.Position = ToastPosition.Bottom;
                    toast.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toast);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same flow with section code DVESTUARIO, pulsing sbbVestuario.
        /// </summary>
        private async void VestuarioButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                sbbVestuario.Opacity = 1;
                await sbbVestuario.FadeTo(0.3, 100);
                await sbbVestuario.FadeTo(1, 100);

                if (login.EmailVerificado)
                {
                    using (IProgressDialog loading = UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.None))
                    {
                        Device.OpenUri(
                            new Uri(String.Format(
                                "{0}?1={1}&2={2}&3=DVESTUARIO",
                                App.WebPeldeZaUrl + "/Candi/CandiLoginAuto.aspx",
                                fg.Encrypt(login.Usuario), System.Web.HttpUtility.UrlEncode(login.Password)
                            ))
                        );
                    }
                }
                else
                {
                    // Toast for an unverified user trying to open the wardrobe section.
                    var toast = new ToastConfig("Es necesario que verifique su email, para que pueda acceder a la Web y modificar su vestuario...");
                    toast.SetDuration(3000);
                    toast.Position = ToastPosition.Bottom;
                    toast.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toast);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the default back navigation with a return to the offers view, passing the same
        /// login back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                MainPage.RegresarAOfertas(login);
            }
            catch (Exception)
            {
            }
            // Returning true marks the back press as handled, so the platform does not pop the
            // page itself. This happens even if RegresarAOfertas threw, since the catch swallows
            // the exception.
            return true;
        }

        /// <summary>
        /// Lets an unverified user ask for a verification email after confirming in a dialog.
        /// </summary>
        private async void ImgBtnVerificar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The verification strip gets the same 0.3 opacity pulse as the section buttons.
                this.stackLayoutVerificar.Opacity = 1;
                await this.stackLayoutVerificar.FadeTo(0.3, 100);
                await this.stackLayoutVerificar.FadeTo(1, 100);

                // The message shows the login email in lower case, so the user can see which
                // address will be verified.
                var config = new ConfirmConfig()
                {
                    Message = "Todavía no ha verificado el correo electrónico con el que inicia sesión (" + login.Usuario.ToLower() + "), por lo que algunas opciones no estarán disponibles. ¿Desea verificarlo ahora?",
                    Title = "Verificación del correo electrónico",
                    OkText = "Sí, verificar ahora",
                    CancelText = "No, verificar más tarde"
                };

                // ConfirmAsync yields true only for the OK choice; cancelling leaves the page
                // unchanged with no further message.
                if (await UserDialogs.Instance.ConfirmAsync(config))
                {
                    // Uses the registered IDataRegister<Register> implementation if there is one,
                    // otherwise a new DataRegister. Codigo is turned into text and parsed as int,
                    // so a non-numeric value throws and lands in the catch below.
                    string respuesta = (DependencyService.Get<IDataRegister<Register>>() ?? new DataRegister()).GetEmailBienvenida(int.Parse(login.Codigo.ToString()));
                    // Split always returns at least one element, so partes[0] exists even when the
                    // reply has no ';'. For example, "OK;..." gives partes[0] == "OK".
                    string[] partes = respuesta.Split(';');

                    // Only a first field exactly equal to "OK" (case-sensitive) counts as success;
                    // any other reply shows the failure alert.
                    if (partes[0].Equals("OK"))
                    {
                        UserDialogs.Instance.Alert("¡Correo de verificación enviado con éxito! Acceda al link que se le indica en el correo, y vuelva a entrar en la aplicación.", "Quality App");
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("No se ha podido enviar el correo de verificación. Inténtelo de nuevo más tarde", "Quality App");
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from parsing, the service call or a null reply ends here, so the
                // user sees the same failure message as for a non-OK reply.
                UserDialogs.Instance.Alert("No se ha podido enviar el correo de verificación. Inténtelo de nuevo más tarde", "Quality App");
            }
        }

        #endregion
    }
}
