/*
 * Shared test infrastructure: a web application factory that starts the real program on its own
 * MariaDB database and web root, and a local SMTP server whose received mail the tests can read
 * back. The factory exists once per run, through Instancia, and tests in this assembly run one at
 * a time because they share that database. Its constructor drops the database and then touches
 * Services, which builds the host with the connection string and web root set in ConfigureWebHost.
 * Only then does it add the shared period. ServidorCorreo starts aiosmtpd as a child process and
 * reads each delivered message from its maildir, undoing base64 or quoted-printable encoding.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using SGI2.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SGI2.Tests
{
    /// <summary>
    /// The program with its real Startup, on a database of its own on the same MariaDB, dropped
    /// and made afresh once a run, and with a web root of its own for the files the tests upload.
    /// Holds one period that runs from 120 days ago to 120 days ahead.
    /// </summary>
    public class Aplicacion : WebApplicationFactory<Program>
    {
        /// <summary>
        /// The constructor removes the Database part to connect to the server alone, because a
        /// connection that names a missing database fails to open.
        /// </summary>
        public const string Cadena = "Server=127.0.0.1;Port=3306;Database=sgidb3_pruebas;User=sgi;Password=sgi;";
        /// <summary>
        /// A static readonly field is set once per process, so every test shares this host, its
        /// database and its period.
        /// </summary>
        public static readonly Aplicacion Instancia = new Aplicacion();

        /// <summary>
        /// A new temporary folder each run; the tests read an upload back as RaizWeb followed by
        /// the document's stored Url.
        /// </summary>
        public string RaizWeb { get; } = Directory.CreateTempSubdirectory("sgi2-").FullName;
        /// <summary>
        /// Filled from the key the database generates when the period is saved.
        /// </summary>
        public int IdPeriodo { get; }

        private Aplicacion()
        {
            using (var conexion = new MySqlConnection(Cadena.Replace("Database=sgidb3_pruebas;", "")))
            {
                conexion.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS sgidb3_pruebas", conexion).ExecuteNonQuery();
            }
            // Reading Services builds the server, and ConfigureWebHost runs at that point, so the
            // context resolved here already uses Cadena.
            using var scope = Services.CreateScope();
            var contexto = scope.ServiceProvider.GetRequiredService<sgidb3Context>();
            // The period covers today minus 120 days through today plus 120 days; the tests place
            // due dates and upload dates inside and just outside that span.
            var periodo = new Periodo
            {
                Nombre = "AGO-DIC",
                Año = DateTime.Now.Year,
                Inicio = DateTime.Today.AddDays(-120),
                Final = DateTime.Today.AddDays(120),
                ToleranciaCargaDias = 2,
                ToleranciaAutorizacionDias = 2
            };
            contexto.Periodos.Add(periodo);
            contexto.SaveChanges();
            IdPeriodo = periodo.Id;
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // A configuration source added later wins for the same key, so this connection string
            // replaces the program's own.
            builder.ConfigureAppConfiguration((_, config) =>
                config.AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:SGIDatabase"] = Cadena }));
            builder.UseWebRoot(RaizWeb);
        }
    }

    /// <summary>
    /// Debian's aiosmtpd on a free port of 127.0.0.1, keeping each message it gets in a maildir.
    /// </summary>
    public sealed class ServidorCorreo : IDisposable
    {
        private readonly Process proceso;
        private readonly string carpeta = Path.Combine(Path.GetTempPath(), "sgi2-correo-" + Guid.NewGuid());
        public int Puerto { get; }

        public ServidorCorreo()
        {
            // Port 0 lets the operating system choose a free port; the listener is stopped at once
            // so aiosmtpd can bind that number.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            proceso = Process.Start("/usr/bin/python3", $"-m aiosmtpd -n -l 127.0.0.1:{Puerto} -c aiosmtpd.handlers.Mailbox {carpeta}");
            // Polls up to 100 times at 100 ms intervals, about 10 seconds, and returns as soon as
            // a connection is accepted.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using var prueba = new TcpClient("127.0.0.1", Puerto);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("aiosmtpd no arrancó");
        }

        /// <summary>Each message received: its headers as sent, and its body decoded, HTML entities too.</summary>
        public List<string> Mensajes()
        {
            // The Mailbox handler stores delivered mail under the "new" subfolder; before the
            // first delivery the folder is missing and the list is empty.
            var nuevos = Path.Combine(carpeta, "new");
            if (!Directory.Exists(nuevos))
                return new List<string>();
            return Directory.GetFiles(nuevos).Select(f => Decodificar(File.ReadAllText(f))).ToList();
        }

        private static string Decodificar(string mensaje)
        {
            // Newlines are normalised first so the first blank line splits headers from body;
            // every message must contain such a line.
            var partes = mensaje.Replace("\r\n", "\n").Split("\n\n", 2);
            var cuerpo = partes[1];
            if (partes[0].Contains("Content-Transfer-Encoding: base64", StringComparison.OrdinalIgnoreCase))
                cuerpo = Encoding.UTF8.GetString(Convert.FromBase64String(cuerpo.Replace("\n", "")));
            else if (partes[0].Contains("Content-Transfer-Encoding: quoted-printable", StringComparison.OrdinalIgnoreCase))
                cuerpo = DecodificarQP(cuerpo);
            // Headers come back unchanged; the body also has its HTML entities decoded, so an
            // entity such as "&#237;" becomes "í" and tests can search for plain text.
            return partes[0] + "\n\n" + WebUtility.HtmlDecode(cuerpo);
        }

        /// <summary>
        /// Soft line breaks ("=" at a line end) are removed first; then each "=XY" becomes the byte
        /// with hex value XY, and other characters are added as their UTF-8 bytes. For example
        /// "caf=C3=A9" gives bytes 63 61 66 C3 A9, which decode as "café". An "=" in the last two
        /// characters is copied as text.
        /// </summary>
        private static string DecodificarQP(string texto)
        {
            var bytes = new List<byte>();
            texto = texto.Replace("=\n", "");
            for (var i = 0; i < texto.Length; i++)
            {
                if (texto[i] == '=' && i + 2 < texto.Length)
                {
                    bytes.Add(Convert.ToByte(texto.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.AddRange(Encoding.UTF8.GetBytes(texto[i].ToString()));
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        public void Dispose()
        {
            // Ends the aiosmtpd process and waits until it has exited.
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
