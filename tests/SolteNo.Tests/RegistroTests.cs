// Job 6 of shared/jobs.md: a new user registers in three pages, and the rules that registration rests on.
using Microsoft.Extensions.DependencyInjection;
using SolteNo.ViewModels.Register;

namespace SolteNo.Tests
{
    public class RegistroTests
    {
        /// <summary>
        /// This email belongs to no seeded user, so registering with it can succeed.
        /// </summary>
        const string Nuevo = "nuevo@empresa.demo";

        /// <summary>From the login page to RegisterPage2 with the given email and passwords.</summary>
        static void HastaDatosPersonales(TestPhone phone, string email = Nuevo, string repetida = "Nuevo1")
        {
            // The privacy toggle must be on before Continuar, or the first page stays open, as the
            // main test shows.
            phone.Do("tap Regístrese", "type 1 " + email, "type 2 Nuevo1", "type 3 " + repetida, "toggle 1", "tap Continuar");
            phone.WaitFor("Datos personales");
        }

        /// <summary>
        /// Finds a backend account by email regardless of case, while holding the Estado lock. It
        /// returns null when there is none, which the tests use to prove no account was created.
        /// </summary>
        static Backend.Cuenta Usuario(Microsoft.AspNetCore.Builder.WebApplication server, string email)
        {
            var estado = server.Services.GetRequiredService<Backend.Estado>();
            lock (estado) return estado.Usuarios.FirstOrDefault(u => string.Equals(u.Usuario, email, StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public async Task Registro_en_tres_paginas_da_de_alta_al_usuario_que_luego_accede()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            var estado = server.Services.GetRequiredService<Backend.Estado>();

            // The privacy link opens an alert holding the backend's RGPD text. It is checked in
            // the transcript, where alerts are recorded.
            phone.Do("tap Regístrese", "tap Política de Privacidad y Aviso Legal");
            Assert.Contains("[alerta] Política de Privacidad y Aviso Legal: " + estado.RGPD, phone.Transcript);
            // Continuing without accepting shows the notice and stays on page one.
            phone.Do("type 1 " + Nuevo, "type 2 Nuevo1", "type 3 Nuevo1", "tap Continuar");
            phone.WaitFor("Es necesario que acepte la Política de Privacidad y Aviso Legal.");
            Assert.DoesNotContain("Datos personales", phone.Screen);
            phone.Do("toggle 1", "tap Continuar");
            phone.WaitFor("Datos personales");
            Assert.Contains("[selector 1]: DNI {0: DNI | 1: NIE | 2: Pasaporte}", phone.Screen);
            // The names and identifier are typed in lower case, and field 5 is typed with
            // brackets, a space and a dash.
            phone.Do("type 1 Ana", "type 2 Ruiz", "type 3 Gil", "type 4 11111111h", "type 5 (600) 111-222", "tap Registrarse");
            phone.WaitFor("Registro finalizado con éxito");

            var nuevo = Usuario(server, Nuevo);
            Assert.NotNull(nuevo);
            // The stored account has the names and NIF upper-cased, TipoIden "1" for DNI at
            // selector index 0, and the mobile reduced to its nine digits.
            Assert.Equal(("ANA", "RUIZ", "GIL", "1", "11111111H", "600111222"),
                (nuevo.Nombre, nuevo.Apellido1, nuevo.Apellido2, nuevo.TipoIden, nuevo.NIF, nuevo.Movil));
            // The welcome mail goes to the new address and carries the account's code as a codigo=
            // parameter.
            Assert.Contains(estado.Correos, c => c.StartsWith("[correo] Para: " + Nuevo + " | Bienvenido/a") && c.Contains($"codigo={nuevo.Codigo}&"));

            // Finalizar goes back to login, where the new credentials work. The menu then shows
            // the email upper-cased.
            phone.Do("tap Finalizar");
            phone.WaitFor("[botón] Acceder");
            phone.Do("type 1 " + Nuevo, "type 2 Nuevo1", "tap Acceder");
            phone.WaitFor("Ofertas de Empleo");
            phone.Do("menu");
            phone.WaitFor("Cerrar Sesión");
            Assert.Contains(Nuevo.ToUpperInvariant(), phone.Screen);
            // The phone must have logged no errors along the whole flow.
            Assert.Empty(phone.Phone.Errors);
        }

        [Fact]
        public async Task Email_ya_dado_de_alta_o_mal_formado_no_pasa_de_la_primera_pagina()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);

            // The taken-email check ignores case: the seeded candidate address typed in mixed case
            // is rejected.
            phone.Do("tap Regístrese", "type 1 Candidato@Empresa.demo", "type 2 Nuevo1", "type 3 Nuevo1", "tap Continuar");
            Assert.Contains("[campo 1]: Candidato@Empresa.demo\nEl email proporcionado ya ha sido dado de alta.", phone.Screen);

            // Typing replaces field 1. An address with no dot after the @ fails the format check.
            phone.Do("type 1 nuevo@empresa", "tap Continuar");
            Assert.Contains("[campo 1]: nuevo@empresa\nIntroduzca un email válido.", phone.Screen);
            Assert.DoesNotContain("Datos personales", phone.Screen);
        }

        [Fact]
        public async Task Contraseñas_distintas_muestran_el_error_en_la_repeticion()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);

            // The toggle is set first here, so only the mismatched repeat blocks the page. Its
            // error sits under field 3, whose text is shown masked.
            phone.Do("tap Regístrese", "toggle 1", "type 1 " + Nuevo, "type 2 Nuevo1", "type 3 Nuevo2", "tap Continuar");
            Assert.Contains("[campo 3]: ******\nLa contraseña y su confirmación, no coinciden", phone.Screen);
            Assert.DoesNotContain("Datos personales", phone.Screen);

            // Correcting only the repeat is enough to reach page two.
            phone.Do("type 3 Nuevo1", "tap Continuar");
            phone.WaitFor("Datos personales");
        }

        [Fact]
        public async Task Identificador_rechazado_para_su_tipo_pasa_con_el_tipo_elegido_en_el_selector()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            HastaDatosPersonales(phone);

            // X1234567L is refused under the default DNI type (index 0), and no account is
            // created.
            phone.Do("type 1 Ana", "type 2 Ruiz", "type 4 X1234567L", "tap Registrarse");
            Assert.Contains("[campo 4]: X1234567L\nNIF incorrecto o ya registrado.", phone.Screen);
            Assert.Null(Usuario(server, Nuevo));

            // Picking NIE (index 1) makes the same value valid. The stored TipoIden is "2", one
            // more than the selector index.
            phone.Do("pick 1 1", "tap Registrarse");
            phone.WaitFor("Registro finalizado con éxito");
            Assert.Equal(("2", "X1234567L"), (Usuario(server, Nuevo).TipoIden, Usuario(server, Nuevo).NIF));
        }

        [Fact]
        public async Task Sin_tipos_de_identificador_se_registra_sin_identificador()
        {
            await using var server = TestPhone.StartServer(out var api);
            var estado = server.Services.GetRequiredService<Backend.Estado>();
            // All identifier types are removed before the phone starts, so the second page has
            // none to offer.
            lock (estado) estado.TiposIdentificador.Clear();
            using var phone = TestPhone.Start(api);
            HastaDatosPersonales(phone);

            phone.Do("type 1 Ana", "type 2 Ruiz", "tap Registrarse");
            phone.WaitFor("Registro finalizado con éxito");
            // With no type to choose from, the account is stored with TipoIden "0".
            Assert.Equal("0", Usuario(server, Nuevo).TipoIden);
            Assert.Empty(phone.Phone.Errors);
        }

        [Fact]
        public async Task Movil_vale_solo_con_9_cifras_quitados_espacios_guiones_y_parentesis()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            HastaDatosPersonales(phone);

            // After brackets, spaces and dashes are removed, "(600) 111-22" has eight digits and
            // "600 111 2223" has ten. Both fail because exactly nine are required.
            foreach (var movil in new[] { "(600) 111-22", "600 111 2223" })
            {
                phone.Do("type 1 Ana", "type 2 Ruiz", "type 5 " + movil, "tap Registrarse");
                Assert.Contains($"[campo 5]: {movil}\nIntroduzca un teléfono móvil correcto, por favor", phone.Screen);
            }
            Assert.Null(Usuario(server, Nuevo));

            // Only field 5 is retyped, since the names stay filled in.
            phone.Do("type 5 600-111-222", "tap Registrarse");
            phone.WaitFor("Registro finalizado con éxito");
            Assert.Equal("600111222", Usuario(server, Nuevo).Movil);
        }

        [Fact]
        public async Task Respuesta_KO_del_alta_muestra_su_motivo_sin_correo_y_Finalizar_vuelve_al_login()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            var estado = server.Services.GetRequiredService<Backend.Estado>();
            HastaDatosPersonales(phone);
            // Someone else takes the email while this user fills in the second page.
            lock (estado) estado.Usuarios.Add(new Backend.Cuenta { Usuario = Nuevo.ToUpperInvariant(), Empresa = 1, Codigo = 3000 });

            // The server now answers KO. The third page shows the server's reason and only a
            // Finalizar button.
            phone.Do("type 1 Ana", "type 2 Ruiz", "tap Registrarse");
            phone.WaitFor("[botón] Finalizar");
            Assert.Contains("Registro\nEl email ya está registrado.\n[botón] Finalizar", phone.Screen);
            // No welcome mail is sent after a KO answer.
            Assert.Empty(estado.Correos);

            phone.Do("tap Finalizar");
            phone.WaitFor("[botón] Acceder");
        }

        [Fact]
        public async Task Respuesta_OK_pide_el_correo_de_bienvenida_del_codigo_y_muestra_su_fallo()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);
            var estado = server.Services.GetRequiredService<Backend.Estado>();

            // RegisterViewModel3 takes the answer as "OK;" followed by the account code and asks
            // for that code's welcome mail. Code 9999 matches no user, so SMS holds the not-found
            // message and no mail is sent.
            Assert.Equal("No existe el usuario.", phone.OnUi(() => new RegisterViewModel3(null, "OK;9999").SMS));
            Assert.Empty(estado.Correos);
            // Code 2001 is the seeded candidate, so the mail goes to that address and SMS reports
            // success.
            Assert.StartsWith("Registro finalizado con éxito", phone.OnUi(() => new RegisterViewModel3(null, "OK;2001").SMS));
            Assert.Contains("[correo] Para: candidato@empresa.demo | Bienvenido/a", Assert.Single(estado.Correos));
        }
    }
}
