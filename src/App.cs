using System;

using Acr.UserDialogs;

using SolteNo.Helpers;
using SolteNo.Models;
using SolteNo.Models.Register;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using SolteNo.Views.Login;

using Xamarin.Forms;

using static Xamarin.Essentials.Permissions;

namespace SolteNo
{
    /// <summary>
    /// Clase App
    /// </summary>
    public partial class App : Application
    {
        public static MainPage miMainPage;
        public static bool bAbrePorNotificacion = false;
        FuncionesGlobales fg = new FuncionesGlobales();

        /// <summary>
        /// Constructor de la clase App
        /// </summary>
        public App(bool bAbrePorNotifica = false)
        {
            InitializeComponent();

            if (Settings.GetGeneralSettings("NotificacionAbreiOSTQ") == "S")
            {
                //si sale por aquí es porque la aplicación estaba minimizada/bloqueada
                bAbrePorNotificacion = true;
            }

            // Overwrites the value set from the "NotificacionAbreiOSTQ" setting just above, so
            // with this constructor only the argument decides whether the app opens in
            // notification mode.
            bAbrePorNotificacion = bAbrePorNotifica;
            if (bAbrePorNotificacion)
            {
                miMainPage = new MainPage(true);
                MainPage = new NavigationPage(miMainPage);
            }
            else
            {
                miMainPage = new MainPage(false);
                MainPage = new NavigationPage(miMainPage);
            }

        }

        /// <summary>
        /// Constructor de la clase App sin parámetros
        /// </summary>
        public App()
        {
            InitializeComponent();

            // A stored "S" in this setting is the only way the parameterless constructor turns on
            // notification mode; the static field otherwise keeps its false default or the value
            // left by an earlier App instance.
            if (Settings.GetGeneralSettings("NotificacionAbreiOSTQ") == "S")
            {
                //si sale por aquí es porque la aplicación estaba minimizada/bloqueada
                bAbrePorNotificacion = true;
            }

            if (bAbrePorNotificacion)
            {
                miMainPage = new MainPage(true);
                MainPage = new NavigationPage(miMainPage);
            }
            else
            {
                miMainPage = new MainPage(false);
                MainPage = new NavigationPage(miMainPage);
            }
        }

        /// <summary>
        /// Evento al arrancar la aplicación
        /// </summary>
        protected override async void OnStart()
        {

            // Handle when your app starts
            bEstoyEnForeground = true;

            //HACEMOS LA COMPROBACIÓN DE CONECTIVIDAD A INTERNET AL ARRANCAR LA APLICACIÓN.
            bool bSeguimos = fg.AccesoAInternet();

            bool bSalimos = true;
            bool bEntramos = true;
            if (!bSeguimos)
            {
                //NO DISPONE DE ACCESO A INTERNET
                bSalimos = false;
                bEntramos = false;
                // Repeats until the user either gets a connection on retry or cancels; answering
                // OK while still offline shows the same dialog again, so the loop has no upper
                // bound.
                do
                {
                    ConfirmConfig miConfirmacion = new ConfirmConfig();
                    miConfirmacion.Message = "No se ha detectado ninguna conexión a internet disponible, por lo que no podrá acceder a la aplicación. ¿Desea reintentar la conexión?";
                    miConfirmacion.Title = "Conexión a Internet, no disponible";
                    miConfirmacion.OkText = "Sí, reintentar ahora";
                    miConfirmacion.CancelText = "No, cancelar";
                    if (await UserDialogs.Instance.ConfirmAsync(miConfirmacion))
                    {
                        if (fg.AccesoAInternet())
                        {
                            //Se ha podido restablecer la conexión...
                            bEntramos = true;
                        }
                    }
                    else
                    {
                        //No han querido restablecer la conexión.... hay que cerrar la aplicación.
                        bSalimos = true;
                    }

                } while (!bSalimos && !bEntramos);

                // Not awaited (async void), so OnStart returns before the saved session has been
                // resumed.
                if (bEntramos)
                {
                    //Se ha restablecido la conexión a internet... pasamos a intentar iniciar sesión.
                    IniciarSesiónAsync();
                }

                // Cancelling the retry dialog only sends the "salir" message; closing the app
                // depends on whatever subscribes to it.
                if (bSalimos)
                {
                    MessagingCenter.Send(this, "salir", "S");
                }

            }
            else
            {
                //EL DISPOSITIVO SÍ QUE DISPONE DE ACCESO A INTERNET.....
                IniciarSesiónAsync();
            }

        }

        private async void IniciarSesiónAsync()
        {
            // Iniciar sesión con la sessión que tenemos activa...
            bool bSessionActiva = false;
            // A missing setting leaves bSessionActiva false, so nothing below runs and no "modo"
            // or "result" message is sent to MainPage.
            if (Settings.GetGeneralSettings("SessionActivaTQ")!= null)
                bSessionActiva = Settings.GetGeneralSettings("SessionActivaTQ").Equals("S");
            // Connectivity is checked again because this method is also reached after a retry in
            // OnStart.
            bool bAccesoInternet = fg.AccesoAInternet();
            // Without both a saved session marked "S" and internet access the method does nothing.
            if (bSessionActiva && bAccesoInternet)
            {
                try
                {
                    // The loading indicator stays visible for the whole block, including the
                    // verification dialogs and the token and image requests, and is removed when
                    // the using block ends, even on an exception.
                    using (UserDialogs.Instance.Loading("Accediendo...", null, null, true, MaskType.None))
                    {

                        IDataLogin<Login> data = DependencyService.Get<IDataLogin<Login>>() ?? new DataLogin(); //hacemos la llamada al servicio mediante la interfaz IDataLogin<Login>
                        // The stored password is kept encrypted and decrypted only for this call.
                        Login result = await data.GetLoginAsync(Settings.GetGeneralSettings("UsuarioTQ"), fg.Decrypt(Settings.GetGeneralSettings("PasswordTQ")));

                        // A null Mensaje means the stored credentials were accepted; any text
                        // means authentication failed.
                        if (result.Mensaje == null) //si no tiene ningún mensaje (quiere decir que es correcto el usuario y contraseña)
                        {

                            // Declining verification does not block sign-in; the flow still
                            // continues to MainPage.
                            if (!result.EmailVerificado)
                            {
                                ConfirmConfig miConfirmacion = new ConfirmConfig();
                                miConfirmacion.Message = "Todavía no ha verificado el correo electrónico con el que inicia sesión (" + result.Usuario.ToLower() + "), por lo que algunas opciones no estarán disponibles. " +
                        "¿Desea verificarlo ahora? (Si desa verificarlo más tarde, podrá hacerlo desde menú >> Mis Datos >> Verificar Email)";
                                miConfirmacion.Title = "Verificación del correo electrónico";
                                miConfirmacion.OkText = "Sí, verificar ahora";
                                miConfirmacion.CancelText = "No, verificar más tarde";

                                if (await UserDialogs.Instance.ConfirmAsync(miConfirmacion))
                                {
                                    //Respuesta Ok. Solicitamos el envío del correo de verificación
                                    string resultadoEmail = (DependencyService.Get<IDataRegister<Register>>() ?? new DataRegister()).GetEmailBienvenida(int.Parse(result.Codigo.ToString()));
                                    // Only the part before the first ';' is checked, e.g. "OK;..."
                                    // counts as sent and anything else as failed.
                                    if (resultadoEmail.Split(';')[0].Equals("OK"))
                                    {
                                        //Ha enviado el correo correctamente
                                        miConfirmacion = new ConfirmConfig();
                                        miConfirmacion.Message = "¡Correo de verificación enviado con éxito! Acceda al link que se le indica en el correo, y vuelva a entrar en la aplicación.";
                                        miConfirmacion.Title = "Quality App";
                                        miConfirmacion.OkText = "OK";
                                        await UserDialogs.Instance.ConfirmAsync(miConfirmacion);
                                    }
                                    else
                                    {
                                        //No ha podido enviar el correo
                                        miConfirmacion = new ConfirmConfig();
                                        miConfirmacion.Message = "No se ha podido enviar el correo de verificación. Inténtelo más tarde desde menú >> Mis Datos >> Verificar Email.";
                                        miConfirmacion.Title = "Quality App";
                                        miConfirmacion.OkText = "OK";
                                        await UserDialogs.Instance.ConfirmAsync(miConfirmacion);
                                    }
                                }
                            }

                            // "modo" is sent before "result" in both branches, so MainPage
                            // receives the mode before the login object it applies to.
                            if (bAbrePorNotificacion)
                            {
                                MessagingCenter.Send(this, "modo", "1");
                                MessagingCenter.Send(this, "result", result); //envía el parámetro objeto result a la clase MainPage
                            }
                            else
                            {
                                MessagingCenter.Send(this, "modo", "0");
                                MessagingCenter.Send(this, "result", result); //envía el parámetro objeto result a la clase MainPage
                            }

                            //Esta llamada es para mandar el token de notificaciones push al servidor.
                            await fg.EnvioTokenNotificacionesAsync();
                            // The candidate image is requested with the company and code from the
                            // login result, so it runs only after a successful login.
                            await fg.GetImagenCandidatoAsync(result.Empresa, result.Codigo);
                            await fg.GetImagenesEmpresaAsync();

                            // This runs only after the login has been sent and the images loaded,
                            // so the notification is handled once MainPage has the session data.
                            if (bAbrePorNotificacion)
                                miMainPage.NotificacionEniOSClickeada();

                        }
                        else //si ha habido un error en la autenticación
                        {
                            // On failed authentication MainPage receives mode "0" and a null
                            // login, and the saved session flag is cleared so the next start does
                            // not retry these credentials.
                            bPantallaLoginLanzada = false;
                            MessagingCenter.Send(this, "modo", "0");
                            MessagingCenter.Send(this, "result", (Login)null); //envía el parámetro null a la clase MainPage
                            // With the flag cleared, the next IniciarSesiónAsync call skips the
                            // automatic sign-in until a new login sets it again.
                            Settings.SetGeneralSettings("SessionActivaTQ", null);
                            UserDialogs.Instance.Alert("No se ha podido regresar a la sesión activa, por favor, vuelva a introducir sus credenciales.", "Quality App", null);

                        }
                    }
                }
                catch (Exception ex)
                { 
                    UserDialogs.Instance.Alert("No se ha podido regresar a la sesión activa, por favor, vuelva a introducir sus credenciales.", "Quality App", null);
                }
     
            }
        }

        /// <summary>
        /// Evento al Parar la aplicación
        /// </summary>
        protected override void OnSleep()
        {
            // Handle when your app sleeps
            Settings.SetGeneralSettings("EstaEnChatsTQ", null);
            // Cleared on sleep and set in OnStart and OnResume; it tracks whether the app is in
            // the foreground.
            bEstoyEnForeground = false;
        }

        /// <summary>
        /// Evento al Reanudar la aplicación
        /// </summary>
        protected override void OnResume()
        {
            // Handle when your app resumes
           bEstoyEnForeground = true;
        }

    }
}
