/*
 * Sends, updates and lists messages, as SMS objects, through the backend's api/Notificaciones
 * endpoints over one HttpClient. The posting methods serialize the SMS as JSON and return the
 * server's reply string, defaulting to "KO". The listing methods identify the user by a Login's
 * Empresa and Codigo. When anything fails, they return a fresh empty collection, or 0 pending
 * messages.
 */
using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.Services.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SolteNo.Services.Data
{
    public class DataSMS: IDataSMS 
    {
        private HttpClient client;
        public DataSMS(Login log) 
        {
            client = new HttpClient();
            client.BaseAddress = new Uri($"{App.APIBackendUrl}/");


        }

        public async Task<string> AddSMSAsync(SMS sms)
        {
            string sResp = "KO";

            try
            {
                var json = JsonConvert.SerializeObject(sms);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync($"api/Notificaciones/addsms", content);

                if (response.IsSuccessStatusCode)
                {
                    sResp = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                    return sResp;
                }
            }
            catch (Exception ex)
            {
                // Exceptions and non-success statuses both give plain "KO", so the exception text
                // is dropped here.
                sResp = "KO";
            }

            return sResp;
        }
        public async Task<string> UpdateEstadoSMSAsync(SMS sms)
        {
            string sResp = "KO";

            try
            {
                var json = JsonConvert.SerializeObject(sms);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync($"api/Notificaciones/updatesms", content);

                if (response.IsSuccessStatusCode)
                {
                    sResp = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync()); 
                    return sResp;
                }
            }
            catch (Exception ex)
            {
                // Unlike AddSMSAsync, an exception here returns its message rather than "KO".
                sResp = ex.Message; 
            }

            return sResp;
        }        

        public async Task<ObservableCollection<SMS>> GetMisSMSPorChatAsync(Login login, int empresaconversacion , long codigoconversacion)
        {
            var collectionSMS = new ObservableCollection<SMS>();

            try
            {
                // The empresa query value comes from empresaconversacion rather than
                // login.Empresa, while codigo comes from the login. A null login throws and leaves
                // the empty collection.
                var json = await client.GetStringAsync($"api/Notificaciones/sms?empresa=" + empresaconversacion.ToString() + "&codigo=" + login.Codigo.ToString() + "&codigoconversacion=" + codigoconversacion.ToString());
                // The reply is decoded once, straight into the collection, unlike the offer lists
                // in DataOfertas, which arrive wrapped in a JSON string.
                collectionSMS = Task.Run(() => JsonConvert.DeserializeObject<ObservableCollection<SMS>>(json)).Result;
            }
            catch (Exception)
            {
            }

            return collectionSMS;
        }
        public async Task<ObservableCollection<SMS>> GetMisChatsAsync(Login login)
        {
            var collectionSMS = new ObservableCollection<SMS>();

            try
            {
                // Both query values come from the login. A failure returns an empty collection
                // built for this call, never an earlier result.
                var json = await client.GetStringAsync($"api/Notificaciones/chats?empresa=" + login.Empresa.ToString() + "&codigo=" + login.Codigo.ToString());
                collectionSMS = Task.Run(() => JsonConvert.DeserializeObject<ObservableCollection<SMS>>(json)).Result;
            }
            catch (Exception)
            {
            }

            return collectionSMS;
        }
        public async Task<long> GetSMSPendientesAsync(Login login)
        {
            long lPendientes = 0;

            try
            {
                var json = await client.GetStringAsync($"api/Notificaciones/pendientes?empresa=" + login.Empresa.ToString() + "&codigo=" + login.Codigo.ToString());
                // The reply is a bare JSON number. A failure leaves 0, which callers can't tell
                // apart from having no pending messages.
                lPendientes = Task.Run(() => JsonConvert.DeserializeObject<long>(json)).Result;
            }
            catch (Exception)
            {
            }

            return lPendientes;
        }
    }
}
