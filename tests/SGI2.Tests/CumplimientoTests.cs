/*
 * Tests the compliance figures for one period: the user's main page, the per-user partial, the
 * administrator's and departments' Cumplimiento page, the ReportesCumplimiento rules and the
 * history page. Preparar creates a fresh department, its user and an evidence item, Documentos
 * assigns dated documents, and Cargar uploads them and can backdate and authorize them. All dates
 * are relative to today, and the shared period runs from 120 days back to 120 days ahead.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Caching.Memory;
using SGI2.Models;
using SGI2.Repositories;
using Xunit;

namespace SGI2.Tests
{
    public class CumplimientoTests : Prueba
    {
        /// <summary>
        /// Expected percentages and dates are formatted in es-MX, the same way the pages render
        /// them.
        /// </summary>
        private static readonly CultureInfo Mx = new("es-MX");
        private static readonly DateTime Hoy = DateTime.Today;
        /// <summary>A Monday five or six weeks back, inside the shared period.</summary>
        private static readonly DateTime Lunes = Hoy.AddDays(-35 - ((int)Hoy.DayOfWeek + 6) % 7);

        /// <summary>
        /// Signed-in clients for the administrator, the department and its user, plus the ids from
        /// Preparar and the department's clave.
        /// </summary>
        private record Datos(HttpClient Admin, HttpClient Depto, HttpClient Usuario, int IdDepto, int IdUsuario, int Evidencia, string Clave);

        /// <summary>A department (Clave), its user (Clave + "U") and an evidence item it answers for, each signed in.</summary>
        private static async Task<Datos> Preparar(int? superior = null)
        {
            var admin = await EntrarAdministrador();
            var clave = Unico("CU");
            var depto = await CrearDepartamento(admin, clave, superior);
            var usuario = await CrearUsuario(admin, clave + "U", depto);
            // Each account signs in with its own clave as its password.
            return new Datos(admin, await Entrar(clave, clave), await Entrar(clave + "U", clave + "U"), depto, usuario, await CrearEvidencia(admin, depto), clave);
        }

        /// <summary>The department assigns the user one document per date, returned in that order.</summary>
        private static async Task<Evidenciascargada[]> Documentos(Datos d, params DateTime[] fechas)
        {
            // A unique description per document lets the query below find them again.
            var docs = fechas.Select(f => (Unico("Doc "), (DateTime?)f)).ToArray();
            Assert.Equal("true", await Asignar(d.Depto, d.IdDepto, d.Evidencia, new[] { d.IdUsuario.ToString() }, docs));
            var nombres = docs.Select(x => x.Item1).ToList();
            // Sorting by Id restores the order of the fechas passed in.
            return Consultar(c => c.Evidenciascargadas.Where(x => nombres.Contains(x.Descripcion)).OrderBy(x => x.Id).ToArray());
        }

        /// <summary>The user uploads the document (its upload dated as given, if given); the department then authorizes it if asked.</summary>
        private static async Task Cargar(Datos d, Evidenciascargada e, DateTime? entrega = null, bool autorizar = true)
        {
            Assert.Equal("true", await Texto(await EnviarArchivo(d.Usuario, "/Home/CargarArchivo", "a.pdf", "pdf",
                ("path", "Evidencias"), ("id", e.Id.ToString()), ("llave", e.Llave))));
            // Rewrites the date of every history row of this document. It runs before Autorizar,
            // so the authorization row added afterwards keeps today's date.
            if (entrega != null)
                Consultar(c => { c.Evidenciahistorials.Where(x => x.IdEvidencia == e.Id).ToList().ForEach(x => x.Fecha = entrega.Value); return c.SaveChanges(); });
            if (autorizar)
                Assert.Equal("true", await Texto(await Enviar(d.Depto, "/Home/Autorizar", ("id", e.Id.ToString()))));
        }

        /// <summary>
        /// Short date pattern, matching the dates written in the history table.
        /// </summary>
        private static string Fecha(DateTime fecha) => fecha.ToString("d", Mx);

        [Fact]
        public async Task ElUsuarioVeSusDocumentosConSusPorcentajes()
        {
            var d = await Preparar();
            // Due 10 and 5 days ago, and in 10 days.
            var docs = await Documentos(d, Hoy.AddDays(-10), Hoy.AddDays(-5), Hoy.AddDays(10));
            await Cargar(d, docs[0], Hoy.AddDays(-12));
            await Cargar(d, docs[1]); // hoy, después de su fecha
            await Cargar(d, docs[2]); // aún no vence
            var ajeno = Unico("Ajeno ");
            // A document on the same evidence for another user must not show on this user's page.
            await Asignar(d.Depto, d.IdDepto, d.Evidencia, new[] { (await CrearUsuario(d.Admin, Unico("OTRO"), d.IdDepto)).ToString() }, (ajeno, Hoy));
            // A second evidence item with only a document due in 20 days gives the second summary
            // line below.
            await Asignar(d.Depto, d.IdDepto, await CrearEvidencia(d.Admin, d.IdDepto), new[] { d.IdUsuario.ToString() }, ("Futuro", Hoy.AddDays(20)));

            var pagina = await Pagina(d.Usuario, "/Home/Main?Periodo=" + App.IdPeriodo);
            Assert.Contains($"Cargados: 3 de 3 | Autorizado: {1.0.ToString("P", Mx)} | Cumplimiento: {0.5.ToString("P", Mx)}<", pagina);
            Assert.Contains("Cargados: 0 de 1 | Autorizado: No vencidos | Cumplimiento:  - <", pagina);
            Assert.Contains($"<a href=\"/Documento/{docs[0].Llave}\">", pagina);
            Assert.DoesNotContain(ajeno, pagina);
            // A period id 1000 above the shared one is assumed not to exist, so none of the
            // documents should appear.
            Assert.DoesNotContain(docs[0].Descripcion, await Pagina(d.Usuario, "/Home/Main?Periodo=" + (App.IdPeriodo + 1000)));
        }

        [Fact]
        public async Task LaParcialListaLosDocumentosDeUnUsuario()
        {
            var d = await Preparar();
            var docs = await Documentos(d, Hoy);
            var parcial = await Pagina(d.Depto, $"/Home/EvidenciaUsuario?us={d.IdUsuario}&per={App.IdPeriodo}&ev={d.Evidencia}");
            Assert.Contains($"<td>{docs[0].Descripcion}</td>", parcial);
            Assert.Contains($"<a href=\"/Documento/{docs[0].Llave}\">", parcial);
            // Only a fragment comes back, with no full page around it.
            Assert.DoesNotContain("<html", parcial);
        }

        [Fact]
        public async Task ElAdministradorVeElCumplimientoDeCualquierUsuario()
        {
            var d = await Preparar();
            var docs = await Documentos(d, Lunes);
            // Due Monday and uploaded Tuesday: within the two-day upload tolerance, so it scores
            // 100 %.
            await Cargar(d, docs[0], Lunes.AddDays(1));
            var pagina = await Pagina(d.Admin, $"/Home/Cumplimiento?IdPeriodo={App.IdPeriodo}&IdDepartamento={d.IdDepto}&IdUsuario={d.IdUsuario}");
            Assert.Contains($"<td>{docs[0].Descripcion}</td>", pagina);
            Assert.Contains($"<td>{1.0.ToString("P", Mx)}</td>", pagina);
            Assert.Contains($"<a href=\"/Documento/{docs[0].Llave}\">", pagina);
        }

        [Fact]
        public async Task UnDepartamentoVeLosSuyosYLosDeAbajoYUnUsuarioSoloASiMismo()
        {
            var arriba = await Preparar();
            // abajo sits under arriba; lado is unrelated to both.
            var abajo = await Preparar(arriba.IdDepto);
            var lado = await Preparar();
            var pagina = await Pagina(arriba.Depto, "/Home/Cumplimiento");
            Assert.Contains($">DEPTO {arriba.Clave}<", pagina);
            Assert.Contains($">DEPTO {abajo.Clave}<", pagina);
            Assert.DoesNotContain($">DEPTO {lado.Clave}<", pagina);

            var propio = await Documentos(arriba, Lunes);
            var ajeno = await Documentos(lado, Lunes);
            // arriba's user asks for lado's user through the query string, yet the page shows its
            // own documents and nothing of lado's.
            pagina = await Pagina(arriba.Usuario, $"/Home/Cumplimiento?IdPeriodo={App.IdPeriodo}&IdDepartamento={lado.IdDepto}&IdUsuario={lado.IdUsuario}");
            Assert.Contains($"<td>{propio[0].Descripcion}</td>", pagina);
            Assert.DoesNotContain(ajeno[0].Descripcion, pagina);
            Assert.DoesNotContain($">USUARIO {lado.Clave}U<", pagina);
        }

        [Fact]
        public async Task ReglasDelPorcentajeDeCumplimiento()
        {
            var d = await Preparar();
            var jueves = Lunes.AddDays(3);
            // Marks the Friday after jueves as a non-working day in the shared period; the row
            // stays there for the rest of the run.
            Consultar(c => { c.Inhabiles.Add(new Inhabile { FechaInicio = jueves.AddDays(1), FechaTermino = jueves.AddDays(1), Descripcion = "Asueto", IdPeriodo = App.IdPeriodo }); return c.SaveChanges(); });
            var docs = await Documentos(d, jueves, jueves, jueves, jueves, jueves, Hoy.AddDays(10));
            // Jueves + 2 días hábiles, saltando el viernes inhábil y el fin de semana: el martes.
            await Cargar(d, docs[0], jueves.AddDays(5));
            // Uploaded Thursday, two days after the last allowed Tuesday, so the expected score is
            // (dias - 2) / dias.
            await Cargar(d, docs[1], jueves.AddDays(7));
            // Uploaded 121 days ahead, after the period ends, which scores 0.
            await Cargar(d, docs[2], Hoy.AddDays(121)); // después del final del periodo
            // Uploaded today but never authorized, which gives no percentage (null). docs[3] is
            // never uploaded and scores 0; docs[5] is not due yet and also gives null.
            await Cargar(d, docs[4], autorizar: false);

            var (filas, dias) = Consultar(c =>
            {
                // Builds the report directly on the test's context with a fresh, empty memory
                // cache, so no cached result is reused.
                var reporte = new ReportesCumplimiento(c, new MemoryCache(new MemoryCacheOptions()));
                return (reporte.GetByUsuarioPeriodo(d.IdUsuario, App.IdPeriodo), reporte.DiasDelPeriodo(default, default, App.IdPeriodo));
            });
            var porcentajes = docs.Select(x => filas.Single(f => f.IdDocumento == x.Id).Porcentaje);
            Assert.Equal(new double?[] { 1, (dias - 2d) / dias, 0, 0, null, null }, porcentajes);
        }

        [Fact]
        public async Task ElHistorialMuestraFechasYEstados()
        {
            var d = await Preparar();
            var docs = await Documentos(d, Lunes, Lunes.AddDays(1));
            await Cargar(d, docs[0], Lunes.AddDays(2));
            // Collapses whitespace between tags so a whole table row can be matched as one string.
            var pagina = Regex.Replace(await Pagina(d.Usuario, "/Home/Historial?IdPeriodo=" + App.IdPeriodo), @">\s+<", "><");
            // Due Monday, uploaded Wednesday, and authorized today, which gives the last date.
            Assert.Contains($"<td>{docs[0].Descripcion}</td><td>{d.Clave}</td><td>Autorizado</td><td>{Fecha(Lunes)}</td><td>{Fecha(Lunes.AddDays(2))}</td><td>{Fecha(Hoy)}</td>", pagina);
            // A document that was never uploaded has empty upload and authorization dates.
            Assert.Contains($"<td>{docs[1].Descripcion}</td><td>{d.Clave}</td><td>Por cargar</td><td>{Fecha(Lunes.AddDays(1))}</td><td></td><td></td>", pagina);
        }
    }
}
