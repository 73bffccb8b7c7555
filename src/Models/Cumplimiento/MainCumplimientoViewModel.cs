/*
 * Page model that pairs the chosen period, department and user ids with the lists they are picked
 * from. Each MainCumplimientoEvidenciaViewModel carries one evidence's name, its process name and
 * its id, together with that evidence's EvidenciaCumplimiento rows.
 */
using System.Collections.Generic;

namespace SGI2.Models.Cumplimiento
{
    public class MainCumplimientoViewModel
    {
        public int IdPeriodo { get; set; }
        public int IdDepartamento { get; set; }
        public int IdUsuario { get; set; }
        public IEnumerable<Periodo> Periodos { get; set; }
        public IEnumerable<Departamento> Departamentos { get; set; }
        public IEnumerable<Usuario> Usuarios { get; set; }
        public IEnumerable<MainCumplimientoEvidenciaViewModel> Evidencias { get; set; }
    }

    public class MainCumplimientoEvidenciaViewModel
    {
        public string NombreProceso { get; set; }
        public string NombreEvidencia { get; set; }
        public int IdEvidencia { get; set; }
        /// <summary>
        /// Rows for the evidence named above; nothing here checks that their IdEvidencia matches
        /// this IdEvidencia.
        /// </summary>
        public IEnumerable<EvidenciaCumplimiento> EvidenciasCumplimiento { get; set; }
    }
}
