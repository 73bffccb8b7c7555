using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using SGI2.Models;
using SGI2.Repositories;
using Xunit;

namespace SGI2.Tests
{
    /// <summary>
    /// What the tests share: signing in through the real form, posting forms as a browser does,
    /// reading the database, and the steps that lay out departments, users, evidence items and
    /// assigned documents through the program's own actions.
    /// </summary>
    public abstract class Prueba
    {
        protected static Aplicacion App => Aplicacion.Instancia;
        private static int contador;

        /// <summary>A name no other test has used in this run.</summary>
        protected static string Unico(string prefijo) => prefijo + Interlocked.Increment(ref contador);

        protected static HttpClient Cliente() => App.CreateClient();

        /// <summary>A client that does not follow redirects, so a test reads where an answer sends the browser.</summary>
        protected static HttpClient ClienteSinRedirigir() => App.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        /// <summary>Where signing in sends the browser, or null when the form refuses it.</summary>
        protected static async Task<string> Destino(string usuario, string contraseña) =>
            (await Enviar(ClienteSinRedirigir(), "/Home/Index", ("user", usuario), ("password", contraseña))).Headers.Location?.OriginalString;

        protected static async Task<HttpClient> Entrar(string usuario, string contraseña)
        {
            var cliente = Cliente();
            await Enviar(cliente, "/Home/Index", ("user", usuario), ("password", contraseña));
            return cliente;
        }

        protected static Task<HttpClient> EntrarAdministrador() => Entrar("RD", "RD");

        protected static Task<HttpResponseMessage> Enviar(HttpClient cliente, string url, params (string, string)[] campos)
        {
            var datos = campos.Select(x => new KeyValuePair<string, string>(x.Item1, x.Item2));
            return cliente.PostAsync(url, new FormUrlEncodedContent(datos));
        }

        protected static Task<HttpResponseMessage> EnviarArchivo(HttpClient cliente, string url, string archivo, string contenido, params (string, string)[] campos)
        {
            var form = new MultipartFormDataContent();
            foreach (var (nombre, valor) in campos)
                form.Add(new StringContent(valor), nombre);
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(contenido)), "file1", archivo);
            return cliente.PostAsync(url, form);
        }

        /// <summary>The page's text with its HTML entities decoded, after checking it answered 200.</summary>
        protected static async Task<string> Texto(HttpResponseMessage respuesta)
        {
            var cuerpo = await respuesta.Content.ReadAsStringAsync();
            Assert.True(respuesta.StatusCode == HttpStatusCode.OK, cuerpo);
            return WebUtility.HtmlDecode(cuerpo);
        }

        protected static async Task<string> Pagina(HttpClient cliente, string url) => await Texto(await cliente.GetAsync(url));

        /// <summary>Runs a query on a context of its own, so it sees what the program saved.</summary>
        protected static T Consultar<T>(Func<sgidb3Context, T> consulta)
        {
            using var scope = App.Services.CreateScope();
            return consulta(scope.ServiceProvider.GetRequiredService<sgidb3Context>());
        }

        protected static int IdDepartamento(string clave) => Consultar(c => c.Departamentos.Single(x => x.Clave == clave && !x.Eliminado).Id);

        /// <summary>A department through Departamentos/Agregar, under the given one or the administrator; it signs in with Clave / Clave.</summary>
        protected static async Task<int> CrearDepartamento(HttpClient admin, string clave, int? superior = null)
        {
            await Enviar(admin, "/Departamentos/Agregar", ("Departamento.Clave", clave), ("Departamento.Nombre", "DEPTO " + clave),
                ("Departamento.Correo", clave.ToLower() + "@sgi.example"), ("Departamento.IdSuperior", (superior ?? IdDepartamento("RD")).ToString()));
            return IdDepartamento(clave);
        }

        /// <summary>A user through Usuarios/Agregar; it signs in with Clave / Clave.</summary>
        protected static async Task<int> CrearUsuario(HttpClient cliente, string clave, int departamento, string correo = null)
        {
            await Enviar(cliente, "/Usuarios/Agregar", ("Usuario.Clave", clave), ("Usuario.Nombre", "USUARIO " + clave),
                ("Usuario.Correo", correo ?? ""), ("Usuario.IdDepartamento", departamento.ToString()));
            return Consultar(c => c.Usuarios.Single(x => x.Clave == clave && !x.Eliminado).Id);
        }

        /// <summary>
        /// A strategic process, an operative process under it and an evidence item under that, through
        /// their Agregar actions, with the given departments marked responsible; returns the item's Id.
        /// </summary>
        protected static async Task<int> CrearEvidencia(HttpClient admin, params int[] responsables)
        {
            var nombre = Unico("PROCESO ");
            await Enviar(admin, "/ProcesosEstrategicos/Agregar", ("Nombre", nombre), ("Alcance", "Alcance " + nombre));
            var estrategico = Consultar(c => c.Procesosestrategicos.Single(x => x.Nombre == nombre).Id);
            await Enviar(admin, "/ProcesosOperativos/Agregar", ("IdProcesoEstrategico", estrategico.ToString()),
                ("Entrada", "Entrada " + nombre), ("Proceso", "Operativo " + nombre), ("Salida", "Salida " + nombre));
            var operativo = Consultar(c => c.Procesooperativos.Single(x => x.IdProcesoEstrategico == estrategico).Id);
            await Enviar(admin, "/Evidencias/Agregar", ("idProcesoOperativo", operativo.ToString()),
                ("Evidencia.IdProceso", operativo.ToString()), ("Evidencia.Descripcion", "Evidencia " + nombre));
            var evidencia = Consultar(c => c.Evidencias.Single(x => x.IdProceso == operativo).Id);
            var campos = new List<(string, string)> { ("IdEvidencia", evidencia.ToString()) };
            for (var i = 0; i < responsables.Length; i++)
            {
                campos.Add(($"Departamentos[{i}].Id", responsables[i].ToString()));
                campos.Add(($"Departamentos[{i}].Responsable", "true"));
            }
            await Enviar(admin, "/Responsables/Asignar", campos.ToArray());
            return evidencia;
        }

        /// <summary>
        /// Posts MainDepto/Asignar as the signed-in department: each document to each of the given
        /// users (a user's Id, or "DEPTO" and a department's Id), in the shared period. Returns what
        /// the action answered: true, or its messages.
        /// </summary>
        protected static async Task<string> Asignar(HttpClient depto, int departamento, int evidencia, string[] usuarios, params (string Descripcion, DateTime? Fecha)[] documentos)
        {
            var campos = new List<(string, string)>
            {
                ("Departamento", departamento.ToString()), ("Evidencia", evidencia.ToString()), ("Periodo", App.IdPeriodo.ToString())
            };
            campos.AddRange(usuarios.Select(u => ("Usuarios", u)));
            for (var i = 0; i < documentos.Length; i++)
            {
                campos.Add(($"Evidencias[{i}].Descripcion", documentos[i].Descripcion ?? ""));
                campos.Add(($"Evidencias[{i}].Fecha", documentos[i].Fecha?.ToString("yyyy-MM-dd") ?? ""));
            }
            var respuesta = await Enviar(depto, "/MainDepto/Asignar", campos.ToArray());
            return await Texto(respuesta);
        }

        /// <summary>Points the mail settings at the given server through Configuracion/Correo, or clears them when it is null.</summary>
        protected static Task<HttpResponseMessage> ConfigurarCorreo(HttpClient admin, ServidorCorreo servidor)
        {
            var id = Consultar(c => new ConfiguracionRepository(c).GetFirst().Id);
            return Enviar(admin, "/Configuracion/Correo", ("Id", id.ToString()),
                ("Smtpserver", servidor == null ? "" : "127.0.0.1"), ("Smtpport", servidor?.Puerto.ToString() ?? ""),
                ("Smtpssl", "false"), ("Smtpuser", servidor == null ? "" : "sgi@sgi.example"), ("Smtppassword", ""));
        }
    }
}
