/*
 * Tests the department dashboard under MainDepto through HTTP clients signed in as the
 * administrator or as a department, checking both the rendered HTML and the rows written to the
 * database. Each test begins with Preparar, which gives a fresh department that is responsible for
 * a new evidence item. The test then drives assignment, editing, deletion or upload and reads the
 * resulting Evidenciascargadas back through Documentos. Departments created with a parent id
 * receive work from that parent. A department created without one is refused edits and deletes on
 * another department's documents.
 */
using Microsoft.EntityFrameworkCore;
using SGI2.Models;
using Xunit;

namespace SGI2.Tests
{
    public class TableroDepartamentoTests : Prueba
    {
        /// <summary>
        /// Set once when the class is first used, so every due date in these tests is an offset
        /// from that same day.
        /// </summary>
        private static readonly DateTime Hoy = DateTime.Today;

        /// <summary>A department under RD, signed in, responsible for a new evidence item.</summary>
        private static async Task<(HttpClient Admin, HttpClient Depto, int IdDepto, int Evidencia)> Preparar()
        {
            var admin = await EntrarAdministrador();
            var clave = Unico("TD");
            var id = await CrearDepartamento(admin, clave);
            var evidencia = await CrearEvidencia(admin, id);
            return (admin, await Entrar(clave, clave), id, evidencia);
        }

        /// <summary>
        /// Loads every document recorded for the evidence together with its history rows. Ordering
        /// by Id gives a stable order, so the tests can pick documents by index, as in [0], [1] or
        /// [3].
        /// </summary>
        private static List<Evidenciascargada> Documentos(int evidencia) =>
            Consultar(c => c.Evidenciascargadas.Include(x => x.Evidenciahistorials).Where(x => x.IdEvidencia == evidencia).OrderBy(x => x.Id).ToList());

        /// <summary>
        /// Posts the delete form as the given client and returns the response body, which is "true"
        /// on success or an error message.
        /// </summary>
        private static async Task<string> Eliminar(HttpClient cliente, int id) =>
            await Texto(await Enviar(cliente, "/MainDepto/EliminarEv", ("idEvidencia", id.ToString())));

        [Fact]
        public async Task ElTableroListaLoQueLeTocaAlDepartamentoYLoQueLeAsignaSuSuperior()
        {
            var (admin, depto, id, evidencia) = await Preparar();
            var inferior = Unico("TI");
            // Passing id as the third argument makes the new department a subordinate of the
            // prepared one. It is then addressed as "DEPTO" plus its id in the recipient list.
            var idInferior = await CrearDepartamento(admin, inferior, id);
            Assert.Equal("true", await Asignar(depto, id, evidencia, new[] { "DEPTO" + idInferior }, ("Informe", Hoy.AddDays(5))));
            var item = Consultar(c => c.Evidencias.Include(x => x.IdProcesoNavigation).Single(x => x.Id == evidencia));
            var nombre = item.Descripcion;

            var tablero = await Pagina(depto, "/MainDepto");
            Assert.Contains($"<h2>{item.IdProcesoNavigation.Proceso}</h2>", tablero);
            Assert.Contains($"href=\"/MainDepto/Evidencia/{id}/{evidencia}\">{nombre}</a>", tablero);
            // After a single assignment and no upload, the count cell reads 0 de 1.
            Assert.Contains("<td>0 de 1</td>", tablero);
            Assert.Contains("DEPTO " + inferior, tablero);
            // The subordinate sees the assigned item on its own dashboard too.
            Assert.Contains($">{nombre}</a>", await Pagina(await Entrar(inferior, inferior), "/MainDepto"));
            // Selecting a period id that has no data hides the item.
            Assert.DoesNotContain(nombre, await Pagina(depto, "/MainDepto/Index?Periodo=999999"));
        }

        [Fact]
        public async Task AsignaDocumentosConFechaAUnUsuarioYAUnDepartamento()
        {
            var (admin, depto, id, evidencia) = await Preparar();
            var usuario = await CrearUsuario(admin, Unico("TU"), id);
            var otro = await CrearDepartamento(admin, Unico("TO"), id);
            // Two dated rows for two recipients make four documents. The trailing row, with
            // neither description nor date, is skipped rather than rejected, unlike the partly
            // filled rows in the next test.
            Assert.Equal("true", await Asignar(depto, id, evidencia, new[] { usuario.ToString(), "DEPTO" + otro },
                ("Primero", Hoy.AddDays(5)), ("Segundo", Hoy.AddDays(10)), (null, null)));

            var documentos = Documentos(evidencia);
            Assert.Equal(4, documentos.Count);
            // Every document starts in "Por cargar", records the assigning department and carries
            // a 32-character key.
            Assert.All(documentos, x => Assert.Equal(("Por cargar", id, 32), (x.Estado, x.IdDeptoAsigno.Value, x.Llave.Length)));
            Assert.Equal(2, documentos.Count(x => x.Usuario == usuario && x.Departamento == null));
            Assert.Equal(2, documentos.Count(x => x.Departamento == otro && x.Usuario == null));

            var pagina = await Pagina(depto, $"/MainDepto/Evidencia/{id}/{evidencia}");
            // documents[3] has the highest Id, so its key must appear in a /Documento/ link. Users
            // appear as bare ids and departments with the DEPTO prefix.
            foreach (var parte in new[] { "/Documento/" + documentos[3].Llave, "Segundo", Hoy.AddDays(10).ToString("dd/MM/yyyy"), $"value=\"{usuario}\"", $"value=\"DEPTO{otro}\"",
                $"/Home/EvidenciaUsuario?us={usuario}&per={App.IdPeriodo}&ev={evidencia}", "action=\"/MainDepto/Asignar\"", "name=\"Evidencias[0].Fecha\"",
                "action=\"/MainDepto/EditarEv\"", "action=\"/MainDepto/EliminarEv\"", "action=\"/MainDepto/CargarArchivo\"", "name=\"file1\"" })
                Assert.Contains(parte, pagina);
        }

        [Fact]
        public async Task AsignarRechazaFilasIncompletasYFechasFueraDelPeriodo()
        {
            var (_, depto, id, evidencia) = await Preparar();
            var para = new[] { "DEPTO" + id };
            // Each call fails on its only row: missing date, missing description, or a date 200
            // days ahead, which this test expects to lie beyond the current period. None of the
            // three creates a document.
            Assert.Contains("Especifique la fecha de entrega", await Asignar(depto, id, evidencia, para, ("Sin fecha", null)));
            Assert.Contains("Especifique la descripción", await Asignar(depto, id, evidencia, para, (null, Hoy.AddDays(5))));
            Assert.Contains("está fuera del periodo actual", await Asignar(depto, id, evidencia, para, ("Tarde", Hoy.AddDays(200))));
            Assert.Empty(Documentos(evidencia));
        }

        [Fact]
        public async Task EditarCambiaDescripcionYFechaDentroDelPeriodo()
        {
            var (admin, depto, id, evidencia) = await Preparar();
            await Asignar(depto, id, evidencia, new[] { "DEPTO" + id }, ("Original", Hoy.AddDays(5)));
            var doc = Documentos(evidencia)[0].Id.ToString();
            // Local helper that posts the edit form for the same document, with a new date sent in
            // yyyy-MM-dd format.
            async Task<string> Editar(DateTime fecha) => await Texto(await Enviar(depto, "/MainDepto/EditarEv", ("Id", doc),
                ("Descripcion", "Cambiada"), ("FechaProgramada", fecha.ToString("yyyy-MM-dd"))));

            Assert.Equal("true", await Editar(Hoy.AddDays(7)));
            var editado = Documentos(evidencia)[0];
            Assert.Equal(("Cambiada", Hoy.AddDays(7)), (editado.Descripcion, editado.FechaProgramada));
            // A date 200 days ahead is refused on edit as well, with a message about the
            // evidence's period.
            Assert.Contains("está fuera del periodo de la evidencia", await Editar(Hoy.AddDays(200)));

            var otro = Unico("TD");
            await CrearDepartamento(admin, otro);
            var ajeno = await Entrar(otro, otro);
            // An unrelated department is refused both the edit and the delete, and the description
            // stays as first edited.
            Assert.Contains("No tiene permiso para cambiar esta evidencia.", await Texto(await Enviar(ajeno, "/MainDepto/EditarEv", ("Id", doc), ("Descripcion", "Ajena"))));
            Assert.Contains("No tiene permiso para cambiar esta evidencia.", await Eliminar(ajeno, int.Parse(doc)));
            Assert.Equal("Cambiada", Assert.Single(Documentos(evidencia)).Descripcion);

            var borrado = new Periodo { Nombre = "ENE-JUN", Año = 2000, Inicio = Hoy, Final = Hoy.AddDays(1), Eliminado = true };
            // The first SaveChanges gives the new period its Id, and the second points the
            // document at it. The edit is then refused because that period is marked Eliminado.
            Consultar(c => { c.Add(borrado); c.SaveChanges(); c.Evidenciascargadas.Find(int.Parse(doc)).Periodo = borrado.Id; return c.SaveChanges(); });
            Assert.Contains("No existe el periodo o ha sido eliminado.", await Editar(Hoy.AddDays(7)));
        }

        [Fact]
        public async Task UnDepartamentoEliminaLoNoVencidoYElAdministradorTambienLoVencido()
        {
            var (admin, depto, id, evidencia) = await Preparar();
            await Asignar(depto, id, evidencia, new[] { "DEPTO" + id }, ("Vencido", Hoy.AddDays(-5)), ("Pendiente", Hoy.AddDays(5)));
            // Index 0 is the overdue row and index 1 the pending one, in the order they were
            // posted.
            var (vencido, pendiente) = (Documentos(evidencia)[0].Id, Documentos(evidencia)[1].Id);
            // A stored file, a history row and a comment are attached to the overdue document, so
            // the administrator's delete can be checked to remove all three.
            var archivo = Path.Combine(App.RaizWeb, "Evidencias", vencido + ".pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(archivo));
            File.WriteAllText(archivo, "pdf");
            Consultar(c =>
            {
                c.Evidenciascargadas.Find(vencido).Url = $"/Evidencias/{vencido}.pdf";
                c.Add(new Evidenciahistorial { IdEvidencia = vencido, Estado = "Por revisar", Fecha = DateTime.Now });
                c.Add(new Comentario { IdEvidenciaCargada = vencido, Comentario1 = "Nota", Fecha = DateTime.Now, IdDepartamento = id });
                return c.SaveChanges();
            });

            Assert.Equal("true", await Eliminar(depto, pendiente));
            // A department may only delete documents that are not yet due, so the overdue one
            // survives its attempt.
            Assert.Contains("No tiene permiso para eliminar una evidencia vencida. Acuda a un administrador.", await Eliminar(depto, vencido));
            Assert.Equal(vencido, Assert.Single(Documentos(evidencia)).Id);

            // The administrator's delete of the same overdue document succeeds and also removes
            // its history rows, its comments and its stored file.
            Assert.Equal("true", await Eliminar(admin, vencido));
            Assert.Empty(Documentos(evidencia));
            Assert.False(Consultar(c => c.Evidenciahistorials.Any(x => x.IdEvidencia == vencido) || c.Comentarios.Any(x => x.IdEvidenciaCargada == vencido)));
            Assert.False(File.Exists(archivo));
        }

        [Fact]
        public async Task UnDepartamentoCargaSuArchivoQueQuedaPorRevisar()
        {
            var (_, depto, id, evidencia) = await Preparar();
            // Posts a multipart upload with the target folder in path and the evidence id in id.
            // The file name defaults to a PDF.
            async Task<string> Cargar(string ruta, string archivo = "informe.pdf") => await Texto(await EnviarArchivo(depto, "/MainDepto/CargarArchivo",
                archivo, "contenido", ("path", ruta), ("id", evidencia.ToString())));

            // The upload itself creates the document, in Por revisar and for the current period,
            // with the uploading department as both owner and assigner. It also creates one
            // history row.
            Assert.Equal("true", await Cargar("Evidencias"));
            var doc = Assert.Single(Documentos(evidencia));
            Assert.Equal(("Por revisar", App.IdPeriodo, id, id), (doc.Estado, doc.Periodo, doc.Departamento.Value, doc.IdDeptoAsigno.Value));
            // Url is a path from the web root, so appending it to RaizWeb reaches the stored file.
            Assert.Equal("contenido", File.ReadAllText(App.RaizWeb + doc.Url));
            Assert.Equal("Por revisar", Assert.Single(doc.Evidenciahistorials).Estado);
            Assert.Contains("<td>1</td>", await Pagina(depto, "/MainDepto"));

            // A destination that climbs out of the folder and an .html file are both refused, and
            // neither adds a document.
            Assert.Contains("La ruta de destino no es válida.", await Cargar("../fuera"));
            Assert.Contains("El tipo de archivo no está permitido.", await Cargar("Evidencias", "pagina.html"));
            Assert.Single(Documentos(evidencia));
        }
    }
}
