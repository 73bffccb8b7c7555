/*
 * Tests one assigned document through its page at /Documento/{Llave} and the /Home actions. A user
 * uploads and deletes the file; the assigning department, or one above it, authorizes or rejects
 * it; either side comments. Each action is checked by its reply, by the stored state and history
 * read back with Leer, and, where mail is configured, by the messages the local SMTP server
 * receives. Preparar gives each test its own department, user, evidence item and one document due
 * in ten days.
 */
using SGI2.Models;
using Xunit;

namespace SGI2.Tests
{
    public class DocumentoTests : Prueba
    {
        /// <summary>A department under RD that assigns one document to a user of its own; the administrator, both signed in.</summary>
        private static async Task<(HttpClient Admin, HttpClient Depto, HttpClient Usuario, int IdDepto, Evidenciascargada Doc)> Preparar(string correo = null)
        {
            var admin = await EntrarAdministrador();
            var depto = Unico("D");
            var idDepto = await CrearDepartamento(admin, depto);
            var usuario = Unico("U");
            var idUsuario = await CrearUsuario(admin, usuario, idDepto, correo);
            var evidencia = await CrearEvidencia(admin, idDepto);
            var cliente = await Entrar(depto, depto);
            var descripcion = Unico("Documento ");
            // The unique description lets the next query pick out this one document.
            Assert.Equal("true", await Asignar(cliente, idDepto, evidencia, new[] { idUsuario.ToString() }, (descripcion, DateTime.Today.AddDays(10))));
            var doc = Consultar(c => c.Evidenciascargadas.Single(x => x.Descripcion == descripcion));
            return (admin, cliente, await Entrar(usuario, usuario), idDepto, doc);
        }

        /// <summary>
        /// Sends a file with the text "contenido" together with the target folder, the document id
        /// and its key. path and archivo are changed by the tests for a folder outside the web root
        /// and a disallowed file type.
        /// </summary>
        private static async Task<string> Cargar(HttpClient cliente, Evidenciascargada doc, string path = "Evidencias", string archivo = "prueba.pdf") =>
            await Texto(await EnviarArchivo(cliente, "/Home/CargarArchivo", archivo, "contenido",
                ("path", path), ("id", doc.Id.ToString()), ("llave", doc.Llave)));

        /// <summary>
        /// Posts the document id and a comment, empty by default, to the named /Home action and
        /// returns the reply text.
        /// </summary>
        private static async Task<string> Accion(HttpClient cliente, string accion, Evidenciascargada doc, string comentario = "") =>
            await Texto(await Enviar(cliente, "/Home/" + accion, ("id", doc.Id.ToString()), ("comentario", comentario)));

        /// <summary>
        /// Projects only the state, the Url and both collections, so history and comments are
        /// loaded in the same query.
        /// </summary>
        private static Evidenciascargada Leer(int id) =>
            Consultar(c => c.Evidenciascargadas.Where(x => x.Id == id).Select(x => new Evidenciascargada
            {
                Estado = x.Estado, Url = x.Url, Evidenciahistorials = x.Evidenciahistorials.ToList(), Comentarios = x.Comentarios.ToList()
            }).Single());

        [Fact]
        public async Task ElUsuarioCargaElArchivoDeSuDocumento()
        {
            var (_, _, usuario, _, doc) = await Preparar();
            var pagina = await Pagina(usuario, "/Documento/" + doc.Llave);
            Assert.Contains(doc.Descripcion, pagina);
            // The page names the user created from the "U" prefix, followed by its number.
            Assert.Matches("Entrega: USUARIO U[0-9]+", pagina);
            Assert.Contains("action=\"/Home/CargarArchivo\"", pagina);
            Assert.Equal("true", await Cargar(usuario, doc));
            var guardado = Leer(doc.Id);
            Assert.Equal("Por revisar", guardado.Estado);
            Assert.Contains(guardado.Evidenciahistorials, x => x.Estado == "Por revisar");
            // The stored Url is relative to the web root and the file keeps the uploaded bytes.
            Assert.Equal("contenido", File.ReadAllText(App.RaizWeb + guardado.Url));
            pagina = await Pagina(usuario, "/Documento/" + doc.Llave);
            Assert.Contains("Por revisar", pagina);
            Assert.Contains($"href=\"{guardado.Url}\"", pagina);
        }

        [Fact]
        public async Task SoloElDuenoCargaDentroDeWwwrootYUnaLlaveDesconocidaVuelveAMain()
        {
            var (admin, _, usuario, idDepto, doc) = await Preparar();
            var otro = Unico("U");
            await CrearUsuario(admin, otro, idDepto);
            var ajeno = await Entrar(otro, otro);
            // Another user of the same department sees the page but gets no upload form.
            Assert.DoesNotContain("CargarArchivo", await Pagina(ajeno, "/Documento/" + doc.Llave));
            Assert.Contains("No tiene permiso para cambiar este documento.", await Cargar(ajeno, doc));
            // A folder that climbs out with ".." is refused.
            Assert.Contains("Ruta no válida.", await Cargar(usuario, doc, "../fuera"));
            Assert.Contains("El tipo de archivo no está permitido.", await Cargar(usuario, doc, archivo: "pagina.html"));
            // After three refusals the document has still not been uploaded.
            Assert.Equal("Por cargar", Leer(doc.Id).Estado);
            Assert.Equal("true", await Cargar(usuario, doc));
            Assert.Contains("No tiene permiso para cambiar este documento.", await Accion(ajeno, "Borrar", doc));
            Assert.Equal("Por revisar", Leer(doc.Id).Estado);
            // This client does not follow redirects, so the Location header can be read; it signs
            // in by posting to /Home/Index.
            var sinRedirigir = ClienteSinRedirigir();
            await Enviar(sinRedirigir, "/Home/Index", ("user", otro), ("password", otro));
            var respuesta = await sinRedirigir.GetAsync("/Documento/noexiste");
            // An unknown key sends a signed-in user to /Home/Main.
            Assert.Equal("/Home/Main", respuesta.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task BorrarQuitaElArchivo()
        {
            var (_, _, usuario, _, doc) = await Preparar();
            await Cargar(usuario, doc);
            // The Url is read before deleting because Borrar clears it.
            var url = Leer(doc.Id).Url;
            Assert.Contains("action=\"/Home/Borrar\"", await Pagina(usuario, "/Documento/" + doc.Llave));
            Assert.Equal("true", await Accion(usuario, "Borrar", doc));
            var guardado = Leer(doc.Id);
            Assert.Equal(("Por cargar", ""), (guardado.Estado, guardado.Url));
            Assert.Contains(guardado.Evidenciahistorials, x => x.Estado == "Por cargar");
            Assert.False(File.Exists(App.RaizWeb + url));
        }

        [Fact]
        public async Task LosComentariosMuestranASuAutor()
        {
            var (_, depto, usuario, _, doc) = await Preparar();
            Assert.Equal("true", await Accion(usuario, "Comentar", doc, "Ya lo subí"));
            Assert.Equal("true", await Accion(depto, "Comentar", doc, "Falta la firma"));
            var pagina = await Pagina(usuario, "/Documento/" + doc.Llave);
            var nombre = Consultar(c => c.Usuarios.Single(x => x.Id == doc.Usuario).Nombre);
            // A comment shows its author's name, then other text, then a colon and the comment.
            Assert.Matches($"{nombre} .*: Ya lo subí", pagina);
            Assert.Matches($"DEPTO D[0-9]+ .*: Falta la firma", pagina);
        }

        [Fact]
        public async Task ElDepartamentoQueAsignoOElDeArribaAutorizan()
        {
            var (admin, depto, usuario, _, doc) = await Preparar();
            // Authorization is checked without any upload: the user is refused, and the assigning
            // department later succeeds while the document is still "Por cargar".
            Assert.NotEqual("true", await Accion(usuario, "Autorizar", doc));
            Assert.Equal("Por cargar", Leer(doc.Id).Estado);
            var otro = Unico("D");
            await CrearDepartamento(admin, otro);
            // An unrelated department gets no authorize form, while the administrator at the top
            // does.
            Assert.DoesNotContain("action=\"/Home/Autorizar\"", await Pagina(await Entrar(otro, otro), "/Documento/" + doc.Llave));
            Assert.Contains("action=\"/Home/Autorizar\"", await Pagina(admin, "/Documento/" + doc.Llave));
            Assert.Contains("action=\"/Home/Rechazar\"", await Pagina(depto, "/Documento/" + doc.Llave));
            Assert.Equal("true", await Accion(depto, "Autorizar", doc));
            var guardado = Leer(doc.Id);
            Assert.Equal("Autorizado", guardado.Estado);
            Assert.Contains(guardado.Evidenciahistorials, x => x.Estado == "Autorizado");
        }

        [Fact]
        public async Task RechazarDejaElMotivoEnLosComentarios()
        {
            var (_, depto, usuario, _, doc) = await Preparar();
            Assert.Equal("true", await Accion(depto, "Rechazar", doc, "falta la firma"));
            var guardado = Leer(doc.Id);
            Assert.Equal("No autorizado", guardado.Estado);
            Assert.Contains(guardado.Evidenciahistorials, x => x.Estado == "No autorizado");
            // The reason given on rejection shows on the document page after the new state.
            Assert.Contains("No autorizado: falta la firma", await Pagina(usuario, "/Documento/" + doc.Llave));
        }

        [Fact]
        public async Task ComentarAutorizarYRechazarAvisanAlDuenoPorCorreo()
        {
            var correo = Unico("u") + "@sgi.example";
            var (admin, depto, _, idDepto, doc) = await Preparar(correo);
            var subordinado = Unico("D");
            var idSubordinado = await CrearDepartamento(admin, subordinado, idDepto);
            // Assigns to a department instead of a user by passing "DEPTO" followed by its id.
            await Asignar(depto, idDepto, doc.IdEvidencia, new[] { "DEPTO" + idSubordinado }, ("Para el departamento " + subordinado, DateTime.Today));
            // Found by the subordinate department it was assigned to.
            var docDepto = Consultar(c => c.Evidenciascargadas.Single(x => x.Departamento == idSubordinado));
            using var servidor = new ServidorCorreo();
            try
            {
                await ConfigurarCorreo(admin, servidor);
                Assert.Equal("true", await Accion(depto, "Comentar", doc, "Revise la portada"));
                Assert.Equal("true", await Accion(depto, "Autorizar", doc));
                Assert.Equal("true", await Accion(depto, "Rechazar", doc, "sin firma"));
                Assert.Equal("true", await Accion(depto, "Autorizar", docDepto));
                // Read without waiting, so each action's mail must already be delivered when its
                // reply arrives.
                var mensajes = servidor.Mensajes();
                // One message each for the comment, the authorization and the rejection.
                Assert.Equal(3, mensajes.Count(x => x.Contains("To: " + correo) && x.Contains(doc.Descripcion)));
                Assert.Contains(mensajes, x => x.Contains("Revise la portada"));
                Assert.Contains(mensajes, x => x.Contains("sin firma"));
                // The subordinate's message goes to its clave in lower case at sgi.example.
                Assert.Contains(mensajes, x => x.Contains("To: " + subordinado.ToLower() + "@sgi.example") && x.Contains(docDepto.Descripcion));
            }
            finally
            {
                await ConfigurarCorreo(admin, null);
            }
            Assert.Equal("true", await Accion(depto, "Comentar", doc, "sin correo"));
            // After the settings were cleared the comment still succeeds, and the count stays at
            // the four sent before.
            Assert.Equal(4, servidor.Mensajes().Count);
            // The Rechazado page puts the Documento value from the query string between « and ».
            Assert.Contains("«Informe» de la evidencia", await Pagina(admin, "/Home/Rechazado?Documento=Informe"));
        }
    }
}
