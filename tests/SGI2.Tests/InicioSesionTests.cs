/*
 * Covers signing in through the Home/Index form. It checks where the administrator and a plain
 * user are sent, the session cookie, a wrong password, logging out, and protected pages that send
 * a visitor without a session back to the form.
 */
using Xunit;

namespace SGI2.Tests
{
    public class InicioSesionTests : Prueba
    {
        [Fact]
        public async Task ElAdministradorEntraConRDYVaAlTablero()
        {
            // Redirects are not followed, so the Location and Set-Cookie headers of the sign-in
            // answer can be read.
            var cliente = ClienteSinRedirigir();
            Assert.Contains("Iniciar sesión", await Pagina(cliente, "/"));
            var respuesta = await Enviar(cliente, "/Home/Index", ("user", "RD"), ("password", "RD"));
            Assert.Equal("/MainDepto", respuesta.Headers.Location.OriginalString);
            Assert.Contains(respuesta.Headers.GetValues("Set-Cookie"), x => x.StartsWith("sgiv3cookie="));
        }

        [Fact]
        public async Task UnaContraseñaErroneaSeQuedaEnElFormulario()
        {
            await EntrarAdministrador();
            // The wrong password is tried on a fresh client, so the earlier sign-in's cookie plays
            // no part.
            var respuesta = await Enviar(Cliente(), "/Home/Index", ("user", "RD"), ("password", "otra"));
            Assert.Contains("Nombre de usuario o contraseña incorrectos", await Texto(respuesta));
        }

        [Fact]
        public async Task UnUsuarioVaAMain()
        {
            var admin = await EntrarAdministrador();
            var clave = Unico("U");
            // The new user belongs to RD and has the key as both name and password; Destino
            // returns where the sign-in sends it.
            await CrearUsuario(admin, clave, IdDepartamento("RD"));
            Assert.Equal("/Home/Main", await Destino(clave, clave));
        }

        [Fact]
        public async Task SalirTerminaLaSesion()
        {
            var cliente = ClienteSinRedirigir();
            await Enviar(cliente, "/Home/Index", ("user", "RD"), ("password", "RD"));
            await cliente.GetAsync("/Home/Logout");
            var respuesta = await cliente.GetAsync("/MainDepto");
            // After logout the old cookie no longer opens the page, so the answer redirects to the
            // sign-in form.
            Assert.StartsWith("http://localhost/Home/Index", respuesta.Headers.Location.ToString());
        }

        [Fact]
        public async Task SinSesionResponsablesDepartamentosYProcedimientosPidenEntrar()
        {
            // Each URL gets a new client with no cookie. When Location is missing, the
            // null-conditional passes null and the assertion fails.
            foreach (var url in new[] { "/Responsables", "/Departamentos", "/Procedimientos/Agregar/1" })
                Assert.StartsWith("http://localhost/Home/Index", (await ClienteSinRedirigir().GetAsync(url)).Headers.Location?.ToString());
        }
    }
}
