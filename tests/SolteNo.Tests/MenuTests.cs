// Jobs 13-16 and 21-24 of shared/jobs.md: the menu's pages (Mis Datos, Mis Documentos, Registro de
// horas, Firma), the social buttons, the back button, the web page and the alert service.
using Microsoft.Extensions.DependencyInjection;
using SolteNo.Helpers;
using SolteNo.Services.Dialog;
using SolteNo.Views.Comun;
using Xamarin.Forms;

namespace SolteNo.Tests
{
    /// <summary>
    /// Tests that use the backend each start their own server and pass its address to the phone.
    /// The social-button, web page and alert tests start the phone with no server.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// The seed worker's login. It goes with the password "Trabajador1" in Trabajando and
        /// Portal, and one test turns off its email verification on the server.
        /// </summary>
        const string Trabajador = "trabajador@empresa.demo";

        /// <summary>
        /// Blocks until the offers title shows, so that later steps run on the logged-in screen and
        /// not on the login form.
        /// </summary>
        static void Entrar(TestPhone phone, string usuario, string password)
        {
            phone.Do("type 1 " + usuario, "type 2 " + password, "tap Acceder");
            phone.WaitFor("== Ofertas de Empleo ==");
        }

        /// <summary>
        /// Callers pass the text of the page's last item, for example botones.Last(), so the taps
        /// that follow find every item already read.
        /// </summary>
        static void AbrirDelMenu(TestPhone phone, string opcion, string espera)
        {
            phone.Do("menu", "tap " + opcion);
            phone.WaitFor(espera);
        }

        /// <summary>The portal address a tile opens for the seed worker.</summary>
        static string Portal(string seccion) => new Uri(
            $"{App.WebPeldeZaUrl}/Candi/CandiLoginAuto.aspx?1={new FuncionesGlobales().Encrypt(Trabajador)}" +
            $"&2={System.Web.HttpUtility.UrlEncode(new FuncionesGlobales().Encrypt("Trabajador1"))}&3={seccion}").ToString();

        /// <summary>
        /// Gives back a phone that is logged in as the seed worker. The caller owns it and disposes
        /// it with using.
        /// </summary>
        static TestPhone Trabajando(string api)
        {
            var phone = TestPhone.Start(api);
            Entrar(phone, Trabajador, "Trabajador1");
            return phone;
        }

        /// <summary>
        /// The seed worker's email is verified, so the page has no Verificar Email button, and each
        /// of the seven tiles opens its portal section. Portal builds the expected address:
        /// App.WebPeldeZaUrl plus /Candi/CandiLoginAuto.aspx, with 1 as the encrypted user, 2 as
        /// the encrypted, URL-encoded password and 3 as the section code. It passes that string
        /// through Uri, so it compares in the form that Uri.ToString gives.
        /// </summary>
        [Fact]
        public async Task MisDatos_abre_cada_seccion_del_portal()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = Trabajando(api);

            AbrirDelMenu(phone, "Mis Datos", "Vestuario");
            Assert.DoesNotContain("Verificar Email", phone.Screen);
            foreach (var tile in new[] { "Datos Generales", "Fotografía", "Curriculum", "Estudios", "Idiomas", "Experiencia", "Vestuario" })
                phone.Do("tap " + tile);

            // The sections must be opened one per tap, in tap order and with nothing else, so a
            // missing, repeated or extra address fails.
            Assert.Equal(new[] { "DGENERALES", "DFOTO", "DCV", "DESTUDIOS", "DIDIOMAS", "DEXPERIENCIA", "DVESTUARIO" }.Select(Portal), phone.Opened);
        }

        [Fact]
        public async Task MisDatos_sin_verificar_pide_confirmacion_y_envia_el_correo()
        {
            await using var server = TestPhone.StartServer(out var api);
            // The server's list of sent emails. The test takes it before the phone starts so that
            // it sees each email the app triggers.
            var correos = server.Services.GetRequiredService<Backend.Estado>().Correos;
            using var phone = TestPhone.Start(api);
            Entrar(phone, "candidato@empresa.demo", "Candidato1");
            AbrirDelMenu(phone, "Mis Datos", "Datos Generales");

            // The candidate account is unverified. The first tap only asks for confirmation, and
            // cancelling it must send no email.
            phone.Do("tap Verificar Email");
            Assert.Contains("Verificación del correo electrónico", phone.Phone.Pending);
            phone.Do("cancel");
            Assert.Empty(correos);

            // The same action is reached through the picture name of the verify image. Confirming
            // with ok sends exactly one email, and that email names the candidate.
            phone.Do("tap verificar.png", "ok");
            Assert.Contains(phone.Dialogs, d => d.Contains("¡Correo de verificación enviado con éxito!"));
            Assert.Contains("candidato@empresa.demo", Assert.Single(correos));
        }

        [Fact]
        public async Task Sin_verificar_cada_boton_avisa_y_no_abre_nada()
        {
            await using var server = TestPhone.StartServer(out var api);
            // Verification is turned off before login, so the app learns the unverified state when
            // the worker logs in.
            server.Services.GetRequiredService<Backend.Estado>().Usuarios.Single(u => u.Usuario == Trabajador).EmailVerificado = false;
            using var phone = Trabajando(api);

            // Seven, four and three buttons: 7 + 4 + 3 = 14 taps in all.
            var paginas = new (string Opcion, string[] Botones)[]
            {
                ("Mis Datos", new[] { "Datos Generales", "Fotografía", "Curriculum", "Estudios", "Idiomas", "Experiencia", "Vestuario" }),
                ("Mis Documentos", new[] { "Nóminas", "Certif. IRPF", "Doc. Personal", "Doc. Empresa" }),
                ("Registro de horas", new[] { "Fichaje", "Grabar Partes", "Consulta de marcajes" }),
            };
            foreach (var (opcion, botones) in paginas)
            {
                AbrirDelMenu(phone, opcion, botones.Last());
                foreach (var boton in botones) phone.Do("tap " + boton);
            }

            var toasts = phone.Dialogs.Where(d => d.StartsWith("[toast] Es necesario que verifique su email")).ToList();
            // Fourteen distinct warning texts means each button gives its own wording, and none of
            // them opens an address.
            Assert.Equal(14, toasts.Distinct().Count());
            Assert.Empty(phone.Opened);
        }

        [Fact]
        public async Task MisDatos_sin_vestuario_en_el_servidor_no_lo_muestra()
        {
            await using var server = TestPhone.StartServer(out var api);
            // With HayVestuario set to "N", the test waits for Experiencia instead, because
            // Vestuario would never appear.
            server.Services.GetRequiredService<Backend.Estado>().HayVestuario = "N";
            using var phone = Trabajando(api);

            AbrirDelMenu(phone, "Mis Datos", "Experiencia");

            Assert.DoesNotContain("Vestuario", phone.Screen);
        }

        [Fact]
        public async Task MisDocumentos_abre_cada_documento_del_portal()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = Trabajando(api);

            AbrirDelMenu(phone, "Mis Documentos", "Doc. Empresa");
            phone.Do("tap Nóminas", "tap Certif. IRPF", "tap Doc. Personal", "tap Doc. Empresa");

            // Each of the four document buttons opens its own portal code, in the order tapped.
            Assert.Equal(new[] { "DOCNOMINA", "DOCIRPF", "DOCS", "DOCEMPRESA" }.Select(Portal), phone.Opened);
        }

        [Fact]
        public async Task RegistroDeHoras_abre_fichaje_partes_y_marcajes()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = Trabajando(api);

            AbrirDelMenu(phone, "Registro de horas", "Consulta de marcajes");
            phone.Do("tap Fichaje", "tap Grabar Partes", "tap Consulta de marcajes");

            // Fichaje, Grabar Partes and Consulta de marcajes open F2, F3 and FCONSULTA, in that
            // order.
            Assert.Equal(new[] { "F2", "F3", "FCONSULTA" }.Select(Portal), phone.Opened);
        }

        [Fact]
        public async Task Firma_abre_la_firma_del_portal()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = Trabajando(api);

            // There is no page to wait for. The tap opens the signing portal straight away, and
            // the app stays on the offers page.
            phone.Do("menu", "tap Firma");

            Assert.Equal(Portal("FD"), Assert.Single(phone.Opened));
            Assert.Contains("== Ofertas de Empleo ==", phone.Screen);
        }

        [Fact]
        public void Los_botones_sociales_abren_sus_paginas()
        {
            using var phone = TestPhone.Start();
            // SALTAR enters without logging in, which is why this test needs no server.
            phone.Do("tap SALTAR");

            // The social icons have no text, so they are tapped by their picture names. The test
            // opens the menu again before each tap.
            phone.Do("menu", "tap facebook.png", "menu", "tap linkedin.png", "menu", "tap instagram.png");

            Assert.Equal(new[] { "https://www.facebook.com/empresademo/", "https://es.linkedin.com/company/empresa-demo", "https://www.instagram.com/empresa.demo/" }, phone.Opened);
        }

        [Fact]
        public async Task Atras_vuelve_a_las_ofertas_y_en_ellas_pide_otra_pulsacion_para_salir()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = Trabajando(api);

            // Each pair holds a menu option and text that shows once that page has loaded. Each
            // page's title must match its option, and back must return to the offers.
            foreach (var (opcion, espera) in new[] { ("Mis Ofertas", "Sevilla"), ("Mis Datos", "Vestuario"), ("Registro de horas", "Fichaje"), ("Mis Documentos", "Nóminas"), ("Notificaciones", "== Notificaciones ==") })
            {
                AbrirDelMenu(phone, opcion, espera);
                Assert.Contains($"== {opcion} ==", phone.Screen);
                phone.Do("back");
                Assert.Contains("== Ofertas de Empleo ==", phone.Screen);
            }
            // Back from a section page must not start the exit prompt.
            Assert.DoesNotContain(phone.Dialogs, d => d.Contains("Pulse una vez más"));

            // On the offers page, the first back only warns and keeps the app running. The second
            // back ends it.
            phone.Do("back");
            Assert.Contains("[toast] Pulse una vez más para salir...", phone.Dialogs);
            Assert.False(phone.Phone.Ended);
            phone.Do("back");
            Assert.True(phone.Phone.Ended);
        }

        /// <summary>
        /// Pushes the page modally on the UI thread without awaiting, then looks up the view named
        /// webView on it.
        /// </summary>
        static WebView Web(TestPhone phone, string direccion, string titulo) => phone.OnUi(() =>
        {
            var page = new WebViewPage(new Uri(direccion), titulo);
            phone.App.MainPage.Navigation.PushModalAsync(page);
            return page.FindByName<WebView>("webView");
        });

        /// <summary>
        /// Raises Navigating the way a link tap would. True means the page cancelled the navigation
        /// to handle the address itself.
        /// </summary>
        static bool Navegar(TestPhone phone, WebView web, string direccion) => phone.OnUi(() =>
        {
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, direccion);
            web.SendNavigating(args);
            return args.Cancel;
        });

        [Fact]
        public void WebViewPage_muestra_la_direccion_y_entrega_los_documentos_al_telefono()
        {
            using var phone = TestPhone.Start();
            var web = Web(phone, "https://www.portal.example/Docs/", "Documentos");

            Assert.Contains("== Documentos ==", phone.Screen);
            Assert.Contains("[web] https://www.portal.example/Docs/", phone.Screen);
            // A PDF link is cancelled in the view and handed to the phone once.
            Assert.True(Navegar(phone, web, "https://www.portal.example/Docs/nomina.pdf"));
            Assert.Equal("https://www.portal.example/Docs/nomina.pdf", Assert.Single(phone.Opened));
        }

        /// <summary>
        /// These cases cover an uppercase .DOCX, which counts as a document, and .aspx pages, which
        /// stay in the view even when their query ends in .pdf.
        /// </summary>
        [Theory]
        [InlineData("https://www.portal.example/Docs/Contrato.DOCX", true)]
        [InlineData("https://www.portal.example/Docs/lista.aspx", false)]
        [InlineData("https://www.portal.example/Candi/FirmaPdf.aspx?doc=1.pdf", false)]
        [InlineData("https://www.portal.example/Candi/visorpdf.aspx?doc=1.pdf", false)]
        public void WebViewPage_solo_entrega_enlaces_a_documentos(string enlace, bool entregado)
        {
            using var phone = TestPhone.Start();
            var web = Web(phone, "https://www.portal.example/Docs/", "Documentos");

            Assert.Equal(entregado, Navegar(phone, web, enlace));
            // A delivered link is recorded in Uri form. A link that is not delivered leaves
            // phone.Opened empty.
            Assert.Equal(entregado ? new[] { new Uri(enlace).ToString() } : Array.Empty<string>(), phone.Opened);
        }

        [Fact]
        public async Task DialogService_muestra_la_alerta_y_acaba_al_cerrarla()
        {
            using var phone = TestPhone.Start();

            // The alert's task must stay pending until the alert is closed. The five-second
            // WaitAsync makes the test fail if closing never completes the task, instead of
            // hanging.
            var tarea = phone.OnUi(() => new DialogService().ShowAlertAsync("Mensaje enviado", "Quality App", "Aceptar"));

            Assert.Contains("[alerta] Quality App: Mensaje enviado [Aceptar]", phone.Screen);
            Assert.False(tarea.IsCompleted);
            phone.Do("ok");
            await tarea.WaitAsync(TimeSpan.FromSeconds(5));
        }
    }
}
