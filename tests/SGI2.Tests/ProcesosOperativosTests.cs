/*
 * Checks operative processes under a strategic process. It covers adding through the action the
 * form itself posts to, editing, deleting, and the required entrada, proceso and salida fields. It
 * also checks how edit and delete pages and posts answer an Id with no row, which is 999999 in
 * every case.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace SGI2.Tests
{
    public class ProcesosOperativosTests : Prueba
    {
        [Fact]
        public async Task SeAgregaEditaYEliminaBajoUnEstrategico()
        {
            var admin = await EntrarAdministrador();
            var ev = await CrearEvidencia(admin);
            // Follows the evidence to its operative process to reach the strategic process Id.
            var est = Consultar(c => c.Evidencias.Where(x => x.Id == ev).Select(x => x.IdProcesoNavigation.IdProcesoEstrategico).Single());
            var formulario = await Pagina(admin, $"/ProcesosOperativos/Agregar/{est}");
            // Takes the post target from the form's HTML, so the test posts wherever the add page
            // does.
            var accion = Regex.Match(formulario, "<form method=\"post\" action=\"([^\"]*)\"").Groups[1].Value;
            var otro = Unico("Operativo ") + ".";
            // A first process is added so that the list must show both it and the next one.
            await Enviar(admin, accion, ("IdProcesoEstrategico", $"{est}"), ("Entrada", "E"), ("Proceso", otro), ("Salida", "S"));
            var proceso = Unico("Operativo ") + ".";
            var lista = await Texto(await Enviar(admin, accion, ("IdProcesoEstrategico", $"{est}"),
                ("Entrada", "Entrada uno"), ("Proceso", proceso), ("Salida", "Salida uno")));
            Assert.Contains(otro, lista);
            Assert.Contains(proceso, lista);
            var id = Consultar(c => c.Procesooperativos.Single(x => x.Proceso == proceso).Id);
            Assert.Contains("Salida uno", await Pagina(admin, $"/ProcesosOperativos/Editar/{id}"));
            lista = await Texto(await Enviar(admin, "/ProcesosOperativos/Editar", ("Id", $"{id}"), ("IdProcesoEstrategico", $"{est}"),
                ("Entrada", "Entrada dos"), ("Proceso", proceso), ("Salida", "Salida dos")));
            Assert.Contains("Salida dos", lista);
            Assert.Contains(proceso, await Pagina(admin, $"/ProcesosOperativos/Eliminar/{id}"));
            // The delete post carries the strategic Id along with the process Id.
            Assert.DoesNotContain(proceso, await Texto(await Enviar(admin, "/ProcesosOperativos/Eliminar", ("Id", $"{id}"), ("IdProcesoEstrategico", $"{est}"))));
        }

        [Fact]
        public async Task FaltaEntradaProcesoOSalidaSeRechaza()
        {
            var admin = await EntrarAdministrador();
            var ev = await CrearEvidencia(admin);
            var op = Consultar(c => c.Evidencias.Find(ev).IdProceso);
            // Empty and blank values each produce their own message.
            var pagina = await Texto(await Enviar(admin, "/ProcesosOperativos/Agregar", ("IdProcesoEstrategico", "1"), ("Entrada", ""), ("Proceso", " "), ("Salida", "")));
            Assert.Contains("No se ha especificado la entrada del proceso operativo", pagina);
            Assert.Contains("No se ha especificado el proceso a utilizar", pagina);
            Assert.Contains("No se ha especificado la salida del proceso operativo", pagina);
            // The edit leaves salida empty and posts no IdProcesoEstrategico; the refused page
            // keeps the posted entrada.
            pagina = await Texto(await Enviar(admin, "/ProcesosOperativos/Editar", ("Id", $"{op}"), ("Entrada", "Entrada nueva"), ("Proceso", "P"), ("Salida", "")));
            Assert.Contains("No se ha especificado la salida del proceso operativo", pagina);
            Assert.Contains("Entrada nueva", pagina);
            // The stored entrada still starts with "Entrada ", as CrearEvidencia set it, so the
            // refused edit saved nothing.
            Assert.StartsWith("Entrada ", Consultar(c => c.Procesooperativos.Find(op).Entrada));
        }

        [Fact]
        public async Task UnIdQueYaNoExisteVuelveALaLista()
        {
            var admin = await EntrarAdministrador();
            // Each of these edit and delete pages, given an Id with no row, answers with the
            // strategic process list.
            foreach (var url in new[] { "ProcesosOperativos/Editar", "ProcesosOperativos/Eliminar", "Evidencias/Editar", "Evidencias/Eliminar", "Procedimientos/Editar", "Procedimientos/Eliminar" })
                Assert.Contains("<h1>Procesos estratégicos</h1>", await Pagina(admin, $"/{url}/999999"));
            // The evidence delete post with that Id also lands on the strategic list.
            Assert.Contains("<h1>Procesos estratégicos</h1>", await Texto(await Enviar(admin, "/Evidencias/Eliminar", ("Id", "999999"))));

            var ev = await CrearEvidencia(admin);
            var e = Consultar(c => c.Evidencias.Include(x => x.IdProcesoNavigation).Single(x => x.Id == ev));
            var est = $"{e.IdProcesoNavigation.IdProcesoEstrategico}";
            // A refused edit post answers with a page listing the existing operative process under
            // the posted strategic Id.
            Assert.Contains(e.IdProcesoNavigation.Proceso, await Texto(await Enviar(admin, "/ProcesosOperativos/Editar",
                ("Id", "999999"), ("IdProcesoEstrategico", est), ("Entrada", "E"), ("Proceso", Unico("P")), ("Salida", "S"))));
            // The evidence edit post answers with a page showing the existing evidence of the
            // posted process.
            Assert.Contains(e.Descripcion, await Texto(await Enviar(admin, "/Evidencias/Editar", ("Id", "999999"), ("IdProceso", $"{e.IdProceso}"), ("Descripcion", Unico("E")))));
            Assert.Contains("<h1>Procedimientos</h1>", await Texto(await Enviar(admin, "/Procedimientos/Editar", ("Id", "999999"), ("IdProceso", $"{e.IdProceso}"), ("Descripcion", "D"))));
        }
    }
}
