/*
 * Supports user registration against the backend API over one HttpClient. It loads identifier
 * types and the RGPD text, checks whether a user name or NIF is accepted, creates the user and
 * requests the welcome email. Most replies are JSON string literals decoded with JsonConvert. The
 * two check methods answer true only for the exact reply "OK". PostUsuarioAsync encrypts Password,
 * NIF and Movil with FuncionesGlobales before posting.
 */
using SolteNo.Helpers;
using SolteNo.Models.Register;
using SolteNo.Services.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace SolteNo.Services.Data
{
    public class DataRegister : IDataRegister<Register>
    {
        private HttpClient client;
        private List<TipoIdentificador> typesNIF;
        public DataRegister()
        {
            client = new HttpClient();
            client.BaseAddress = new Uri($"{App.APIBackendUrl}/");

            typesNIF = new List<TipoIdentificador>();
        }
        public async Task<List<TipoIdentificador>> GetTiposNIF()
        {
            try
            {
                // The reply is a JSON string that itself holds the JSON list, so it is decoded
                // twice. On failure the last successfully loaded list is returned, which starts
                // out empty.
                var json = client.GetStringAsync($"api/Register/GetTiposIdentificador").Result;
                var resultado = Task.Run(() => JsonConvert.DeserializeObject<string>(json)).Result;

                typesNIF = Task.Run(() => JsonConvert.DeserializeObject<List<TipoIdentificador>>(resultado)).Result;
            }
            catch (Exception)
            {
            }

            return typesNIF;
        }

        public async Task<string> GetRGPD()
        {
            // Any failure leaves text as it started, so the method returns "" rather than
            // throwing.
            var text = "";
            try
            {
                text = client.GetStringAsync($"api/Register/GetRGPD").Result;

                text = JsonConvert.DeserializeObject<string>(text);
            }
            catch (Exception ex)
            {

            }

            return text;
        }

        public bool GetValidUser(string user)
        {
            try
            {
                var json = client.GetStringAsync($"api/Register/GetValidUser?usu=" + Uri.EscapeDataString(user)).Result;
                var ret = Task.Run(() => JsonConvert.DeserializeObject<string>(json)).Result;

                // The match is ordinal and case-sensitive, so only "OK" gives true, while "ok" or
                // "OK;..." give false. A null user makes Uri.EscapeDataString throw, which also
                // gives false.
                if (ret.Equals("OK"))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        public bool GetValidNIF(string nif, string tipoiden)
        {
            try
            {
                var json = client.GetStringAsync($"api/Register/GetNIFValido?NIF=" + nif + "&TipoIden=" + tipoiden).Result;
                var ret = Task.Run(() => JsonConvert.DeserializeObject<string>(json)).Result;

                // Applies the same exact "OK" rule as GetValidUser.
                if (ret.Equals("OK"))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns null for a null register and the server's reply string on success. Otherwise it
        /// returns a "KO;" apology message, with the exception text appended when something throws.
        /// </summary>
        public async Task<string> PostUsuarioAsync(Register register)
        {
            FuncionesGlobales cripto = new FuncionesGlobales();
            string sResponseRegister = "KO;Lo sentimos, no se ha podido crear el usuario, inténtelo de nuevo más tarde.";
            try
            {
                if (register == null)
                    return null;

                // The caller's Register is changed in place. After this call its Password, NIF and
                // Movil hold encrypted values and its name fields are upper-cased.
                register.Password = cripto.Encrypt(register.Password);
                // The NIF is upper-cased before URL encoding and only then encrypted; for example
                // "x12 3" becomes "X12 3", then "X12+3", and that text is what gets encrypted.
                register.NIF = cripto.Encrypt(HttpUtility.UrlEncode(register.NIF.ToUpper()));
                register.Movil = cripto.Encrypt(HttpUtility.UrlEncode(register.Movil));
                // A null in Usuario or any name field throws here, and the catch turns that into
                // the default message plus the exception text.
                register.Usuario = register.Usuario.ToUpper();
                register.Apellido1 = register.Apellido1.ToUpper();
                register.Apellido2 = register.Apellido2.ToUpper();
                register.Nombre = register.Nombre.ToUpper();

                var json = JsonConvert.SerializeObject(register);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync($"api/register/PostUsuario", content);
                if (response.IsSuccessStatusCode)
                {
                    sResponseRegister = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                sResponseRegister += " " + ex.Message;
            }

            return sResponseRegister;
        }

        /// <summary>
        /// Runs synchronously by waiting on the request's Result. It returns the decoded server
        /// string, or "KO;" followed by the exception message.
        /// </summary>
        public string GetEmailBienvenida(int codigo)
        {
            try
            {
                var json = client.GetStringAsync($"api/Register/GetEmailBienvenida?Codigo=" + codigo.ToString()).Result;
                return Task.Run(() => JsonConvert.DeserializeObject<string>(json)).Result;
            }
            catch (Exception ex)
            {
                return "KO;" + ex.Message;
            }

        }
    }

}
