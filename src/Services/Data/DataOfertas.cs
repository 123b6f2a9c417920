/*
 * Fetches lists of offers as CardDataModel cards and sends Inscripcion and Desinscripcion requests
 * for a candidate to the backend API over one HttpClient. The two list calls decode the reply
 * twice, because the server sends the list as a JSON string that itself holds JSON. They keep the
 * last good list in a field. The Inscripcion and Desinscripcion calls return the server's reply
 * string, or a "KO;" message carrying the exception text.
 */
using SolteNo.Models;
using SolteNo.Models.CustomModels;
using SolteNo.Services.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolteNo.Services.Data
{
    public class DataOfertas : IDataOfertas<CardDataModel>
    {
        private HttpClient client;
        /// <summary>
        /// One field per list: after a failed call each list returns whatever its previous
        /// successful call loaded.
        /// </summary>
        private ObservableCollection<CardDataModel> listOfertas;
        private ObservableCollection<CardDataModel> listMisOfertas;
        
        public DataOfertas()
        {
            client = new HttpClient();
            client.BaseAddress = new Uri($"{App.APIBackendUrl}/");
            listOfertas = new ObservableCollection<CardDataModel>();
            listMisOfertas = new ObservableCollection<CardDataModel>();
        }

        public async Task<string> GetInscripcionAsync(int emp, int cen, int oferta, long solicitud)
        {
            try
            {
                // The solicitud argument is sent as the Candidato query value, while emp, cen and
                // oferta are sent as Empresa, Centro and Oferta.
                var json = await client.GetStringAsync($"api/Ofertas/Inscripcion?Candidato=" + solicitud.ToString() +
                                                                                    "&Empresa=" + emp.ToString() +
                                                                                    "&Centro=" + cen.ToString() +
                                                                                    "&Oferta=" + oferta.ToString());

                // The reply body is a JSON string literal; deserializing it as a string strips the
                // quotes and escapes, leaving the server's message.
                return  Task.Run(() => JsonConvert.DeserializeObject<string>(json)).Result; 
                 
       }

            catch (Exception ex)
            {               
                // A non-success status also ends here, since GetStringAsync throws on it.
                return "KO;No se ha podido realizar la inscripción, " + ex.Message;;
            }           
        }

        public async Task<string> GetDesinscripcionAsync(int emp, int cen, int oferta, long solicitud)
        {
            try
            {
                var json = await client.GetStringAsync($"api/Ofertas/Desinscripcion?Candidato=" + solicitud.ToString() +
                                                                                    "&Empresa=" + emp.ToString() +
                                                                                    "&Centro=" + cen.ToString() +
                                                                                    "&Oferta=" + oferta.ToString());

                // Uses the same reply decoding and error path as GetInscripcionAsync, against the
                // Desinscripcion endpoint.
                return Task.Run(() => JsonConvert.DeserializeObject<string>(json)).Result;                
            }

            catch (Exception ex)
            {
                return "KO;No se ha podido realizar la desinscripción, " + ex.Message; 
            }          
        }        

        public async Task<ObservableCollection<CardDataModel>> GetOfertasAsync(long solicitud)
        {
            try
            {
                // For example, a body of "\"[{...}]\"" first becomes the text "[{...}]", which the
                // second pass turns into the card collection. The field is replaced only after
                // both passes succeed.
                var json = await client.GetStringAsync($"api/ofertas/ofertas?solicitud={ solicitud.ToString() }");
                var dt = Task.Run(() => JsonConvert.DeserializeObject<string>(json));
                listOfertas = Task.Run(() => JsonConvert.DeserializeObject<ObservableCollection<CardDataModel>>(dt.Result)).Result;
            }

            catch (Exception)
            {
            }

            return listOfertas;
        }

        public async Task<ObservableCollection<CardDataModel>> GetMisOfertasAsync(long solicitud)
        {
            try
            {
                // Same double decoding as GetOfertasAsync; on failure its own field is returned.
                var json = await client.GetStringAsync($"api/ofertas/MisOfertas?Candidato=" + solicitud.ToString());
                var dt = Task.Run(() => JsonConvert.DeserializeObject<string>(json));
                listMisOfertas = Task.Run(() => JsonConvert.DeserializeObject<ObservableCollection<CardDataModel>>(dt.Result)).Result;
            }

            catch (Exception)
            {
            }

            return listMisOfertas;
        }
    }
}
