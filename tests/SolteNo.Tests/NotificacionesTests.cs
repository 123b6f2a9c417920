// Jobs 3, 17, 18 and 19 of shared/jobs.md: opening from a notification, the chats list, a chat and
// the notification setting, with the paths they rest on (empty message, refused send, setting's
// failure, the chat's timer).
using System.Net.Http.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using PhoneStandIn;
using SolteNo.Behaviors;
using SolteNo.ViewModels.SMS;
using SolteNo.Views.Notificaciones;
using Xamarin.Forms;

namespace SolteNo.Tests
{
    /// <summary>
    /// The worker's code on the server is 1001. Conversation 1 is "Cambio de turno", and the
    /// worker's two chats are listed with the most recent first.
    /// </summary>
    public class NotificacionesTests
    {
        const string Trabajador = "trabajador@empresa.demo";

        [Fact]
        public async Task Notificacion_reanuda_la_sesion_y_abre_el_chat_con_mensajes_sin_leer()
        {
            await using var server = TestPhone.StartServer(out var api);
            string ajustes;
            // The first phone logs in and is then disposed. Only its settings file is kept, so the
            // second phone starts with the saved session.
            using (var antes = Entrar(api, Trabajador, "Trabajador1")) ajustes = antes.SettingsFile;
            // The unread message is now in the second (older) chat: the notification is about that one.
            var estado = server.Services.GetRequiredService<Backend.Estado>();
            // The lock is taken because the server's request handlers share the same state. "L"
            // marks a message as read, so afterwards only the company message beginning "A ti." is
            // unread.
            lock (estado)
                foreach (var m in estado.Mensajes.Where(m => m.Emisor == "EMPRESA"))
                    m.Estado = m.TextoExtendido.StartsWith("A ti.") ? "E" : "L";

            // Starting as if from a notification must open the chat with unread messages, with no
            // login step (no SALTAR).
            using var phone = TestPhone.Start(api, notificacion: true, settingsFile: ajustes);
            phone.WaitFor("Cualquier duda nos escribes por aquí");

            Assert.IsType<NotificacionesChatPage>(phone.CurrentPage);
            Assert.Contains("== Nómina de noviembre ==", phone.Screen);
            Assert.DoesNotContain("[botón] SALTAR", phone.Screen);
            phone.Do("back");
            Assert.Contains("== Notificaciones ==", phone.Screen);
            // Back from a chat opened this way leads to the chats list, with its two rows.
            Assert.Equal(2, Filas(phone.Screen).Count);
        }

        [Fact]
        public async Task Notificaciones_lista_los_chats_y_el_menu_suma_los_no_leidos()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = Entrar(api, Trabajador, "Trabajador1");
            await Escribir(api, 2, "¿Te ha llegado bien?");

            phone.Do("menu");
            // Conversation 2 now has 1 unread message and conversation 1 has 2, so the menu shows
            // a total of 3 under the entry's label.
            Assert.Contains("Mensajes recibidos y enviados" + Environment.NewLine + "3" + Environment.NewLine, phone.Screen);
            phone.Do("tap Notificaciones");
            phone.WaitFor("Cambio de turno");

            var filas = Filas(phone.Screen);
            Assert.Equal(2, filas.Count);
            // Screen joins a row's parts with " | ". The last part is the unread count, and the
            // preview of a long message is cut short with "...".
            Assert.StartsWith("[fila] Nómina de noviembre | ¿Te ha llegado bien? | ", filas[0]);
            Assert.EndsWith(" | 1", filas[0]);
            Assert.StartsWith("[fila] Cambio de turno | Recuerda llevar el calzad... | ", filas[1]);
            Assert.EndsWith(" | 2", filas[1]);
        }

        [Fact]
        public async Task Sin_chats_se_ve_el_texto_de_lista_vacia()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = Entrar(api, "candidato@empresa.demo", "Candidato1");

            phone.Do("menu", "tap Notificaciones");
            phone.WaitFor("Todavía no ha recibido ninguna notificación...");
            // With no conversations, the list has no rows, and only the empty-list text shows.
            Assert.Empty(Filas(phone.Screen));
        }

        [Fact]
        public async Task Chat_muestra_los_mensajes_los_marca_leidos_y_envia()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = AbrirChat(api);

            // Opening the chat shows its four messages and marks every company message on the
            // server as read.
            Assert.Equal(4, Filas(phone.Screen).Count);
            Assert.Equal(0, Conversacion(server, 1).Count(m => m.Emisor == "EMPRESA" && m.Estado != "L"));

            phone.Do("type 1 Llegaré a las 14:00", "tap Enviar");
            phone.WaitFor("[fila] Llegaré a las 14:00");
            Assert.Contains(Conversacion(server, 1), m => m.Emisor == "TRABAJADOR" && m.TextoExtendido == "Llegaré a las 14:00");

            phone.Do("back");
            Assert.Contains("== Notificaciones ==", phone.Screen);
            // After reading, the row has two separators, so three parts, one fewer than the " | 2"
            // row before. No unread count is shown any more.
            Assert.Contains(Filas(phone.Screen), f => f.StartsWith("[fila] Cambio de turno | Llegaré a las 14:00 | ") && f.Count(c => c == '|') == 2);
        }

        [Fact]
        public async Task Mensaje_vacio_marca_el_campo_y_no_se_envia()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = AbrirChat(api);

            phone.Do("tap Enviar");

            // The view model and the editor are read on the UI thread. The empty send marks both
            // the validation error and the error line color.
            var (error, linea) = phone.OnUi(() =>
            {
                var page = (NotificacionesChatPage)phone.CurrentPage;
                return (((SMSViewModel)page.BindingContext).TextoEnviar.Errors.FirstOrDefault(),
                        LineColorBehavior.GetLineColor(page.FindByName<Editor>("entryMensaje")));
            });
            Assert.Equal("Introduzca un mensaje", error);
            Assert.Equal((Color)phone.App.Resources["ErrorColor"], linea);
            Assert.Equal(4, Filas(phone.Screen).Count);
            // Nothing is added on screen or on the server: still four messages each.
            Assert.Equal(4, Conversacion(server, 1).Count);
        }

        [Fact]
        public async Task Envio_rechazado_avisa_y_quita_el_mensaje()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = AbrirChat(api);
            // 501 characters is one over the server's limit. The alert shows the app's text
            // followed by the server's "KO;..." reply.
            string largo = new string('x', 501);

            phone.Do($"type 1 {largo}", "tap Enviar");
            phone.WaitFor("Mensaje no enviado");

            Assert.Contains("[alerta] Mensaje no enviado: No se ha podido enviar el mensaje, inténtelo de nuevo más tarde. "
                + "KO;El mensaje no puede superar los 500 caracteres. [OK]", phone.Transcript);
            Assert.DoesNotContain(Filas(phone.Screen), f => f.Contains(largo));
            // The refused message is taken off the list, and the server still holds four messages.
            Assert.Equal(4, Conversacion(server, 1).Count);
        }

        [Fact]
        public async Task Chat_abierto_sin_servidor_avisa_al_enviar()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = Entrar(api, Trabajador, "Trabajador1");
            phone.Do("menu", "tap Notificaciones");
            phone.WaitFor("Cambio de turno");
            // The server stops after the list has loaded, so opening the chat and sending happen
            // with no server. The WaitFor on the alert is the check.
            await server.StopAsync();

            phone.Do("tap Cambio de turno");
            phone.WaitFor("[botón] Enviar");
            phone.Do("type 1 Llegaré a las 14:00", "tap Enviar");
            phone.WaitFor("Mensaje no enviado");
        }

        [Fact]
        public async Task Temporizador_trae_los_mensajes_de_la_empresa_mientras_el_chat_esta_abierto()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = AbrirChat(api);
            bool fueraDelHiloDeLaInterfaz = false;
            // Any change to the collection raised off the UI thread sets the flag.
            PhonePlatform.Ui.Invoke(() => ((SMSViewModel)phone.CurrentPage.BindingContext).SMSChatCollection.CollectionChanged +=
                (s, e) => fueraDelHiloDeLaInterfaz |= !PhonePlatform.Ui.IsCurrent);
            // A phone collects garbage at any time; the chat's timer must survive it.
            GC.Collect();
            // The second collection, after finalizers have run, also frees anything the first pass
            // left for finalizing.
            GC.WaitForPendingFinalizers();
            GC.Collect();

            await Escribir(api, 1, "Te esperamos en la nave 2");
            // The timer's first round comes 20 s after the chat opened: give it one more round.
            if (!phone.Phone.Wait("[fila] Te esperamos en la nave 2")) phone.WaitFor("[fila] Te esperamos en la nave 2");
            // Settle lets queued updates run before the thread check and the read-state check.
            phone.Phone.Settle();
            Assert.False(fueraDelHiloDeLaInterfaz);
            Assert.Equal(0, Conversacion(server, 1).Count(m => m.Emisor == "EMPRESA" && m.Estado != "L"));

            // Once the chat is left, a new company message stays unread (past the timer's 20 s).
            phone.Do("back");
            // The test waits 22 s, more than one 20 s round. The menu's count of 1 shows the timer
            // stopped with the page and did not mark the message read.
            await Escribir(api, 1, "¿Lo has leído?");
            Thread.Sleep(TimeSpan.FromSeconds(22));
            phone.Do("menu");
            Assert.Contains("Mensajes recibidos y enviados" + Environment.NewLine + "1" + Environment.NewLine, phone.Screen);
        }

        [Fact]
        public async Task Configuracion_muestra_y_cambia_el_estado_del_servidor()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = AbrirConfiguracion(api);

            // Turning the switch off must reach the server as "N" for worker 1001.
            phone.Do("toggle 1");
            phone.WaitFor("[interruptor 1] off");
            var estado = server.Services.GetRequiredService<Backend.Estado>();
            lock (estado) Assert.Equal("N", estado.Usuarios.Single(u => u.Codigo == 1001).Notificaciones);
        }

        [Fact]
        public async Task Configuracion_sin_servidor_avisa_y_deja_el_interruptor()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = AbrirConfiguracion(api);
            await server.StopAsync();

            // With the server down, the app warns and puts the switch back on.
            phone.Do("toggle 1");
            phone.WaitFor("Recepción de Notificaciones");

            Assert.Contains("[alerta] Recepción de Notificaciones: Lo sentimos, no se ha podido cambiar el estado en este momento, "
                + "inténtelo de nuevo más tarde. [OK]", phone.Transcript);
            Assert.Contains("[interruptor 1] on", phone.Screen);
        }

        static TestPhone Entrar(string api, string usuario, string clave)
        {
            var phone = TestPhone.Start(api);
            phone.Do($"type 1 {usuario}", $"type 2 {clave}", "tap Acceder");
            phone.WaitFor("== Ofertas de Empleo ==");
            return phone;
        }

        /// <summary>
        /// Opens conversation 1 and waits for one of its message texts, so every message is loaded
        /// before the test goes on.
        /// </summary>
        static TestPhone AbrirChat(string api)
        {
            var phone = Entrar(api, Trabajador, "Trabajador1");
            phone.Do("menu", "tap Notificaciones");
            phone.WaitFor("Cambio de turno");
            phone.Do("tap Cambio de turno");
            phone.WaitFor("calzado de seguridad");
            return phone;
        }

        /// <summary>
        /// The settings page is reached through the chats page's chat_settings.png icon. The switch
        /// starts on for the seed worker.
        /// </summary>
        static TestPhone AbrirConfiguracion(string api)
        {
            var phone = Entrar(api, Trabajador, "Trabajador1");
            phone.Do("menu", "tap Notificaciones", "tap chat_settings.png");
            phone.WaitFor("[interruptor 1] on");
            Assert.Contains("== Configuración ==", phone.Screen);
            return phone;
        }

        /// <summary>The company writes to the worker in a conversation, as its own system does.</summary>
        static async Task Escribir(string api, long conversacion, string texto)
        {
            // Posts as EMPRESA for company 1, worker 1001. The server answers with the JSON string
            // "OK", quotes included.
            using var http = new HttpClient();
            var reply = await http.PostAsJsonAsync(api + "/api/Notificaciones/addsms",
                new { Empresa = 1, Codigo = 1001, CodigoConversacion = conversacion, Emisor = "EMPRESA", TextoExtendido = texto });
            Assert.Equal("\"OK\"", await reply.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Copies the matching messages under the lock. The messages themselves are still the
        /// server's objects.
        /// </summary>
        static List<SolteNo.Models.CustomModels.SMS> Conversacion(WebApplication server, long conversacion)
        {
            var estado = server.Services.GetRequiredService<Backend.Estado>();
            lock (estado) return estado.Mensajes.Where(m => m.Codigo == 1001 && m.CodigoConversacion == conversacion).ToList();
        }

        /// <summary>
        /// Keeps only the list rows that Screen writes with the "[fila]" prefix.
        /// </summary>
        static List<string> Filas(string screen) => screen.Split(Environment.NewLine).Where(l => l.StartsWith("[fila]")).ToList();
    }
}
