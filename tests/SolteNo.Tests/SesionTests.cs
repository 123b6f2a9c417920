// Jobs 2, 4, 5 and 20 of shared/jobs.md: sign in, forgot password, resume the saved session, sign
// out; and the error paths they rest on. (Job 1 without network is checked by hand under
// `unshare -rn`: the app reads the network state from the system, which a test cannot switch off.)
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SolteNo.Helpers;
using SolteNo.Views.Login;

namespace SolteNo.Tests
{
    public class SesionTests
    {
        const string Trabajador = "trabajador@empresa.demo", Candidato = "candidato@empresa.demo";

        /// <summary>
        /// Types the user into field 1 and the password into field 2, taps Acceder and returns only
        /// once the offers heading shows; WaitFor fails the test if it does not appear within 20 s,
        /// so every caller can assume the sign-in went through.
        /// </summary>
        static void Acceder(TestPhone phone, string usuario, string clave)
        {
            phone.Do($"type 1 {usuario}", $"type 2 {clave}", "tap Acceder");
            phone.WaitFor("== Ofertas de Empleo ==");
        }

        /// <summary>
        /// Opens the side menu and keeps only the screen lines that begin with "[fila]", so the
        /// count is the number of menu rows the signed-in role sees.
        /// </summary>
        static List<string> Menu(TestPhone phone)
        {
            phone.Do("menu");
            phone.WaitFor("== Menú ==");
            return phone.Screen.Split('\n').Where(l => l.StartsWith("[fila]")).ToList();
        }

        /// <summary>
        /// Single throws unless exactly one account has that user name; it returns the server's own
        /// object, so a test can change it between app starts.
        /// </summary>
        static Backend.Cuenta Cuenta(WebApplication server, string usuario) =>
            server.Services.GetRequiredService<Backend.Estado>().Usuarios.Single(u => u.Usuario == usuario);

        /// <summary>
        /// Counts LoginPage instances on the modal stack, read on the UI thread: 0 means the app is
        /// signed in or skipped past login, and 1 means the login page is shown.
        /// </summary>
        static int Logins(TestPhone phone) => phone.OnUi(() => phone.App.MainPage.Navigation.ModalStack.Count(p => p is LoginPage));

        [Fact]
        public async Task Acceder_como_trabajador_da_su_menu_sus_inscripciones_y_envia_el_token()
        {
            // Each test gets its own server with a fresh seed, so changes to accounts or mails
            // never leak into another test.
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);

            Acceder(phone, Trabajador, "Trabajador1");
            // The worker's own inscriptions show on the offers as INSCRITO once the signed-in
            // offers list loads.
            phone.WaitFor("[botón] INSCRITO");

            Assert.Equal(0, Logins(phone));
            var menu = Menu(phone);
            // A worker gets 7 menu rows, with the hours log as the fifth (index 4).
            Assert.Equal(7, menu.Count);
            Assert.Contains("[fila] Registro de horas", menu[4]);
            string pantalla = phone.Screen;
            Assert.Contains(Trabajador, pantalla);
            Assert.Contains("\n2\n", pantalla); // mensajes sin leer
            // After a kept session the app saves the "S" flag, the account's photo and a device
            // token that the server must also hold.
            Assert.Equal("S", Settings.GetGeneralSettings("SessionActivaTQ"));
            Assert.Equal(Cuenta(server, Trabajador).Imagen, Settings.GetGeneralSettings("ImagenCandidatoTQ"));
            Assert.Contains(Cuenta(server, Trabajador).Dispositivos, d => d.Token == Settings.GetGeneralSettings("TokenDeviceTQ"));
        }

        [Fact]
        public async Task Candidato_sin_mantener_sesion_tiene_su_menu_y_el_siguiente_arranque_pide_el_login()
        {
            await using var server = TestPhone.StartServer(out var api);
            string ajustes;
            using (var phone = TestPhone.Start(api))
            {
                ajustes = phone.SettingsFile;
                // Switches the first toggle off before signing in, which is why the session flag
                // below is "N" and no photo is stored.
                phone.Do("toggle 1");
                Acceder(phone, Candidato, "Candidato1");

                Assert.Equal(4, Menu(phone).Count);
                Assert.Equal("N", Settings.GetGeneralSettings("SessionActivaTQ"));
                Assert.Equal("", Settings.GetGeneralSettings("ImagenCandidatoTQ"));
            }

            // A new phone on the same settings file acts as a restart; with the session not kept
            // it must show the login and never start the "Accediendo..." resume.
            using var otra = TestPhone.Start(api, settingsFile: ajustes);
            Assert.Equal(1, Logins(otra));
            Assert.DoesNotContain("[cargando] Accediendo...", otra.Dialogs);
        }

        [Fact]
        public async Task Acceder_con_campos_vacios_o_clave_erronea_no_entra()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);

            // With both fields empty the form only shows its two validation lines and opens no
            // dialog at all.
            phone.Do("tap Acceder");
            Assert.Contains("Introduzca su usuario.", phone.Screen);
            Assert.Contains("Introduzca su contraseña.", phone.Screen);
            Assert.Empty(phone.Dialogs);

            phone.Do($"type 1 {Trabajador}", "type 2 Otra", "tap Acceder");
            phone.WaitFor("[alerta] Login incorrecto: Usuario o contraseña incorrectos.");
            Assert.Equal(1, Logins(phone));
            // A rejected sign-in leaves no user saved in the settings.
            Assert.Null(Settings.GetGeneralSettings("UsuarioTQ"));
        }

        [Fact]
        public async Task He_olvidado_mi_contrasena_pide_el_usuario_y_muestra_la_respuesta_del_servidor()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);

            // The first tap has an empty user field, the second an unknown user and the third a
            // seeded one; the server's message is shown each time.
            phone.Do("tap He olvidado mi contraseña");
            phone.WaitFor("[alerta] Quality App: Es necesario que introduzca su Usuario");

            phone.Do("type 1 nadie@empresa.demo", "tap He olvidado mi contraseña");
            phone.WaitFor("No se ha podido enviar el correo de recuperación de contraseña. No existe ningún usuario con ese email.");

            phone.Do($"type 1 {Candidato}", "tap He olvidado mi contraseña");
            phone.WaitFor("¡Correo de recuperación enviado con éxito!");
            // The server records every mail it sends, so the recovery mail can be checked by
            // address and subject.
            Assert.Contains(server.Services.GetRequiredService<Backend.Estado>().Correos,
                c => c.Contains(Candidato) && c.Contains("Recuperación de contraseña"));
        }

        [Fact]
        public async Task Reanudar_la_sesion_de_un_candidato_sin_verificar_envia_el_correo_el_token_y_la_foto()
        {
            await using var server = TestPhone.StartServer(out var api);
            string ajustes;
            using (var phone = TestPhone.Start(api))
            {
                ajustes = phone.SettingsFile;
                Acceder(phone, Candidato, "Candidato1");
            }
            // With the first phone off, the server forgets the candidate's devices and gets a new
            // photo, so the resume below must register the token again and download the new photo.
            var candidato = Cuenta(server, Candidato);
            candidato.Dispositivos.Clear();
            candidato.Imagen = Cuenta(server, Trabajador).Imagen;

            using var otra = TestPhone.Start(api, settingsFile: ajustes);
            // Resuming an unverified candidate first asks to send the verification mail; each "ok"
            // answers the dialog shown at that moment.
            otra.WaitFor("[confirmar] Verificación del correo electrónico");
            otra.Do("ok");
            otra.WaitFor("¡Correo de verificación enviado con éxito!");
            otra.Do("ok");
            otra.WaitFor("== Ofertas de Empleo ==");

            Assert.Equal(0, Logins(otra));
            Assert.Equal(4, Menu(otra).Count);
            Assert.Contains(Candidato, otra.Screen);
            Assert.Contains(server.Services.GetRequiredService<Backend.Estado>().Correos,
                c => c.Contains(Candidato) && c.Contains("VerificarEmail?codigo=2001"));
            Assert.Equal(candidato.Imagen, Settings.GetGeneralSettings("ImagenCandidatoTQ"));
            Assert.Contains(candidato.Dispositivos, d => d.Token == Settings.GetGeneralSettings("TokenDeviceTQ"));
        }

        [Fact]
        public async Task Credenciales_guardadas_rechazadas_avisan_borran_la_sesion_y_se_puede_volver_a_entrar()
        {
            await using var server = TestPhone.StartServer(out var api);
            string ajustes;
            using (var phone = TestPhone.Start(api))
            {
                ajustes = phone.SettingsFile;
                Acceder(phone, Trabajador, "Trabajador1");
            }
            // Stores a new password with the app's own Encrypt, so the credentials saved by the
            // first phone no longer match.
            Cuenta(server, Trabajador).Password = new FuncionesGlobales().Encrypt("Nueva1");

            using var otra = TestPhone.Start(api, settingsFile: ajustes);
            otra.WaitFor("No se ha podido regresar a la sesión activa");
            // A rejected resume clears the session flag and falls back to the login page.
            Assert.Null(Settings.GetGeneralSettings("SessionActivaTQ"));
            Assert.Equal(1, Logins(otra));

            // Signing in again with the new password works and restores the worker's 7-row menu.
            Acceder(otra, Trabajador, "Nueva1");
            Assert.Equal(0, Logins(otra));
            Assert.Equal(7, Menu(otra).Count);

            // The server answers the next resumed login with an error status (404 outside its routes).
            using var tercera = TestPhone.Start(server.Urls.First() + "/otra", settingsFile: ajustes);
            tercera.WaitFor("No se ha podido regresar a la sesión activa");
            Assert.Equal(1, Logins(tercera));
        }

        [Fact]
        public async Task Cerrar_sesion_vuelve_al_menu_de_invitado_y_no_se_reanuda()
        {
            await using var server = TestPhone.StartServer(out var api);
            string ajustes;
            using (var phone = TestPhone.Start(api))
            {
                ajustes = phone.SettingsFile;
                Acceder(phone, Trabajador, "Trabajador1");
                // Signing out brings back the login page, and SALTAR goes on as a guest to offers
                // that show INSCRIBIRME instead of INSCRITO.
                phone.Do("menu", "tap Cerrar Sesión");
                phone.WaitFor("[botón] Acceder");
                phone.Do("tap SALTAR");
                phone.WaitFor("[botón] INSCRIBIRME");

                Assert.DoesNotContain("INSCRITO", phone.Screen);
                // A guest menu has exactly these two rows, in this order.
                Assert.Equal(new[] { "[fila] Login | Iniciar Sesión", "[fila] Ofertas de Empleo | Descubra nuevas oportunidades" }, Menu(phone));
                Assert.DoesNotContain(Trabajador, phone.Screen);
            }

            // After signing out, a restart on the same settings neither resumes nor shows the
            // resume dialog.
            using var otra = TestPhone.Start(api, settingsFile: ajustes);
            Assert.Equal(1, Logins(otra));
            Assert.DoesNotContain("[cargando] Accediendo...", otra.Dialogs);
        }
    }
}
