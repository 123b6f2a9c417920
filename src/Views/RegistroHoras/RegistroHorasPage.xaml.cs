/*
 * A page whose three buttons each blink, then open the portal's auto-login page in the browser if
 * the login's email is verified, or show a red toast if it is not. Each button sends a different
 * action code in that page's query. The back button returns control to the main page along with
 * the same login.
 */
using SolteNo.Helpers;
using SolteNo.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Security.Cryptography;
using Plugin.DeviceInfo;
using Plugin.Settings;
using System.Web;
using Acr.UserDialogs;
using SolteNo.Views.Login;

namespace SolteNo.Views.RegistroHoras
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegistroHorasPage : ContentPage
	{
		/// <summary>
		/// Holds the user, password and email-verified flag read by every handler. It is set once
		/// in the constructor.
		/// </summary>
		Models.Login login;
		MainPage MainPage;
		FuncionesGlobales fg = new FuncionesGlobales();

		public RegistroHorasPage(Models.Login log, MainPage mainPage)
		{
			InitializeComponent();
			login = log;
			MainPage = mainPage;
		}

		private async void FichajeButton_Tapped(object sender, EventArgs e)
		{
			// Any exception, such as a null login or a malformed URI, is swallowed, so the tap
			// then does nothing visible.
			try
			{ 
				// Opacity is reset to 1 first, so the 0.3-then-1 blink always starts from full
				// opacity. The blink is two 100 ms steps, about 200 ms in total.
				sbbFichaje.Opacity = 1;
				await sbbFichaje.FadeTo(0.3, 100);
				await sbbFichaje.FadeTo(1, 100);

				if (login.EmailVerificado)
				{
					// The loading dialog is disposed as soon as OpenUri returns, so it covers only
					// handing the URI to the browser.
					using (IProgressDialog progressDialog = UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.Clear))
					{
						// Query parameter 1 is the encrypted user, 2 is the URL-encoded password
						// and 3 is the action code, here F2.
						Device.OpenUri(new Uri(string.Format("{0}?1={1}&2={2}&3=F2", string.Concat(App.WebPeldeZaUrl, "/Candi/CandiLoginAuto.aspx"), fg.Encrypt(login.Usuario), HttpUtility.UrlEncode(login.Password))));
					}
				}
				else
				{
					// Shown for 3000 ms at the top of the screen on a red (255, 0, 0) background.
					ToastConfig toastConfig = new ToastConfig("Es necesario que verifique su email, para que pueda fichar...");
					toastConfig.SetDuration(3000);
					toastConfig.Position = ToastPosition.Top;
					toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
					UserDialogs.Instance.Toast(toastConfig);
				}
			}
			catch (Exception)
			{
			}
		}

		private async void PartesButton_Tapped(object sender, EventArgs e)
		{
			try
			{
				sbbPartes.Opacity = 1;
				await sbbPartes.FadeTo(0.3, 100);
				await sbbPartes.FadeTo(1, 100);

				if (login.EmailVerificado)
				{
					using (IProgressDialog progressDialog = UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.Clear))
					{
						// Same request as the fichaje button, but with action code F3.
						Device.OpenUri(new Uri(string.Format("{0}?1={1}&2={2}&3=F3", string.Concat(App.WebPeldeZaUrl, "/Candi/CandiLoginAuto.aspx"), fg.Encrypt(login.Usuario), HttpUtility.UrlEncode(login.Password))));
					}
				}
				else
				{
					ToastConfig toastConfig = new ToastConfig("Es necesario que verifique su email, para que pueda registrar sus partes de actividad...");
					toastConfig.SetDuration(3000);
					toastConfig.Position = ToastPosition.Top;
					toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
					UserDialogs.Instance.Toast(toastConfig);
				}
			}
			catch (Exception)
			{
			}
		}

		private async void ConsultaMarcajesButton_Tapped(object sender, EventArgs e)
		{
			try
			{
				sbbConsultaMarcajes.Opacity = 1;
				await sbbConsultaMarcajes.FadeTo(0.3, 100);
				await sbbConsultaMarcajes.FadeTo(1, 100);

				if (login.EmailVerificado)
				{
					using (IProgressDialog progressDialog = UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.Clear))
					{
						// Same request again, but with action code FCONSULTA.
						Device.OpenUri(new Uri(string.Format("{0}?1={1}&2={2}&3=FCONSULTA", string.Concat(App.WebPeldeZaUrl, "/Candi/CandiLoginAuto.aspx"), fg.Encrypt(login.Usuario), HttpUtility.UrlEncode(login.Password))));
					}
				}
				else
				{
					ToastConfig toastConfig = new ToastConfig("Es necesario que verifique su email, para que pueda consultar sus marcajes...");
					toastConfig.SetDuration(3000);
					toastConfig.Position = ToastPosition.Top;
					toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 0, 0));
					UserDialogs.Instance.Toast(toastConfig);
				}
			}
			catch (Exception)
			{
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the back press, so the platform does not pop this page
			// itself. RegresarAOfertas handles the navigation instead.
			MainPage.RegresarAOfertas(login);
			return true;
		}

	}

}
