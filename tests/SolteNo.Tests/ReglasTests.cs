/*
 * Each case builds one piece on its own and checks its output. The validation cases go through
 * ValidatableObject, whose Validate fills Errors and IsValid from the added rules. Only the
 * template case starts a phone, so that it can run on the UI thread and write a setting first.
 */
using System.Collections.Generic;
using SolteNo.Behaviors;
using SolteNo.Controls.SMS;
using SolteNo.Converters;
using SolteNo.Helpers;
using SolteNo.Models.CustomModels;
using SolteNo.Validations;
using Xamarin.Forms;
using Xunit;

namespace SolteNo.Tests
{
    /// <summary>
    /// Reglas en las que se apoyan los trabajos: validaciones, conversor de errores, plantilla del
    /// chat, cifrado compartido con el servidor y EventToCommandBehavior.
    /// </summary>
    public class ReglasTests
    {
        [Theory]
        [InlineData(null, false)]
        [InlineData("   ", false)]
        [InlineData("texto", true)]
        public void IsNotNullOrEmptyRule_rechaza_vacios(string valor, bool valido)
        {
            var campo = new ValidatableObject<string> { Value = valor };
            campo.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Obligatorio" });

            Assert.Equal(valido, campo.Validate());
            // Errors holds the rule's message when validation fails, and is empty when it passes.
            Assert.Equal(valido ? new List<string>() : new List<string> { "Obligatorio" }, campo.Errors);
        }

        [Theory]
        [InlineData("candidato@empresa.demo", true)]
        [InlineData("candidato@empresa", false)]
        [InlineData("candidato empresa.demo", false)]
        [InlineData("a b@empresa.demo", false)]
        public void IsValidEmail_exige_forma_de_email(string valor, bool valido)
        {
            var campo = new ValidatableObject<string> { Value = valor };
            campo.Validations.Add(new IsValidEmail<string> { ValidationMessage = "Email" });

            Assert.Equal(valido, campo.Validate());
            Assert.Equal(valido, campo.IsValid);
        }

        [Fact]
        public void FirstValidationErrorConverter_da_el_primer_error_o_nada()
        {
            var conversor = new FirstValidationErrorConverter();

            Assert.Equal("uno", conversor.Convert(new List<string> { "uno", "dos" }, typeof(string), null, null));
            // An empty list gives null, so no error text is shown.
            Assert.Null(conversor.Convert(new List<string>(), typeof(string), null, null));
        }

        [Fact]
        public void MyTemplateSelector_pone_a_la_empresa_en_su_burbuja()
        {
            using var phone = TestPhone.Start();
            var celdas = phone.OnUi(() =>
            {
                Settings.SetGeneralSettings("ImagenCandidatoTQ", "");
                var selector = new MyTemplateSelector();
                // Only the exact upper-case "EMPRESA" gets the emisor cell. Any other sender,
                // lower case or null falls to the receptor cell.
                return new[] { "EMPRESA", "TRABAJADOR", "empresa", null }
                    .Select(emisor => selector.SelectTemplate(new SMS { Emisor = emisor }, null).CreateContent().GetType())
                    .ToList();
            });

            Assert.Equal(new[] { typeof(EmisorViewCell), typeof(ReceptorViewCell), typeof(ReceptorViewCell), typeof(ReceptorViewCell) }, celdas);
        }

        [Fact]
        public void Cifrado_ida_y_vuelta_y_determinista()
        {
            var fg = new FuncionesGlobales();
            // The same input must give the same output each time, and Decrypt must return the
            // original text.
            string cifrado = fg.Encrypt("Contraseña1");

            Assert.NotEqual("Contraseña1", cifrado);
            Assert.Equal(cifrado, fg.Encrypt("Contraseña1"));
            Assert.Equal("Contraseña1", fg.Decrypt(cifrado));
        }

        [Fact]
        public void EventToCommandBehavior_ejecuta_el_comando_del_contexto()
        {
            int veces = 0;
            var entry = new Entry { BindingContext = new { Validar = new Command(() => veces++) } };
            var behavior = new EventToCommandBehavior { EventName = "TextChanged" };
            // The command is bound by name, so the behavior must take the BindingContext of the
            // entry it is attached to.
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, "Validar");
            entry.Behaviors.Add(behavior);

            entry.Text = "a";
            entry.Text = "ab";

            // Each text change runs the command once, so two changes give two runs.
            Assert.Equal(2, veces);
        }
    }
}
