/*
 * Tests the administrator's department pages: adding, refusing a duplicate clave, editing the
 * superior, changing the password and deleting. Each step is checked through the list page or by
 * trying to sign in.
 */
using Xunit;

namespace SGI2.Tests
{
    public class DepartamentosTests : Prueba
    {
        /// <summary>True when the department signs in: the Usuarios page opens instead of the sign-in form.</summary>
        private static async Task<bool> Entra(string clave, string contraseña) =>
            (await Pagina(await Entrar(clave, contraseña), "/Usuarios")).Contains("<h1>Usuarios</h1>");

        [Fact]
        public async Task ElAdministradorAgregaCambiaYEliminaUnDepartamento()
        {
            var admin = await EntrarAdministrador();
            var clave = Unico("D");
            var superior = Unico("S");
            var idSuperior = (await CrearDepartamento(admin, superior)).ToString();
            var id = (await CrearDepartamento(admin, clave)).ToString();
            Assert.True(await Entra(clave, clave));
            // Same clave in lower case; it is still refused, so the duplicate check ignores case.
            var repetida = await Texto(await Enviar(admin, "/Departamentos/Agregar", ("Departamento.Clave", clave.ToLower()),
                ("Departamento.Nombre", Unico("OTRO ")), ("Departamento.IdSuperior", idSuperior)));
            Assert.Contains("Ya existe un departamento con la misma clave.", repetida);

            Assert.Contains("DEPTO " + clave, await Pagina(admin, $"/Departamentos/Editar/{id}"));
            // Keeps the clave and name but moves the department under the superior created above.
            await Enviar(admin, "/Departamentos/Editar", ("Departamento.Id", id), ("Departamento.Clave", clave),
                ("Departamento.Nombre", "DEPTO " + clave), ("Departamento.IdSuperior", idSuperior));
            // The list row shows the clave, the name and the superior's name in that order.
            Assert.Matches($"{clave}</td>\\s*<td>DEPTO {clave}</td>\\s*<td>DEPTO {superior}</td>", await Pagina(admin, "/Departamentos"));

            Assert.Contains(clave, await Pagina(admin, $"/Departamentos/CambiarContrasena/{id}"));
            await Enviar(admin, "/Departamentos/CambiarContrasena", ("Id", id), ("Contraseña", "nueva"));
            // After the change the clave no longer works as the password.
            Assert.False(await Entra(clave, clave));
            Assert.True(await Entra(clave, "nueva"));

            Assert.Contains(clave, await Pagina(admin, $"/Departamentos/Eliminar/{id}"));
            await Enviar(admin, "/Departamentos/Eliminar", ("Id", id));
            Assert.DoesNotContain($">{clave}<", await Pagina(admin, "/Departamentos"));
            // A deleted department can no longer sign in.
            Assert.False(await Entra(clave, "nueva"));
        }
    }
}
