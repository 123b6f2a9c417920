/*
 * Registers this device for notifications and reads or sets the estado value kept under
 * api/Notificaciones for an empresa and codigo pair, through one HttpClient.
 * AddOrUpdateTokenDeviceAsync posts the Login as JSON and puts a stored token, a generated app id
 * and the runtime platform name in the query string. Every method returns the server's reply
 * string, starting from "KO" as the fallback.
 */
using SolteNo.Helpers;
using SolteNo.Models;
using SolteNo.Services.Interfaces;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolteNo.Services.Data
{
    public class DataNotificaciones : IDataNotificaciones<Login>
    {
        private HttpClient client;
        
        public DataNotificaciones()
        {
            client = new HttpClient();
            client.BaseAddress = new Uri($"{App.APIBackendUrl}/");            
        }
      
        public async Task<string> AddOrUpdateTokenDeviceAsync(Login login)
        {
            FuncionesGlobales cripto = new FuncionesGlobales();
            string sResp = "KO";

            try
            {
                // The device token is read from the general settings under the key
                // "TokenDeviceTQ"; Device.RuntimePlatform gives a name such as "Android" or "iOS".
                var token = Settings.GetGeneralSettings("TokenDeviceTQ").ToString();
                var idApp = CrossDeviceInfo.Current.GenerateAppId();
                var sistemaOperativo = Device.RuntimePlatform;

                var json = JsonConvert.SerializeObject(login);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync($"api/notificaciones/add?token=" + token + "&id=" + idApp + "&so=" + sistemaOperativo, content);

                if (response.IsSuccessStatusCode)
                {
                    sResp = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                    return sResp;
                }
            }
            catch (Exception ex)
            {
                // A non-success status returns "KO", but an exception returns its bare message, so
                // callers can't rely on a "KO" prefix here.
                sResp = ex.Message;
            }

            return sResp;
        }

        public async Task<string> PutRecibirNotificacionesAsync(int emp, int cod, string estado)
        {
            string sResp = "KO";

            try
            {
                // Despite the Put name, the state change is sent as a GET with estado in the
                // query. Any failure is swallowed and "KO" is returned.
                var json = await client.GetStringAsync($"api/Notificaciones/putestado?empresa=" + emp.ToString() + "&codigo=" + cod.ToString() + "&estado=" + estado);
                sResp = Task.Run(() => JsonConvert.DeserializeObject<string>(json)).Result;

            }
            catch (Exception)
            {
            }

            return sResp;
        }

        public async Task<string> GetRecibirNotificacionesAsync(int emp, int cod)
        {

            String sResp = "KO";

            try
            {
                var json = await client.GetStringAsync($"api/Notificaciones/estado?empresa=" + emp.ToString() + "&codigo=" + cod.ToString());
                sResp = Task.Run(() => JsonConvert.DeserializeObject<string>(json)).Result;


            }
            catch (Exception)
            {
            }

            return sResp;
        }

    }
}
