using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SolteNo.Models;
using SolteNo.Services.Data;
using SolteNo.Services.Interfaces;
using Xamarin.Forms;

namespace SolteNo.Helpers
{
    /// <summary>
    /// Funciones comunes: conexión, cifrado compartido con el servidor, token de notificaciones e
    /// imágenes del candidato y de las empresas.
    /// </summary>
    public class FuncionesGlobales
    {
        private const string ClaveCifrado = "SolteNo.QualityApp.Cifrado";

        /// <summary>Si el dispositivo tiene alguna conexión de red activa.</summary>
        public bool AccesoAInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        private static Aes CrearAes()
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(ClaveCifrado));
            aes.IV = aes.Key.Take(16).ToArray();
            return aes;
        }

        /// <summary>Cifra el texto con AES; el resultado va en Base64.</summary>
        public string Encrypt(string texto)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(texto);
            using (var aes = CrearAes())
            using (var cifrador = aes.CreateEncryptor())
                return Convert.ToBase64String(cifrador.TransformFinalBlock(bytes, 0, bytes.Length));
        }

        /// <summary>Descifra un texto de Encrypt.</summary>
        public string Decrypt(string cifrado)
        {
            byte[] bytes = Convert.FromBase64String(cifrado);
            using (var aes = CrearAes())
            using (var descifrador = aes.CreateDecryptor())
                return Encoding.UTF8.GetString(descifrador.TransformFinalBlock(bytes, 0, bytes.Length));
        }

        /// <summary>Envía al servidor el token de notificaciones push del usuario guardado.</summary>
        public async Task EnvioTokenNotificacionesAsync()
        {
            IDataNotificaciones<Login> data = DependencyService.Get<IDataNotificaciones<Login>>() ?? new DataNotificaciones();
            await data.AddOrUpdateTokenDeviceAsync(new Login(Settings.GetGeneralSettings("UsuarioTQ")));
        }

        /// <summary>Guarda en ImagenCandidatoTQ la fotografía del candidato en Base64, o "" si no tiene o falla.</summary>
        public async Task GetImagenCandidatoAsync(int empresa, long codigo)
        {
            string imagen = "";
            try
            {
                var json = await CrearCliente().GetStringAsync($"api/MisDatos/GetImagenCandidato?empresa={empresa}&codigo={codigo}");
                imagen = JsonConvert.DeserializeObject<string>(json) ?? "";
            }
            catch (Exception)
            {
            }
            Settings.SetGeneralSettings("ImagenCandidatoTQ", imagen);
        }

        /// <summary>Guarda el logo de cada empresa, para SMS.ImageSourceLogo.</summary>
        public async Task GetImagenesEmpresaAsync()
        {
            try
            {
                var json = await CrearCliente().GetStringAsync("api/MisDatos/GetImagenesEmpresa");
                foreach (var empresa in JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json))
                {
                    Settings.SetGeneralSettings("ImagenEmpresa" + empresa["Empresa"] + "TQ", empresa["Imagen"]);
                }
            }
            catch (Exception)
            {
            }
        }

        private HttpClient CrearCliente()
        {
            return new HttpClient { BaseAddress = new Uri($"{App.APIBackendUrl}/") };
        }
    }
}
