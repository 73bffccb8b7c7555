/*
 * Tests the user pages through HTTP. The administrator can add, edit, re-password and delete any
 * user, while a signed-in department only sees and edits users of its own department. Sign-in
 * results are checked through Destino, which gives the page reached after logging in, or null when
 * the login fails.
 */
using Xunit;

namespace SGI2.Tests
{
    public class UsuariosTests : Prueba
    {
        [Fact]
        public async Task ElAdministradorAgregaEditaYEliminaUnUsuario()
        {
            var admin = await EntrarAdministrador();
            var rd = IdDepartamento("RD").ToString();
            // A blank name is refused with a validation message.
            var sinNombre = await Texto(await Enviar(admin, "/Usuarios/Agregar", ("Usuario.Clave", Unico("U")),
                ("Usuario.Nombre", ""), ("Usuario.IdDepartamento", rd)));
            Assert.Contains("Escriba el nombre del usuario.", sinNombre);

            var clave = Unico("U");
            var id = (await CrearUsuario(admin, clave, int.Parse(rd))).ToString();
            Assert.Contains("USUARIO " + clave, await Pagina(admin, "/Usuarios"));
            Assert.Contains("USUARIO " + clave, await Pagina(admin, $"/Usuarios/Editar/{id}"));
            await Enviar(admin, "/Usuarios/Editar", ("Usuario.Id", id), ("Usuario.Clave", clave), ("Usuario.Nombre", "nuevo " + clave),
                ("Usuario.Correo", "nuevo@sgi.example"), ("Usuario.IdDepartamento", rd));
            // The regex allows whitespace between cells. The edited name is shown in upper case,
            // followed by the mail and the department key RD-ADMINISTRADOR.
            Assert.Matches($"NUEVO {clave}</td>\\s*<td>nuevo@sgi.example</td>\\s*<td>RD-ADMINISTRADOR</td>", await Pagina(admin, "/Usuarios"));

            Assert.Contains(clave, await Pagina(admin, $"/Usuarios/CambiarContrasena/{id}"));
            await Enviar(admin, "/Usuarios/CambiarContrasena", ("Id", id), ("password", "otra"));
            // After the change, the old password no longer signs in, and the new one lands on
            // /Home/Main.
            Assert.Null(await Destino(clave, clave));
            Assert.Equal("/Home/Main", await Destino(clave, "otra"));

            Assert.Contains(clave, await Pagina(admin, $"/Usuarios/Eliminar/{id}"));
            await Enviar(admin, "/Usuarios/Eliminar", ("Id", id));
            // A deleted user leaves the list and can no longer sign in.
            Assert.DoesNotContain($">{clave}<", await Pagina(admin, "/Usuarios"));
            Assert.Null(await Destino(clave, "otra"));
        }

        [Fact]
        public async Task UnDepartamentoSoloVeYEditaSusUsuarios()
        {
            var admin = await EntrarAdministrador();
            var depto = Unico("D");
            var idDepto = await CrearDepartamento(admin, depto);
            var propio = Unico("U");
            var ajeno = Unico("U");
            var idPropio = await CrearUsuario(admin, propio, idDepto);
            var idAjeno = await CrearUsuario(admin, ajeno, IdDepartamento("RD"));
            var cliente = await Entrar(depto, depto);

            var lista = await Pagina(cliente, "/Usuarios");
            // The department's list shows its own user with an empty mail cell and its own
            // department, and leaves out the RD user.
            Assert.Matches($">{propio}</td>\\s*<td>USUARIO {propio}</td>\\s*<td></td>\\s*<td>DEPTO {depto}</td>", lista);
            Assert.DoesNotContain($">{ajeno}<", lista);
            var editar = await Pagina(cliente, $"/Usuarios/Editar/{idPropio}");
            Assert.Contains("USUARIO " + propio, editar);
            // The own user's edit page does not contain the administrative department.
            Assert.DoesNotContain("RD-ADMINISTRADOR", editar);
            // Opening another department's user does not show that user.
            Assert.DoesNotContain("USUARIO " + ajeno, await Pagina(cliente, $"/Usuarios/Editar/{idAjeno}"));

            // Posted by hand: another department's user, or a department it does not manage, is left as it was.
            var rd = IdDepartamento("RD").ToString();
            // Unique key for the attempted add into RD, which must not be created.
            var nuevo = Unico("U");
            await Enviar(cliente, "/Usuarios/Editar", ("Usuario.Id", $"{idAjeno}"), ("Usuario.Clave", ajeno), ("Usuario.Nombre", "otro " + ajeno), ("Usuario.IdDepartamento", $"{idDepto}"));
            await Enviar(cliente, "/Usuarios/Editar", ("Usuario.Id", $"{idPropio}"), ("Usuario.Clave", propio), ("Usuario.Nombre", "USUARIO " + propio), ("Usuario.IdDepartamento", rd));
            await Enviar(cliente, "/Usuarios/CambiarContrasena", ("Id", $"{idAjeno}"), ("password", "otra"));
            await Enviar(cliente, "/Usuarios/Eliminar", ("Id", $"{idAjeno}"));
            await Enviar(cliente, "/Usuarios/Agregar", ("Usuario.Clave", nuevo), ("Usuario.Nombre", "USUARIO " + nuevo), ("Usuario.IdDepartamento", rd));
            // After the five posts, the other department's user keeps its name, its password and
            // its undeleted flag. The department's own user also stays in its department.
            var guardado = Consultar(c => c.Usuarios.Find(idAjeno));
            Assert.Equal(("USUARIO " + ajeno, false), (guardado.Nombre, guardado.Eliminado));
            Assert.Equal(idDepto, Consultar(c => c.Usuarios.Find(idPropio).IdDepartamento));
            Assert.Equal("/Home/Main", await Destino(ajeno, ajeno));
            Assert.False(Consultar(c => c.Usuarios.Any(x => x.Clave == nuevo)));
        }
    }
}
