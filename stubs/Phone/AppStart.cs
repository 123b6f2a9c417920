// The phone stand-in (stubs/Phone): it plays the part of the native head project and the device.
// This file: what the head project and the device do for SolteNo at start — the server address
// from SOLTENO_API, the push token the push service hands over, new App() (or App(true) when
// opened from a notification), and the end of the process when the app sends "salir".
using System;
using Plugin.Settings;
using Xamarin.Forms;

namespace PhoneStandIn
{
    public sealed partial class Phone
    {
        public const string DefaultApi = "http://127.0.0.1:5080/apirestqualityapp";

        /// <summary>
        /// Turns a phone on with SolteNo. apiUrl, else SOLTENO_API, else the local server, becomes
        /// App.APIBackendUrl; notificacion opens the app as a tap on a notification does.
        /// </summary>
        public static Phone StartApp(bool notificacion = false, string apiUrl = null, System.IO.TextWriter output = null)
        {
            var phone = new Phone(output);
            phone.Start(() =>
            {
                SolteNo.App.APIBackendUrl = apiUrl ?? Environment.GetEnvironmentVariable("SOLTENO_API") ?? DefaultApi;
                // The push service gives the device its token at the first start; the app sends it to the server.
                if (string.IsNullOrEmpty(CrossSettings.Current.GetValueOrDefault("TokenDeviceTQ", null)))
                    CrossSettings.Current.AddOrUpdateValue("TokenDeviceTQ", "telefono-" + Guid.NewGuid().ToString("N"));
                MessagingCenter.Subscribe<SolteNo.App, string>(phone, "salir", (app, value) => phone.End("la app pidió salir"));
                return notificacion ? new SolteNo.App(true) : new SolteNo.App();
            });
            return phone;
        }
    }
}
