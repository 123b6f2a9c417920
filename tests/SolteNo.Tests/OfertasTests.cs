// Jobs 8 to 12 of shared/jobs.md: search, filters, an offer's detail with its map, signing up
// (signed in, unverified, as a guest) and my offers; then the branches they rest on.
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SolteNo.Helpers;
using SolteNo.Models.CustomModels;
using SolteNo.Services.Data;
using SolteNo.ViewModels.Ofertas;
using Xamarin.Forms;

namespace SolteNo.Tests
{
    public class OfertasTests
    {
        /// <summary>
        /// These are seeded accounts. Entrar pairs Trabajador with Trabajador1 (user 1001, whose
        /// sign-ups work) and Candidato with Candidato1 (user 2001, unverified and with no
        /// sign-ups).
        /// </summary>
        const string Trabajador = "trabajador@empresa.demo", Candidato = "candidato@empresa.demo";
        /// <summary>
        /// This is the start of the label the list shows when nothing matches. The filter theory
        /// expects it exactly when there are zero rows.
        /// </summary>
        const string Vacia = "No se ha localizado ninguna oferta";

        /// <summary>
        /// Keeps only the lines the phone renders as list rows, so counts and checks ignore titles,
        /// bars and other text on the screen.
        /// </summary>
        static List<string> Filas(TestPhone phone) =>
            phone.Screen.Split('\n').Where(l => l.StartsWith("[fila]")).ToList();

        /// <summary>
        /// Signs in from the login page, with field 1 as the email and field 2 as the password. It
        /// then waits until the offers list has loaded, marked by a Sevilla row.
        /// </summary>
        static void Entrar(TestPhone phone, string usuario, string clave)
        {
            phone.Do("type 1 " + usuario, "type 2 " + clave, "tap Acceder");
            phone.WaitFor("Sevilla");
        }

        /// <summary>
        /// Reads the sign-ups straight from the backend's Estado while holding its lock. This
        /// checks that a tap reached the server and did not just change the UI.
        /// </summary>
        static bool Inscrito(WebApplication server, long candidato, int oferta)
        {
            var estado = server.Services.GetRequiredService<Backend.Estado>();
            lock (estado) return estado.Inscripciones.Any(i => i.Candidato == candidato && i.Oferta == oferta);
        }

        [Fact]
        public async Task Buscar_estrecha_la_lista_por_puesto_o_poblacion_y_vacio_la_restaura()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            phone.Do("tap SALTAR");
            phone.WaitFor("Sevilla");

            // Field 1 is the search box. Each type replaces its text, and "Mozo" matches the title
            // of two offers.
            phone.Do("type 1 Mozo");
            Assert.Equal(2, Filas(phone).Count);
            Assert.All(Filas(phone), f => Assert.StartsWith("[fila] Mozo de almacén |", f));

            // A town name narrows the list too, so the search looks at both the title and the town
            // columns.
            phone.Do("type 1 Madrid");
            Assert.Equal(2, Filas(phone).Count);
            Assert.All(Filas(phone), f => Assert.Contains("| Madrid |", f));

            // An empty search brings back all six offers.
            phone.Do("type 1 ");
            Assert.Equal(6, Filas(phone).Count);
        }

        [Fact]
        public async Task Filtros_estrechan_la_lista_y_guardan_icono_y_eleccion()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            phone.Do("tap SALTAR");
            phone.WaitFor("Sevilla");

            // Index 0 in each picker means no filter, as the reset below shows, so these picks
            // choose real entries from both lists.
            phone.Do("tap Filtros", "pick 1 2", "pick 2 2", "tap Aplicar Filtros");   // Dependiente/a, Madrid
            Assert.StartsWith("[fila] Dependiente/a | 30/11/2026 | Madrid |", Assert.Single(Filas(phone)));
            // The toolbar item's icon shows whether a filter is active: filter_on here, and
            // filter_off once both pickers are back at 0.
            Assert.Contains("[barra] Filtros (filter_on)", phone.Screen);

            // Reopening the filter page shows that the earlier choice was kept in both pickers.
            phone.Do("tap Filtros");
            Assert.Contains("[selector 1]: Dependiente/a {", phone.Screen);
            Assert.Contains("[selector 2]: Madrid {", phone.Screen);

            // Setting both pickers to index 0 clears the filter and restores the full list.
            phone.Do("pick 1 0", "pick 2 0", "tap Aplicar Filtros");
            Assert.Equal(6, Filas(phone).Count);
            Assert.Contains("[barra] Filtros (filter_off)", phone.Screen);
        }

        /// <summary>
        /// Each case gives the picker indexes for title and town, the title or town every row must
        /// carry (null skips that check), and the expected row count.
        /// </summary>
        [Theory]
        [InlineData(3, 0, "Mozo de almacén", null, 2)]       // by title: Madrid and Sevilla
        [InlineData(0, 1, null, "Barcelona", 2)]             // by town: Dependiente/a and Administrativo/a
        [InlineData(1, 2, null, null, 0)]                    // both, Administrativo/a in Madrid: none, the empty label
        public async Task Filtro_por_puesto_por_poblacion_por_ambos_y_sin_resultados(int puesto, int poblacion, string titulo, string pueblo, int filas)
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            phone.Do("tap SALTAR");
            phone.WaitFor("Sevilla");

            phone.Do("tap Filtros", $"pick 1 {puesto}", $"pick 2 {poblacion}", "tap Aplicar Filtros");

            Assert.Equal(filas, Filas(phone).Count);
            if (titulo != null) Assert.All(Filas(phone), f => Assert.StartsWith($"[fila] {titulo} |", f));
            if (pueblo != null) Assert.All(Filas(phone), f => Assert.Contains($"| {pueblo} |", f));
            // The empty label appears exactly when no row matches, and never together with rows.
            Assert.Equal(filas == 0, phone.Screen.Contains(Vacia));
        }

        [Fact]
        public async Task Detalle_muestra_la_oferta_y_un_pin_en_su_poblacion()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            phone.Do("tap SALTAR");
            phone.WaitFor("Sevilla");

            // Tapping text from an offer row opens that offer's detail page.
            phone.Do("tap radiofrecuencia");
            // Waiting for the pin means the map part of the detail is on screen before the page is
            // read.
            phone.WaitFor("[pin]");

            var screen = phone.Screen;
            Assert.StartsWith("== Mozo de almacén ==", screen);
            Assert.Contains("Lunes a sábado, de 14:00 a 22:00", screen);
            // The pin sits on the offer's town and is printed with its latitude and longitude.
            Assert.Contains("[pin] Sevilla (37.3891, -5.9845)", screen);
            Assert.Contains("[botón] INSCRIBIRME", screen);
        }

        [Fact]
        public async Task Inscribirme_en_la_lista_y_el_detalle_verificado_queda_en_el_servidor()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            Entrar(phone, Trabajador, "Trabajador1");

            // The first row's button is tapped. Its row changes in place to a disabled INSCRITO
            // button, and the server records user 1001 for offer 501.
            phone.Do("tap INSCRIBIRME");   // Mozo de almacén, Madrid
            Assert.StartsWith("[fila] Mozo de almacén | 02/11/2026 | Madrid", Filas(phone)[0]);
            Assert.EndsWith("[botón] INSCRITO (desactivado)", Filas(phone)[0]);
            Assert.True(Inscrito(server, 1001, 501));

            phone.Do("tap Atención al cliente");   // Dependiente/a, Barcelona
            phone.WaitFor("Turnos rotativos");
            phone.Do("tap INSCRIBIRME");
            Assert.Contains("[botón] INSCRITO (desactivado)", phone.Screen);
            Assert.True(Inscrito(server, 1001, 502));

            // Going back shows that the sign-up made from the detail (offer 502, the second row)
            // also shows in the list.
            phone.Do("back");
            Assert.EndsWith("[botón] INSCRITO (desactivado)", Filas(phone)[1]);
        }

        [Fact]
        public async Task Inscribirme_sin_email_verificado_da_el_aviso_en_la_lista_y_el_detalle()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            Entrar(phone, Candidato, "Candidato1");

            // One tap is made from the list and one from the detail. Each must give its own toast,
            // hence the count of two below.
            phone.Do("tap INSCRIBIRME");
            phone.Do("tap Atención al cliente");
            phone.WaitFor("Turnos rotativos");
            phone.Do("tap INSCRIBIRME");

            Assert.Equal(2, phone.Dialogs.Count(d => d == "[toast] Es necesario que verifique su email, para que pueda inscribirse en las distintas ofertas..."));
            // The button stays INSCRIBIRME, and the server holds no sign-up at all for user 2001.
            Assert.Contains("[botón] INSCRIBIRME", phone.Screen);
            var estado = server.Services.GetRequiredService<Backend.Estado>();
            lock (estado) Assert.DoesNotContain(estado.Inscripciones, i => i.Candidato == 2001);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Invitado_pasa_por_el_login_y_vuelve_a_la_oferta_inscrito(bool desdeDetalle)
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            phone.Do("tap SALTAR");
            phone.WaitFor("Sevilla");

            // Dependiente/a, Madrid: its detail, or the fifth row's button.
            if (desdeDetalle) phone.Do("tap Venta y asesoramiento", "tap INSCRIBIRME");
            else phone.Do("tap INSCRIBIRME 5");
            // A guest is sent to the login page instead of being signed up, and nothing has
            // reached the server yet.
            Assert.StartsWith("== Login ==", phone.Screen);
            Assert.False(Inscrito(server, 1001, 505));

            phone.Do("type 1 " + Trabajador, "type 2 Trabajador1", "tap Acceder");
            // After signing in, the app returns to the offer's detail, whichever path started it,
            // and completes the sign-up. That is why the wait ends at INSCRITO.
            phone.WaitFor("INSCRITO");

            var screen = phone.Screen;
            Assert.StartsWith("== Dependiente/a ==", screen);
            Assert.Contains("Fines de semana, de 10:00 a 21:00", screen);
            Assert.Contains("[botón] INSCRITO (desactivado)", screen);
            Assert.True(Inscrito(server, 1001, 505));
        }

        [Fact]
        public async Task Mis_ofertas_lista_y_desapuntarme_la_quita_tambien_del_servidor()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            Entrar(phone, Trabajador, "Trabajador1");

            // Opens the side menu and then the signed-in user's own offers. The seed has user 1001
            // signed up only for offer 504 in Sevilla.
            phone.Do("menu", "tap Mis Ofertas");
            phone.WaitFor("DESAPUNTARME");
            Assert.StartsWith("[fila] Mozo de almacén | 23/11/2026 | Sevilla", Assert.Single(Filas(phone)));
            // While a row is present, the empty notice is absent.
            Assert.DoesNotContain("Todavía no se ha inscrito", phone.Screen);

            // Unsubscribing removes the row, shows the notice and deletes the sign-up on the
            // server.
            phone.Do("tap DESAPUNTARME");

            Assert.Empty(Filas(phone));
            Assert.Contains("Todavía no se ha inscrito en ninguna oferta", phone.Screen);
            Assert.False(Inscrito(server, 1001, 504));
        }

        [Fact]
        public async Task Mis_ofertas_que_fallan_no_devuelven_la_lista_general()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            // Calls the data service directly, without the UI, against the running server.
            var datos = new DataOfertas();
            Assert.Equal(6, (await datos.GetOfertasAsync(1001)).Count);

            // Once the server is stopped, the my-offers call gives an empty list rather than the
            // six general offers. A failure therefore never shows up as the user's own sign-ups.
            await server.StopAsync();
            Assert.Empty(await datos.GetMisOfertasAsync(1001));
        }

        [Fact]
        public void Filtro_guardado_se_aplica_a_la_lista_cargada()
        {
            // No server is started, because the view model works on an in-memory list here.
            using var phone = TestPhone.Start();
            var ofertas = new ObservableCollection<CardDataModel>
            {
                new() { Id = 1, Titulo = "B", Poblacion = "Madrid" },
                new() { Id = 2, Titulo = "A", Poblacion = "Sevilla" },
                new() { Id = 3, Titulo = "A", Poblacion = "Madrid" },
            };

            var filas = phone.OnUi(() =>
            {
                // Title index 0 means no title filter, so only the saved town setting narrows the
                // list.
                Settings.SetGeneralSettings("PuestoTQ", "0");
                Settings.SetGeneralSettings("PoblacionTQ", "1"); // Madrid, after "Sin Especificar"
                var lista = new ListView();
                // ComprobarFiltradoAnterior reads the saved settings and sets the ListView's
                // ItemsSource to the matching rows. It works here with nulls for the other
                // constructor arguments.
                new CardDataViewModel(null, null, ofertas, null, lista, false).ComprobarFiltradoAnterior(ofertas);
                return lista.ItemsSource.Cast<CardDataModel>().Select(o => o.Id).ToList();
            });

            // Ids 1 and 3 are the two Madrid rows, kept in their original order.
            Assert.Equal(new[] { 1, 3 }, filas);
            // The source collection keeps all three items; only the view's items are filtered.
            Assert.Equal(3, ofertas.Count);
        }

        [Fact]
        public async Task Mis_ofertas_sin_inscripciones_muestra_el_aviso()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            // The Candidato account has no sign-ups, so its own list is empty.
            Entrar(phone, Candidato, "Candidato1");

            phone.Do("menu", "tap Mis Ofertas");
            phone.WaitFor("Todavía no se ha inscrito en ninguna oferta");
            Assert.Empty(Filas(phone));
        }
    }
}
