/*
 * Shows a documents menu whose four tappable items each open a web page in the device browser,
 * with a code in the query string choosing which section is shown. Each tap handler flashes its
 * own button with two awaited fades and then checks the stored Login's EmailVerificado flag. If
 * the flag is set, the handler builds a CandiLoginAuto.aspx URL under App.WebPeldeZaUrl and passes
 * it to Device.OpenUri; if not, it shows a red toast instead. The Login and MainPage given to the
 * constructor are kept for the page's lifetime and read by every handler, and the back button
 * returns through MainPage rather than popping the page.
 */
using System;
using Acr.UserDialogs;
using SolteNo.Controls;
using SolteNo.Helpers;
using SolteNo.Models;
using SolteNo.Views.Login;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolteNo.Views.Documentos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentosPage : ContentPage
    {
        /// <summary>
        /// Read by every tap handler for the verification flag and the credentials placed in the
        /// URL, and passed back to MainPage on back press.
        /// </summary>
        SolteNo.Models.Login login;
        MainPage MainPage;
        private readonly FuncionesGlobales fg = new FuncionesGlobales();
        /// <summary>
        /// Both arguments are only stored here; a null log surfaces later, when a handler reads
        /// login.EmailVerificado and the exception is caught there.
        /// </summary>
        public DocumentosPage(SolteNo.Models.Login log, MainPage mainPage)
        {
            InitializeComponent();
            try
            {
                this.login = log;
                this.MainPage = mainPage;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Async void handler, so the awaits below complete after the tap event has returned; any
        /// exception is caught inside and no message is shown.
        /// </summary>
        async void NominasButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Opacity is reset to 1 first so that a tap arriving mid-fade still animates from
                // full opacity: 1 to 0.3 in 100 ms, then back to 1 in another 100 ms.
                sbbNominas.Opacity = 1;
                await sbbNominas.FadeTo(0.3, 100); // fade from 1 to 0.3 in 100ms
                await sbbNominas.FadeTo(1, 100);
                // The URL is opened only after both fades finish, about 200 ms after the tap.
                if (login.EmailVerificado)
                {
                    // The loading dialog lasts only until this using block ends, which happens as
                    // soon as OpenUri returns.
                    using (UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.Clear))
                    {
                        // Query parameter 1 is the user name after fg.Encrypt, 2 is the password
                        // URL-encoded, and 3 picks the section; here it is DOCNOMINA.
                        Device.OpenUri(new Uri(string.Format("{0}?1={1}&2={2}&3=DOCNOMINA", $"{App.WebPeldeZaUrl}/Candi/CandiLoginAuto.aspx", fg.Encrypt(login.Usuario), System.Web.HttpUtility.UrlEncode(login.Password))));
                    }
                }
                else
                {
                    // The red (255, 0, 0) toast stays for 3000 ms at the bottom; the same settings
                    // repeat in each handler, and only the message text differs.
                    var toastConfig = new ToastConfig("Es necesario que verifique su email, para que pueda acceder a la Web y visualizar sus nóminas...");
                    toastConfig.SetDuration(3000);
                    toastConfig.Position = ToastPosition.Bottom;
                    toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toastConfig);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Follows the same flow as NominasButton_Tapped, applied to sbbCertificado.
        /// </summary>
        async void CertificadoIRPFButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                sbbCertificado.Opacity = 1;
                await sbbCertificado.FadeTo(0.3, 100); // fade from 1 to 0.3 in 100ms
                await sbbCertificado.FadeTo(1, 100);
                if (login.EmailVerificado)
                {
                    using (UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.Clear))
                    {
                        // Same URL as the other handlers, with section code DOCIRPF.
                        Device.OpenUri(new Uri(string.Format("{0}?1={1}&2={2}&3=DOCIRPF", $"{App.WebPeldeZaUrl}/Candi/CandiLoginAuto.aspx", fg.Encrypt(login.Usuario), System.Web.HttpUtility.UrlEncode(login.Password))));
                    }
                }
                else
                {
                    var toastConfig = new ToastConfig("Es necesario que verifique su email, para que pueda acceder a la Web y visualizar el certificado IRPF...");
                    toastConfig.SetDuration(3000);
                    toastConfig.Position = ToastPosition.Bottom;
                    toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toastConfig);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Follows the same flow, applied to sbbDocumentacion.
        /// </summary>
        async void DocumentacionPersonalButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                sbbDocumentacion.Opacity = 1;
                await sbbDocumentacion.FadeTo(0.3, 100); // fade from 1 to 0.3 in 100ms
                await sbbDocumentacion.FadeTo(1, 100);
                if (login.EmailVerificado)
                {
                    using (UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.Clear))
                    {
                        // Section code DOCS.
                        Device.OpenUri(new Uri(string.Format("{0}?1={1}&2={2}&3=DOCS", $"{App.WebPeldeZaUrl}/Candi/CandiLoginAuto.aspx", fg.Encrypt(login.Usuario), System.Web.HttpUtility.UrlEncode(login.Password))));
                    }
                }
                else
                {
                    var toastConfig = new ToastConfig("Es necesario que verifique su email, para que pueda acceder a la Web y visualizar sus documentos...");
                    toastConfig.SetDuration(3000);
                    toastConfig.Position = ToastPosition.Bottom;
                    toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toastConfig);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Follows the same flow, applied to sbbDocumentacionEmpresa.
        /// </summary>
        async void DocumentacionEmpresaButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                sbbDocumentacionEmpresa.Opacity = 1;
                await sbbDocumentacionEmpresa.FadeTo(0.3, 100); // fade from 1 to 0.3 in 100ms
                await sbbDocumentacionEmpresa.FadeTo(1, 100);
                if (login.EmailVerificado)
                {
                    using (UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.Clear))
                    {
                        // Section code DOCEMPRESA.
                        Device.OpenUri(new Uri(string.Format("{0}?1={1}&2={2}&3=DOCEMPRESA", $"{App.WebPeldeZaUrl}/Candi/CandiLoginAuto.aspx", fg.Encrypt(login.Usuario), System.Web.HttpUtility.UrlEncode(login.Password))));
                    }
                }
                else
                {
                    var toastConfig = new ToastConfig("Es necesario que verifique su email, para que pueda acceder a la Web y visualizar la documentación...");
                    toastConfig.SetDuration(3000);
                    toastConfig.Position = ToastPosition.Bottom;
                    toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
                    UserDialogs.Instance.Toast(toastConfig);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Replaces the default back navigation with a return to the offers view held by MainPage.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            try
            {
                // Hands the current login back so MainPage can rebuild its view; if this throws,
                // the exception is caught and the press still counts as handled.
                MainPage.RegresarAOfertas(login);
            }
            catch (Exception e) { }

            // Returning true tells Xamarin.Forms the press was handled, so the page is not popped
            // from the navigation stack.
            return true;
        }
    }
}
