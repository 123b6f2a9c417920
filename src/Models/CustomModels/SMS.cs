using System;
using Newtonsoft.Json;
using SolteNo.Helpers;
using Xamarin.Forms;

namespace SolteNo.Models.CustomModels
{
    /// <summary>
    /// Mensaje de una conversación con la empresa. En la lista de chats cada fila es el último
    /// mensaje de su conversación, con NumPendientes los mensajes de la empresa sin leer.
    /// </summary>
    public class SMS
    {
        public int Empresa { get; set; }
        public long Codigo { get; set; }
        public long CodigoConversacion { get; set; }
        public string Emisor { get; set; }
        public string Estado { get; set; }
        public DateTime Fecha { get; set; }
        public DateTime FechaEstado { get; set; }
        public string NumPendientes { get; set; }
        public string Texto { get; set; }
        public string TextoExtendido { get; set; }
        public string Titulo { get; set; }
        public int Centro { get; set; }
        public int Cliente { get; set; }
        public int CentroCliente { get; set; }
        public int CPD { get; set; }
        public int Peticion { get; set; }
        public string Tipo { get; set; }
        public int Cuadrilla { get; set; }
        public int NumRemesa { get; set; }
        public int CentroContrato { get; set; }
        public int Contrato { get; set; }
        public long CodigoMultiple { get; set; }
        public string Usuario { get; set; }

        /// <summary>Logo de la empresa, guardado por FuncionesGlobales.GetImagenesEmpresaAsync.</summary>
        [JsonIgnore]
        public ImageSource ImageSourceLogo
        {
            get
            {
                string imagen = Settings.GetGeneralSettings("ImagenEmpresa" + Empresa + "TQ");
                if (string.IsNullOrEmpty(imagen))
                    return null;
                byte[] bytes = Convert.FromBase64String(imagen);
                return ImageSource.FromStream(() => new System.IO.MemoryStream(bytes));
            }
        }

        /// <summary>La hora si el mensaje es de hoy, si no la fecha.</summary>
        [JsonIgnore]
        public string FechaPersonalizada => Fecha.Date == DateTime.Today ? Fecha.ToString("HH:mm") : Fecha.ToString("dd/MM/yyyy");
    }
}
