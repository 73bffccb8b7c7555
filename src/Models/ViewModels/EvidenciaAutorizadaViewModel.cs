/*
 * Data for authorization notices. EvidenciaDatosCorreo flattens one event (teacher, evidence,
 * process, document, comment, date, origin). EvidenciaAutorizadaViewModel nests the same
 * information as teacher, then processes, then evidences.
 */
using System;
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    /// <summary>
    /// Origen is free text here; no value set is enforced by this type.
    /// </summary>
    public class EvidenciaDatosCorreo
    {
        public string NombreDocente { get; set; }
        public string Evidencia { get; set; }
        public string Proceso { get; set; }
        public string Documento { get; set; }
        public string Comentario { get; set; }
        public DateTime Fecha { get; set; }
        public string Origen { get; set; }
    }

    public class EvidenciaAutorizadaViewModel
    {
        public string NombreDocente { get; set; }
        /// <summary>
        /// Initialized to an empty list, so callers can Add processes at once without a null check;
        /// ProcesoAutorizacionDTO.Evidencias follows the same pattern.
        /// </summary>
        public List<ProcesoAutorizacionDTO> Procesos { get; set; } = new List<ProcesoAutorizacionDTO>();
    }

    public class ProcesoAutorizacionDTO
    {
        public string Proceso { get; set; }
        public List<EvidenciaAutorizacionDTO> Evidencias { get; set; } = new List<EvidenciaAutorizacionDTO>();
    }

    public class EvidenciaAutorizacionDTO
    {
        public string Nombre { get; set; }
        /// <summary>
        /// Nullable, so an evidence with no due date can still be listed.
        /// </summary>
        public DateTime? FechaVencimiento { get; set; }
        public string Comentario { get; set; }
    }
}
