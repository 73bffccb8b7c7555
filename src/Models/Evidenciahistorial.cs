/*
 * One state change of an uploaded evidence, storing the state text and when it was recorded.
 */
using System;

#nullable disable

namespace SGI2.Models
{
    public class Evidenciahistorial
    {
        public int Id { get; set; }
        public int IdEvidencia { get; set; }
        public string Estado { get; set; }
        public DateTime Fecha { get; set; }

        public virtual Evidenciascargada IdEvidenciaNavigation { get; set; }
    }
}
