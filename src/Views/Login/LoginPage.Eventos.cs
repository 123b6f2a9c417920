/*
 * Event handlers for the login page move focus from the user entry to the password entry, run the
 * view model's submit command when the password entry completes, and show a failed-login alert.
 * The alert text comes from the view model's ErrorSMS, or from a fixed Spanish message when that
 * is empty.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolteNo.ViewModels.Login;

namespace SolteNo.Views.Login
{
    public partial class LoginPage : ContentPage
    {
        private void MostrarError()
        {
            string mensajeError = "Por favor, verifique el usuario, y su contraseña e inténtelo de nuevo.";

            // A null or empty ErrorSMS keeps the default message, so the alert never has a blank
            // body.
            if (!string.IsNullOrEmpty(viewModel.ErrorSMS))
            {
                mensajeError = viewModel.ErrorSMS;
            }

            DisplayAlert("Login incorrecto",  mensajeError, "OK");
            
        }

        private void UsuarioEntry_Completado(object sender, EventArgs e)
        {
            // Moving the cursor to the end of existing text before focusing lets typing continue
            // from there; the guard avoids reading Length on a null Text.
            if (!string.IsNullOrEmpty(Password.Text)) Password.CursorPosition = Password.Text.Length;
            Password.Focus();
        }

        private void PasswordEntry_Completado(object sender, EventArgs e)
        {
            viewModel.SubmitCommand.Execute(null);
        }

        private void MostrarMensajeError()
        {
            string mensajeError = "Por favor, verifique el usuario, y su contraseña e inténtelo de nuevo.";

            if (!string.IsNullOrEmpty(viewModel.ErrorSMS))
            {
                mensajeError = viewModel.ErrorSMS;
            }

            DisplayAlert("Login incorrecto", mensajeError, "OK");
           
        }

        private void OnSubmitUsuarioEntry(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Password.Text)) Password.CursorPosition = Password.Text.Length;
            Password.Focus();
        }
        private void OnSubmitPasswordEntry(object sender, EventArgs e)
        {
            viewModel.SubmitCommand.Execute(null);
        }
    }
}
