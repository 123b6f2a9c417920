/*
 * Asks the backend's GetHayVestuario endpoint for a JSON string and turns it into a bool; any
 * failure yields false.
 */
using SolteNo.Models;
using SolteNo.Services.Interfaces;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace SolteNo.Services.Data
{
    public class DataMisDatos : IDataMisDatos<Login>
    {
        private HttpClient client;
        private Login login;
        public DataMisDatos()
        {
            client = new HttpClient();
            client.BaseAddress = new Uri($"{App.APIBackendUrl}/");
            login = new Login();
        }
        public async Task<bool> GetHayVestuario()
        {
            try
            {
                var json = await client.GetStringAsync($"api/MisDatos/GetHayVestuario");
                var resultado = Task.Run(() => JsonConvert.DeserializeObject<string>(json)).Result;

                // The comparison is case-insensitive, so "s" or "S" gives true and anything else
                // gives false. A JSON null reply makes ToUpper throw, which the catch turns into
                // false.
                if (resultado.ToUpper().Equals("S"))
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
    }
}
