/*
 * Tests the mail configuration end to end against a local aiosmtpd: saving the SMTP settings,
 * posting the general settings form, sending a test message, and the error shown once mail
 * settings are cleared.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace SGI2.Tests
{
    public class ConfiguracionTests : Prueba
    {
        [Fact]
        public async Task LaConfiguracionGuardaElCorreoYEnviaLaPrueba()
        {
            var admin = await EntrarAdministrador();
            using var servidor = new ServidorCorreo();
            // The finally clears the mail settings so later tests do not send to a server that is
            // gone.
            try
            {
                await ConfigurarCorreo(admin, servidor);
                Assert.Contains($"value=\"{servidor.Puerto}\"", await Pagina(admin, "/Configuracion/Correo"));

                // The general form posted back as a browser sends it, hidden mail fields included.
                var nombre = Unico("Tecnológico ");
                // Takes each input whose name attribute comes right before its value attribute and
                // sends it back, changing only NombreTecnologico.
                var campos = Regex.Matches(await Pagina(admin, "/Configuracion"), "name=\"(\\w+)\" value=\"([^\"]*)\"")
                    .Select(m => (m.Groups[1].Value, m.Groups[1].Value == "NombreTecnologico" ? nombre : m.Groups[2].Value)).ToArray();
                Assert.Contains(nombre, await Texto(await Enviar(admin, "/Configuracion", campos)));
                var guardada = Consultar(c => c.Configuraciones.Single());
                Assert.Equal(("127.0.0.1", servidor.Puerto, nombre), (guardada.Smtpserver, guardada.Smtpport, guardada.NombreTecnologico));

                var mensaje = Unico("Mensaje de prueba ");
                Assert.Contains("Correo enviado.", await Texto(await Enviar(admin, "/Configuracion/PruebaCorreo",
                    ("correo", "destino@sgi.example"), ("mensaje", mensaje))));
                // Delivery is asynchronous, so this waits up to 20 × 100 ms, two seconds, for the
                // first message.
                for (var i = 0; i < 20 && servidor.Mensajes().Count == 0; i++)
                    await Task.Delay(100);
                var correo = Assert.Single(servidor.Mensajes());
                Assert.Contains("Este es un correo de prueba.", correo);
                // Mensajes has already decoded the body, so the HTML paragraph can be matched as
                // plain text.
                Assert.Contains($"<p>{mensaje}</p>", correo);
            }
            finally
            {
                await ConfigurarCorreo(admin, null);
            }
            // Once the settings have been cleared, the same request reports that mail is not
            // configured.
            var sinServidor = await Texto(await Enviar(admin, "/Configuracion/PruebaCorreo", ("correo", "destino@sgi.example"), ("mensaje", "x")));
            Assert.Contains("Ha ocurrido un error: No se han configurado las opciones de envio de correo", sinServidor);
        }
    }
}
