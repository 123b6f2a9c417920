// Stand-in replacement of the company's REST server that the app calls: the routes under /apirestqualityapp.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using SolteNo.Helpers;
using SolteNo.Models.CustomModels;

namespace Backend
{
    public static class Servidor
    {
        public const string PathBase = "/apirestqualityapp";
        const string LetrasDni = "TRWAGMYFPDXBNJZSQVHLCKE";
        static readonly JsonSerializerSettings Lectura = new() { NullValueHandling = NullValueHandling.Ignore };

        /// <summary>
        /// Builds and starts a server on <paramref name="url"/> with a fresh copy of seed.json.
        /// Its state is also in app.Services as the singleton <see cref="Estado"/>.
        /// </summary>
        public static WebApplication Iniciar(string url)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var estado = Estado.Cargar(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(estado);

            var app = builder.Build();
            app.UsePathBase(PathBase);
            app.Use((ctx, next) =>
            {
                if (ctx.Request.PathBase.HasValue) return next(ctx);
                ctx.Response.StatusCode = StatusCodes.Status404NotFound;
                return Task.CompletedTask;
            });
            app.UseRouting();
            Login(app, estado);
            Registro(app, estado);
            Ofertas(app, estado);
            Notificaciones(app, estado);
            MisDatos(app, estado);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static void Login(WebApplication app, Estado e)
        {
            app.MapPost("/api/login", async (HttpRequest req) =>
            {
                var pedido = await Leer<Cuenta>(req);
                lock (e)
                {
                    var u = Buscar(e, pedido?.Usuario);
                    string clave = Descifrar(pedido?.Password);
                    if (u == null || string.IsNullOrEmpty(clave) || clave != Descifrar(u.Password))
                        return Json(LoginDe(new Cuenta { Usuario = pedido?.Usuario }, "Usuario o contraseña incorrectos."));
                    return Json(LoginDe(u, null));
                }
            });

            app.MapGet("/api/login", (HttpRequest req, string usuario = null) =>
            {
                lock (e)
                {
                    var u = Buscar(e, usuario);
                    if (u == null) return Json("KO;No existe ningún usuario con ese email.");
                    Enviar(e, u.Usuario, "Recuperación de contraseña",
                        "Hemos recibido su solicitud de cambio de contraseña; conteste a este correo para completarla.");
                    return Json("OK;Correo de recuperación enviado a " + u.Usuario.ToLowerInvariant());
                }
            });
        }

        static void Registro(WebApplication app, Estado e)
        {
            app.MapGet("/api/Register/GetTiposIdentificador", () => { lock (e) return JsonEnTexto(e.TiposIdentificador); });
            app.MapGet("/api/Register/GetRGPD", () => { lock (e) return Json(e.RGPD); });

            app.MapGet("/api/Register/GetValidUser", (string usu = null) =>
            {
                lock (e)
                {
                    if (string.IsNullOrWhiteSpace(usu)) return Json("KO;Introduzca un email.");
                    return Json(Buscar(e, usu) == null ? "OK" : "KO;El email ya está registrado.");
                }
            });

            app.MapGet("/api/Register/GetNIFValido", (string nif = null, string tipoIden = null) =>
            {
                lock (e) return Json(ErrorNif(e, nif, tipoIden) ?? "OK");
            });

            app.MapPost("/api/register/PostUsuario", async (HttpRequest req) =>
            {
                var r = await Leer<Cuenta>(req);
                lock (e)
                {
                    if (r == null || string.IsNullOrWhiteSpace(r.Usuario) || !r.Usuario.Contains('@'))
                        return Json("KO;El email no es válido.");
                    if (Buscar(e, r.Usuario) != null) return Json("KO;El email ya está registrado.");
                    if (string.IsNullOrEmpty(Descifrar(r.Password))) return Json("KO;La contraseña no es válida.");
                    string nif = Descifrar(r.NIF), movil = Descifrar(r.Movil);
                    if (nif == null || movil == null) return Json("KO;No se han podido leer el identificador o el móvil.");
                    nif = HttpUtility.UrlDecode(nif).Trim().ToUpperInvariant();
                    movil = HttpUtility.UrlDecode(movil).Trim();
                    if (nif != "" && ErrorNif(e, nif, r.TipoIden) is string error) return Json(error);

                    var nueva = new Cuenta
                    {
                        Usuario = r.Usuario.Trim().ToUpperInvariant(),
                        Password = r.Password,
                        Empresa = 1,
                        Codigo = e.Usuarios.Select(u => u.Codigo).DefaultIfEmpty(2000).Max() + 1,
                        Nombre = r.Nombre, Apellido1 = r.Apellido1, Apellido2 = r.Apellido2,
                        TipoIden = r.TipoIden, NIF = nif, Movil = movil,
                        Notificaciones = "S",
                    };
                    e.Usuarios.Add(nueva);
                    return Json($"OK;{nueva.Codigo}");
                }
            });

            app.MapGet("/api/Register/GetEmailBienvenida", (HttpRequest req, long codigo = 0) =>
            {
                lock (e)
                {
                    var u = e.Usuarios.FirstOrDefault(x => x.Codigo == codigo);
                    if (u == null) return Json("KO;No existe el usuario.");
                    u.TokenVerificacion ??= Token();
                    Enviar(e, u.Usuario, "Bienvenido/a",
                        $"Para verificar su correo electrónico acceda a {Base(req)}/api/Register/VerificarEmail?codigo={u.Codigo}&token={u.TokenVerificacion}");
                    return Json("OK;Correo enviado");
                }
            });

            app.MapGet("/api/Register/VerificarEmail", (long codigo = 0, string token = null) =>
            {
                lock (e)
                {
                    var u = e.Usuarios.FirstOrDefault(x => x.Codigo == codigo);
                    if (u == null || u.TokenVerificacion == null || u.TokenVerificacion != token)
                        return Results.Text("Enlace de verificación no válido.", "text/plain; charset=utf-8", statusCode: 400);
                    u.EmailVerificado = true;
                    return Results.Text("Correo electrónico verificado. Ya puede volver a la aplicación.", "text/plain; charset=utf-8");
                }
            });
        }

        static void Ofertas(WebApplication app, Estado e)
        {
            app.MapGet("/api/ofertas/ofertas", (long solicitud = -1) =>
            {
                lock (e) return JsonEnTexto(e.Ofertas.Select(o => Tarjeta(o, InscripcionDe(e, solicitud, o.Empresa, o.Centro, o.Oferta))).ToList());
            });

            app.MapGet("/api/ofertas/MisOfertas", (long candidato = -1) =>
            {
                lock (e)
                    return JsonEnTexto(e.Inscripciones.Where(i => i.Candidato == candidato)
                        .Select(i => (i, o: OfertaDe(e, i.Empresa, i.Centro, i.Oferta)))
                        .Where(x => x.o != null).Select(x => Tarjeta(x.o, x.i)).ToList());
            });

            app.MapGet("/api/Ofertas/Inscripcion", (long candidato = -1, int empresa = 0, int centro = 0, int oferta = 0) =>
            {
                lock (e)
                {
                    if (!e.Usuarios.Any(u => u.Codigo == candidato)) return Json("KO;Debe iniciar sesión para inscribirse.");
                    if (OfertaDe(e, empresa, centro, oferta) == null) return Json("KO;La oferta no existe o ya no está disponible.");
                    if (InscripcionDe(e, candidato, empresa, centro, oferta) != null) return Json("KO;Ya está inscrito en esta oferta.");
                    e.Inscripciones.Add(new Inscripcion
                    {
                        Candidato = candidato, Empresa = empresa, Centro = centro, Oferta = oferta,
                        Fecha = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                    });
                    return Json("OK;Inscripción realizada");
                }
            });

            app.MapGet("/api/Ofertas/Desinscripcion", (long candidato = -1, int empresa = 0, int centro = 0, int oferta = 0) =>
            {
                lock (e)
                {
                    var i = InscripcionDe(e, candidato, empresa, centro, oferta);
                    if (i == null) return Json("KO;No está inscrito en esta oferta.");
                    e.Inscripciones.Remove(i);
                    return Json("OK;Desinscripción realizada");
                }
            });
        }

        static void Notificaciones(WebApplication app, Estado e)
        {
            app.MapGet("/api/Notificaciones/chats", (int empresa = 0, long codigo = 0) =>
            {
                lock (e)
                    return Json(MensajesDe(e, empresa, codigo).GroupBy(m => m.CodigoConversacion).Select(g =>
                    {
                        var ultimo = Copia(g.OrderBy(m => m.Fecha).Last());
                        ultimo.NumPendientes = g.Count(SinLeer).ToString();
                        return ultimo;
                    }).OrderByDescending(m => m.Fecha).ToList());
            });

            app.MapGet("/api/Notificaciones/sms", (int empresa = 0, long codigo = 0, long codigoconversacion = 0) =>
            {
                lock (e) return Json(Conversacion(e, empresa, codigo, codigoconversacion).ToList());
            });

            app.MapGet("/api/Notificaciones/pendientes", (int empresa = 0, long codigo = 0) =>
            {
                lock (e) return Json((long)MensajesDe(e, empresa, codigo).Count(SinLeer));
            });

            app.MapPost("/api/Notificaciones/addsms", async (HttpRequest req) =>
            {
                var s = await Leer<SMS>(req);
                lock (e)
                {
                    if (s == null) return Json("KO;Mensaje no válido.");
                    var anterior = Conversacion(e, s.Empresa, s.Codigo, s.CodigoConversacion).LastOrDefault();
                    if (anterior == null) return Json("KO;La conversación no existe.");
                    string texto = string.IsNullOrEmpty(s.TextoExtendido) ? s.Texto : s.TextoExtendido;
                    if (string.IsNullOrWhiteSpace(texto)) return Json("KO;El mensaje está vacío.");
                    if (texto.Length > 500) return Json("KO;El mensaje no puede superar los 500 caracteres.");
                    string emisor = string.IsNullOrEmpty(s.Emisor) ? "TRABAJADOR" : s.Emisor.ToUpperInvariant();
                    if (emisor != "EMPRESA" && emisor != "TRABAJADOR") return Json("KO;Emisor desconocido.");

                    // The conversation's own data (title, centre, contract...) comes from its previous message.
                    var nuevo = Copia(anterior);
                    nuevo.Emisor = emisor;
                    nuevo.Estado = string.IsNullOrEmpty(s.Estado) ? "E" : s.Estado;
                    nuevo.Fecha = s.Fecha == default ? DateTime.Now : s.Fecha;
                    nuevo.FechaEstado = s.FechaEstado == default ? nuevo.Fecha : s.FechaEstado;
                    nuevo.TextoExtendido = texto;
                    nuevo.Texto = Vista(texto);
                    nuevo.NumPendientes = "0";
                    e.Mensajes.Add(nuevo);
                    return Json("OK");
                }
            });

            app.MapPost("/api/Notificaciones/updatesms", async (HttpRequest req) =>
            {
                var s = await Leer<SMS>(req);
                lock (e)
                {
                    if (s == null || (s.Estado != "E" && s.Estado != "L")) return Json("KO;Estado no válido.");
                    var mensajes = Conversacion(e, s.Empresa, s.Codigo, s.CodigoConversacion).ToList();
                    if (mensajes.Count == 0) return Json("KO;La conversación no existe.");
                    foreach (var m in mensajes.Where(m => m.Emisor == "EMPRESA" && m.Estado != s.Estado))
                    {
                        m.Estado = s.Estado;
                        m.FechaEstado = DateTime.Now;
                    }
                    return Json("OK");
                }
            });

            // The app compares these two replies with "KO" exactly, so a failure is a bare "KO".
            app.MapGet("/api/Notificaciones/estado", (int empresa = 0, long codigo = 0) =>
            {
                lock (e) return Json(Usuario(e, empresa, codigo)?.Notificaciones ?? "KO");
            });

            app.MapGet("/api/Notificaciones/putestado", (int empresa = 0, long codigo = 0, string estado = null) =>
            {
                lock (e)
                {
                    var u = Usuario(e, empresa, codigo);
                    if (u == null || (estado != "S" && estado != "N")) return Json("KO");
                    u.Notificaciones = estado;
                    return Json("OK");
                }
            });

            app.MapPost("/api/notificaciones/add", async (HttpRequest req, string token = null, string id = null, string so = null) =>
            {
                var login = await Leer<Cuenta>(req);
                lock (e)
                {
                    var u = login == null ? null : Usuario(e, login.Empresa, login.Codigo) ?? Buscar(e, login.Usuario);
                    if (u == null) return Json("KO;No existe el usuario.");
                    if (string.IsNullOrEmpty(token)) return Json("KO;Falta el token del dispositivo.");
                    u.Dispositivos.RemoveAll(d => d.Token == token || (id != null && d.Id == id));
                    u.Dispositivos.Add(new Dispositivo { Token = token, Id = id, So = so });
                    return Json("OK");
                }
            });
        }

        static void MisDatos(WebApplication app, Estado e)
        {
            app.MapGet("/api/MisDatos/GetHayVestuario", () => { lock (e) return Json(e.HayVestuario); });
            app.MapGet("/api/MisDatos/GetImagenCandidato", (int empresa = 0, long codigo = 0) =>
            {
                lock (e) return Json(Usuario(e, empresa, codigo)?.Imagen ?? "");
            });
            app.MapGet("/api/MisDatos/GetImagenesEmpresa", () => { lock (e) return Json(e.ImagenesEmpresa); });
        }

        // ---- helpers ----

        static IResult Json(object valor) => Results.Text(JsonConvert.SerializeObject(valor), "application/json; charset=utf-8");

        /// <summary>A JSON string whose content is the JSON of <paramref name="valor"/>: the app decodes it twice.</summary>
        static IResult JsonEnTexto(object valor) => Json(JsonConvert.SerializeObject(valor));

        static async Task<T> Leer<T>(HttpRequest req) where T : class
        {
            try
            {
                using var lector = new StreamReader(req.Body);
                return JsonConvert.DeserializeObject<T>(await lector.ReadToEndAsync(), Lectura);
            }
            catch (JsonException) { return null; }
        }

        /// <summary>The app's decryption, or null when the text is not something the app encrypted.</summary>
        static string Descifrar(string cifrado)
        {
            if (cifrado == null) return null;
            if (cifrado == "") return "";
            try { return new FuncionesGlobales().Decrypt(cifrado); }
            catch (Exception) { return null; }
        }

        static Cuenta Buscar(Estado e, string usuario) =>
            string.IsNullOrWhiteSpace(usuario) ? null
            : e.Usuarios.FirstOrDefault(u => string.Equals(u.Usuario, usuario.Trim(), StringComparison.OrdinalIgnoreCase));

        static Cuenta Usuario(Estado e, int empresa, long codigo) =>
            e.Usuarios.FirstOrDefault(u => u.Empresa == empresa && u.Codigo == codigo);

        static object LoginDe(Cuenta u, string mensaje) => new
        {
            u.Usuario, u.Password, u.Empresa, u.Codigo,
            u.Direccion_CenCli, u.Puesto, u.Horario, u.Nombre_Cliente, u.TipoCaptura,
            u.EsTrabajador, u.EmailVerificado,
            Mensaje = mensaje,
            EmpresaCandidato = u.Empresa,
        };

        /// <summary>Why an identifier is refused for its type (a code of the seed's types), or null when it is fine.</summary>
        static string ErrorNif(Estado e, string nif, string tipo)
        {
            nif = (nif ?? "").Trim().ToUpperInvariant();
            var t = e.TiposIdentificador.FirstOrDefault(x => x.Codigo.ToString() == tipo?.Trim());
            if (t == null) return "KO;Tipo de identificador desconocido.";
            bool valido = t.Descripcion.ToUpperInvariant() switch
            {
                "DNI" => Regex.IsMatch(nif, "^[0-9]{8}[A-Z]$") && LetrasDni[int.Parse(nif.Substring(0, 8)) % 23] == nif[8],
                "NIE" => Regex.IsMatch(nif, "^[XYZ][0-9]{7}[A-Z]$")
                         && LetrasDni[int.Parse("XYZ".IndexOf(nif[0]) + nif.Substring(1, 7)) % 23] == nif[8],
                _ => Regex.IsMatch(nif, "^[A-Z0-9]{6,9}$"),
            };
            if (!valido) return $"KO;El número de {t.Descripcion} no es válido.";
            if (e.Usuarios.Any(u => string.Equals(u.NIF, nif, StringComparison.OrdinalIgnoreCase)))
                return "KO;El identificador ya está registrado.";
            return null;
        }

        static CardDataModel OfertaDe(Estado e, int empresa, int centro, int oferta) =>
            e.Ofertas.FirstOrDefault(o => o.Empresa == empresa && o.Centro == centro && o.Oferta == oferta);

        static Inscripcion InscripcionDe(Estado e, long candidato, int empresa, int centro, int oferta) =>
            e.Inscripciones.FirstOrDefault(i => i.Candidato == candidato && i.Empresa == empresa && i.Centro == centro && i.Oferta == oferta);

        /// <summary>An offer as the candidate sees it: whether and when he signed up.</summary>
        static CardDataModel Tarjeta(CardDataModel o, Inscripcion i)
        {
            var tarjeta = Copia(o);
            tarjeta.FechaInscripcion = i?.Fecha ?? "";
            tarjeta.EstaApuntado = i != null;
            return tarjeta;
        }

        static T Copia<T>(T valor) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(valor));

        static IEnumerable<SMS> MensajesDe(Estado e, int empresa, long codigo) =>
            e.Mensajes.Where(m => m.Empresa == empresa && m.Codigo == codigo);

        /// <summary>A conversation's messages, oldest first.</summary>
        static IEnumerable<SMS> Conversacion(Estado e, int empresa, long codigo, long conversacion) =>
            MensajesDe(e, empresa, codigo).Where(m => m.CodigoConversacion == conversacion).OrderBy(m => m.Fecha);

        static bool SinLeer(SMS m) => m.Emisor == "EMPRESA" && m.Estado != "L";

        /// <summary>The preview the app itself makes: over 30 characters, the first 25 and "...".</summary>
        internal static string Vista(string texto) =>
            texto == null ? "" : texto.Length > 30 ? texto.Substring(0, 25) + "..." : texto;

        static string Token() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        static string Base(HttpRequest req) => $"{req.Scheme}://{req.Host}{req.PathBase}";

        static void Enviar(Estado e, string para, string asunto, string texto)
        {
            string linea = $"[correo] Para: {para.ToLowerInvariant()} | {asunto} | {texto}";
            Console.WriteLine(linea);
            e.Correos.Add(linea);
        }
    }
}
