/*
 * Reads and updates the first configuration row. GetFirst creates and saves a default row when the
 * table is empty, so callers such as EmailHelper always get an entity. Extensiones creates nothing
 * and yields null on an empty table.
 */
using Microsoft.EntityFrameworkCore;
using SGI2.Models;
using System.Linq;

namespace SGI2.Repositories
{
    public class ConfiguracionRepository : Repository<Configuracione>
    {
        public ConfiguracionRepository(sgidb3Context context) : base(context) { }

        public string Extensiones 
        {
            get
            {
                var ext = Context.Configuraciones.Select(x => x.TiposArchivo).FirstOrDefault();
                return ext;
            }
        }

        /// <summary>
        /// Si la extensión del archivo está entre los tipos de archivo permitidos de la configuración, separados por comas.
        /// </summary>
        public bool ExtensionPermitida(string archivo)
        {
            // For example, archivo "informe.PDF" with TiposArchivo ".pdf, docx" gives "PDF", which
            // matches "pdf" after spaces and dots are trimmed, ignoring case. A name with no
            // extension gives "" and is rejected.
            var ext = System.IO.Path.GetExtension(archivo).TrimStart('.');
            return ext != "" && (GetFirst().TiposArchivo ?? "").Split(',').Any(x => x.Trim().TrimStart('.').Equals(ext, System.StringComparison.OrdinalIgnoreCase));
        }

        public Configuracione GetFirst()
        {
            var conf = Context.Configuraciones.FirstOrDefault();
            if(conf == null)
            {
                conf = new Configuracione()
                {
                    NombreTecnologico = "",
                    PrimerPeriodo = "ENE-JUN",
                    SegundoPeriodo = "AGO-DIC",
                    TiposArchivo = ".pdf",
                };
                Context.Configuraciones.Add(conf);
                Context.SaveChanges();
            }

            return conf;
        }

        /// <summary>
        /// Copies every editable field, SMTP password included, onto the tracked row with the same
        /// Id and saves. An unknown Id does nothing.
        /// </summary>
        public void Editar(Configuracione c)
        {
            var conf = Context.Configuraciones.FirstOrDefault(x => x.Id == c.Id);
            if(conf != null)
            {
                conf.NombreTecnologico = c.NombreTecnologico;
                conf.PrimerPeriodo = c.PrimerPeriodo;
                conf.SegundoPeriodo = c.SegundoPeriodo;
                conf.TiposArchivo = c.TiposArchivo;
                conf.Smtpport = c.Smtpport;
                conf.Smtpserver = c.Smtpserver;
                conf.Smtpssl = c.Smtpssl;
                conf.Smtpuser = c.Smtpuser;
                conf.Smtppassword = c.Smtppassword;
                Context.SaveChanges();              
            }
        }
    }
}
