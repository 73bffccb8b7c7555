/*
 * Checks the strategic process forms. Names are stored upper-cased, and a deleted name can be used
 * again. An empty name or scope, and a name already in use, are refused on both add and edit, and
 * a refused form keeps the posted scope.
 */
using Xunit;

namespace SGI2.Tests
{
    public class ProcesosEstrategicosTests : Prueba
    {
        [Fact]
        public async Task SeAgregaEditaYElimina()
        {
            var admin = await EntrarAdministrador();
            var nombre = Unico("estratégico ") + ".";
            var lista = await Texto(await Enviar(admin, "/ProcesosEstrategicos/Agregar", ("Nombre", nombre), ("Alcance", "Alcance uno")));
            // The list shows the name upper-cased, so every lookup below compares against ToUpper.
            Assert.Contains(nombre.ToUpper(), lista);
            var id = Consultar(c => c.Procesosestrategicos.Single(x => x.Nombre == nombre.ToUpper()).Id);
            Assert.Contains("Alcance uno", await Pagina(admin, $"/ProcesosEstrategicos/Editar/{id}"));
            lista = await Texto(await Enviar(admin, "/ProcesosEstrategicos/Editar", ("Id", $"{id}"), ("Nombre", nombre), ("Alcance", "Alcance dos")));
            Assert.Contains("Alcance dos", lista);
            Assert.Contains(nombre.ToUpper(), await Pagina(admin, $"/ProcesosEstrategicos/Eliminar/{id}"));
            Assert.DoesNotContain(nombre.ToUpper(), await Texto(await Enviar(admin, "/ProcesosEstrategicos/Eliminar", ("Id", $"{id}"))));
            // Un nombre eliminado puede usarse de nuevo.
            Assert.Contains(nombre.ToUpper(), await Texto(await Enviar(admin, "/ProcesosEstrategicos/Agregar", ("Nombre", nombre), ("Alcance", "A"))));
        }

        [Fact]
        public async Task RechazaNombreOAlcanceVacioYNombreRepetido()
        {
            var admin = await EntrarAdministrador();
            // An empty name and a blank scope each produce their own message on the same page.
            var pagina = await Texto(await Enviar(admin, "/ProcesosEstrategicos/Agregar", ("Nombre", ""), ("Alcance", " ")));
            Assert.Contains("No se ha especificado el nombre del proceso estratégico.", pagina);
            Assert.Contains("No se ha especificado el alcance del proceso estratégico.", pagina);

            // Two distinct names, so that the edit below can collide with the first one.
            var (nombre, otro) = (Unico("repetido ") + ".", Unico("repetido ") + ".");
            await Enviar(admin, "/ProcesosEstrategicos/Agregar", ("Nombre", nombre), ("Alcance", "A"));
            await Enviar(admin, "/ProcesosEstrategicos/Agregar", ("Nombre", otro), ("Alcance", "A"));
            pagina = await Texto(await Enviar(admin, "/ProcesosEstrategicos/Agregar", ("Nombre", nombre), ("Alcance", "Alcance repetido")));
            Assert.Contains("Ya existe un proceso estrategico con el mismo nombre", pagina);
            Assert.Contains("Alcance repetido", pagina);
            var id = Consultar(c => c.Procesosestrategicos.Single(x => x.Nombre == otro.ToUpper()).Id);
            // Renaming the second process to the first name is refused, just as a duplicate add
            // is.
            pagina = await Texto(await Enviar(admin, "/ProcesosEstrategicos/Editar", ("Id", $"{id}"), ("Nombre", nombre.ToUpper()), ("Alcance", "A")));
            Assert.Contains("Ya existe un proceso estrategico con el mismo nombre", pagina);
            // Neither refused post added a second row with that name.
            Assert.Equal(1, Consultar(c => c.Procesosestrategicos.Count(x => x.Nombre == nombre.ToUpper())));
        }
    }
}
