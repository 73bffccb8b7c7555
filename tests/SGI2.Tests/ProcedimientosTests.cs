/*
 * Tests procedures of an operative process, each of which carries an uploaded document. It covers
 * adding with a file, replacing the file on edit, deleting the record and its file, and refusing a
 * missing or disallowed file. It also checks that a stored file is renamed to its Id when the edit
 * page opens. Files are checked on disk under App.RaizWeb/Documentos and through the link in the
 * returned list.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace SGI2.Tests
{
    public class ProcedimientosTests : Prueba
    {
        /// <summary>
        /// Creates a new strategic process, operative process and evidence item, and returns the
        /// operative process Id.
        /// </summary>
        private static async Task<int> Operativo(HttpClient admin)
        {
            var ev = await CrearEvidencia(admin);
            return Consultar(c => c.Evidencias.Find(ev).IdProceso);
        }

        [Fact]
        public async Task SeAgregaConArchivoSeReemplazaYSeElimina()
        {
            var admin = await EntrarAdministrador();
            var op = await Operativo(admin);
            Assert.Contains("Agregar procedimiento", await Pagina(admin, $"/Procedimientos/Agregar/{op}"));
            var desc = Unico("Procedimiento ") + ".";
            var lista = await Texto(await EnviarArchivo(admin, "/Procedimientos/Agregar", "manual.pdf", "primero",
                ("IdProcesoOperativo", $"{op}"), ("Procedimiento.IdProceso", $"{op}"), ("Procedimiento.Descripcion", desc)));
            var id = Consultar(c => c.Procedimientos.Single(x => x.Descripcion == desc).Id);
            // The upload is stored as Documentos/{Id}.pdf, whatever name it was sent with.
            Assert.Equal("primero", File.ReadAllText(Path.Combine(App.RaizWeb, "Documentos", $"{id}.pdf")));
            // Follows the first Documentos link in the list to fetch the file through the site.
            Assert.Equal("primero", await admin.GetStringAsync(Regex.Match(lista, "href=\"(/Documentos/[^\"]+)\"").Groups[1].Value));

            Assert.Contains(desc, await Pagina(admin, $"/Procedimientos/Editar/{id}"));
            // Editing with a new file replaces what the link serves.
            lista = await Texto(await EnviarArchivo(admin, "/Procedimientos/Editar", "nuevo.pdf", "segundo", ("Id", $"{id}"), ("IdProceso", $"{op}"), ("Descripcion", desc)));
            Assert.Equal("segundo", await admin.GetStringAsync(Regex.Match(lista, "href=\"(/Documentos/[^\"]+)\"").Groups[1].Value));

            Assert.Contains(desc, await Pagina(admin, $"/Procedimientos/Eliminar/{id}"));
            Assert.DoesNotContain(desc, await Texto(await Enviar(admin, "/Procedimientos/Eliminar", ("Id", $"{id}"), ("IdProceso", $"{op}"))));
            // Deleting the procedure also removes its file from disk.
            Assert.False(File.Exists(Path.Combine(App.RaizWeb, "Documentos", $"{id}.pdf")));
        }

        [Fact]
        public async Task SinArchivoOConOtroTipoSeRechazaYUnArchivoSinSuIdSeRenombraAlAbrirlo()
        {
            var admin = await EntrarAdministrador();
            var op = await Operativo(admin);
            var campos = new[] { ("IdProcesoOperativo", $"{op}"), ("Procedimiento.IdProceso", $"{op}"), ("Procedimiento.Descripcion", Unico("Antiguo ") + ".") };
            // Sent as a plain form post, so no file reaches the action.
            var pagina = await Texto(await Enviar(admin, "/Procedimientos/Agregar", campos));
            Assert.Contains("Seleccione un archivo para registrar el documento", pagina);
            Assert.Contains(campos[2].Item2, pagina);
            // An .html upload is refused because of its type.
            Assert.Contains("El tipo de archivo no está permitido.", await Texto(await EnviarArchivo(admin, "/Procedimientos/Agregar", "pagina.html", "<p>", campos)));

            await EnviarArchivo(admin, "/Procedimientos/Agregar", "a.pdf", "antiguo", campos);
            var id = Consultar(c => c.Procedimientos.Single(x => x.Descripcion == campos[2].Item2).Id);
            // Renames the stored file on disk and points Archivo at the new name, so the record no
            // longer names its file by Id.
            File.Move(Path.Combine(App.RaizWeb, "Documentos", $"{id}.pdf"), Path.Combine(App.RaizWeb, "Documentos", "antiguo.pdf"));
            Consultar(c => { c.Procedimientos.Find(id).Archivo = "Documentos/antiguo.pdf"; return c.SaveChanges(); });
            await Pagina(admin, $"/Procedimientos/Editar/{id}");
            // Only opening the edit page moves the file back to {Id}.pdf and updates Archivo to
            // match.
            Assert.Equal($"Documentos/{id}.pdf", Consultar(c => c.Procedimientos.Find(id).Archivo));
            Assert.Equal("antiguo", File.ReadAllText(Path.Combine(App.RaizWeb, "Documentos", $"{id}.pdf")));
        }
    }
}
