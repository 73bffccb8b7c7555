/*
 * Checks the page at Home/ProcesosEstrategicos for one strategic process. It shows the name and
 * scope, the operative processes, their evidence items and links to procedure documents. It leaves
 * out an evidence item and a procedure that were deleted.
 */
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace SGI2.Tests
{
    public class ProcesosVistaTests : Prueba
    {
        [Fact]
        public async Task ElProcesoMuestraSusOperativosEvidenciasYProcedimientosSinLosBorrados()
        {
            var admin = await EntrarAdministrador();
            var id = await CrearEvidencia(admin);
            // Loads the evidence together with its operative and strategic processes, so their
            // fields stay readable after the context is disposed.
            var evidencia = Consultar(c => c.Evidencias.Include(x => x.IdProcesoNavigation.IdProcesoEstrategicoNavigation).Single(x => x.Id == id));
            var operativo = evidencia.IdProcesoNavigation;
            var po = operativo.Id.ToString();
            var (borrada, vigente, baja) = (Unico("Borrada "), Unico("Vigente "), Unico("Baja "));
            await Enviar(admin, "/Evidencias/Agregar", ("idProcesoOperativo", po), ("Evidencia.IdProceso", po), ("Evidencia.Descripcion", borrada));
            // This evidence is deleted and must not appear on the page.
            await Enviar(admin, "/Evidencias/Eliminar", ("Id", Consultar(c => c.Evidencias.Single(x => x.Descripcion == borrada).Id).ToString()));
            foreach (var p in new[] { vigente, baja })
                await EnviarArchivo(admin, "/Procedimientos/Agregar", "p.pdf", "pdf", ("IdProcesoOperativo", po), ("Procedimiento.IdProceso", po), ("Procedimiento.Descripcion", p));
            // Ordered by Id, the first is the "Vigente" procedure and the second the "Baja" one,
            // matching the order they were added.
            var procedimientos = Consultar(c => c.Procedimientos.Where(x => x.IdProceso == operativo.Id).OrderBy(x => x.Id).Select(x => x.Id).ToList());
            // Only the second procedure is deleted.
            await Enviar(admin, "/Procedimientos/Eliminar", ("Id", procedimientos[1].ToString()), ("IdProceso", po));

            var estrategico = operativo.IdProcesoEstrategicoNavigation;
            var pagina = await Pagina(admin, "/Home/ProcesosEstrategicos?ProcesoEstrategico.Id=" + estrategico.Id);
            Assert.Contains($"<h2>{estrategico.Nombre}</h2>", pagina);
            Assert.Contains($"Alcance: {estrategico.Alcance}<", pagina);
            Assert.Contains($"<h3>{operativo.Proceso}</h3>", pagina);
            Assert.Contains($"<li>{evidencia.Descripcion}</li>", pagina);
            // The remaining procedure links to its file named after its Id.
            Assert.Contains($"<a href=\"/Documentos/{procedimientos[0]}.pdf\">{vigente}</a>", pagina);
            Assert.DoesNotContain(borrada, pagina);
            Assert.DoesNotContain(baja, pagina);
        }
    }
}
