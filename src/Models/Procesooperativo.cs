/*
 * An operative process under a strategic process, described by its input, process and output
 * texts. It owns its evidences and procedures and can be soft-deleted.
 */
using System.Collections.Generic;

#nullable disable

namespace SGI2.Models
{
    public class Procesooperativo
    {
        public Procesooperativo()
        {
            Evidencia = new HashSet<Evidencia>();
            Procedimientos = new HashSet<Procedimiento>();
        }

        public int Id { get; set; }
        public int IdProcesoEstrategico { get; set; }
        public string Entrada { get; set; }
        public string Proceso { get; set; }
        public string Salida { get; set; }
        public bool Eliminado { get; set; }

        public virtual Procesosestrategico IdProcesoEstrategicoNavigation { get; set; }
        public virtual ICollection<Evidencia> Evidencia { get; set; }
        public virtual ICollection<Procedimiento> Procedimientos { get; set; }
    }
}
