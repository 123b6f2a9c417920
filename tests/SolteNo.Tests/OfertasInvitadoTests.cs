// Job 7 of shared/jobs.md: a guest browses the offers.
namespace SolteNo.Tests
{
    public class OfertasInvitadoTests
    {
        [Fact]
        public async Task Saltar_muestra_las_ofertas_del_servidor()
        {
            await using var server = TestPhone.StartServer(out var api);
            using var phone = TestPhone.Start(api);

            phone.Do("tap SALTAR");
            // The offers come from the test server, so the screen is read only after a town from
            // the loaded list has appeared.
            phone.WaitFor("Sevilla");

            string screen = phone.Screen;
            Assert.Contains("== Ofertas de Empleo ==", screen);
            // Counts the rows that end in their own sign-up button. A guest gets six such rows,
            // one for each offer the server returns.
            Assert.Equal(6, screen.Split('\n').Count(l => l.StartsWith("[fila]") && l.EndsWith("[botón] INSCRIBIRME")));
            foreach (var poblacion in new[] { "Madrid", "Barcelona", "Valencia", "Sevilla" })
                Assert.Contains(poblacion, screen);
        }
    }
}
