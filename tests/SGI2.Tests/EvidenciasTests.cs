/*
 * Drives the evidence pages of an operative process through the administrator's client. It covers
 * the add, edit and delete forms and the lists they return, plus the duplicate and blank
 * description rules. Each step is checked in the rendered HTML and in rows read back with
 * Consultar.
 */
using Xunit;

namespace SGI2.Tests
{
    public class EvidenciasTests : Prueba
    {
        [Fact]
        public async Task SeAgregaEditaYEliminaBajoUnOperativo()
        {
            var admin = await EntrarAdministrador();
            var ev = await CrearEvidencia(admin);
            // CrearEvidencia returns an evidence Id, and that row's IdProceso is the operative
            // process the new items are added under.
            var op = Consultar(c => c.Evidencias.Find(ev).IdProceso);
            Assert.Contains(Consultar(c => c.Procesooperativos.Find(op).Proceso), await Pagina(admin, $"/Evidencias/Agregar/{op}"));
            // Unico makes the description distinct for the whole run, so the Single lookup below
            // finds exactly one row.
            var desc = Unico("Evidencia nueva ") + ".";
            // The add form carries the process Id twice: once as idProcesoOperativo and once
            // inside the Evidencia model.
            var lista = await Texto(await Enviar(admin, "/Evidencias/Agregar", ("idProcesoOperativo", $"{op}"), ("Evidencia.IdProceso", $"{op}"), ("Evidencia.Descripcion", desc)));
            Assert.Contains(desc, lista);
            var id = Consultar(c => c.Evidencias.Single(x => x.Descripcion == desc).Id);
            Assert.Contains(desc, await Pagina(admin, $"/Evidencias/Editar/{id}"));
            lista = await Texto(await Enviar(admin, "/Evidencias/Editar", ("Id", $"{id}"), ("IdProceso", $"{op}"), ("Descripcion", desc + " editada")));
            Assert.Contains(desc + " editada", lista);
            Assert.Contains(desc, await Pagina(admin, $"/Evidencias/Eliminar/{id}"));
            Assert.DoesNotContain(desc, await Texto(await Enviar(admin, "/Evidencias/Eliminar", ("Id", $"{id}"))));
        }

        [Fact]
        public async Task UnaDescripcionRepetidaEnElMismoProcesoSeRechaza()
        {
            var admin = await EntrarAdministrador();
            var ev = await CrearEvidencia(admin);
            var e = Consultar(c => c.Evidencias.Find(ev));
            // NombreProcesoOperativo is an extra posted field that the refused page must echo
            // back, as checked two lines down.
            var pagina = await Texto(await Enviar(admin, "/Evidencias/Agregar", ("idProcesoOperativo", $"{e.IdProceso}"), ("NombreProcesoOperativo", "Nombre llevado"),
                ("Evidencia.IdProceso", $"{e.IdProceso}"), ("Evidencia.Descripcion", e.Descripcion)));
            Assert.Contains("La evidencia ya se encuentra registrada en este proceso operativo", pagina);
            Assert.Contains("Nombre llevado", pagina);
            // The refused add leaves exactly one row with that description.
            Assert.Equal(1, Consultar(c => c.Evidencias.Count(x => x.Descripcion == e.Descripcion)));
            // A single space counts as no description at all.
            pagina = await Texto(await Enviar(admin, "/Evidencias/Editar", ("Id", $"{ev}"), ("IdProceso", $"{e.IdProceso}"), ("Descripcion", " ")));
            Assert.Contains("No se ha especificado la descripción de la evidencia", pagina);
        }
    }
}
