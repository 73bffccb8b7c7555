/*
 * Exercises period administration: adding, editing and deleting periods, the validation messages
 * of the add form, and the non-working days inside the shared period. Each period test takes its
 * own year from an atomic counter, so periods from different tests never share dates. Results are
 * checked in the rendered tables and in rows read back.
 */
using Xunit;

namespace SGI2.Tests
{
    public class PeriodosTests : Prueba
    {
        /// <summary>
        /// Incremented before each use, so the first test gets 2041 and tests running in parallel
        /// get distinct years.
        /// </summary>
        private static int año = 2040;

        /// <summary>
        /// Builds the Periodo form fields. Id 0 is posted when adding, and the authorization
        /// tolerance is always 2.
        /// </summary>
        private static (string, string)[] Periodo(string nombre, int año, string inicio, string final, int tolerancia = 3, int id = 0) => new[]
        {
            ("Periodo.Id", id.ToString()), ("Periodo.Nombre", nombre), ("Periodo.Año", año.ToString()), ("Periodo.Inicio", inicio),
            ("Periodo.Final", final), ("Periodo.ToleranciaCargaDias", tolerancia.ToString()), ("Periodo.ToleranciaAutorizacionDias", "2")
        };

        /// <summary>
        /// Formats a date relative to today as yyyy-MM-dd; for example, Dia(-1) is yesterday.
        /// </summary>
        private static string Dia(int dias) => DateTime.Today.AddDays(dias).ToString("yyyy-MM-dd");

        [Fact]
        public async Task ElAdministradorAgregaEditaYEliminaUnPeriodo()
        {
            var admin = await EntrarAdministrador();
            var a = Interlocked.Increment(ref año);
            Assert.Contains("AGO-DIC", await Pagina(admin, "/Periodos/Agregar"));
            await Enviar(admin, "/Periodos/Agregar", Periodo("ENE-JUN", a, $"{a}-01-10", $"{a}-06-30"));
            // At this point the year holds a single non-deleted period, so Single finds it.
            var id = Consultar(c => c.Periodos.Single(x => x.Año == a && !x.Eliminado).Id);
            // One that ends before the other starts does not overlap it.
            await Enviar(admin, "/Periodos/Agregar", Periodo("ENE-JUN", a, $"{a}-01-01", $"{a}-01-09"));
            Assert.Equal(2, Consultar(c => c.Periodos.Count(x => x.Año == a && !x.Eliminado)));
            Assert.Contains($"ENE-JUN {a}", await Pagina(admin, "/Periodos"));
            Assert.Contains($"{a}-01-10", await Pagina(admin, $"/Periodos/Editar/{id}"));
            // Starts before its own former end: a period does not overlap itself.
            await Enviar(admin, "/Periodos/Editar", Periodo("AGO-DIC", a, $"{a}-02-01", $"{a}-12-15", 7, id));
            // The list shows dates as dd/MM/yyyy followed by the load tolerance, with any
            // whitespace allowed between cells.
            Assert.Matches($"AGO-DIC {a}</td>\\s*<td>01/02/{a}</td>\\s*<td>15/12/{a}</td>\\s*<td>7</td>", await Pagina(admin, "/Periodos"));
            Assert.Contains($"AGO-DIC {a}", await Pagina(admin, $"/Periodos/Eliminar/{id}"));
            await Enviar(admin, "/Periodos/Eliminar", ("Id", id.ToString()));
            Assert.DoesNotContain($"AGO-DIC {a}", await Pagina(admin, "/Periodos"));
        }

        [Fact]
        public async Task LasReglasDelPeriodoVuelvenAlFormulario()
        {
            var admin = await EntrarAdministrador();
            // One post breaks four rules at once: an empty name, an end a day before the start,
            // dates an existing period already holds, and a load tolerance of 31, above 30.
            var texto = await Texto(await Enviar(admin, "/Periodos/Agregar", Periodo("", DateTime.Today.Year, Dia(0), Dia(-1), 31)));
            Assert.Contains("No se ha especificado el nombre del período", texto);
            Assert.Contains("La fecha final debe ser mayor a la fecha de inicio", texto);
            Assert.Contains("Verifique las fechas, alguna ya se encuentra registrada en otro período", texto);
            Assert.Contains("La tolerancia para la carga no debe ser menor a cero ni mayor a 30 días", texto);
            // The refused form keeps the posted end date in its input.
            Assert.Contains($"value=\"{Dia(-1)}\"", texto);
        }

        [Fact]
        public async Task DiasInhabilesDentroDelPeriodo()
        {
            var admin = await EntrarAdministrador();
            // App.IdPeriodo is the shared period. The 200-day end below is refused as outside it,
            // while days 1 to 4 are accepted.
            var p = App.IdPeriodo.ToString();
            var nombre = Unico("Asueto ");
            Assert.Contains("Agregar días inhábiles", await Pagina(admin, $"/Periodos/AgregarInhabil/{p}"));
            var fuera = await Texto(await Enviar(admin, "/Periodos/AgregarInhabil", ("Periodo.Id", p),
                ("Inhabil.Descripcion", nombre), ("Inhabil.FechaInicio", Dia(1)), ("Inhabil.FechaTermino", Dia(200))));
            Assert.Contains("La fecha de termino especificado está fuera de las fechas del periodo.", fuera);
            await Enviar(admin, "/Periodos/AgregarInhabil", ("Periodo.Id", p),
                ("Inhabil.Descripcion", nombre), ("Inhabil.FechaInicio", Dia(1)), ("Inhabil.FechaTermino", Dia(2)));
            var id = Consultar(c => c.Inhabiles.Single(x => x.Descripcion == nombre).Id).ToString();
            Assert.Contains(nombre, await Pagina(admin, $"/Periodos/Inhabiles/{p}"));
            Assert.Contains(nombre, await Pagina(admin, $"/Periodos/EditarInhabil/{id}"));
            await Enviar(admin, "/Periodos/EditarInhabil", ("Inhabil.Id", id), ("Inhabil.IdPeriodo", p),
                ("Inhabil.Descripcion", nombre + " B"), ("Inhabil.FechaInicio", Dia(3)), ("Inhabil.FechaTermino", Dia(4)));
            Assert.Contains($"{nombre} B</td>", await Pagina(admin, $"/Periodos/Inhabiles/{p}"));
            // Read back from the database to confirm that the edited end date was stored and not
            // only displayed.
            Assert.Equal(DateTime.Today.AddDays(4), Consultar(c => c.Inhabiles.Find(int.Parse(id)).FechaTermino));
            Assert.Contains(nombre, await Pagina(admin, $"/Periodos/EliminarInhabil/{id}"));
            await Enviar(admin, "/Periodos/EliminarInhabil", ("Inhabil.Id", id), ("Inhabil.IdPeriodo", p));
            Assert.DoesNotContain(nombre, await Pagina(admin, $"/Periodos/Inhabiles/{p}"));
        }
    }
}
