/*
 * Checks that the administrator can open the Asignar page by looking for its heading.
 */
using Xunit;

namespace SGI2.Tests
{
    public class AsignarIndexTests : Prueba
    {
        [Fact]
        public async Task AsignarIndexAbre() =>
            Assert.Contains("<h1>Asignar</h1>", await Pagina(await EntrarAdministrador(), "/Asignar"));
    }
}
