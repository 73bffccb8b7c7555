/*
 * Record of one scheduled evidence item for a period, department and user. It holds the document
 * id, description, responsible name, a state text, a key, the programmed date, nullable delivery
 * and authorization dates, and an optional percentage; MainCumplimientoEvidenciaViewModel groups
 * these rows.
 */
using System;

namespace SGI2.Models.Cumplimiento
{
    public class EvidenciaCumplimiento
    {
        public int Periodo { get; set; }
        public int IdDepartamento { get; set; }
        public int IdUsuario { get; set; }
        public int IdEvidencia { get; set; }
        public int IdDocumento { get; set; }
        public string Descripcion { get; set; }
        public string Responsable { get; set; }
        public string Estados { get; set; }
        public string Llave { get; set; }
        public DateTime FechaProgramada { get; set; }
        public DateTime? FechaEntrega { get; set; }
        public DateTime? FechaAutorizacion { get; set; }
        public double? Porcentaje { get; set; }
    }
}
