/*
 * Sends login and password-recovery requests to the backend API through one HttpClient whose base
 * address is App.APIBackendUrl. GetLoginAsync posts the user name with the password encrypted by
 * FuncionesGlobales and returns the Login the server sends back. GetEmailRecuperaciónAsync returns
 * the server's reply text or a "KO;" message.
 */
using SolteNo.Helpers;
using SolteNo.Models;
using SolteNo.Services.Interfaces;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SolteNo.Services.Data
{
    public class DataLogin : IDataLogin<Login>
    {
        private HttpClient client;
        private Login login;

        public DataLogin()
        {
            client = new HttpClient();
            client.BaseAddress = new Uri($"{App.APIBackendUrl}/");
            login = new Login();
        }

        /// <summary>
        /// There are three outcomes. It returns null when usu or pass is null or the server answers
        /// with a non-success status, and the server's Login on success. When the request or
        /// parsing throws, it returns a fresh Login whose only set property is Mensaje, holding the
        /// exception text.
        /// </summary>
        public async Task<Login> GetLoginAsync(string usu, string pass)
        {
            FuncionesGlobales cripto = new FuncionesGlobales();
            Login respLogin = new Login();

            try
            {
                if (usu == null || pass == null)
                    return null;

                // Only Usuario and the encrypted Password are set; every other property is
                // serialized with its default value.
                var json = JsonConvert.SerializeObject(new Login(usu, cripto.Encrypt(pass)));
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync("api/login", content);
                if (response.IsSuccessStatusCode)
                {
                    string content2 = await response.Content.ReadAsStringAsync();
                    respLogin = JsonConvert.DeserializeObject<Login>(content2);
                    return respLogin;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                respLogin.Mensaje = ex.Message;
                return respLogin;
            }
        }

        public async Task<string> GetEmailRecuperaciónAsync(string usu)
        {
            string respon = "KO";
            try
            {
                respon = await client.GetStringAsync($"api/login?usuario={ Uri.EscapeDataString(usu) }");
                respon = JsonConvert.DeserializeObject<string>(respon);
            }
            catch (Exception ex)
            {
                // A null usu also ends here, since Uri.EscapeDataString throws on null, so callers
                // get a string starting with "KO;" rather than an exception.
                respon = "KO;No se ha podido enviar el email de recuperación, " + ex.Message;
            }

            return respon;
        }
    }
}
