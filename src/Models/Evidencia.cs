/*
 * An evidence required by an operative process. It tracks a soft-delete flag and last modification
 * date, and links to its uploads and to the departments responsible for it.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace SGI2.Models
{
    public class Evidencia
    {
        public Evidencia()
        {
            // Starting both collections empty means navigation code on a new instance can add to
            // them without checking for null.
            Evidenciascargada = new HashSet<Evidenciascargada>();
            Responsables = new HashSet<Responsable>();
        }

        public int Id { get; set; }
        public int IdProceso { get; set; }
        public string Descripcion { get; set; }

        public bool Eliminado { get; set; }

        /// <summary>
        /// ResponsablesRepository.GetEvidenciaByDepto only lists a department's evidence when this
        /// date is on or before the period's start.
        /// </summary>
        public DateTime FechaModificacion { get; set; }



        public virtual Procesooperativo IdProcesoNavigation { get; set; }
        public virtual ICollection<Evidenciascargada> Evidenciascargada { get; set; }
        public virtual ICollection<Responsable> Responsables { get; set; }
    }
}
