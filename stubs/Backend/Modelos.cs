// Stand-in replacement of the company's REST server: the in-memory state it keeps, loaded from seed.json.
using Newtonsoft.Json;
using SolteNo.Models.CustomModels;
using SolteNo.Models.Register;

namespace Backend
{
    /// <summary>Everything the server knows; one instance per started server.</summary>
    public class Estado
    {
        public List<Cuenta> Usuarios { get; set; } = new();
        public List<CardDataModel> Ofertas { get; set; } = new();
        public List<Inscripcion> Inscripciones { get; set; } = new();
        /// <summary>All chat messages; a conversation is the messages sharing Empresa, Codigo and CodigoConversacion.</summary>
        public List<SMS> Mensajes { get; set; } = new();
        public List<TipoIdentificador> TiposIdentificador { get; set; } = new();
        public string RGPD { get; set; } = "";
        public string HayVestuario { get; set; } = "N";
        public List<ImagenEmpresa> ImagenesEmpresa { get; set; } = new();

        /// <summary>The emails the server "sent" (also printed to the console), oldest first.</summary>
        [JsonIgnore] public List<string> Correos { get; } = new();

        public static Estado Cargar(string fichero)
        {
            var estado = JsonConvert.DeserializeObject<Estado>(File.ReadAllText(fichero));
            foreach (var m in estado.Mensajes)
            {
                if (string.IsNullOrEmpty(m.Texto)) m.Texto = Servidor.Vista(m.TextoExtendido);
                if (m.FechaEstado == default) m.FechaEstado = m.Fecha;
            }
            return estado;
        }
    }

    /// <summary>A user: a worker or a candidate. Also read as the Login and Register request bodies.</summary>
    public class Cuenta
    {
        public string Usuario { get; set; }
        public string Password { get; set; }            // encrypted as the app encrypts it
        public int Empresa { get; set; }
        public long Codigo { get; set; }
        public bool EsTrabajador { get; set; }
        public bool EmailVerificado { get; set; }
        public string Nombre { get; set; }
        public string Apellido1 { get; set; }
        public string Apellido2 { get; set; }
        public string TipoIden { get; set; }
        public string NIF { get; set; }                 // plain
        public string Movil { get; set; }               // plain
        public string Direccion_CenCli { get; set; }
        public string Puesto { get; set; }
        public string Horario { get; set; }
        public string Nombre_Cliente { get; set; }
        public string TipoCaptura { get; set; }
        public string Notificaciones { get; set; } = "N";
        public string Imagen { get; set; } = "";        // Base64
        public List<Dispositivo> Dispositivos { get; set; } = new();
        public string TokenVerificacion { get; set; }
    }

    public class Dispositivo
    {
        public string Token { get; set; }
        public string Id { get; set; }
        public string So { get; set; }
    }

    public class Inscripcion
    {
        public long Candidato { get; set; }
        public int Empresa { get; set; }
        public int Centro { get; set; }
        public int Oferta { get; set; }
        public string Fecha { get; set; }               // dd/MM/yyyy
    }

    public class ImagenEmpresa
    {
        public int Empresa { get; set; }
        public string Imagen { get; set; }
    }
}
