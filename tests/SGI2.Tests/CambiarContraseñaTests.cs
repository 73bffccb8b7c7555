/*
 * Tests of password changes: a changed password must be the only one accepted, for both a user and
 * a department, and blank or overlong passwords must be refused.
 */
using Xunit;

namespace SGI2.Tests
{
    public class CambiarContraseñaTests : Prueba
    {
        /// <summary>
        /// Posts the new password from a client that is already signed in and returns the reply
        /// text.
        /// </summary>
        private static async Task<string> Cambiar(HttpClient cliente, string contraseña) =>
            await Texto(await Enviar(cliente, "/Home/CambiarContraseña", ("password", contraseña)));

        [Fact]
        public async Task UnUsuarioYUnDepartamentoEntranConSuNuevaContraseña()
        {
            var admin = await EntrarAdministrador();
            var depto = Unico("CC");
            await CrearUsuario(admin, depto + "U", await CrearDepartamento(admin, depto));
            // Runs the same checks for a user, who lands on /Home/Main, and for its department,
            // which lands on /MainDepto.
            foreach (var (clave, destino) in new[] { (depto + "U", "/Home/Main"), (depto, "/MainDepto") })
            {
                Assert.Contains("La contraseña ha sido cambiada exitosamente.", await Cambiar(await Entrar(clave, clave), "nueva" + clave));
                Assert.Equal(destino, await Destino(clave, "nueva" + clave));
                Assert.Null(await Destino(clave, clave));
                // The saved password is looked up in Usuarios first, then in Departamentos. It
                // must differ from the typed text, and the saved value must not work as a
                // password.
                var guardada = Consultar(c => c.Usuarios.SingleOrDefault(x => x.Clave == clave)?.Contraseña ?? c.Departamentos.Single(x => x.Clave == clave).Contraseña);
                Assert.NotEqual("nueva" + clave, guardada);
                Assert.Null(await Destino(clave, guardada));
            }
        }

        [Fact]
        public async Task UnaContraseñaEnBlancoOMayorDe16SeRechaza()
        {
            var clave = Unico("CC");
            await CrearUsuario(await EntrarAdministrador(), clave, IdDepartamento("RD"));
            var cliente = await Entrar(clave, clave);
            // A single space counts as blank.
            Assert.Contains("La contraseña no puede estar en blanco", await Cambiar(cliente, " "));
            // Seventeen characters, one more than the limit of 16.
            Assert.Contains("La contraseña no deben contener mas de 16 caracteres.", await Cambiar(cliente, new string('x', 17)));
            // Neither refused change touched the old password.
            Assert.Equal("/Home/Main", await Destino(clave, clave));
        }
    }
}
