// Stand-in replacement of the company's REST server: the in-memory state it keeps, loaded from seed.json.
using Newtonsoft.Json;

namespace Backend
{
    /// <summary>Everything the server knows; one instance per started server.</summary>
    public class Estado
    {
        public List<Cuenta> Usuarios { get; set; } = new();
        public List<OfertaEmpleo> Ofertas { get; set; } = new();
        public List<Inscripcion> Inscripciones { get; set; } = new();
        /// <summary>All chat messages; a conversation is the messages sharing Empresa, Codigo and CodigoConversacion.</summary>
        public List<Sms> Mensajes { get; set; } = new();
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

    public class OfertaEmpleo
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int Centro { get; set; }
        public int Oferta { get; set; }
        public string Titulo { get; set; }
        public string Poblacion { get; set; }
        public string Descripcion { get; set; }
        public string Horario { get; set; }
        public string Vacantes { get; set; }
        public string FechaPublicacion { get; set; }
        public string FechaFinReal { get; set; }
    }

    public class Inscripcion
    {
        public long Candidato { get; set; }
        public int Empresa { get; set; }
        public int Centro { get; set; }
        public int Oferta { get; set; }
        public string Fecha { get; set; }               // dd/MM/yyyy
    }

    /// <summary>A chat message, with the JSON shape of the app's SMS.</summary>
    public class Sms
    {
        public int Empresa { get; set; }
        public long Codigo { get; set; }
        public long CodigoConversacion { get; set; }
        public string Emisor { get; set; }              // EMPRESA or TRABAJADOR
        public string Estado { get; set; }              // E sent, L read
        public DateTime Fecha { get; set; }
        public DateTime FechaEstado { get; set; }
        public string NumPendientes { get; set; } = "0";
        public string Texto { get; set; }
        public string TextoExtendido { get; set; }
        public string Titulo { get; set; }
        public int Centro { get; set; }
        public int Cliente { get; set; }
        public int CentroCliente { get; set; }
        public int CPD { get; set; }
        public int Peticion { get; set; }
        public int Cuadrilla { get; set; }
        public int NumRemesa { get; set; }
        public int CentroContrato { get; set; }
        public int Contrato { get; set; }
        public long CodigoMultiple { get; set; }
        public string Tipo { get; set; }
        public string Usuario { get; set; }

        public Sms Copia() => (Sms)MemberwiseClone();
    }

    public class TipoIdentificador
    {
        public int Codigo { get; set; }
        public string Descripcion { get; set; }
    }

    public class ImagenEmpresa
    {
        public int Empresa { get; set; }
        public string Imagen { get; set; }
    }
}
