/*
 * A procedure document of an operative process, with its file reference, modification date and
 * soft-delete flag.
 */
using System;

#nullable disable

namespace SGI2.Models
{
    public class Procedimiento
    {
        public int Id { get; set; }
        public int IdProceso { get; set; }
        public string Descripcion { get; set; }
        public string Archivo { get; set; }
        public DateTime FechaModificacion { get; set; }
        public bool Eliminado { get; set; }

        public virtual Procesooperativo IdProcesoNavigation { get; set; }
    }
}
