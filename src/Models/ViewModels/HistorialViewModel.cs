/*
 * History filter model: option lists for strategic process, period, department and user, plus the
 * selected id for each.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class HistorialViewModel
    {
        public IEnumerable<Procesosestrategico> ProcesosEstrategicos { get; set; }
        public IEnumerable<Periodo> Periodos { get; set; }
        public IEnumerable<Departamento> Departamentos { get; set; }
        public IEnumerable<Usuario> Usuarios { get; set; }
        public int IdProcesoEstrategico { get; set; }
        public int IdPeriodo { get; set; }
        public int IdDepartamento { get; set; }
        /// <summary>
        /// Only the user filter is nullable, so "no user selected" stays distinct from id 0.
        /// </summary>
        public int? IdUsuario { get; set; }
    }
}
